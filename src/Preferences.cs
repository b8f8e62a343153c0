/*
 * Builds the preferences screen and writes the user's choices into the game state. Initialize
 * stores the game and its state and fills the localized option lists, and Awake collects the
 * camera and microphone names. Restart then creates the GUI from the prefab and lays out a header,
 * a bottom bar with home and help buttons, and a scrollable list of labeled dropdowns and port
 * fields. Each dropdown has a select callback that stores the chosen index, and an open callback
 * that fills its popup and returns the current index. Initialize must run before Restart, because
 * Restart reads state, game and the option arrays.
 */
using UnityEngine;

public class Preferences : MonoBehaviour {

	//prefabs
	public GameObject guiPrefab;
	
	//local
	private Game game;

	/// <summary>
	/// Shared game state that every label, default value and stored preference goes through.
	/// </summary>
	private State state;
	/// <summary>
	/// The GUI instance built by Restart and destroyed by ToMenu; every other method draws into it.
	/// </summary>
	private MyGUI gui;
	
	/// <summary>
	/// Index of the root container in gui.containers; the header, bottom bar, scroll area and
	/// dialogs are all nested in it.
	/// </summary>
	private int container;
	/// <summary>
	/// Index of the open help or warning dialog; CloseDialog sets it to -1, so a second close does
	/// nothing.
	/// </summary>
	private int dialogContainer;
	/// <summary>
	/// Index into gui.textInputs, kept so a rejected server port can be written back into its
	/// field.
	/// </summary>
	private int textInputServerPort;
	/// <summary>
	/// Index into gui.textInputs, kept so a rejected broadcast port can be written back into its
	/// field.
	/// </summary>
	private int textInputBroadcastPort;
	
	/// <summary>
	/// World units per screen pixel, from GUI height divided by Screen.height; for example, a
	/// height of 2.0 on a 1000-pixel screen gives 0.002, so the onePixel*2 separators are two
	/// pixels tall.
	/// </summary>
	private float onePixel;
	
	/// <summary>
	/// Option label arrays; an option's position in its array is the index passed to the select
	/// callbacks and stored in state.
	/// </summary>
	private string[] microphoneDevices;
	private string[] cameraDevices;
	private string[] imagesPerSecond;
	private string[] transmitTimes;
	private string[] screenSaverTimes;
	private string[] startStopSound;
	private string[] cameraMirrored;
	
	//wake up call
	void Awake () {
		// The order of WebCamTexture.devices sets the index stored as the camera preference.
		WebCamDevice[] cams = WebCamTexture.devices;
		cameraDevices = new string[cams.Length];
		for(int i = 0; i < cams.Length; i++){ cameraDevices[i] = cams[i].name; }
		// The microphone names are copied in Microphone.devices order, and the stored microphone
		// preference is an index into that order.
		microphoneDevices = new string[Microphone.devices.Length];
		for(int i = 0; i < Microphone.devices.Length; i++){ microphoneDevices[i] = Microphone.devices[i]; }
	}
	
	//initialize the preference menu
	public void Restart(){
	
		//create gui
		gui = (Instantiate(guiPrefab) as GameObject).GetComponent<MyGUI>();
		// Sets up the fresh GUI with the current language, the sound setting and the game input.
		gui.Initialize(state.GetLanguage(), state.PlaySound, game.gameInput);
		gui.CenterOnScreen(gui.transform);
		gui.ResizeToScreenSize(gui.transform);
		// Root container for the whole screen; all sizes below come from it.
		container = gui.AddContainer();
		// Measured once per Restart, so the separators drawn later match the current screen
		// height.
		onePixel = gui.GetSize().y/Screen.height;
		
		//get all container values
		Vector3 containerSize = gui.containers[container].GetSize();
		Vector3 containerCenter = gui.containers[container].GetCenter();
		
		//container preference header
		int containerHeader = gui.AddContainer(container, containerSize, new Vector3(containerCenter.x, containerCenter.y + containerSize.y/2.0f, -5.5f), false);
		
		//background
		int bg = gui.AddImage(container, containerSize, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, Game.GUI_FULL, 6);
		// Pushes the background to z 1.0, behind the header at -5.5 and the bottom bar at -6.5.
		gui.images[bg].transform.position = new Vector3(gui.images[bg].transform.position.x, gui.images[bg].transform.position.y, 1.0f);
		// Header title text comes from dialog 16.
		gui.AddLabel(state.GetDialog(16), containerHeader, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_HEADLINE);
		
		//bottom menu container
		int containerBottom = gui.AddContainer(container, new Vector3(containerSize.x, 0.2f, containerSize.z), new Vector3 (containerCenter.x, containerCenter.y - containerSize.y/2.0f + 0.1f, -6.5f), null, MyGUI.GUIBackground.Quad, 7, Game.GUI_UV_BOTTOMLINE, true);
		
		//buttons
		TouchDelegate backDelegate = new TouchDelegate(ToMenu);
		// Home button, bottom left; ToMenu tears down the GUI.
		gui.AddButton(containerBottom, new Vector3(0.12f, 0.12f, 1), backDelegate, MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HOME_BUTTON, 1, true);
		TouchDelegate helpDelegate = new TouchDelegate(ToHelp);
		// Help button, bottom right; ToHelp opens a dialog over the screen.
		gui.AddButton(containerBottom, new Vector3(0.12f, 0.12f, 1), helpDelegate, MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HELP_BUTTON, 1, true);
		
		//container preferences
		int containerPreferences = gui.AddContainerScrollable(container,new Vector3(containerSize.x, containerSize.y - gui.containers[containerHeader].GetSize().y - gui.containers[containerBottom].GetSize().y, containerSize.z), new Vector2(containerCenter.x, containerCenter.y + containerSize.y/2.0f - gui.containers[containerHeader].GetSize().y), MyGUI.GUIBackground.QuadWithCollider, 7, Game.GUI_UV_BLANK, 7, Game.GUI_UV_SCROLL_BLEND_TOP, 7, Game.GUI_UV_SCROLL_BLEND_BOTTOM);
		
		//microphone device
		gui.AddLabel(state.GetDialog(17), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		// Rows are added to the scroll area in the order of the calls below, each a label followed
		// by its control.
		DropdownDelegate dropdownMicrophone = new DropdownDelegate(SelectMicrophoneDevice);
		// The starting index comes from GetDefaultMicrophoneDevice, which can reset an
		// out-of-range stored value to 0 before the dropdown shows it.
		gui.AddDropdown(microphoneDevices, GetDefaultMicrophoneDevice(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownMicrophone, OpenMicrophoneDeviceDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
		//camera device
		if(state.GetPreferenceCameraDevice() != -1){
			gui.AddLabel(state.GetDialog(18), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
			DropdownDelegate dropdownCamera = new DropdownDelegate(SelectCameraDevice);
			gui.AddDropdown(cameraDevices, GetDefaultCameraDevice(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownCamera, OpenCameraDeviceDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		}
		
		//server port
		gui.AddLabel(state.GetDialog(19), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		TextInputDelegate serverPortDelegate = new TextInputDelegate(UpdateServerPort);
		// The field starts with the stored port as text, and UpdateServerPort checks each new
		// entry.
		textInputServerPort = gui.AddTextInput(state.GetPreferenceServerPort().ToString(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, 7, Game.GUI_UV_TEXT_INPUT, 0, Game.GUI_UV_TEXT_INPUT_CURSOR, 1, Game.GUI_UV_TEXT_OPEN, 5, serverPortDelegate, 9);
		
		//broadcast port
		gui.AddLabel(state.GetDialog(20), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		TextInputDelegate broadcastPortDelegate = new TextInputDelegate(UpdateBroadcastPort);
		// The stored index is used to reset this field's text when UpdateBroadcastPort rejects an
		// entry.
		textInputBroadcastPort = gui.AddTextInput(state.GetPreferenceBroadcastPort().ToString(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, 7, Game.GUI_UV_TEXT_INPUT, 0, Game.GUI_UV_TEXT_INPUT_CURSOR, 1, Game.GUI_UV_TEXT_OPEN, 5, broadcastPortDelegate, 9);
		
		//transmit times
		gui.AddLabel(state.GetDialog(21), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		DropdownDelegate dropdownTransmitTimes = new DropdownDelegate(SelectTransmitTime);
		// Transmit time options come from transmitTimes, built in Initialize.
		gui.AddDropdown(transmitTimes, GetDefaultTransmitTime(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownTransmitTimes, OpenTransmitTimeDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
		//images per second
		gui.AddLabel(state.GetDialog(22), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		DropdownDelegate dropdownImagesPerSecond = new DropdownDelegate(SelectImagesPerSecond);
		gui.AddDropdown(imagesPerSecond, GetDefaultImagesPerSecond(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownImagesPerSecond, OpenImagesPerSecondDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
		//start stop sound
		gui.AddLabel(state.GetDialog(43), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		DropdownDelegate dropdownStartStopSound = new DropdownDelegate(SelectStartStopSound);
		gui.AddDropdown(startStopSound, GetDefaultStartStopSound(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownStartStopSound, OpenStartStopSoundDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
		//screen saver times
		gui.AddLabel(state.GetDialog(53), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		DropdownDelegate dropdownScreenSaverTimes = new DropdownDelegate(SelectScreenSaverTime);
		gui.AddDropdown(screenSaverTimes, GetDefaultScreenSaverTime(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownScreenSaverTimes, OpenScreenSaverTimeDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
		//camera mirrored
		gui.AddLabel(state.GetDialog(52), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 9, 7, Game.GUI_UV_LABEL);
		DropdownDelegate dropdownCameraMirrored = new DropdownDelegate(SelectCameraMirrored);
		// Last row; the mirrored choice reuses the same two labels as the start/stop sound row.
		gui.AddDropdown(cameraMirrored, GetDefaultCameraMirrored(), containerPreferences, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 7, Game.GUI_UV_FIELD, dropdownCameraMirrored, OpenCameraMirroredDropdown, Game.GUI_UV_DROPDOWN_OPEN, 1, 9);
		
	}
	
	/// <summary>
	/// Must run before Restart and before any callback, since it sets game, state and the option
	/// arrays they read.
	/// </summary>
	public void Initialize(Game g, GameInput input){
		game = g;
		state = game.state;
		
		// Four options from dialogs 23, 24, 25 and 55; index 0 is the first of them.
		imagesPerSecond = new string[]{state.GetDialog(23), state.GetDialog(24), state.GetDialog(25), state.GetDialog(55)};
		// Transmit and screen saver lists share their first four labels (dialogs 26 to 29) and
		// differ only in the fifth.
		transmitTimes = new string[]{state.GetDialog(26), state.GetDialog(27), state.GetDialog(28), state.GetDialog(29), state.GetDialog(59)};
		// Both two-option lists use dialogs 44 and 45, so index 0 and 1 mean the same labels in
		// each.
		startStopSound = new string[]{state.GetDialog(44), state.GetDialog(45)};
		cameraMirrored = new string[]{state.GetDialog(44), state.GetDialog(45)};
		screenSaverTimes = new string[]{state.GetDialog(26), state.GetDialog(27), state.GetDialog(28), state.GetDialog(29), state.GetDialog(54)};
	}
	
	//change microphone drop down values
	public void SelectMicrophoneDevice(int id){
		// The index from the dropdown is stored as it is; the matching GetDefault method resets it
		// to 0 the next time it is read if it is too large.
		state.SetPreferenceMicrophoneDevice(id);
	}
	
	//change camera drop down values
	public void SelectCameraDevice(int id){
		// Stores the camera index unchecked, like the other select callbacks.
		state.SetPreferenceCameraDevice(id);
	}
	
	//change transmit time drop down values
	public void SelectTransmitTime(int id){
		state.SetPreferenceTransmitTime(id);
	}
	
	//change images per second drop down values
	public void SelectImagesPerSecond(int id){
		state.SetPreferenceImagesPerSecond(id);
	}
	
	//change start stop sound drop down values
	public void SelectStartStopSound(int id){
		state.SetPreferenceStartStopSound(id);
	}
	
	//change screen saver time drop down values
	public void SelectScreenSaverTime(int id){
		state.SetPreferenceScreenSaverTime(id);
	}
	
	//change camera mirrored drop down values
	public void SelectCameraMirrored(int id){
		state.SetPreferenceCameraMirrored(id);
	}
	
	//update server port, must differ from broadcast port
	public void UpdateServerPort(string t){
		// Text that is not a port number (1 to 65535) changes nothing, and the field shows the stored
		// port again.
		int port;
		// For example, "abc", "0" and "70000" all end here.
		if(!int.TryParse(t, out port) || port < 1 || port > 65535){
			gui.textInputs[textInputServerPort].UpdateTextInput(state.GetPreferenceServerPort().ToString());
			return;
		}
		// A port equal to the broadcast port is refused; for example, with broadcast 5000,
		// entering 5000 restores the old server port and shows dialog 31.
		if(port != state.GetPreferenceBroadcastPort()){
			state.SetPreferenceServerPort(port);
		} else {
			gui.textInputs[textInputServerPort].UpdateTextInput(state.GetPreferenceServerPort().ToString());
			// Opened after the text is restored, so the field already shows the stored port behind
			// the warning.
			ToWarningDialog(state.GetDialog(31));
		}
	}
	
	//update broadcast port, must differ from server port
	public void UpdateBroadcastPort(string t){
		// Same checks as UpdateServerPort, with the roles of the two ports swapped.
		int port;
		if(!int.TryParse(t, out port) || port < 1 || port > 65535){
			gui.textInputs[textInputBroadcastPort].UpdateTextInput(state.GetPreferenceBroadcastPort().ToString());
			return;
		}
		// With server port 5000, entering 5000 here restores the old broadcast port and shows
		// dialog 30.
		if(port != state.GetPreferenceServerPort()){
			state.SetPreferenceBroadcastPort(port);
		} else {
			gui.textInputs[textInputBroadcastPort].UpdateTextInput(state.GetPreferenceBroadcastPort().ToString());
			ToWarningDialog(state.GetDialog(30));
		}
	}
	
	//open microphone drop down
	public int OpenMicrophoneDeviceDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Fills the popup container given by the dropdown: a header, one radio per device whose
		// value is its index, a separator after each radio, and a blank footer label.
		gui.AddLabel(state.GetDialog(17), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < microphoneDevices.Length; i++){
			gui.AddRadio(microphoneDevices[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			// Separator as wide as the popup and two pixels tall.
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		// Returns the current index so the popup can mark the selected radio; this may reset an
		// out-of-range stored value first.
		return GetDefaultMicrophoneDevice();
	}
	
	private int GetDefaultMicrophoneDevice(){
		int index = state.GetPreferenceMicrophoneDevice();
		// Only indexes above the last entry are reset; for example, a stored 3 with two devices
		// becomes 0 and is saved. Negative values pass through, and with no devices the result is
		// 0.
		if(index > microphoneDevices.Length-1){
			index = 0;
			state.SetPreferenceMicrophoneDevice(index);
		}
		return index;
		
	}
	
	//open camera drop down
	public int OpenCameraDeviceDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Same popup layout as the microphone popup, headed by dialog 18.
		gui.AddLabel(state.GetDialog(18), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < cameraDevices.Length; i++){
			gui.AddRadio(cameraDevices[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultCameraDevice();
	}
	
	private int GetDefaultCameraDevice(){
		int index = state.GetPreferenceCameraDevice();
		// A stored camera index past the end becomes 0 and is saved back to state.
		if(index > cameraDevices.Length-1){
			index = 0;
			state.SetPreferenceCameraDevice(index);
		}
		return index;
		
	}
	
	
	//open transmit time drop down
	public int OpenTransmitTimeDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Transmit time popup, headed by dialog 21, one radio per entry of transmitTimes.
		gui.AddLabel(state.GetDialog(21), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < transmitTimes.Length; i++){
			gui.AddRadio(transmitTimes[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultTransmitTime();
	}
	
	private int GetDefaultImagesPerSecond(){
		int index = state.GetPreferenceImagesPerSecond();
		// Valid range is 0 to 3 for the four entries; anything higher becomes 0 and is saved.
		if(index > imagesPerSecond.Length-1){
			index = 0;
			state.SetPreferenceImagesPerSecond(index);
		}
		return index;
		
	}
	
	//open images per second drop down
	public int OpenImagesPerSecondDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Images per second popup, headed by dialog 22.
		gui.AddLabel(state.GetDialog(22), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < imagesPerSecond.Length; i++){
			gui.AddRadio(imagesPerSecond[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultImagesPerSecond();
	}
	
	private int GetDefaultTransmitTime(){
		int index = state.GetPreferenceTransmitTime();
		// Valid range is 0 to 4 for the five transmit times; higher values become 0.
		if(index > transmitTimes.Length-1){
			index = 0;
			state.SetPreferenceTransmitTime(index);
		}
		return index;
		
	}
	
	//open start stop sound drop down
	public int OpenStartStopSoundDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Start/stop sound popup, headed by dialog 43, with two radios.
		gui.AddLabel(state.GetDialog(43), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < startStopSound.Length; i++){
			gui.AddRadio(startStopSound[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultStartStopSound();
	}
	
	private int GetDefaultStartStopSound(){
		int index = state.GetPreferenceStartStopSound();
		// Only 0 and 1 are in range; a stored 2 or more becomes 0.
		if(index > startStopSound.Length-1){
			index = 0;
			state.SetPreferenceStartStopSound(index);
		}
		return index;
		
	}
	
	//open screen saver times
	public int OpenScreenSaverTimeDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Screen saver popup, headed by dialog 53, with five radios.
		gui.AddLabel(state.GetDialog(53), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < screenSaverTimes.Length; i++){
			gui.AddRadio(screenSaverTimes[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultScreenSaverTime();
	}
	
	private int GetDefaultCameraMirrored(){
		int index = state.GetPreferenceCameraMirrored();
		// Same two-entry range as the start/stop sound setting.
		if(index > cameraMirrored.Length-1){
			index = 0;
			state.SetPreferenceCameraMirrored(index);
		}
		return index;
		
	}
	
	//open camera mirrored
	public int OpenCameraMirroredDropdown(int containerID, DropdownDelegate dropdownSelect, RadioBox rB){
		// Camera mirrored popup, headed by dialog 52.
		gui.AddLabel(state.GetDialog(52), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < cameraMirrored.Length; i++){
			gui.AddRadio(cameraMirrored[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 9, 7, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB, 1);
			gui.AddImage(containerID, new Vector3(gui.containers[containerID].GetSize().x, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultCameraMirrored();
	}
	
	private int GetDefaultScreenSaverTime(){
		int index = state.GetPreferenceScreenSaverTime();
		// Valid range is 0 to 4; higher values become 0 and are saved.
		if(index > screenSaverTimes.Length-1){
			index = 0;
			state.SetPreferenceScreenSaverTime(index);
		}
		return index;
		
	}
	
	//navigation callbacks
	public void ToMenu(){ 
		// Destroys the whole GUI, including any open dialog, and then switches the game to menu
		// mode.
		Destroy(gui.gameObject);
		game.SetGameMode(Game.Mode.Menu);
	}
	
	public void ToHelp(){
		// Full-screen dialog container 10 units in front of the root on z, so it covers everything
		// else.
		dialogContainer = gui.AddContainer(container, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[container].transform.position.z - 10.0f), true);
		TouchDelegate closeDialog = new TouchDelegate(CloseDialog);
		// Tapping the dim behind the dialog calls CloseDialog.
		int containerDim = gui.AddDim(dialogContainer, closeDialog);
		// Moves the GUI's game input depth to the dim's z; CloseDialog resets it.
		gui.SetGameInputZLevel(gui.dims[containerDim].transform.position.z);

		// Help box 95% of GUI width and 75% of its height, raised 0.45 above center and 2 units in
		// front of the dialog container.
		int containerHelp = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f,gui.GetSize().y * 0.75f,1), new Vector3(gui.GetCenter().x,gui.GetCenter().y+0.45f,gui.containers[dialogContainer].GetCenter().z - 2.0f), false);
		gui.AddLabel(state.GetDialog(0),containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.95f,onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		// Help text from dialog 15 next to the help icon.
		gui.AddImageLabel(state.GetDialog(15),containerHelp, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f,0,0.0125f,0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_HELP_BUTTON, 0.1f, 9);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.95f,onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		gui.AddLabel(" ",containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
	}
	
	public void ToWarningDialog(string message){
		// Same dialog frame as ToHelp, narrower (85%) and raised only 0.3; it overwrites
		// dialogContainer in the same way.
		dialogContainer = gui.AddContainer(container, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[container].transform.position.z - 10.0f), true);
		TouchDelegate closeDialog = new TouchDelegate(CloseDialog);
		int containerDim = gui.AddDim(dialogContainer, closeDialog);
		gui.SetGameInputZLevel(gui.dims[containerDim].transform.position.z);

		int containerHelp = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.85f,gui.GetSize().y * 0.75f,1), new Vector3(gui.GetCenter().x,gui.GetCenter().y+0.3f,gui.containers[dialogContainer].GetCenter().z - 2.0f), false);
		// Header text comes from dialog 32; the caller's message goes in the body below.
		gui.AddLabel(state.GetDialog(32),containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.85f, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		// The caller's message is shown beside a warning sign.
		gui.AddImageLabel(message, containerHelp, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f, 9);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.85f, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		gui.AddLabel(" ",containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
	}
	
	/// <summary>
	/// Tears down the dialog in reverse of its setup: destroys its container, restores input depth
	/// and clears the focused GUI element.
	/// </summary>
	public void CloseDialog(){
		if(dialogContainer != -1){
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			gui.DeleteGUIInFocus();
			dialogContainer = -1;
		}
	}
}
