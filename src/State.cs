/*
 * Gives the app one component for shared services: integer preferences kept in PlayerPrefs with a
 * default per key, dialog texts and the language through a Languages component, sounds played from
 * the sounds array through an AudioSource, and the ad shown or hidden through Platform. Initialize
 * must run first, because it fetches the Languages and AudioSource components from this GameObject
 * and creates the JNIBridge; GetDialog, GetLanguage and PlaySound read those private fields, which
 * nothing else here sets. The preference getters and setters need no setup.
 */
using UnityEngine;

/// <summary>
/// Owned by Game: the preferences (stored through PlayerPrefs), the dialog texts, the sounds, the
/// ad and the bridge to the platform.
/// </summary>
public class State : MonoBehaviour
{
	// Sounds, by their index in sounds.
	public enum Sound { Start = 0, Stop = 1, Beep = 2, Relax = 3, Click = 4 };

	/// <summary>
	/// PlaySound(int) indexes this array directly, so an id outside 0 to Length-1 throws
	/// IndexOutOfRangeException, and Sound.Click needs at least five clips.
	/// </summary>
	public AudioClip[] sounds;

	public Game game;
	public JNIBridge jniBridge;

	private Languages languages;
	private AudioSource audioSource;

	/// <summary>
	/// Each default is returned only while PlayerPrefs holds no value for the key; a stored value,
	/// even 0, takes its place.
	/// </summary>
	private static int DEFAULT_SERVER_PORT = 25000;
	private static int DEFAULT_BROADCAST_PORT = 25001;
	private static int DEFAULT_KNOB_POS = 1;
	private static int DEFAULT_VOLUME_KNOB_POS = 15;

	public void Initialize(Game g)
	{
		// Lives as long as Game, across scene loads.
		DontDestroyOnLoad(this);

		game = g;
		languages = GetComponent<Languages>();
		languages.Initialize(0);
		audioSource = GetComponent<AudioSource>();

		// The bridge is built with the same Game, and its product query starts at once, as the
		// last step of Initialize.
		jniBridge = new JNIBridge(game);
		jniBridge.QueryProducts();
	}

	public string GetDialog(int id)
	{
		return languages.GetDialog(id);
	}

	public int GetLanguage()
	{
		return languages.GetLanguage();
	}

	public void PlaySound(int id)
	{
		// PlayOneShot lets this clip overlap any still playing on the same source instead of
		// cutting it off.
		audioSource.PlayOneShot(sounds[id]);
	}

	public void PlaySound(State.Sound s)
	{
		PlaySound((int)s);
	}

	public void ShowAd()
	{
		Platform.ShowAd(true);
	}

	public void HideAd()
	{
		Platform.ShowAd(false);
	}

	// preferences

	public int GetPreferenceMicrophoneDevice() { return PlayerPrefs.GetInt("MicrophoneDevice", 0); }
	/// <summary>
	/// The setters store the value as given, with no range check, and the getters return it
	/// unchanged.
	/// </summary>
	public void SetPreferenceMicrophoneDevice(int v) { PlayerPrefs.SetInt("MicrophoneDevice", v); }

	/// <summary>
	/// -1 when the device has no camera, whatever is stored.
	/// </summary>
	public int GetPreferenceCameraDevice()
	{
		if (WebCamTexture.devices.Length == 0) return -1;
		return PlayerPrefs.GetInt("CameraDevice", 0);
	}
	public void SetPreferenceCameraDevice(int v) { PlayerPrefs.SetInt("CameraDevice", v); }

	public int GetPreferenceServerPort() { return PlayerPrefs.GetInt("ServerPort", DEFAULT_SERVER_PORT); }
	public void SetPreferenceServerPort(int v) { PlayerPrefs.SetInt("ServerPort", v); }

	public int GetPreferenceBroadcastPort() { return PlayerPrefs.GetInt("BroadcastPort", DEFAULT_BROADCAST_PORT); }
	public void SetPreferenceBroadcastPort(int v) { PlayerPrefs.SetInt("BroadcastPort", v); }

	public int GetPreferenceTransmitTime() { return PlayerPrefs.GetInt("TransmitTime", 0); }
	public void SetPreferenceTransmitTime(int v) { PlayerPrefs.SetInt("TransmitTime", v); }

	public int GetPreferenceImagesPerSecond() { return PlayerPrefs.GetInt("ImagesPerSecond", 0); }
	public void SetPreferenceImagesPerSecond(int v) { PlayerPrefs.SetInt("ImagesPerSecond", v); }

	public int GetPreferenceStartStopSound() { return PlayerPrefs.GetInt("StartStopSound", 0); }
	public void SetPreferenceStartStopSound(int v) { PlayerPrefs.SetInt("StartStopSound", v); }

	public int GetPreferenceScreenSaverTime() { return PlayerPrefs.GetInt("ScreenSaverTime", 0); }
	public void SetPreferenceScreenSaverTime(int v) { PlayerPrefs.SetInt("ScreenSaverTime", v); }

	public int GetPreferenceCameraMirrored() { return PlayerPrefs.GetInt("CameraMirrored", 0); }
	public void SetPreferenceCameraMirrored(int v) { PlayerPrefs.SetInt("CameraMirrored", v); }

	public int GetPreferenceSensitivityKnobPos() { return PlayerPrefs.GetInt("SensitivityKnobPos", DEFAULT_KNOB_POS); }
	public void SetPreferenceSensitivityKnobPos(int v) { PlayerPrefs.SetInt("SensitivityKnobPos", v); }

	public int GetPreferenceVolumeKnobPos() { return PlayerPrefs.GetInt("VolumeKnobPos", DEFAULT_VOLUME_KNOB_POS); }
	public void SetPreferenceVolumeKnobPos(int v) { PlayerPrefs.SetInt("VolumeKnobPos", v); }

	public int GetPreferenceVideoPreviewRotation() { return PlayerPrefs.GetInt("VideoPreviewRotation", -1); }
	public void SetPreferenceVideoPreviewRotation(int v) { PlayerPrefs.SetInt("VideoPreviewRotation", v); }
}
