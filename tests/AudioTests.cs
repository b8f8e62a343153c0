/*
 * These xUnit tests drive the monitor app through the Harness: they start it, reach the menu and
 * open a parent or baby unit. Opus frames are pushed into the Monitor for the speaker and WAV
 * files are fed to the microphone, and the tests check the speaker's AudioSource, the sleep
 * indicator in the show text and the stored preferences. Each test builds a new Harness, which
 * resets the engine and gives it its own prefs file, so tests share no state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioTests
{
	/// <summary>
	/// Looked up on every call, so the test always gets the AudioSource that is alive in the
	/// current scene.
	/// </summary>
	static AudioSource Speaker { get { return GameObject.Find("/Monitor/AudioManager").GetComponent<AudioSource>(); } }

	/// <summary>
	/// Goes through the intro to the menu and sets the product and screen-saver preference values.
	/// It then opens the chosen unit and taps the dim corner to close any dialog the unit raises.
	/// </summary>
	static Harness Unit(string button, Dictionary<string, string> settings)
	{
		Harness h = new Harness(settings).ToMenu();
		h.Game.SwitchToProductAcquired(0);
		h.State.SetPreferenceScreenSaverTime(4);
		h.Tap(button);
		h.TapDim();
		return h;
	}

	static void Feed(Harness h, byte[][] frames, string ip)
	{
		// Each frame is followed by 0.02 s of engine frames, so the frames arrive spread over
		// time, not all at once.
		foreach (byte[] f in frames) { h.Monitor.AddOpusBytesToAudioBuffer(f, ip); h.Run(0.02f); }
	}

	[Fact]
	public void PlaybackStartsPastTheThresholdAndStopsWhenTheBufferRunsDry()
	{
		string wav = System.IO.Path.GetTempFileName();
		Harness h = Unit("GUI_UV_CLIENT_BUTTON", new Dictionary<string, string> { { "MONITOR_SPEAKER_WAV", wav } });
		// A stored microphone past the device list, as after one was removed, leaves playback working.
		h.State.SetPreferenceMicrophoneDevice(1);
		h.Tap("GUI_UV_HOME_BUTTON").Tap("GUI_UV_CLIENT_BUTTON").TapDim();
		byte[][] tone = Media.OpusTone(9);
		// Seven of the nine frames must leave the speaker silent, and the last two must start it.
		// The start threshold therefore lies after the seventh frame.
		Feed(h, tone[0..7], "127.0.0.1");
		Assert.False(Speaker.isPlaying);
		Feed(h, tone[7..9], "127.0.0.1");
		h.Run(0.05f);
		Assert.True(Speaker.isPlaying);
		// No frames arrive for a second, so the buffer empties and playback stops.
		h.Run(1f);
		Assert.False(Speaker.isPlaying);
		// The recorded WAV is checked only after the setting is removed and another frame runs.
		// Its pitch must lie between 430 and 450 Hz.
		Settings.values.Remove("MONITOR_SPEAKER_WAV");
		h.Run(0.05f);
		Assert.InRange(Media.Frequency(wav, 0, 10), 430, 450);
	}

	[Fact]
	public void LoudFramesAndTheTransmitTimeKeepTheBabyUnitSending()
	{
		string loudThenQuiet = Media.Wav((440, 2), (0, 20));
		Harness h = Unit("GUI_UV_SERVER_BUTTON", new Dictionary<string, string> { { "MONITOR_MIC_WAV", loudThenQuiet }, { "MONITOR_CAMERA_IMAGE", Media.Picture(320, 240) } });
		// The loud opening keeps the sleep indicator away and lights the red lamp. By 5 s the unit
		// still sends, and by 9 s the quiet part has put it to sleep.
		h.Run(1.5f);
		Assert.DoesNotContain("GUI_UV_ACTIVITY_ZZZSLEEP", Harness.Show());
		Assert.Contains("lamp Red", Harness.Show());
		h.Run(3.5f);
		Assert.DoesNotContain("GUI_UV_ACTIVITY_ZZZSLEEP", Harness.Show());
		h.Run(4f);
		Assert.Contains("GUI_UV_ACTIVITY_ZZZSLEEP", Harness.Show());

		// With the transmit-time preference at 4, a restarted baby unit is still sending after 8
		// s.
		h.State.SetPreferenceTransmitTime(4);
		h.Tap("GUI_UV_HOME_BUTTON").Tap("GUI_UV_SERVER_BUTTON").TapDim().Run(8f);
		Assert.DoesNotContain("GUI_UV_ACTIVITY_ZZZSLEEP", Harness.Show());
	}

	[Fact]
	public void QuietFramesPauseTheVideoAtOnce()
	{
		// No microphone WAV is given, so no frame is loud, and 0.5 s is enough to show the sleep
		// indicator.
		Harness h = Unit("GUI_UV_SERVER_BUTTON", new Dictionary<string, string> { { "MONITOR_CAMERA_IMAGE", Media.Picture(320, 240) } });
		h.Run(0.5f);
		Assert.Contains("GUI_UV_ACTIVITY_ZZZSLEEP", Harness.Show());
	}

	[Fact]
	public void OneParentAtATimeTalksToTheBabyAndALeavingParentFreesIt()
	{
		Harness h = Unit("GUI_UV_SERVER_BUTTON", new Dictionary<string, string>());
		byte[][] tone = Media.OpusTone(9);
		// The first parent to ask holds the speaker, so frames from the second are ignored.
		h.Monitor.ReceiveStartServerTalkToBaby("10.0.0.1");
		h.Monitor.ReceiveStartServerTalkToBaby("10.0.0.2");
		Feed(h, tone, "10.0.0.2");
		h.Run(0.05f);
		Assert.False(Speaker.isPlaying);
		Feed(h, tone, "10.0.0.1");
		h.Run(0.05f);
		Assert.True(Speaker.isPlaying);

		// Checking the holder's connection frees the speaker at once. The second parent must then
		// ask again before its frames play.
		h.Monitor.CheckForOpenTalkToBabyConnection("10.0.0.1");
		Assert.False(Speaker.isPlaying);
		h.Monitor.ReceiveStartServerTalkToBaby("10.0.0.2");
		Feed(h, tone, "10.0.0.2");
		h.Run(0.05f);
		Assert.True(Speaker.isPlaying);
	}

	[Fact]
	public void AShortTalkToBabyWarnsAndTheVolumeKnobFollowsItsFinger()
	{
		Harness h = Unit("GUI_UV_CLIENT_BUTTON", new Dictionary<string, string>());
		string talk = h.At("/TalkToBaby  ");
		// The button is held for about half a second, which counts as too short and brings up the
		// warning.
		h.Run(0.5f, "down 0 " + talk).Run(0.1f, "up 0");
		Assert.Contains("Hold the button while you talk", Harness.Show());
		h.TapDim();

		string[] knob = h.At("AudioVolume/VolumeBackground/Knob").Split(' ');
		// Finger 0 stays down elsewhere while finger 1 drags the knob to x 400. The knob must
		// follow finger 1, and its position of 8 gives a volume of 8/15, about 0.533.
		h.Run(0.1f, "down 0 20 300");
		h.Run(0.1f, "down 1 " + knob[0] + " " + knob[1]).Run(0.1f, "move 1 400 " + knob[1]).Run(0.1f, "up 1").Run(0.1f, "up 0");
		Assert.Equal(8, h.State.GetPreferenceVolumeKnobPos());
		Assert.Equal(8f / 15f, Speaker.volume, 3);
	}
}
