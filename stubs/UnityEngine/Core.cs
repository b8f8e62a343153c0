// Stand-in for the engine's runtime services: time, screen, camera, physics over box colliders,
// touches, PlayerPrefs, Application, Debug, renderers, meshes and textures. Nothing is drawn;
// renderers, materials and textures only hold their values for the host's "show".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace UnityEngine
{
	/// <summary>The host's settings, read from the environment; a test may set them directly.</summary>
	public static class Settings
	{
		public static Dictionary<string, string> values = new Dictionary<string, string>();
		public static string Get(string key)
		{
			return values.TryGetValue(key, out string v) ? v : Environment.GetEnvironmentVariable(key);
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
	}

	public enum SleepTimeout { NeverSleep = -1, SystemSetting = -2 }

	public static class Screen
	{
		/// <summary>
		/// Fixed at 800 by 480 unless Scenes sets them from MONITOR_SCREEN; Unity's Screen.width
		/// and height report the real screen and cannot be assigned.
		/// </summary>
		public static int width = 800;
		public static int height = 480;
		public static SleepTimeout sleepTimeout = SleepTimeout.SystemSetting;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Defaults to 0.5, so the view is one world unit high; Unity's default orthographic size
		/// is 5.
		/// </summary>
		public float orthographicSize = 0.5f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				// Takes the first active object with a Camera, with no tag check, unlike Unity,
				// whose Camera.main is the first enabled camera tagged MainCamera.
				foreach (GameObject go in EngineLoop.objects)
					if (!go.isPrefab && !go.destroyed && go.activeInHierarchy && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
				return null;
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			// Treats the camera as orthographic and unrotated, looking along +z, unlike Unity,
			// which uses the camera's projection and rotation.
			Vector3 c = transform.position;
			float h = orthographicSize * 2, w = h * aspect;
			return new Vector3((p.x - c.x + w / 2) / w * Screen.width, (p.y - c.y + h / 2) / h * Screen.height, p.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 c = transform.position;
			float h = orthographicSize * 2, w = h * aspect;
			return new Ray(new Vector3(c.x - w / 2 + s.x / Screen.width * w, c.y - h / 2 + s.y / Screen.height * h, c.z), new Vector3(0, 0, 1));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map) { enabled = ((Collider)source).enabled; }
	}

	/// <summary>A unit box in the object's local space, hit where a ray crosses its z plane.</summary>
	public class BoxCollider : Collider { }

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			RaycastHit[] hits = RaycastAll(ray);
			hit = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		/// <summary>Every enabled collider under the ray, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject go in EngineLoop.objects.ToArray())
			{
				if (go.isPrefab || go.destroyed || !go.activeInHierarchy) continue;
				Collider c = go.GetComponent<Collider>();
				if (c == null || !c.enabled || ray.direction.z == 0) continue;
				float t = (go.transform.position.z - ray.origin.z) / ray.direction.z;
				if (t < 0) continue;
				Vector3 p = ray.origin + ray.direction * t;
				Vector3 local = go.transform.InverseTransformPoint(p);
				if (Math.Abs(local.x) <= 0.5f && Math.Abs(local.y) <= 0.5f && go.transform.lossyScale.x != 0 && go.transform.lossyScale.y != 0)
					hits.Add(new RaycastHit { point = p, distance = t, collider = c });
			}
			// Sorted by distance, unlike Unity's Physics.RaycastAll, whose results come in no
			// guaranteed order.
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		/// <summary>The touches of this frame; the host sets them before the scripts run.</summary>
		public static Touch[] touches = new Touch[0];
		/// <summary>Text typed this frame; "\n" ends an edit.</summary>
		public static string inputString = "";
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int i) { return touches[i]; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedPath;

		/// <summary>The file named by the MONITOR_PREFS setting, else prefs.txt here.</summary>
		static string Path { get { return Settings.Get("MONITOR_PREFS") ?? "prefs.txt"; } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedPath != Path)
				{
					loadedPath = Path;
					values = new Dictionary<string, string>();
					if (File.Exists(loadedPath))
						foreach (string line in File.ReadAllLines(loadedPath))
						{
							int i = line.IndexOf('=');
							if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
						}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
		}
		/// <summary>
		/// Writes the file on every set, unlike Unity, which writes PlayerPrefs to disk only on
		/// Save or on quit.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); Save(); }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void Save() { File.WriteAllLines(Path, Values.Select(p => p.Key + "=" + p.Value)); }
		/// <summary>Drops what was read, so the file is read again (a new start).</summary>
		public static void Reload() { values = null; }
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android, WindowsPlayer, OSXPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>From the MONITOR_PLATFORM setting (Android, IPhonePlayer, ...), else LinuxPlayer.</summary>
		public static RuntimePlatform platform
		{
			get { return Enum.TryParse(Settings.Get("MONITOR_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer; }
		}
		/// <summary>Both units run on this machine's local network.</summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static void LoadLevel(int level) { EngineLoop.LoadLevel(level); }
		/// <summary>
		/// Only logs the address, where Unity would open it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { lock (Console.Out) Console.WriteLine(message); }
		public static void LogException(Exception e) { Log("Exception: " + e); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material materialValue = new Material();
		/// <summary>
		/// Returns the held instance; Unity's material getter first copies a shared material so
		/// that this renderer gets its own.
		/// </summary>
		public Material material { get { return materialValue; } set { materialValue = value; } }
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			Renderer r = (Renderer)source;
			enabled = r.enabled;
			materialValue = new Material(r.materialValue);
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Texture mainTexture;
		public Color color = Color.white;
		public Vector2 mainTextureScale = new Vector2(1, 1);
		public Vector2 mainTextureOffset = new Vector2(0, 0);
		public Material() { }
		public Material(Material m)
		{
			mainTexture = m.mainTexture; color = m.color; mainTextureScale = m.mainTextureScale; mainTextureOffset = m.mainTextureOffset; name = m.name;
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// Starts with the four corner UVs of a unit quad, unlike a new Unity Mesh, which has no
		/// UVs.
		/// </summary>
		public Vector2[] uv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			mesh = new Mesh { uv = (Vector2[])((MeshFilter)source).mesh.uv.Clone() };
		}
	}

	public class TextAsset : Object
	{
	}

	public enum TextureFormat { RGB24, RGBA32, ARGB32 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		/// <summary>Bottom row first, as the engine keeps them.</summary>
		public virtual Color32[] GetPixels32() { return new Color32[width * height]; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height;
			pixels = new Color32[width * height];
		}

		public override Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != width * height) throw new ArgumentException("Array size must be at least width*height");
			pixels = (Color32[])colors.Clone();
		}
		/// <summary>Would upload the pixels to the graphics card; here they are already held.</summary>
		public void Apply() { }

		/// <summary>Decodes a JPEG or PNG and takes its size, through SkiaSharp.</summary>
		public bool LoadImage(byte[] data)
		{
			Color32[] p = Decode(data, out int w, out int h);
			if (p == null) return false;
			width = w; height = h; pixels = p;
			return true;
		}

		internal static Color32[] Decode(byte[] data, out int w, out int h)
		{
			w = h = 0;
			using (SKBitmap decoded = SKBitmap.Decode(data))
			{
				if (decoded == null) return null;
				using (SKBitmap bitmap = decoded.Copy(SKColorType.Rgba8888))
				{
					w = bitmap.Width; h = bitmap.Height;
					byte[] bytes = bitmap.Bytes;
					Color32[] result = new Color32[w * h];
					for (int y = 0; y < h; y++)
						for (int x = 0; x < w; x++)
						{
							int i = ((h - 1 - y) * w + x) * 4;
							result[y * w + x] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
						}
					return result;
				}
			}
		}
	}
}
