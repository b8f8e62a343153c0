/*
 * Scales the volume background by the screen aspect and places a volume knob on it. Initialize
 * then sets the knob to the saved preference.
 */
using UnityEngine;

public class AudioVolume : MonoBehaviour {
    public GameObject knobPrefab;

    private Transform volumeBackground;
    private RasteredLever knob;
    private State state;
    private AudioManager audioManager;

    private static int DEFAULT_VOLUME = 15;

    void Awake()
    {
        float r = Camera.main.aspect * 0.8f;

        volumeBackground = transform.Find("VolumeBackground");
        // Scales all axes by aspect * 0.8. For example, an aspect of 1.5 gives 1.2.
        volumeBackground.localScale *= r;

        Vector3 bgLowerLeftInLocalSpace = new Vector3(volumeBackground.localPosition.x - volumeBackground.localScale.x / 2, volumeBackground.localPosition.y - volumeBackground.localScale.y / 2, volumeBackground.localPosition.z);
        Vector3 worldPointToScreen = Camera.main.WorldToScreenPoint(transform.TransformPoint(bgLowerLeftInLocalSpace));
        // Horizontal knob travel, computed the same way as for the sensitivity knob.
        float maxScreenX = Screen.width - worldPointToScreen.x * 2f;

        GameObject knobGO = GameObject.Instantiate(knobPrefab, new Vector3(volumeBackground.position.x, volumeBackground.position.y, -3f), Quaternion.identity) as GameObject;
        knob = knobGO.AddComponent<RasteredLever>();
        // Starts at DEFAULT_VOLUME until Initialize applies the stored position.
        knob.Initialize(RasteredLever.LeverType.Volume, DEFAULT_VOLUME, worldPointToScreen, maxScreenX);
        knob.transform.parent = volumeBackground;
    }

    public void Initialize(State s, AudioManager aM)
    {
        state = s;
        audioManager = aM;
        knob.Initialize(state, audioManager);
        knob.SetPositionRemotely(state.GetPreferenceVolumeKnobPos());
    }
}
