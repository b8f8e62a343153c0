// Stand-ins for the devices: the microphone (a WAV file named by MONITOR_MIC_WAV, played in real
// time, else silence), the speaker (what the audio sources play, at their volume, written to the WAV
// file named by MONITOR_SPEAKER_WAV) and the webcam (the image file named by MONITOR_CAMERA_IMAGE;
// no setting, no camera), with the engine's audio clip, source and listener types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Microphone.Advance and Speaker.Advance, called each frame, move the samples: the first
	/// copies WAV samples into the microphone clip as the clock reaches them, and the second pulls
	/// each sounding AudioSource's Next into one 44.1 kHz mono WAV.
	/// </summary>
	public class AudioClip : Object
	{
		internal float[] data;
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public int samples { get { return data.Length / channels; } }
		public float length { get { return (float)samples / frequency; } }

		/// <summary>
		/// _3D and stream are ignored in this stub, and the clip is always a plain in-memory
		/// buffer.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}

		/// <summary>Reads from offsetSamples on, wrapping at the clip's end.</summary>
		public bool GetData(float[] target, int offsetSamples)
		{
			for (int i = 0; i < target.Length; i++) target[i] = data[(offsetSamples * channels + i) % data.Length];
			return true;
		}

		public bool SetData(float[] source, int offsetSamples)
		{
			for (int i = 0; i < source.Length; i++) data[(offsetSamples * channels + i) % data.Length] = source[i];
			return true;
		}
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		double position;
		readonly List<(AudioClip clip, int at)> oneShots = new List<(AudioClip, int)>();
		readonly float[] lastPlayed = new float[1024];
		int lastPlayedAt;

		public int timeSamples
		{
			get { return (int)position; }
			set { position = value; }
		}

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; position = 0; }
		public void Pause() { isPlaying = false; }
		/// <summary>
		/// One-shot clips advance one sample per output sample whatever their frequency, and only
		/// their first channel is heard; Unity plays them at their own rate.
		/// </summary>
		public void PlayOneShot(AudioClip c) { if (c != null) oneShots.Add((c, 0)); }

		/// <summary>The last samples this source played, oldest first.</summary>
		public void GetOutputData(float[] samples, int channel)
		{
			// The channel argument is ignored in this stub, which keeps one mono history of 1024
			// samples; Unity gives the named channel's output.
			for (int i = 0; i < samples.Length; i++)
				samples[i] = lastPlayed[(lastPlayedAt - samples.Length + i + lastPlayed.Length * 4) % lastPlayed.Length];
		}

		internal float Next(int outputFrequency)
		{
			float s = 0;
			if (isPlaying)
			{
				// Only the first channel of a multi-channel clip is played, unlike Unity, which
				// plays all of them.
				s += clip.data[(int)position * clip.channels % clip.data.Length];
				position += (double)clip.frequency / outputFrequency;
				if (position >= clip.samples)
				{
					if (loop) position -= clip.samples; else Stop();
				}
			}
			for (int i = oneShots.Count - 1; i >= 0; i--)
			{
				(AudioClip c, int at) = oneShots[i];
				s += c.data[at * c.channels];
				if (at + 1 >= c.samples) oneShots.RemoveAt(i); else oneShots[i] = (c, at + 1);
			}
			s *= volume;
			lastPlayed[lastPlayedAt] = s;
			lastPlayedAt = (lastPlayedAt + 1) % lastPlayed.Length;
			return s;
		}

		internal bool Sounding { get { return isPlaying || oneShots.Count > 0; } }
	}

	public static class Microphone
	{
		static AudioClip clip;
		static float[] source;
		static long written;
		static float startTime;
		static bool recording;

		public static string[] devices { get { return new[] { "Microphone" }; } }

		/// <summary>
		/// The device and loop arguments are ignored: recording runs on, wrapping in the clip,
		/// until End, whereas Unity stops a non-looping recording once lengthSec has passed.
		/// </summary>
		public static AudioClip Start(string device, bool loop, int lengthSec, int frequency)
		{
			clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
			string path = Settings.Get("MONITOR_MIC_WAV");
			source = path != null && File.Exists(path) ? Wav.Read(path, frequency) : new float[0];
			written = 0;
			startTime = Time.time;
			recording = true;
			return clip;
		}

		public static void End(string device) { recording = false; }
		public static bool IsRecording(string device) { return recording; }
		public static int GetPosition(string device) { return recording ? (int)(written % clip.samples) : 0; }

		/// <summary>Writes the samples that the clock has reached since the last frame.</summary>
		internal static void Advance()
		{
			if (!recording) return;
			long target = (long)((Time.time - startTime) * clip.frequency);
			if (target - written > clip.samples) written = target - clip.samples;
			for (; written < target; written++)
				clip.data[written % clip.samples] = written < source.Length ? source[written] : 0;
		}
	}

	/// <summary>Mixes every sounding AudioSource at its volume into the speaker WAV file.</summary>
	public static class Speaker
	{
		public const int FREQUENCY = 44100;
		static Wav.Writer writer;
		static string writerPath;
		static double pending;

		internal static void Advance(float deltaTime)
		{
			pending += deltaTime * FREQUENCY;
			int n = (int)pending;
			pending -= n;
			List<AudioSource> sources = new List<AudioSource>();
			foreach (GameObject go in EngineLoop.objects)
				if (!go.isPrefab && !go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is AudioSource && ((AudioSource)c).Sounding) sources.Add((AudioSource)c);
			string path = Settings.Get("MONITOR_SPEAKER_WAV");
			if (path != writerPath) { if (writer != null) writer.Close(); writer = path == null ? null : new Wav.Writer(path, FREQUENCY); writerPath = path; }
			if (sources.Count == 0 && writer == null) return;
			float[] mix = new float[n];
			foreach (AudioSource s in sources)
				for (int i = 0; i < n; i++) mix[i] += s.Next(FREQUENCY);
			if (writer != null) writer.Append(mix, AudioListener.volume);
		}
	}

	internal static class Wav
	{
		/// <summary>16-bit PCM, any channel count (mixed to mono), resampled to the given rate.</summary>
		public static float[] Read(string path, int frequency)
		{
			byte[] b = File.ReadAllBytes(path);
			int channels = 1, rate = frequency, bits = 16, pos = 12;
			while (pos + 8 <= b.Length)
			{
				string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
				int size = BitConverter.ToInt32(b, pos + 4);
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(b, pos + 10);
					rate = BitConverter.ToInt32(b, pos + 12);
					bits = BitConverter.ToInt16(b, pos + 22);
				}
				else if (id == "data")
				{
					if (bits != 16) throw new NotSupportedException("only 16-bit PCM WAV files");
					size = Math.Min(size, b.Length - pos - 8);
					int frames = size / 2 / channels;
					float[] mono = new float[frames];
					for (int i = 0; i < frames; i++)
					{
						float sum = 0;
						for (int c = 0; c < channels; c++) sum += BitConverter.ToInt16(b, pos + 8 + (i * channels + c) * 2) / 32768f;
						mono[i] = sum / channels;
					}
					if (rate == frequency) return mono;
					int n = (int)((long)frames * frequency / rate);
					float[] result = new float[n];
					for (int i = 0; i < n; i++) result[i] = mono[Math.Min(frames - 1, (int)((long)i * rate / frequency))];
					return result;
				}
				pos += 8 + size + (size & 1);
			}
			return new float[0];
		}

		public class Writer
		{
			readonly FileStream stream;
			int dataBytes;

			public Writer(string path, int frequency)
			{
				stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
				BinaryWriter w = new BinaryWriter(stream);
				w.Write("RIFF".ToCharArray()); w.Write(36); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(frequency); w.Write(frequency * 2); w.Write((short)2); w.Write((short)16);
				w.Write("data".ToCharArray()); w.Write(0);
				w.Flush();
			}

			public void Append(float[] samples, float gain)
			{
				byte[] bytes = new byte[samples.Length * 2];
				for (int i = 0; i < samples.Length; i++)
					BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 2, 2), (short)Math.Clamp(samples[i] * gain * 32767f, -32768f, 32767f));
				stream.Seek(0, SeekOrigin.End);
				stream.Write(bytes, 0, bytes.Length);
				dataBytes += bytes.Length;
				stream.Seek(4, SeekOrigin.Begin); stream.Write(BitConverter.GetBytes(36 + dataBytes), 0, 4);
				stream.Seek(40, SeekOrigin.Begin); stream.Write(BitConverter.GetBytes(dataBytes), 0, 4);
				stream.Flush();
			}

			public void Close() { stream.Dispose(); }
		}
	}

	public struct WebCamDevice
	{
		public string name { get; internal set; }
	}

	public class WebCamTexture : Texture
	{
		Color32[] pixels;
		public bool isPlaying { get; private set; }
		public string deviceName { get; private set; }

		public static WebCamDevice[] devices
		{
			get { return Settings.Get("MONITOR_CAMERA_IMAGE") == null ? new WebCamDevice[0] : new[] { new WebCamDevice { name = "Camera" } }; }
		}

		/// <summary>The requested size is only a wish: the picture keeps the image file's size.</summary>
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
		{
			this.deviceName = deviceName;
			pixels = Texture2D.Decode(File.ReadAllBytes(Settings.Get("MONITOR_CAMERA_IMAGE")), out int w, out int h);
			width = w; height = h;
		}

		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
		/// <summary>A playing camera has a new picture each frame.</summary>
		public bool didUpdateThisFrame { get { return isPlaying; } }
		public override Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public Color32[] GetPixels32(Color32[] colors)
		{
			Array.Copy(pixels, colors, Math.Min(colors.Length, pixels.Length));
			return colors;
		}
	}
}
