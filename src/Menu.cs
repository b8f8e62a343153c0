/*
 * Builds the main menu's GUI and routes its buttons to Game. Initialize must run before Restart,
 * which reads what it stores; each Restart makes a fresh GUI registered with GameInput and resets
 * the indexes, which refer to that GUI's lists. Navigation destroys the GUI before Game changes
 * mode, while help and pending texts open an in-place dialog.
 */
using UnityEngine;

/// <summary>
/// Main menu: starts a baby unit or a parent unit, opens the preferences, the help and the store. Its
/// GUI is built in Restart and destroyed when it hands over to another mode.
/// </summary>
public class Menu : MonoBehaviour {

	//prefabs
	public GameObject guiPrefab;

	//local
	private Game game;
	private State state;
	private GameInput gameInput;
	private MyGUI gui;

	/// <summary>
	/// Indexes into the GUI's lists; -1 in dialogContainer or paygate means that part is not shown,
	/// and paygateLabel counts only while paygate is set.
	/// </summary>
	private int container;
	private int dialogContainer;
	private int paygate;
	private int paygateLabel;

	public void Initialize(Game g, GameInput input){
		game = g;
		state = game.state;
		gameInput = input;
	}

	public void Restart(){
		gui = (Instantiate(guiPrefab) as GameObject).GetComponent<MyGUI>();
		gui.Initialize(state.GetLanguage(), state.PlaySound, gameInput);
		gui.CenterOnScreen(gui.transform);
		gui.ResizeToScreenSize(gui.transform);
		// As the new GUI's first container this gets index 0, the container MyGUI.OpenDropdown
		// builds its dialog on.
		container = gui.AddContainer();
		dialogContainer = -1;
		paygate = -1;

		Vector3 containerSize = gui.containers[container].GetSize();
		int bg = gui.AddImage(container, containerSize, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Center, 0, Game.GUI_FULL, 6);
		// Place gives elements the container's z minus 0.1, that is -0.1 here since CenterOnScreen
		// sets z to 0; moving the background to z 1 keeps it behind every other element.
		gui.images[bg].transform.position = new Vector3(gui.images[bg].transform.position.x, gui.images[bg].transform.position.y, 1.0f);
		gui.AddImage(container, new Vector3(0.6f, 0.2f, 1), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Top, 0.025f, Game.GUI_UV_TITLE, 5);

		//baby unit and parent unit
		gui.AddButton(container, new Vector3(0.35f, 0.35f, 1), new TouchDelegate(ToServer), MyGUI.GUIAlignment.Center, -0.25f, MyGUI.GUIAlignment.Center, 0.05f, Game.GUI_UV_SERVER_BUTTON, 2);
		gui.AddLabel(state.GetDialog(5), container, new Vector3(0.45f, 0.08f, 1), MyGUI.GUIAlignment.Center, -0.25f, MyGUI.GUIAlignment.Center, -0.18f, 0, 0.2f, 9, MyGUI.GUIBackground.None, Game.GUI_DUMMY);
		gui.AddButton(container, new Vector3(0.35f, 0.35f, 1), new TouchDelegate(ToClient), MyGUI.GUIAlignment.Center, 0.25f, MyGUI.GUIAlignment.Center, 0.05f, Game.GUI_UV_CLIENT_BUTTON, 2);
		gui.AddLabel(state.GetDialog(6), container, new Vector3(0.45f, 0.08f, 1), MyGUI.GUIAlignment.Center, 0.25f, MyGUI.GUIAlignment.Center, -0.18f, 0, 0.2f, 9, MyGUI.GUIBackground.None, Game.GUI_DUMMY);

		//bottom menu
		int containerBottom = gui.AddContainer(container, new Vector3(containerSize.x, 0.2f, containerSize.z), new Vector3(gui.GetCenter().x, gui.GetCenter().y - containerSize.y/2.0f + 0.1f, -6.5f), null, MyGUI.GUIBackground.Quad, 7, Game.GUI_UV_PREFERENCES_BOTTOM, true);
		gui.AddButton(containerBottom, new Vector3(0.12f, 0.12f, 1), new TouchDelegate(ToPreferences), MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_PREFERENCES_BUTTON, 1);
		gui.AddButton(containerBottom, new Vector3(0.12f, 0.12f, 1), new TouchDelegate(RateIt), MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_RATEIT_BUTTON, 1);
		gui.AddButton(containerBottom, new Vector3(0.12f, 0.12f, 1), new TouchDelegate(ToHelp), MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HELP_BUTTON, 1);

		if(!state.jniBridge.isProduct0Acquired){
			ShowPaygate();
		}

		// A dialog that the monitor left for the menu shows once.
		if(game.showTrialDialog){
			// Clearing each flag first makes its dialog show once; if both are set, the version
			// flag waits for the next Restart.
			game.showTrialDialog = false;
			ToDialog(state.GetDialog(36), state.GetDialog(40));
		} else if(game.showVersionDialog){
			game.showVersionDialog = false;
			ToDialog(state.GetDialog(37), state.GetDialog(47));
		}
	}

	/// <summary>
	/// The upgrade button, while product 0 is not owned.
	/// </summary>
	public void ShowPaygate(){
		if(paygate != -1) return;
		paygate = gui.AddButton(container, new Vector3(0.2f, 0.2f, 1), new TouchDelegate(ToUpgrade), MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Top, 0.025f, Game.GUI_UV_UPGRADE, 0);
		paygateLabel = gui.AddLabel(state.GetDialog(10), container, new Vector3(0.3f, 0.06f, 1), MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Top, 0.23f, 0, 0.15f, 9, MyGUI.GUIBackground.None, Game.GUI_DUMMY);
	}

	public void RemovePaygate(){
		if(paygate == -1) return;
		// The pair is hidden, not destroyed, so both stay in the lists; resetting paygate lets
		// ShowPaygate add a new pair.
		gui.buttons[paygate].Hide();
		gui.labelsCC[paygateLabel].Hide();
		paygate = -1;
	}

	//navigation callbacks
	public void ToServer(){
		Destroy(gui.gameObject);
		game.StartServer();
	}

	public void ToClient(){
		Destroy(gui.gameObject);
		game.StartClient();
	}

	public void ToPreferences(){
		Destroy(gui.gameObject);
		game.SetGameMode(Game.Mode.Preferences);
	}

	public void RateIt(){
		game.RateIt();
	}

	public void ToUpgrade(){
		game.PlayPayed();
	}

	public void ToHelp(){
		ToDialog(state.GetDialog(8), state.GetDialog(11) + " " + state.GetDialog(12) + " " + state.GetDialog(13));
	}

	/// <summary>
	/// A dialog in front of the menu; a tap anywhere closes it.
	/// </summary>
	public void ToDialog(string header, string message){
		CloseDialog();
		// View units per screen pixel, so the grey lines stay two pixels thick: a GUI 2 units high
		// on a 1000-pixel screen gives 0.002.
		float onePixel = gui.GetSize().y/Screen.height;
		dialogContainer = gui.AddContainer(container, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[container].transform.position.z - 10.0f), true);
		int containerDim = gui.AddDim(dialogContainer, new TouchDelegate(CloseDialog));
		// GameInput ignores hits behind this z, so only the dim and the dialog in front of it take
		// touches; a tap on the dim closes the dialog.
		gui.SetGameInputZLevel(gui.dims[containerDim].transform.position.z);

		// Not fixed, so the given point is its top centre and the header, lines, message and
		// footer below stack downward in call order.
		int containerHelp = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f,gui.GetSize().y * 0.75f,1), new Vector3(gui.GetCenter().x,gui.GetCenter().y+0.3f,gui.containers[dialogContainer].GetCenter().z - 2.0f), false);
		gui.AddLabel(header, containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 9, 7, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.95f, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		gui.AddImageLabel(message, containerHelp, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.2f, 7, Game.GUI_UV_FIELD, 1, Game.GUI_UV_HELP_BUTTON, 0.1f, 9);
		gui.AddImage(containerHelp, new Vector3(gui.GetSize().x * 0.95f, onePixel*2, 1), Game.GUI_UV_GREY_LINE, 7);
		gui.AddLabel(" ", containerHelp, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 9, 7, Game.GUI_UV_RADIO_BOX_FOOTER);
	}

	public void CloseDialog(){
		if(dialogContainer != -1){
			// Destroying the container also removes the dim; the z level must then be reset, or
			// the menu behind would keep ignoring touches.
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			dialogContainer = -1;
		}
	}
}
