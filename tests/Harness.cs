using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host in this process on a fresh engine, with its own prefs file, and runs its frames.
/// </summary>
public class Harness
{
	public Host host = new Host();
	public string prefs = Path.Combine(Path.GetTempPath(), "monitor-test-" + Guid.NewGuid() + ".txt");

	public StringWriter output = new StringWriter();

	public Harness(Dictionary<string, string> settings = null, string prefsFile = null)
	{
		Console.SetOut(output);
		if (prefsFile != null) prefs = prefsFile;
		Network.Disconnect();
		EngineLoop.Reset();
		Settings.values = settings ?? new Dictionary<string, string>();
		Settings.values["MONITOR_PREFS"] = prefs;
		PlayerPrefs.Reload();
	}

	public Harness Start()
	{
		host.Start();
		return this;
	}

	/// <summary>Runs frames of 1/60 s for the given time, the command in the first.</summary>
	public Harness Run(float seconds, string command = null)
	{
		host.Frame(Host.FRAME, command);
		for (float t = Host.FRAME; t < seconds; t += Host.FRAME) host.Frame(Host.FRAME, null);
		return this;
	}

	public Game Game { get { return GameObject.Find("Game(Clone)").GetComponent<Game>(); } }
	public State State { get { return Game.state; } }
	public Monitor Monitor { get { return GameObject.Find("/Monitor").GetComponent<Monitor>(); } }
	public AudioManager Audio { get { return GameObject.Find("/Monitor/AudioManager").GetComponent<AudioManager>(); } }

	/// <summary>The intro, then the menu.</summary>
	public Harness ToMenu()
	{
		return Start().Run(2.5f);
	}

	public static string Show() { return Host.Show(); }

	/// <summary>The centre of the first visible object whose show line holds the text, as "X Y".</summary>
	public string At(string what)
	{
		foreach (string line in Host.Show().Split('\n'))
			if (line.Contains(what))
			{
				string[] r = line.Substring(line.IndexOf("rect ") + 5).Split(' ');
				return (float.Parse(r[0]) + float.Parse(r[2]) / 2) + " " + (float.Parse(r[1]) + float.Parse(r[3]) / 2);
			}
		throw new Exception(what + " is not on the screen:\n" + Host.Show());
	}

	/// <summary>A tap at the upper right corner, where a dialog's dim lies and nothing else.</summary>
	public Harness TapDim()
	{
		return Run(0.1f, "tap " + (Screen.width - 5) + " " + (Screen.height - 5));
	}

	public Harness Tap(string what)
	{
		return Run(0.1f, "tap " + At(what));
	}
}
