using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

/// <summary>Test data made on the spot: WAV tones, camera pictures and Opus frames.</summary>
public static class Media
{
	[DllImport("oposx")] static extern IntPtr CreateOpusEncoder();
	[DllImport("oposx")] static extern int EncodeAudio(IntPtr encoder, ref float fIn, ref byte bOut);

	/// <summary>Mono 16-bit 44100 Hz; each segment is (frequency, seconds), 0 Hz is silence.</summary>
	public static string Wav(params (float hz, float seconds)[] segments)
	{
		MemoryStream data = new MemoryStream();
		BinaryWriter d = new BinaryWriter(data);
		foreach ((float hz, float seconds) in segments)
			for (int i = 0; i < (int)(seconds * 44100); i++) d.Write((short)(hz == 0 ? 0 : 0.6 * 32767 * Math.Sin(2 * Math.PI * hz * i / 44100)));
		string path = Path.Combine(Path.GetTempPath(), "monitor-test-" + Guid.NewGuid() + ".wav");
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			w.Write("RIFF".ToCharArray()); w.Write(36 + (int)data.Length); w.Write("WAVEfmt ".ToCharArray());
			w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
			w.Write("data".ToCharArray()); w.Write((int)data.Length); w.Write(data.ToArray());
		}
		return path;
	}

	/// <summary>The frequency of the sound in a WAV between two times, by zero crossings; 0 for silence.</summary>
	public static double Frequency(string path, double from, double to)
	{
		byte[] b = File.ReadAllBytes(path);
		int first = -1, last = -1, crossings = 0;
		for (int i = 44 + (int)(from * 44100) * 2; i + 1 < Math.Min(b.Length, 44 + (int)(to * 44100) * 2); i += 2)
		{
			if (Math.Abs((int)BitConverter.ToInt16(b, i)) < 1000) continue;
			if (first < 0) first = i;
			if (last >= 0 && (BitConverter.ToInt16(b, i) < 0) != (BitConverter.ToInt16(b, last) < 0)) crossings++;
			last = i;
		}
		return first < 0 || last == first ? 0 : crossings / 2.0 / ((last - first) / 2 / 44100.0);
	}

	/// <summary>A picture whose left half is red and right half blue.</summary>
	public static string Picture(int width, int height)
	{
		using (SKBitmap bitmap = new SKBitmap(width, height))
		{
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) bitmap.SetPixel(x, y, x < width / 2 ? SKColors.Red : SKColors.Blue);
			string path = Path.Combine(Path.GetTempPath(), "monitor-test-" + Guid.NewGuid() + ".png");
			using (SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(path, png.ToArray());
			return path;
		}
	}

	/// <summary>Consecutive Opus frames of a 440 Hz tone, as a baby unit sends them.</summary>
	public static byte[][] OpusTone(int frames)
	{
		IntPtr encoder = CreateOpusEncoder();
		byte[][] result = new byte[frames][];
		for (int f = 0; f < frames; f++)
		{
			float[] samples = new float[2880];
			for (int i = 0; i < samples.Length; i++) samples[i] = (float)(0.6 * Math.Sin(2 * Math.PI * 440 * (f * 2880 + i) / 44100));
			byte[] bytes = new byte[4000];
			int n = EncodeAudio(encoder, ref samples[0], ref bytes[0]);
			result[f] = new byte[n];
			Array.Copy(bytes, result[f], n);
		}
		return result;
	}
}
