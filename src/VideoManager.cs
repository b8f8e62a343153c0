/*
 * On the server device, captures webcam frames at an interval set by preference, packs them as
 * RGB, encodes them to JPEG with SkiaSharp and sends them through Net. On a client, it sizes a
 * texture from the dimension the server sent and loads each received JPEG into it for the preview.
 * Monitor.mode selects the role, and Initialize must run before InitializeVideo. Recording runs a
 * cycle in Update: capture and encode in one frame, send in a later one, then restart the frame
 * timer. Pause and continue are mirrored to the remote side through Net.
 */
using UnityEngine;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime;
using SkiaSharp;



public class VideoManager : MonoBehaviour
{
	
	
	public Vector3 dimension;
	public TextAsset jpegTemplate;
	
	private Monitor monitor;
	private State state;
	private Net net;
	private RecordingModes recordingMode;
	private PlaybackModes playbackMode;
	
	private WebCamTexture webCamTexture;
	private Texture2D videoPlaybackTexture;
	
	private VideoPreview videoPreview;
	
	private Color32[] videoData;
	
	/// <summary>
	/// Set once a frame has been encoded; Update sends only while this is true and the mode is
	/// sending.
	/// </summary>
	private bool encodingTaskCompleted;
	
	private byte[] pixelResult;

	private static int WEB_CAM_WIDTH = 320;
	private static int WEB_CAM_HEIGHT = 240;
	private static int WEB_CAM_MAX_WIDTH = 480;
	private static int FPS = 15;
	/// <summary>
	/// Seconds between captured frames, derived from the images preference in Initialize; static,
	/// so shared by all instances.
	/// </summary>
	private static float NEXT_FRAME_INTERVAL;
	
	/// <summary>
	/// Marks that there is no camera; a client given this dimension shows no playback.
	/// </summary>
	public static Vector3 VIDEO_DIMENSION_NO_CAMERA = new Vector3 (-1, -1, -1);
	
	
	private byte[] jpegBytes;
	private float frameTimer;
	
	private Container activateButtonBackground;
	
	private bool isIPhoneWebcamtextureInitialized;

	System.IntPtr unmanagedPointer;
	
	
	private void Awake ()
	{
		recordingMode = RecordingModes.stopped;
		playbackMode = PlaybackModes.Off;
		
		
	}
	
	public void Initialize (Monitor m, Net n, State s, VideoPreview vP, Container aB, Container aBBackgr)
	{
		monitor = m;
		state = s;
		net = n;
		videoPreview = vP;
		activateButtonBackground = aBBackgr;
		videoPreview.SetPosition ();
		
		int imagesPerSecond = state.GetPreferenceImagesPerSecond ();
		
		// Preference 0 gives 1.0 s between frames, 1 gives 0.5 s, 2 gives 0.25 s, and any value
		// outside 0..3 gives 1.0 s. Preference 3 gives -0.25 s, but InitializeRecording turns
		// recording off for it.
		switch (imagesPerSecond) {

		case 0:
			imagesPerSecond = 4;
			break;
			
		case 1:
			imagesPerSecond = 2;
			break;
			
		case 2:
			imagesPerSecond = 1;
			break;
			
		case 3:
			imagesPerSecond = -1;
			break;
			
			
		default:
			imagesPerSecond = 4;
			break;
			
		}
		NEXT_FRAME_INTERVAL = imagesPerSecond / 4.0f;
		
	}
	
	private void Update ()
	{
		//recording
		
		if (monitor.mode == Monitor.Modes.Server) {
			
			if (recordingMode == RecordingModes.recording && webCamTexture && webCamTexture.didUpdateThisFrame) {
				// Example: with an interval of 0.5 s and a send at 10.0 s, the next capture comes
				// on the first fresh camera frame after 10.5 s.
				if (Time.time > frameTimer + NEXT_FRAME_INTERVAL) {
					
					// On iPhone the first capture re-reads the camera size, reallocates the pixel
					// buffer and sends the new dimension to clients before encoding.
					if (Application.platform == RuntimePlatform.IPhonePlayer && !isIPhoneWebcamtextureInitialized) {
						
						DetermineDimension ();
						videoData = new Color32[webCamTexture.width * webCamTexture.height];
						
						isIPhoneWebcamtextureInitialized = true;
						net.SendVideoDimension	();
						
						
						videoPreview.ScaleDimension
								(webCamTexture.width, webCamTexture.height);
										
						Game.MyDebug ("WebCam dimension changed " + webCamTexture.width  + "/" + webCamTexture.height);
					}
					
					encodingTaskCompleted = false;
					pixelResult = null;
					
					// Encoding finishes synchronously, but with the mode now sending the recording
					// branch is skipped, so the send happens in the next Update through the else
					// branch.
					recordingMode = RecordingModes.sending;
					EncodeJPEGNative ();
					
				}
				
			} else	 if (encodingTaskCompleted && recordingMode == RecordingModes.sending) {
				
				// Without clients the encoded frame is dropped, yet the timer still restarts.
				if 	(Net.connectedClients > 0) {
					Game.MyDebug ("SendVideo data");
					net.SendVideo	(jpegBytes);
				}
				
				
				frameTimer = Time.time;
				recordingMode = RecordingModes.recording;
				
			}
			
			
			
			
			
		}
		
		
	}
	
	
	
	
	public void InitializeVideo ()
	{
		// A client stays at this value until SetDimension brings the server's size, so
		// InitializePlayback here only hides the preview symbols.
		dimension = VIDEO_DIMENSION_NO_CAMERA;
		if (monitor.mode == Monitor.Modes.Server) {
			InitializeRecording ();
		} else if (monitor.mode == Monitor.Modes.Client) {
			InitializePlayback ();
		}	
		
		monitor.HideTimestamp ();
	}
	
	public void StopVideo ()
	{
		if (monitor.mode == Monitor.Modes.Server) {
			if (webCamTexture) {
				webCamTexture.Stop ();
				webCamTexture = null;
				videoPreview.ResetPreviewTexture ();
				
			}
			recordingMode = RecordingModes.stopped;
			
			
			Game.MyDebug ( "Video STOPPED");
		}
	}
	
	public void PauseVideo ()
	{
		
		// Acts only while recording or sending; setting stopped afterwards is what lets
		// ContinueVideo resume the camera.
		if (monitor.mode == Monitor.Modes.Server && recordingMode != RecordingModes.off && recordingMode != RecordingModes.stopped) {
			if (webCamTexture) {
				webCamTexture.Pause ();
				
			}	
			EnableActiveButton	();
		
			net.SendPauseVideoToClients ();
			recordingMode = RecordingModes.stopped;
			
			Game.MyDebug ("Video PAUSED");
		}
	}
	
	public void ContinueVideo ()
	{
		if (activateButtonBackground.background.renderer.enabled) {
			DisableActiveButton	();
		}
		
		if (monitor.mode == Monitor.Modes.Server) {
			// The server resumes only a paused camera; a camera that is off or absent stays as it
			// is.
			if (recordingMode == RecordingModes.stopped && webCamTexture) {
				webCamTexture.Play ();
				recordingMode = RecordingModes.recording;
				net.SendContinueVideoToClients ();
			}
			Game.MyDebug ("Video CONTINUED on server");
		} else if (monitor.mode == Monitor.Modes.Client) {
			
			Game.MyDebug ("Video CONTINUED on client");
			
			if 	(Net.connectedClients > 0) {
				net.SendContinueVideoToServer ();
			}
			
		}
	}
	
	
	
	public void EnableActiveButton ()
	{
		// Unlike DisableActiveButton, this tolerates a missing background.
		if (activateButtonBackground.background) {
			
			activateButtonBackground.background.renderer.enabled = true;
			activateButtonBackground.background.collider.enabled = true;
		}
		
	}
	
	public void DisableActiveButton ()
	{
		activateButtonBackground.background.renderer.enabled = false;
		activateButtonBackground.background.collider.enabled = false;
	}
	
	public void SetMode (Monitor.Modes m)
	{
		if (m == Monitor.Modes.Server) {
			recordingMode = RecordingModes.recording;
		} else if (m == Monitor.Modes.Client) {
			playbackMode = PlaybackModes.Off;
		}
	}
	
	

	
	private void EncodeJPEGNative ()
	{	
		
		// videoData must hold width*height pixels of the current camera size, as allocated by
		// InitializeRecording or by the iPhone branch in Update.
		webCamTexture.GetPixels32 (videoData);
		Color32ToByteArray (webCamTexture.width, webCamTexture.height);
		jpegBytes = EncodeJPEG (pixelResult, (int)dimension.x, (int)dimension.y);
		encodingTaskCompleted = true;

	}
	
	
	/// <summary>
	/// RGB rows come bottom first, as the engine keeps pixels; the JPEG starts with the top row.
	/// </summary>
	private static byte[] EncodeJPEG (byte[] rgb, int w, int h)
	{
		byte[] rgba = new byte[w * h * 4];
		for (int y = 0; y < h; y++) {
			for (int x = 0; x < w; x++) {
				int s = (y * w + x) * 3;
				// Example: with h 240, source row 0 lands in destination row 239. Alpha is fixed
				// at 255 for the opaque bitmap, and 80 is the JPEG quality.
				int d = ((h - 1 - y) * w + x) * 4;
				rgba [d] = rgb [s];
				rgba [d + 1] = rgb [s + 1];
				rgba [d + 2] = rgb [s + 2];
				rgba [d + 3] = 255;
			}
		}
		using (SKBitmap bitmap = new SKBitmap (w, h, SKColorType.Rgba8888, SKAlphaType.Opaque)) {
			Marshal.Copy (rgba, 0, bitmap.GetPixels (), rgba.Length);
			using (SKData data = bitmap.Encode (SKEncodedImageFormat.Jpeg, 80)) {
				return data.ToArray ();
			}
		}
	}

	private void Color32ToByteArray (int w, int h)
	{	
		
		if (dimension.x > WEB_CAM_MAX_WIDTH) {
			Color32ToByteArrayReduced	(w, h);
		} else {
			Color32ToByteArrayNormal	(w, h);
		}
		encodingTaskCompleted = true;
		
		
		
	}
	
	private void Color32ToByteArrayReduced (int w, int h)
	{
		// Keeps every second pixel of every second row: a 1280x720 input gives 640x360 pixels, and
		// 921600 / 4 * 3 = 691200 bytes.
		pixelResult = new byte[videoData.Length / 4 * 3];
		
		
		int ctr = 0;
		int row = 0;
		for (int i = 0; i < h; i = i + 2) {
			row = i * w;
			for (int k = 0; k < w; k = k + 2) {
		
				pixelResult [ctr] = videoData [row + k].r;
				pixelResult [ctr + 1] = videoData [row + k].g;
				pixelResult [ctr + 2] = videoData [row + k].b;
				ctr += 3;
			}
		}
		
	
	}
	
	private void Color32ToByteArrayNormal (int w, int h)
	{
		// One RGB triple per pixel, in buffer order: 320x240 gives 230400 bytes.
		pixelResult = new byte[w * h * 3];
		
		int idx = 0;
		
		for (int i = 0; i < pixelResult.Length; i = i + 3) {
			pixelResult [i] = videoData [idx].r;
			pixelResult [i + 1] = videoData [idx].g;
			pixelResult [i + 2] = videoData [idx].b;
			idx++;
		}
	
	
		
	}
	
	
	private void InitializeRecording ()
	{
		
		// No camera chosen, or image preference 3, means no video: dimension stays at the
		// no-camera value set by InitializeVideo.
		if (state.GetPreferenceCameraDevice () == -1 || state.GetPreferenceImagesPerSecond () == 3) {
			recordingMode = RecordingModes.off;
			monitor.DisableVideoPreviewSymbols ();
			monitor.ShowSymbolNoCamera ();
			DisableActiveButton	();
		
		} else {
			
			monitor.EnableVideoPreviewSymbols ();
			
			// The requested 320x240 at 15 fps is a request; actual size is read back in
			// DetermineDimension.
			// An index past the camera list, as after a camera was removed, takes the first camera (null).
			int device = state.GetPreferenceCameraDevice ();
			webCamTexture = new WebCamTexture (device < WebCamTexture.devices.Length ? WebCamTexture.devices [device].name : null, WEB_CAM_WIDTH, WEB_CAM_HEIGHT, FPS);
			webCamTexture.Play ();
			
			DetermineDimension	();
			
			videoPreview.SetPreviewToWebcamTexture (webCamTexture, webCamTexture.width, webCamTexture.height);
				
			if (videoPreview.corner == VideoPreview.Corners.UpRight || videoPreview.corner == VideoPreview.Corners.DownLeft) {
				videoPreview.ResetScaleToBaseScale (true);
			}
			videoPreview.SetPosition ();
		
			
		
			//Initialize array for GetPixels32
			videoData = new Color32[webCamTexture.width * webCamTexture.height];
			
			// The first frame is captured one interval after recording starts.
			frameTimer = Time.time;

			// Released in OnDisable while the mode is still Server.
			unmanagedPointer = Marshal.AllocHGlobal (35000);
			
			isIPhoneWebcamtextureInitialized = false;
			
			Game.MyDebug ("WebCam recording STARTED " + webCamTexture.width + "/" + webCamTexture.height);
		}
	}
	
	
	
	private void ResetPlayback ()
	{
		// The texture of the old dimension goes; InitializePlayback makes the next one.
		Destroy (videoPlaybackTexture);
	}
	
	private void InitializePlayback ()
	{
		if (dimension == VIDEO_DIMENSION_NO_CAMERA) {
			monitor.DisableVideoPreviewSymbols ();
			DisableActiveButton ();
		} else {
			playbackMode = PlaybackModes.Play;
			monitor.EnableVideoPreviewSymbols ();
			
			// LoadImage later replaces this texture's contents with each decoded JPEG.
			videoPlaybackTexture = new Texture2D ((int)dimension.x, (int)dimension.y, TextureFormat.RGB24, false);
			
			videoPreview.SetPreviewToPlaybackTexture (videoPlaybackTexture, (int)dimension.x, (int)dimension.y);
			
			// Preference 0 mirrors the image horizontally: scale -1 with offset 1 maps u to 1 - u.
			if (state.GetPreferenceCameraMirrored () == 0) { 
				videoPreview.renderer.material.mainTextureScale = new Vector2 (-1, 1);
				videoPreview.renderer.material.mainTextureOffset = new Vector2 (1, 0);	
			} else {
				videoPreview.renderer.material.mainTextureScale = new Vector2 (1, 1);
				videoPreview.renderer.material.mainTextureOffset = new Vector2 (0, 0);	
			}
			
			if (videoPreview.corner == VideoPreview.Corners.UpRight || videoPreview.corner == VideoPreview.Corners.DownLeft) {
				videoPreview.ResetScaleToBaseScale (true);
			}
			videoPreview.SetPosition ();
			
			EnableActiveButton	();
		}
	}
	
	private void DetermineDimension	()
	{
		if (recordingMode == RecordingModes.off) {
			dimension = VIDEO_DIMENSION_NO_CAMERA;
		} else if (webCamTexture.width > WEB_CAM_MAX_WIDTH) {
			// Cameras wider than 480 are sent at half size: 640x480 gives 320x240.
			dimension = new Vector3 (webCamTexture.width / 2f, webCamTexture.height / 2f, 0);
			
		} else {
			dimension = new Vector3 (webCamTexture.width, webCamTexture.height, 0);
		}
	}
	
	
	public void SetDimension (Vector3 d)
	{
		
		
		dimension = d;
		// The old texture is destroyed only if one was playing; InitializePlayback then builds one
		// of the new size.
		if (playbackMode == PlaybackModes.Play)
			ResetPlayback ();
		
		InitializePlayback ();
	}
	
	public void SetVideoFrame (byte[] bytes)
	{
		// Frames that arrive before a dimension has set up playback are ignored.
		if (playbackMode == PlaybackModes.Play) {
			videoPlaybackTexture.LoadImage  (bytes);
		}
	}
	
	
	private void OnDisable ()
	{
		if (monitor.mode == Monitor.Modes.Server) {
			Marshal.FreeHGlobal	(unmanagedPointer);
			// A later start without a camera allocates nothing, so the freed block is not freed again.
			unmanagedPointer = System.IntPtr.Zero;
		}
	}
	
	private enum RecordingModes
	{
		stopped,
		recording,
		sending,
		receiving,
		off
	}
	
	private enum PlaybackModes
	{
		Play,
		Stop,
		Off
	}
}
