/*
 * Checks the baby unit's video: the frame size taken from a generated camera picture, the
 * no-camera symbol, dragging the preview to turn it, and keeping that turn in the prefs file. It
 * also checks that ClientTest turns a raw RGB buffer into its texture. The BabyUnit helper owns
 * the product, so no trial dialog opens. It sets the screen saver preference and enters server
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class VideoTests
{
	static Harness BabyUnit(Dictionary<string, string> settings, string prefs = null)
	{
		Harness h = new Harness(settings, prefs).ToMenu();
		h.Game.SwitchToProductAcquired(0);
		h.State.SetPreferenceScreenSaverTime(4);
		h.Tap("GUI_UV_SERVER_BUTTON");
		return h;
	}

	[Fact]
	public void FramesWiderThan480AreHalvedAndNoCameraShowsItsSymbol()
	{
		// A width of 640 is over 480, so 640x480 is halved to 320x240.
		Assert.Equal(new Vector3(320, 240, 0), BabyUnit(new Dictionary<string, string> { { "MONITOR_CAMERA_IMAGE", Media.Picture(640, 480) } }).Monitor.GetVideoDimension());
		// The stored camera is past the device list, as after one was removed.
		string staleCamera = System.IO.Path.GetTempFileName();
		System.IO.File.WriteAllText(staleCamera, "CameraDevice=1\n");
		// A stored camera index past the device list still yields the picture. At 320 wide it is
		// kept at 320x240.
		Assert.Equal(new Vector3(320, 240, 0), BabyUnit(new Dictionary<string, string> { { "MONITOR_CAMERA_IMAGE", Media.Picture(320, 240) } }, staleCamera).Monitor.GetVideoDimension());
		Harness none = BabyUnit(new Dictionary<string, string>());
		Assert.Equal(VideoManager.VIDEO_DIMENSION_NO_CAMERA, none.Monitor.GetVideoDimension());
		Assert.Contains("Symbol No Camera", Harness.Show());
	}

	[Fact]
	public void ADragPastTenDegreesTurnsThePreviewAQuarterAndTheCornerIsKept()
	{
		Dictionary<string, string> camera = new Dictionary<string, string> { { "MONITOR_CAMERA_IMAGE", Media.Picture(320, 240) } };
		Harness h = BabyUnit(camera);
		string[] preview = h.At("VideoPreviewAnchor/VideoPreview  ").Split(' ');
		// The touch starts 80 left of the preview's reported position and 50 off it vertically. It
		// then drags 60 and 150 to the right before lifting.
		float x = float.Parse(preview[0]) - 80, y = float.Parse(preview[1]) + 50;
		h.Run(0.1f, "down 0 " + x + " " + y).Run(0.1f, "move 0 " + (x + 60) + " " + y).Run(0.1f, "move 0 " + (x + 150) + " " + y).Run(2f, "up 0");
		Assert.Equal((int)VideoPreview.Corners.UpRight, h.State.GetPreferenceVideoPreviewRotation());
		Assert.Contains("turn -90", Harness.Show());

		// A new baby unit on the same prefs file shows the turn again, so the corner was stored.
		BabyUnit(camera, h.prefs);
		Assert.Contains("turn -90", Harness.Show());
	}

	[Fact]
	public void ClientTestTurnsARawFrameIntoItsTexture()
	{
		Harness h = new Harness().ToMenu();
		// The renderer is created first, and the test reads back the texture on its material after
		// SetVideoFrame.
		GameObject frame = new GameObject("VideoFrame");
		frame.AddComponent<MeshRenderer>();
		ClientTest client = new GameObject("ClientTest").AddComponent<ClientTest>();
		// The buffer is 176x144 RGB, with every pixel set to 10, 20, 30. The last pixel is
		// checked, so the whole buffer reached the texture.
		byte[] pixels = new byte[176 * 144 * 3];
		for (int i = 0; i < pixels.Length; i += 3) { pixels[i] = 10; pixels[i + 1] = 20; pixels[i + 2] = 30; }
		client.SetVideoFrame(pixels);
		Color32 c = ((Texture2D)frame.GetComponent<MeshRenderer>().material.mainTexture).GetPixels32()[176 * 144 - 1];
		Assert.Equal(new[] { 10, 20, 30 }, new[] { (int)c.r, c.g, c.b });
	}
}
