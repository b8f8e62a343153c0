// The host: does the engine player's part. It builds the scenes, runs the frame loop in real time and
// takes typed commands, one a line, from standard input (see README.md); it quits at the end of input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public class Host
{
	public const float FRAME = 1f / 60f;
	readonly Dictionary<int, Vector2> held = new Dictionary<int, Vector2>();
	readonly List<int> liftNextFrame = new List<int>();
	public bool quit;

	public static void Main(string[] args)
	{
		Host host = new Host();
		host.Start();
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.Add("quit");
		}) { IsBackground = true }.Start();
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0, waitUntil = 0;
		while (!host.quit)
		{
			Thread.Sleep(5);
			double now = clock.Elapsed.TotalSeconds;
			if (now - last < FRAME) continue;
			string command = null;
			if (now >= waitUntil && lines.TryTake(out command) && command.Trim().StartsWith("wait"))
			{
				waitUntil = now + Number(command.Trim().Split(' ')[1]);
				command = null;
			}
			// deltaTime is capped at 0.1 s, unlike Unity, whose default Time.maximumDeltaTime is a
			// third of a second; a skip command sets deltaTime with no cap.
			host.Frame((float)Math.Min(now - last, 0.1), command);
			last = now;
		}
		Environment.Exit(0);
	}

	public void Start()
	{
		Scenes.Start();
	}

	/// <summary>Runs one frame, after the touches or text that the command gives.</summary>
	public void Frame(float deltaTime, string command)
	{
		List<Touch> touches = new List<Touch>();
		HashSet<int> changed = new HashSet<int>();
		foreach (int f in liftNextFrame) Lift(touches, changed, f);
		liftNextFrame.Clear();
		Input.inputString = "";
		string[] w = (command ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		string verb = w.Length > 0 ? w[0] : "";
		try
		{
			switch (verb)
			{
				case "tap": Touch(touches, changed, 0, w[1], w[2], TouchPhase.Began); liftNextFrame.Add(0); break;
				case "down": Touch(touches, changed, int.Parse(w[1]), w[2], w[3], TouchPhase.Began); break;
				case "move": Touch(touches, changed, int.Parse(w[1]), w[2], w[3], TouchPhase.Moved); break;
				case "up": Lift(touches, changed, int.Parse(w[1])); break;
				case "type": Input.inputString = command.Trim().Substring(4).TrimStart() + "\n"; break;
				case "skip": deltaTime = Number(w[1]); break;
				case "show": break;
				case "quit": quit = true; return;
				case "": break;
				default: Debug.Log("unknown command: " + command); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
		{
			Debug.Log("bad command: " + command);
		}
		foreach (KeyValuePair<int, Vector2> h in held)
			if (!changed.Contains(h.Key)) touches.Add(new Touch { fingerId = h.Key, position = h.Value, phase = TouchPhase.Stationary });
		Input.touches = touches.ToArray();
		EngineLoop.Tick(deltaTime);
		if (verb == "show") Debug.Log(Show());
	}

	void Touch(List<Touch> touches, HashSet<int> changed, int finger, string x, string y, TouchPhase phase)
	{
		Vector2 p = new Vector2(Number(x), Number(y));
		held[finger] = p;
		touches.RemoveAll(t => t.fingerId == finger);
		touches.Add(new Touch { fingerId = finger, position = p, phase = phase });
		changed.Add(finger);
	}

	/// <summary>A held finger lifts where it is.</summary>
	void Lift(List<Touch> touches, HashSet<int> changed, int finger)
	{
		if (!held.ContainsKey(finger)) return;
		touches.Add(new Touch { fingerId = finger, position = held[finger], phase = TouchPhase.Ended });
		changed.Add(finger);
		held.Remove(finger);
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>
	/// What the screen would show: each visible object's path, screen rectangle (x y width height,
	/// origin bottom left), text, lamp colour, turn, and its texture's size and mean colour.
	/// </summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "--- show: time {0:F2}", Time.time));
		Camera cam = Camera.main;
		foreach (GameObject go in EngineLoop.SceneObjects())
		{
			if (!go.activeInHierarchy || (go.transform.parent != null && go.transform.parent.GetComponent<Lamp>() != null)) continue;
			Renderer r = go.GetComponent<Renderer>();
			Lamp lamp = go.GetComponent<Lamp>();
			if ((r == null || !r.enabled) && lamp == null) continue;
			CCText text = go.GetComponent<CCText>();
			if (text != null && string.IsNullOrWhiteSpace(text.Text)) continue;
			Vector3 p = cam.WorldToScreenPoint(go.transform.position);
			Vector3 s = go.transform.lossyScale;
			float turn = go.transform.rotation.zDegrees;
			if (Math.Abs(Math.Abs(turn) - 90) < 45) s = new Vector3(s.y, s.x, s.z);
			float pw = s.x / (cam.orthographicSize * 2 * cam.aspect) * Screen.width, ph = s.y / (cam.orthographicSize * 2) * Screen.height;
			sb.Append(Path(go.transform)).Append(string.Format(CultureInfo.InvariantCulture, "  rect {0:F0} {1:F0} {2:F0} {3:F0}", p.x - pw / 2, p.y - ph / 2, pw, ph));
			if (text != null) sb.Append("  text \"").Append(text.Text.Replace("\n", "\\n")).Append('"');
			if (lamp != null) sb.Append("  lamp ").Append(lamp.GetState());
			if (Math.Abs(turn) > 1) sb.Append(string.Format(CultureInfo.InvariantCulture, "  turn {0:F0}", turn));
			if (r != null && r.material.color.a < 1) sb.Append(string.Format(CultureInfo.InvariantCulture, "  alpha {0:F2}", r.material.color.a));
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf != null && Art().TryGetValue(Rect(mf.mesh.uv[0], mf.mesh.uv[3]), out string art)) sb.Append("  art ").Append(art);
			Texture t = r == null ? null : r.material.mainTexture;
			if (t != null && t.name != null) sb.Append("  texture ").Append(t.name);
			if (t != null && t.width * t.height > 16 * 16)
			{
				Color32[] px = t.GetPixels32();
				double red = 0, green = 0, blue = 0;
				foreach (Color32 c in px) { red += c.r; green += c.g; blue += c.b; }
				sb.Append(string.Format(CultureInfo.InvariantCulture, "  texture {0}x{1} mean {2:F0} {3:F0} {4:F0}", t.width, t.height, red / px.Length, green / px.Length, blue / px.Length));
				if (r.material.mainTextureScale.x < 0) sb.Append("  mirrored");
			}
			sb.AppendLine();
		}
		return sb.ToString().TrimEnd();
	}

	static Dictionary<string, string> art;

	/// <summary>The names that Game gives the rectangles of the GUI's art.</summary>
	static Dictionary<string, string> Art()
	{
		if (art != null) return art;
		art = new Dictionary<string, string>();
		foreach (System.Reflection.FieldInfo f in typeof(Game).GetFields())
			if (f.FieldType == typeof(Vector4) && f.Name != "GUI_DUMMY")
			{
				Vector4 v = (Vector4)f.GetValue(null);
				art.TryAdd(Rect(new Vector2(v.x, v.y), new Vector2(v.z, v.w)), f.Name);
			}
		return art;
	}

	static string Rect(Vector2 a, Vector2 b)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0:F3} {1:F3} {2:F3} {3:F3}", a.x, a.y, b.x, b.y);
	}

	static string Path(Transform t)
	{
		return t.parent == null ? "/" + t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
	}
}
