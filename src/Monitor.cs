/*
 * Runs one monitor screen in one of two roles: Server records audio and Client plays it back.
 * Awake finds the child lamps and managers, Initialize hands over the game, state and network
 * objects, and Restart builds a new GUI and leaves status at Stopped. The next Update then starts
 * video and audio, shows a network warning if needed and starts the trial timer. Later frames
 * handle the inactivity screen saver, trial expiry and a repeating warning beep. Dialogs share one
 * slot, dialogContainer, where -1 means free; ToMenu and ToPreferences stop everything through
 * StopMonitor.
 */
using UnityEngine;
using System;

public class Monitor : MonoBehaviour {
	
	/// <summary>
	/// Battery thresholds are fractions from 0 to 1 and both bounds are inclusive in
	/// GetBatteryState: 0.8 is green, 0.2 is red, and 0.5 falls between them as yellow.
	/// </summary>
	static float BATTERY_FULL = 0.8f;
	static float BATTERY_EMPTY = 0.2f;
	/// <summary>
	/// Period of the InvokeRepeating call to UpdateBatteryLamps that Restart schedules and
	/// StopMonitor cancels.
	/// </summary>
	static float BATTERY_CHECK_INTERVAL = 60f; // in seconds
	/// <summary>
	/// The screen-dim button's alpha rises linearly from 0 to 1 over this time, so 2.5 s after the
	/// saver starts it is 0.5.
	/// </summary>
	static float SCREEN_SAVER_BLEND_IN_TIME = 5f; // in seconds
	/// <summary>
	/// After the fade, the large and small ZZZ images swap at this period.
	/// </summary>
	static float SCREEN_SAVER_ZZZ_INTERVAL = 6f; // in seconds
	/// <summary>
	/// Local scales for the waiting circle: full size over the waiting dialog, shrinked size in the
	/// corner when another dialog holds the slot.
	/// </summary>
	static Vector3 WAITING_CIRCLE_SIZE_FULL = new Vector3(0.15f, 0.15f, 1f);
	static Vector3 WAITING_CIRCLE_SIZE_SHRINKED = new Vector3(0.07f, 0.07f, 1f);
	/// <summary>
	/// 600 s, ten minutes, of server use before the trial ends, counted only while product 0 has
	/// not been acquired.
	/// </summary>
	static float TRIAL_TIME = 600f; // in seconds
	static float WARNING_SOUND_LOOP_INTERVAL = 5f; // in seconds

	public GameObject guiPrefab;
	/// <summary>
	/// Awake sets None and SetMode changes it; Update starts recording for Server, playback for
	/// Client and no audio for None.
	/// </summary>
	public Monitor.Modes mode;
	/// <summary>
	/// Stopped tells the next Update to start video and audio; Running means that start has been
	/// done.
	/// </summary>
	enum Status {Stopped,Running};

	Game game;
	public State state;
	AudioManager audioManager;
	VideoManager videoManager;
	VideoPreview videoPreview;
	CCText videoTimestamp;
	CCText batteryPercentage;
	MyGUI gui;
	Net net;
	/// <summary>
	/// Holds the enum's first value, Stopped, until Update first runs.
	/// </summary>
	Monitor.Status status;
	/// <summary>
	/// Indices from the gui Add* calls; they are only valid for the GUI built by the latest
	/// Restart.
	/// </summary>
	int mainContainer;
	/// <summary>
	/// -1 means no dialog is open; ToWaiting, ToWarningDialog and ToTrial only build a dialog while
	/// it is -1.
	/// </summary>
	int dialogContainer;
	int activateContainer;
	int activateContainerBackground;
	int screenDimButton;
	int screenDimZZZ;
	int screenDimZZZSmall;
	LabelCC cameraHintLabel;
	Lamp lampConnection;
	Lamp lampBatteryRecording;
	Lamp lampBatterySelf;
	Mesh3D waitingCircle;
	Transform symbolFingerGesture;
	Transform symbolPinchGesture;
	Transform symbolNoCamera;
	/// <summary>
	/// Lets the client's low-battery dialog appear only once per Restart.
	/// </summary>
	public bool hasBatteryWarningBeenShown;
	bool isScreenDimZZZVisible;
	/// <summary>
	/// Time of the last ZZZ swap, or of the saver start before the first swap.
	/// </summary>
	float screenDimZZZLast;
	float screenSaverBlendInStart;
	/// <summary>
	/// Client-side time of the last audio packet; the client's screen saver also waits for audio
	/// silence.
	/// </summary>
	float lastAudioDataReceived;
	/// <summary>
	/// Start time of the trial on a server, or -1 when no trial is being counted.
	/// </summary>
	float trialTimer;
	float warningSoundLoopTimer;
	bool isWarningSoundLoopActive;
	bool isScreenSaverActive;

	public enum Modes {None,Client,Server};

	/// <summary>
	/// Child objects are found by their paths under this transform, so renaming one in the scene
	/// makes the matching GetComponent call fail. Setting lastAudioDataReceived to now keeps a
	/// client from treating the start as long silence.
	/// </summary>
	void Awake() {
		lampConnection = transform.Find("Lamp Connection").GetComponent<Lamp>();
		lampBatteryRecording = transform.Find("Lamp Battery Recording").GetComponent<Lamp>();
		lampBatterySelf = transform.Find("Lamp Battery Self").GetComponent<Lamp>();
		waitingCircle = transform.Find("Waiting Circle").GetComponent<Mesh3D>();
		audioManager = transform.Find("AudioManager").GetComponent<AudioManager>();
		videoManager = transform.Find("VideoManager").GetComponent<VideoManager>();
		videoPreview = transform.Find("VideoPreviewAnchor/VideoPreview").GetComponent<VideoPreview>();
		videoTimestamp = transform.Find("VideoPreviewAnchor/Timestamp").GetComponent<CCText>();
		batteryPercentage = transform.Find("Battery Percentage/Text").GetComponent<CCText>();
		symbolFingerGesture = transform.Find("Symbol Finger Gesture");
		symbolPinchGesture = transform.Find("Symbol Pinch Gesture");
		symbolNoCamera = transform.Find("Symbol No Camera");
		mode = Modes.None;
		dialogContainer = -1;
		lastAudioDataReceived = Time.time;
		waitingCircle.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Must run before Restart, which reads state and game.gameInput.
	/// </summary>
	public void Initialize(Game g, Net n) {
		game = g;
		state = game.state;
		net = n;
	}

	/// <summary>
	/// Four independent steps each frame: one-time start, screen-saver trigger, screen-saver
	/// animation, trial expiry, then the beep loop.
	/// </summary>
	void Update() {
		// Runs on the first frame after Restart; status becomes Running so this happens once.
		if (status == Status.Stopped) {
			videoManager.InitializeVideo();
			if (mode == Monitor.Modes.Server) { // running a server
				audioManager.StartAudio(AudioManager.Modes.Recording);
			} else if (mode == Monitor.Modes.Client) { // running a client
				audioManager.StartAudio(AudioManager.Modes.Playback);
			}
			status = Status.Running;
			// Without a LAN connection, any open dialog is closed so the network warning gets the
			// slot.
			if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
				CloseDialog();
				ToWarningDialog(state.GetDialog(49));
			}
			// If the network warning took the slot, ToTrial shows nothing, but the trial timer
			// still starts.
			if ((mode == Modes.Server) && !game.state.jniBridge.isProduct0Acquired) {
				trialTimer = Time.time;
				ToTrial(state.GetDialog(39));
			} else {
				trialTimer = -1;
			}
		} else if (!this.isScreenSaverActive && (status == Status.Running) && (this.dialogContainer == -1) && (Time.time > (game.gameInput.lastTouchTime + this.GetPreferenceScreenSaverTimeInSeconds()))) {
			// A server dims on inactivity alone; a client must also have had no audio for the same
			// period, and mode None never dims.
			if ((mode == Modes.Server) || ((mode == Modes.Client) && (Time.time > lastAudioDataReceived + GetPreferenceScreenSaverTimeInSeconds()))) {
				this.ShowScreenSaver();
			}
		}

		if (this.isScreenSaverActive) {
			if (Time.time < this.screenSaverBlendInStart + SCREEN_SAVER_BLEND_IN_TIME) {
				// Example: started at t=10, at t=12 alpha is 2/5 = 0.4.
				this.gui.buttons[this.screenDimButton].SetAlpha((Time.time - this.screenSaverBlendInStart) / SCREEN_SAVER_BLEND_IN_TIME);
			} else if (!this.isScreenDimZZZVisible && (Time.time > (this.screenDimZZZLast + SCREEN_SAVER_ZZZ_INTERVAL))) {
				this.gui.images[this.screenDimZZZ].Show();
				this.gui.images[this.screenDimZZZSmall].Hide();
				this.isScreenDimZZZVisible = true;
				this.screenDimZZZLast = Time.time;
			} else if (this.isScreenDimZZZVisible && (Time.time > (this.screenDimZZZLast + SCREEN_SAVER_ZZZ_INTERVAL))) {
				this.gui.images[this.screenDimZZZ].Hide();
				this.gui.images[this.screenDimZZZSmall].Show();
				this.isScreenDimZZZVisible = false;
				this.screenDimZZZLast = Time.time;
			}
		}

		// After 600 s the purchase is checked again: if product 0 was bought, counting stops;
		// otherwise the game flags the trial dialog, clients are told, and the monitor leaves for
		// the menu.
		if ((mode == Modes.Server) && (trialTimer != -1) && (Time.time > (trialTimer + TRIAL_TIME))) {
			if (!game.state.jniBridge.isProduct0Acquired) {
				game.showTrialDialog = true;
				net.SendTrialTimerEnded();
				ToMenu();
			} else {
				trialTimer = -1;
			}
		}

		// Beeps every 5 s until CloseDialog clears the flag.
		if (this.isWarningSoundLoopActive && (Time.time > (this.warningSoundLoopTimer + WARNING_SOUND_LOOP_INTERVAL))) {
			this.state.PlaySound(State.Sound.Beep);
			this.warningSoundLoopTimer = Time.time;
		}
	}

	public void Restart() {
		// Each call builds a fresh GUI from the prefab, so every stored index refers to this new
		// GUI.
		gui = (Instantiate(this.guiPrefab) as GameObject).GetComponent<MyGUI>();
		gui.Initialize(state.GetLanguage(), new PlaySoundDelegate(state.PlaySound), game.gameInput);
		gui.CenterOnScreen(gui.transform);
		gui.ResizeToScreenSize(gui.transform);
		mainContainer = gui.AddContainer();
		Vector3 guiContainerDim = gui.containers[mainContainer].GetSize();
		
		// Depth orders the layers: the background at z 1, the activate container at -7, its button
		// at -12, the dim button at -18 and the ZZZ images at -19.
		int background = gui.AddImage(mainContainer, guiContainerDim, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, Game.GUI_FULL, 6);
		Vector3 tmp = gui.images[background].transform.position;
		gui.images[background].transform.position = new Vector3(tmp.x, tmp.y, 1);
		
		TouchDelegate onHelpPress = new TouchDelegate(this.ToHelp);
		// Help sits in the bottom-right corner and home in the bottom-left; home leaves through
		// ToMenu.
		gui.AddButton(mainContainer, new Vector3(0.12f, 0.12f, 1.0f), onHelpPress, MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HELP_BUTTON, 1);
		
		TouchDelegate onHomePress = new TouchDelegate(this.ToMenu);
		gui.AddButton(mainContainer, new Vector3(0.12f, 0.12f, 1.0f), onHomePress, MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HOME_BUTTON, 1);

		gui.AddLabel(" ", mainContainer, new Vector3(0.15f, 0.15f, 1.0f), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Top, 0.015f, 0.0125f, 0.25f, 9, MyGUI.GUIBackground.Quad, Game.GUI_FULL, 3);
		
		TouchDelegate onActivatePress = new TouchDelegate(this.ActivateTransmission);
		// The activate container copies the video preview's world scale and x/y position, so it
		// covers the preview exactly.
		this.activateContainer = gui.AddContainer(mainContainer, new Vector3(videoPreview.transform.lossyScale.x, videoPreview.transform.lossyScale.y, guiContainerDim.z), new Vector3(videoPreview.transform.position.x, videoPreview.transform.position.y, -7f), true);
		// Its square button is 0.7 of the container height on each side; for a height of 0.5 that
		// gives 0.35. A touch calls ActivateTransmission.
		this.activateContainerBackground = gui.AddContainer(this.activateContainer, new Vector3(gui.containers[activateContainer].GetSize().y * 0.7f, gui.containers[activateContainer].GetSize().y * 0.7f, guiContainerDim.z), new Vector3(videoPreview.transform.position.x, videoPreview.transform.position.y, -12f), onActivatePress, MyGUI.GUIBackground.QuadWithCollider, 2, Game.GUI_UV_ACTIVITY_ZZZSLEEP, true);
		int activateLabelIdx = gui.AddLabel(" ", activateContainer, new Vector3(0.1f, 0.1f, 1f), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, 0, 0.2f, 9, MyGUI.GUIBackground.Quad, Game.GUI_UV_BLANK, 0);
		// The hint label's text is set later by SetVideoDimension and the
		// Enable/DisableVideoPreviewSymbols pair.
		cameraHintLabel = gui.labelsCC[activateLabelIdx];
		
		TouchDelegate onActivateScreenSaverButtonPress = new TouchDelegate(this.ScreenSaverTouched);
		// A full-size button that becomes the dimming layer; touching it ends the saver.
		this.screenDimButton = gui.AddButton(mainContainer, guiContainerDim, onActivateScreenSaverButtonPress, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, Game.GUI_UV_BLACK, 7, false);
		Vector3 pos = gui.buttons[screenDimButton].transform.position;
		gui.buttons[screenDimButton].transform.position = new Vector3(pos.x, pos.y, -18f);
		this.screenDimZZZ = gui.AddImage(mainContainer, new Vector3(0.25f, 0.25f, 1.0f), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, Game.GUI_FULL, 5);
		this.screenDimZZZSmall = gui.AddImage(mainContainer, new Vector3(0.1f, 0.1f, 1.0f), MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Top, 0.025f, Game.GUI_FULL, 5);
		// The large ZZZ takes the dim button's centre x/y, not its own computed position.
		gui.images[screenDimZZZ].transform.position = new Vector3(pos.x, pos.y, -19f);
		Vector3 pos2 = gui.images[screenDimZZZSmall].transform.position;
		gui.images[screenDimZZZSmall].transform.position = new Vector3(pos2.x, pos2.y, -19f);
		// Needs the three screen-saver indices above, so it must come after they are created.
		this.HideScreenSaver();
	
		// Zero delay makes the first battery check happen right away and then once a minute.
		InvokeRepeating("UpdateBatteryLamps", 0f, BATTERY_CHECK_INTERVAL);
		
		status = Status.Stopped;
		videoPreview.Initialize(this, game);		
		audioManager.Initialize(this, net, game.state);
		// The video manager gets both activate containers so it can show or hide the resume
		// control.
		videoManager.Initialize(this, net, game.state, videoPreview, this.gui.containers[activateContainer], this.gui.containers[activateContainerBackground]);
		hasBatteryWarningBeenShown = false;
		isWarningSoundLoopActive = false;
	}

	/// <summary>
	/// Uses the main container's layout to place the talk-to-baby control and its lamps at the
	/// bottom centre, with the lamps offset by ±0.12, half of the 0.24 width. It then restores the
	/// original parents and puts the lamps under the control so they move with it.
	/// </summary>
	public void PositionTalkToBaby(TalkToBaby ttb) {
		Transform parent = ttb.transform.parent;
		gui.containers[mainContainer].AddElement(ttb.transform, new Vector3(0.24f, 0.12f, 1.0f), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Bottom, 0.025f);
		gui.containers[mainContainer].AddElement(ttb.lampLeft.transform, new Vector3(0.24f, 0.12f, 1.0f), MyGUI.GUIAlignment.Center, -0.12f, MyGUI.GUIAlignment.Bottom, 0.025f);
		gui.containers[mainContainer].AddElement(ttb.lampRight.transform, new Vector3(0.24f, 0.12f, 1.0f), MyGUI.GUIAlignment.Center, 0.12f, MyGUI.GUIAlignment.Bottom, 0.025f);
		ttb.transform.parent = parent;
		ttb.lampLeft.transform.parent = ttb.transform;
		ttb.lampRight.transform.parent = ttb.transform;
	}

	public bool isVideoPreviewNotSelected() {
		if (videoPreview.mode == VideoPreview.VideoPreviewModes.Off) {
			return true;
		}
		// Any mode other than Off returns false.
		return false;
	}

	public void ResetAudioActivityTimer() {
		audioManager.ResetAudioActivityTimer();
	}

	/// <summary>
	/// On a client, green closes whatever dialog is open and yellow shows the waiting dialog with
	/// the spinning circle. On a server the circle is always hidden, and in mode None only the lamp
	/// changes.
	/// </summary>
	public void SetConnectionLamp(Lamp.State s) {
		lampConnection.SetState(s);
		if ((s == Lamp.State.Green) && (mode == Modes.Client)) {
			waitingCircle.gameObject.SetActive(false);
			CloseDialog();
		} else if ((s == Lamp.State.Yellow) && (mode == Modes.Client)) {
			waitingCircle.gameObject.SetActive(true);
			ToWaiting();
		} else if (mode == Modes.Server) {
			waitingCircle.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Only a client reacts. The close comes first so the trial message gets the slot, and the beep
	/// loop is armed afterwards because CloseDialog switches it off.
	/// </summary>
	public void ReceiveTrialTimerEnded() {
		if (mode == Modes.Client) {
			this.CloseDialog();
			ToTrial(state.GetDialog(41));
			this.ActivateWarningSoundLoop();
		}
	}
	
	public void SetMode(Monitor.Modes m) {
		mode = m;
		audioManager.SetMode();
		videoManager.SetMode(m);
	}

	public void PauseVideo() {
		videoManager.PauseVideo();
	}
	
	public void ContinueVideo() {
		videoManager.ContinueVideo();
	}

	public void ToHelp() {
		// The dialog container sits 10 units in front of the main container in z and does not
		// check whether the slot is already taken.
		dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10), true);
		
		TouchDelegate onDialogClicked = new TouchDelegate(this.CloseDialog);
		int backgroundIdx = gui.AddDim(dialogContainer, onDialogClicked);
		// The dim background closes the dialog on touch, and the game input z level moves to it.
		gui.SetGameInputZLevel(gui.dims[backgroundIdx].transform.position.z);
		
		// GUI units per screen pixel, so the separator lines are 2 px tall; a GUI height of 2 on a
		// 1000 px screen gives lines of 0.004.
		float grayLine = gui.GetSize().y / Screen.height;

		int helpContainer = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f, gui.GetSize().y * 0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.45f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
		// Rows: a header with dialog text 0, four icon rows with texts 1 to 4 (microphone,
		// battery, connection, volume), and an empty footer.
		gui.AddLabel(state.GetDialog(0), helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
		gui.AddImageLabel(state.GetDialog(1), helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_MICROPHONE, 0.1f, 9);
		gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
		gui.AddImageLabel(state.GetDialog(2), helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_BATTERY, 0.1f, 9);
		gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
		gui.AddImageLabel(state.GetDialog(3), helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_CONNECTION, 0.1f, 9);
		gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
		gui.AddImageLabel(state.GetDialog(4), helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.075f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_VOLUME, 0.1f, 9);
		gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
		gui.AddLabel(" ", helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
	}
	
	public void ToWaiting() { // while connecting / reconnecting
		// If another dialog holds the slot, the waiting message is skipped and only the circle
		// moves to its small corner spot.
		if (dialogContainer == -1) {
			dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10), true);
			
			TouchDelegate onDialogClicked = new TouchDelegate(this.CloseDialog);
			int backgroundIdx = gui.AddDim(dialogContainer, onDialogClicked);
			gui.SetGameInputZLevel(gui.dims[backgroundIdx].transform.position.z);
			
			float grayLine = gui.GetSize().y / Screen.height;
			
			int helpContainer = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.85f, gui.GetSize().y * 0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
			gui.AddLabel(state.GetDialog(33), helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.85f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddImageLabel(state.GetDialog(34), helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f, 9);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.85f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddLabel(" ", helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
			
			// Places the circle over the new dialog container at full size.
			EnlargeWaitingCircle();
		} else {
			ShrinkWaitingCircle();
		}
	}
	
	public void ToWarningDialog(string message) {
		// If a dialog is already open, the message is dropped.
		if (dialogContainer == -1) {
			dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10), true);
			
			TouchDelegate onDialogClicked = new TouchDelegate(this.CloseDialog);
			int backgroundIdx = gui.AddDim(dialogContainer, onDialogClicked);
			gui.SetGameInputZLevel(gui.dims[backgroundIdx].transform.position.z);
	
			float grayLine = gui.GetSize().y / Screen.height;
	
			int helpContainer = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f, gui.GetSize().y * 0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
			gui.AddLabel(state.GetDialog(32), helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddImageLabel(message, helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f, 9);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddLabel(" ", helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		}
	}
	
	public void ToTrial(string message) {
		// Like the warning dialog, with header text 38 and an upgrade button under the message
		// that calls ToUpgrade.
		if (dialogContainer == -1) {
			dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10), true);
			
			TouchDelegate onDialogClicked = new TouchDelegate(this.CloseDialog);
			int backgroundIdx = gui.AddDim(dialogContainer, onDialogClicked);
			gui.SetGameInputZLevel(gui.dims[backgroundIdx].transform.position.z);
			
			float grayLine = gui.GetSize().y / Screen.height;
			
			int helpContainer = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f, gui.GetSize().y * 0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
			gui.AddLabel(state.GetDialog(38), helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddImageLabel(message, helpContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f, 9);
			TouchDelegate onUpgradeButtonPress = new TouchDelegate(this.ToUpgrade);
			gui.AddButton(helpContainer, new Vector3(0.15f, 0.15f, 1.0f), onUpgradeButtonPress, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, -0.15f, Game.GUI_UV_UPGRADE_BUTTON, 0);
			gui.AddImage(helpContainer, new Vector3(gui.GetSize().x * 0.95f, grayLine * 2f, 1f), Game.GUI_UV_GREY_LINE, 7);
			gui.AddLabel(" ", helpContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		}
	}
	
	public void CloseDialog() { // this should remove any dialog
		// Destroying the container removes all its child elements; the input z level and focus are
		// reset, and the slot is freed.
		if (dialogContainer != -1) {
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			gui.DeleteGUIInFocus();
			dialogContainer = -1;
			// A client that is still reconnecting keeps the circle, now small, because the waiting
			// dialog is gone.
			if ((lampConnection.GetState() == Lamp.State.Yellow) && (mode == Monitor.Modes.Client)) {
				ShrinkWaitingCircle();
			}
		}
		// Runs even when no dialog was open, so any call stops the beep loop.
		this.isWarningSoundLoopActive = false;
	}

	void ShrinkWaitingCircle() {
		// New borders, then SetPosition, place the circle in a corner; the z shift of +2 is
		// relative to wherever SetPosition left it.
		waitingCircle.borderTop = 0.06f;
		waitingCircle.borderLeft = 0.15f;
		waitingCircle.SetPosition();
		waitingCircle.transform.localScale = WAITING_CIRCLE_SIZE_SHRINKED;
		waitingCircle.transform.position += new Vector3(0, 0, 2f);
	}
	
	void EnlargeWaitingCircle() {
		// Needs an open dialog, because it places the circle 4 units in z from dialogContainer.
		waitingCircle.transform.position = gui.containers[dialogContainer].transform.position + new Vector3(0,0,-4f);
		waitingCircle.transform.localScale = WAITING_CIRCLE_SIZE_FULL;
	}
	
	public void AddVideoDimBackground(TouchDelegate onTouch) {
		// Takes the dialog slot without checking it, 5 units in front of the main container; the
		// caller's handler runs on touch, and CloseDialog can remove it like any dialog.
		dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 5), true);
		int backgroundIdx = gui.AddDim(dialogContainer, onTouch);
		gui.SetGameInputZLevel(gui.dims[backgroundIdx].transform.position.z);
	}
	
	/// <summary>
	/// Called by the activate button and by ReceiveContinueVideoOnServer.
	/// </summary>
	public void ActivateTransmission() {
		videoManager.ContinueVideo();
		audioManager.ContinueRecording();
	}
	
	public void ToUpgrade() {
		// Product 0 is the same purchase that Update and the trial check read through
		// isProduct0Acquired.
		game.BuyProduct(0);
	}
	
	public void ToPreferences() {
		StopMonitor();
		game.SetGameMode(Game.Mode.Preferences);
	}
	
	public void ToMenu() {
		StopMonitor();
		game.SetGameMode(Game.Mode.Menu);
	}
	
	void StopMonitor() {
		// Destroying the GUI makes every stored index invalid until the next Restart.
		Destroy(gui.gameObject);
		// A dialog open at this point goes with the GUI.
		dialogContainer = -1;
		CancelInvoke("UpdateBatteryLamps");
		videoManager.StopVideo();
		audioManager.StopAudio();
		// Client stops the network client; Server and None both stop the server.
		if (mode == Monitor.Modes.Client) {
			net.StopClient();
		} else {
			net.StopServer();
		}
		status = Status.Stopped;
	}

	public void AddOpusBytesToAudioBuffer(byte[] opusBytes, string ipAddress) {
		// Refreshing the time delays the client's screen saver, and any incoming audio ends a
		// running saver.
		lastAudioDataReceived = Time.time;
		audioManager.OpusDecode(opusBytes, ipAddress);
		if (isScreenSaverActive) {
			HideScreenSaver();
		}
	}
	
	public void SetVideoFrame(byte[] pixels) {
		// Each received frame also refreshes the clock, which shows only in Off preview mode.
		videoManager.SetVideoFrame(pixels);
		UpdateTimestamp();
	}

	public void ReceiveStartServerTalkToBaby (string ipAddress) {
		audioManager.StartServerTalkToBaby(ipAddress);
	}
	
	public void ReceiveStopServerTalkToBaby (string ipAddress) {
		audioManager.StopServerTalkToBaby(ipAddress);
	}

	public void CheckForOpenTalkToBabyConnection (string ipAddress) {
		audioManager.CheckForOpenTalkToBabyConnection(ipAddress);
	}

	/// <summary>
	/// Passes the sensitivity position on to the audio manager unchanged.
	/// </summary>
	public void ReceiveSensitivityKnobPos (int pos) {
		audioManager.ReceiveSensitivityKnobPos(pos);
	}

	public void ShowSymbolNoCamera() {
		this.symbolNoCamera.gameObject.SetActive(true);
	}

	public Vector3 GetVideoDimension() {
		return videoManager.dimension;
	}

	public void SetVideoDimension(Vector3 dimension) {
		videoManager.SetDimension(dimension);
		// Only the exact no-camera dimension shows the no-camera symbol and hint 57.
		if (dimension == VideoManager.VIDEO_DIMENSION_NO_CAMERA) {
			ShowSymbolNoCamera();
			cameraHintLabel.SetText(state.GetDialog(57));
		}
	}

	/// <summary>
	/// This runs on the client. A newer server aborts this older client, while an older one only
	/// gives a warning. CompareClientVersion mirrors it on the server, so the older side always
	/// aborts and the newer side warns.
	/// </summary>
	public void CompareServerVersion (int versionOfServer) {
		if (versionOfServer > Game.VERSION) {
			game.AbortDueToVersion();
		} else if (versionOfServer < Game.VERSION) {
			game.WarningDueToVersion();
		}
	}
	
	/// <summary>
	/// Runs on the server: a newer client makes this server abort and an older client only causes a
	/// warning. Equal versions do nothing.
	/// </summary>
	public void CompareClientVersion (int versionOfClient) {
		if (versionOfClient > Game.VERSION) {
			game.AbortDueToVersion();
		} else if (versionOfClient < Game.VERSION) {
			game.WarningDueToVersion();
		}
	}
	
	public void ReceiveContinueVideoOnClients() {
		videoManager.DisableActiveButton();
	}

	public void ReceiveContinueVideoOnServer() {
		this.ActivateTransmission();
	}
	
	public void ReceivePauseVideoOnClients() {
		videoManager.EnableActiveButton();
	}

	public void UpdateBatteryLamps() {
		// The self lamp always shows this device's battery. A server also sends its level to
		// clients and uses the same value for its own recording lamp; for example, 0.15 gives red
		// on both lamps.
		float batteryLevel = game.state.jniBridge.GetBatteryLevel();
		Lamp.State lampState = this.GetBatteryState(batteryLevel);
		lampBatterySelf.SetState(lampState);
		if (mode == Monitor.Modes.Server) {
			net.SendBatteryRecordingLevel(batteryLevel);
			this.SetBatteryRecordingLamp(batteryLevel);
		}
	}

	Lamp.State GetBatteryState(float level) {
		// Checked in order, so a level of 0.8 or more is green before the red test.
		if (level >= BATTERY_FULL) {
			return Lamp.State.Green;
		} else if (level <= BATTERY_EMPTY) {
			return Lamp.State.Red;
		} else {
			return Lamp.State.Yellow;
		}
	}
	
	/// <summary>
	/// Used for the level a server reports: sets the lamp from the level and shows it as a
	/// percentage.
	/// </summary>
	public void SetBatteryRecordingLamp(float level) {
		Lamp.State lampState = this.GetBatteryState(level);
		this.SetBatteryRecordingLamp(lampState);
		this.SetBatteryPercentage(level);
	}

	public void SetBatteryRecordingLamp(Lamp.State s) {
		lampBatteryRecording.SetState(s);
		// If a dialog is open when the level turns red, the flag stays false and the warning
		// appears on a later red report when the slot is free.
		if (mode == Modes.Client && s == Lamp.State.Red && !this.hasBatteryWarningBeenShown && dialogContainer == -1) {
			this.ToWarningDialog(state.GetDialog(35));
			state.PlaySound(State.Sound.Relax);
			this.hasBatteryWarningBeenShown = true;
		}
	}

	void SetBatteryPercentage(float level) {
		// Example: 0.456 rounds to 46, followed by the suffix from dialog text 51.
		int percentage = Mathf.RoundToInt(level*100f);
		this.batteryPercentage.Text = percentage + state.GetDialog(51);
	}
	
	public void ActivateWarningSoundLoop() {
		// The timer starts now, so the first beep comes 5 s later.
		this.warningSoundLoopTimer = Time.time;
		this.isWarningSoundLoopActive = true;
	}
	
	public void EnableVideoPreviewSymbols() {
		symbolFingerGesture.gameObject.SetActive(true);
		symbolPinchGesture.gameObject.SetActive(true);
		symbolNoCamera.gameObject.SetActive(false);
		// Shows gesture hints and the preview, hides the no-camera symbol and blanks the hint
		// text.
		videoPreview.renderer.enabled = true;
		cameraHintLabel.SetText(" ");
	}
	
	public void DisableVideoPreviewSymbols() {
		symbolNoCamera.gameObject.SetActive(false);
		symbolFingerGesture.gameObject.SetActive(false);
		symbolPinchGesture.gameObject.SetActive(false);
		videoPreview.renderer.enabled = false;
		// With the preview off, a client gets hint 58 and any other mode gets 56.
		if (mode == Modes.Client) {
			cameraHintLabel.SetText(state.GetDialog(58));
		} else {
			cameraHintLabel.SetText(state.GetDialog(56));
		}
	}

	public void PositionTimestamp(Vector2 upperLeftCornerOfVideoPreview) {
		// The Vector2 converts to a position with z 0.
		videoTimestamp.transform.position = upperLeftCornerOfVideoPreview;
	}
	
	public void UpdateTimestamp() {
		// The clock only shows while the preview is not selected (Off mode).
		if (videoPreview.mode == VideoPreview.VideoPreviewModes.Off) {
			System.DateTime time = System.DateTime.Now;
			videoTimestamp.Text = time.ToString("HH:mm:ss");
		}
	}

	public void HideTimestamp() {
		// A later UpdateTimestamp in Off mode writes the clock again.
		videoTimestamp.Text = string.Empty;
	}

	void ShowScreenSaver() {
		// Starting at alpha 0 lets Update fade the layer in; resetting the ZZZ time delays the
		// first swap by a full interval.
		this.isScreenSaverActive = true;
		this.screenSaverBlendInStart = Time.time;
		this.gui.buttons[screenDimButton].Show();
		this.gui.buttons[screenDimButton].SetAlpha(0);
		this.screenDimZZZLast = Time.time;
	}
	
	void HideScreenSaver() {
		this.isScreenSaverActive = false;
		this.gui.buttons[screenDimButton].Hide();
		this.gui.images[screenDimZZZ].Hide();
		this.gui.images[screenDimZZZSmall].Hide();
		// Resetting the toggle makes the next saver start with the large ZZZ.
		this.isScreenDimZZZVisible = false;
	}
	
	void ScreenSaverTouched() {
		this.HideScreenSaver();
	}

	float GetPreferenceScreenSaverTimeInSeconds() {
		// Maps preference indices 0 to 4 to 5, 15, 30, 60 and 1000000 s; 1000000 s is about 11.6
		// days, so in practice the saver never starts. Any other index falls back to 30 s.
		switch (state.GetPreferenceScreenSaverTime()) {
		case 0:
		return 5;
		case 1:
		return 15;
		case 2:
		return 30;
		case 3:
		return 60;
		case 4:
		return 1000000;
		default:
		return 30;
		}
	}
}
