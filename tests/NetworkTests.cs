/*
 * Checks the link between a baby unit and a parent unit in three ways. Two real player processes
 * talk over loopback ports. A bare TcpListener plays the baby unit, so the test can see the parent
 * drop back to searching. Version numbers are fed straight into Monitor to check which end aborts.
 * The helpers start a process, pipe it a whole command script, and return everything it prints,
 * including the "--- show" scene dumps that the assertions search line by line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	/// <summary>Runs a host process with its settings and typed commands; returns what it printed.</summary>
	static Task<string> Host(Dictionary<string, string> settings, params string[] commands)
	{
		// Runs Player.dll from the test output directory through dotnet, with each setting passed
		// as an environment variable such as MONITOR_PREFS.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		foreach (KeyValuePair<string, string> s in settings) start.Environment[s.Key] = s.Value;
		Process p = Process.Start(start);
		p.StandardInput.Write(string.Join("\n", commands) + "\n");
		// Writing the whole script and then closing stdin ends the input. The returned task
		// completes only when the process closes its standard output.
		p.StandardInput.Close();
		return p.StandardOutput.ReadToEndAsync();
	}

	static string Line(string show, string what)
	{
		// Gives the first line containing the text, or an empty string when none matches, so
		// callers never get null.
		return Array.Find(show.Split('\n'), l => l.Contains(what)) ?? "";
	}

	[Fact]
	public void BabyUnitAndParentUnitConnectAndCarrySoundPictureAndBattery()
	{
		// Ports come from 30000 to 59999, with broadcast one higher, at most 60000. Both units
		// share the same pair.
		int port = new System.Random().Next(30000, 60000);
		string prefs = "ServerPort=" + port + "\nBroadcastPort=" + (port + 1) + "\nScreenSaverTime=4\n";
		string babyPrefs = Path.GetTempFileName(), parentPrefs = Path.GetTempFileName(), speaker = Path.GetTempFileName();
		File.WriteAllText(babyPrefs, prefs);
		File.WriteAllText(parentPrefs, prefs);
		// The microphone plays 5 s of 440 Hz, then 8 s of silence, then 3 s of tone. The script
		// waits out the intro, taps, waits 12 s and dumps, then waits 4 s and dumps again.
		Task<string> baby = Host(new Dictionary<string, string> { { "MONITOR_PREFS", babyPrefs }, { "MONITOR_BATTERY", "0.5" },
			{ "MONITOR_MIC_WAV", Media.Wav((440, 5), (0, 8), (440, 3)) }, { "MONITOR_CAMERA_IMAGE", Media.Picture(640, 480) } },
			"wait 2.5", "tap 280 264", "wait 12", "show", "wait 4", "show");
		// The half-second head start launches the baby unit first. Reading Result then blocks
		// until the parent's script ends.
		System.Threading.Thread.Sleep(500);
		string parent = Host(new Dictionary<string, string> { { "MONITOR_PREFS", parentPrefs }, { "MONITOR_SPEAKER_WAV", speaker } },
			"wait 2.5", "tap 520 264", "wait 5", "show", "wait 14").Result;
		// Index 0 is the output before the first dump, and indexes 1 and 2 are the two dumps.
		string[] babyShows = baby.Result.Split("--- show");

		Assert.Contains("lamp Green", Line(babyShows[1], "Lamp Connection"));
		Assert.Contains("lamp Green", Line(parent, "Lamp Connection"));
		Assert.Contains("text \"50%\"", Line(parent, "Battery Percentage"));
		// The 640x480 camera picture reaches the parent as 320x240.
		Assert.Contains("texture 320x240 mean 1", Line(parent, "VideoPreviewAnchor/VideoPreview"));
		Assert.Contains("mirrored", Line(parent, "VideoPreviewAnchor/VideoPreview"));
		Assert.Contains("GUI_UV_ACTIVITY_ZZZSLEEP", babyShows[1]);
		Assert.DoesNotContain("GUI_UV_ACTIVITY_ZZZSLEEP", babyShows[2]);

		List<double> loud = new List<double>();
		// Scans the parent's recorded speaker file in half-second windows up to 22 s. It keeps the
		// start time of each window where Frequency finds sound.
		for (double t = 0; t < 22; t += 0.5) if (Media.Frequency(speaker, t, t + 0.5) > 0) loud.Add(t);
		// More than four loud windows spanning over 9 s fit two bursts that the baby unit's 8 s
		// silence keeps apart. The list itself is the failure message.
		Assert.True(loud.Count > 4 && loud[loud.Count - 1] - loud[0] > 9, string.Join(" ", loud));
		// Only a window with loud neighbours on both sides must read within 10 Hz of 440, so
		// windows cut at a burst's edge are not judged.
		Assert.Contains(loud, t => loud.Contains(t - 0.5) && loud.Contains(t + 0.5) && Math.Abs(Media.Frequency(speaker, t, t + 0.5) - 440) < 10);
		// Some loud window after the first must follow 1.5 s of quiet, which shows the silence
		// reached the parent as a gap.
		Assert.Contains(loud, t => !loud.Contains(t - 0.5) && !loud.Contains(t - 1) && !loud.Contains(t - 1.5) && t > loud[0]);
	}

	[Fact]
	public void AParentWhoseBabyUnitDropsBeforeTheSyncObjectSearchesAgain()
	{
		// Port 0 makes the system choose a free port, which then becomes the parent's server port.
		TcpListener babyUnit = new TcpListener(IPAddress.Loopback, 0);
		babyUnit.Start();
		Harness h = new Harness().ToMenu();
		h.State.SetPreferenceServerPort(((IPEndPoint)babyUnit.LocalEndpoint).Port);
		h.Tap("GUI_UV_CLIENT_BUTTON");
		// Calling ServerIPFound directly skips the broadcast search.
		GameObject.Find("/Net").GetComponent<Net>().ServerIPFound("127.0.0.1");
		using (TcpClient parent = babyUnit.AcceptTcpClient())
		{
			BinaryReader reader = new BinaryReader(parent.GetStream());
			// Frames are an Int32 length followed by the body. The parent's first frame is read
			// whole and discarded.
			reader.ReadBytes(reader.ReadInt32());
			// The network stand-in's welcome frame: its type, then the parent's player id and address.
			MemoryStream welcome = new MemoryStream();
			BinaryWriter frame = new BinaryWriter(welcome);
			frame.Write((byte)2); frame.Write(1); frame.Write("127.0.0.1");
			BinaryWriter writer = new BinaryWriter(parent.GetStream());
			writer.Write((int)welcome.Length); writer.Write(welcome.ToArray());
			// The pause gives the welcome frame time to arrive before Run updates the scene.
			System.Threading.Thread.Sleep(300);
			h.Run(0.1f);
			Assert.Contains("lamp Green", Line(Harness.Show(), "Lamp Connection"));
		}
		// The using block has closed the connection. After a pause and one update, the lamp must
		// turn Yellow.
		System.Threading.Thread.Sleep(300);
		h.Run(0.1f);
		babyUnit.Stop();
		Assert.Contains("lamp Yellow", Line(Harness.Show(), "Lamp Connection"));
	}

	[Fact]
	public void TheOlderEndAbortsWithTheVersionDialogAndTheNewerWarns()
	{
		Harness h = new Harness().ToMenu();
		h.Tap("GUI_UV_CLIENT_BUTTON");
		// A server one version older only brings a warning, and the mode stays put. A newer server
		// aborts the parent to Menu.
		h.Monitor.CompareServerVersion(Game.VERSION - 1);
		h.Run(0.1f);
		Assert.Contains("The other unit runs an older version", Harness.Show());
		h.Monitor.CompareServerVersion(Game.VERSION + 1);
		h.Run(0.1f);
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
		Assert.Contains("This unit runs an older version", Harness.Show());

		h.TapDim().Tap("GUI_UV_SERVER_BUTTON");
		// An equal client version is passed first, before the older one raises the warning.
		h.Monitor.CompareClientVersion(Game.VERSION);
		h.Monitor.CompareClientVersion(Game.VERSION - 1);
		h.Run(0.1f);
		Assert.Contains("The other unit runs an older version", Harness.Show());
		h.Monitor.CompareClientVersion(Game.VERSION + 1);
		h.Run(0.1f);
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
	}
}
