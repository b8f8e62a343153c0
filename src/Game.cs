/*
 * Keeps one persistent controller that builds the shared State once, wires up the Net, Monitor,
 * Menu and Preferences objects found in the scene, and switches which of the last three screens is
 * active. Initialize must run before any other method, because every other method reads the
 * references it fills in. Menu actions, Net callbacks and store results arrive here and are passed
 * on to the monitor, the menu, the State or its jniBridge. The listener volume is kept in a field
 * so it can be put back when leaving the monitor. The static UV rectangles are (left, bottom,
 * right, top) pixel coordinates divided by 1024, giving values from 0 to 1.
 */
using UnityEngine;
using System;
using System.Threading;

public class Game : MonoBehaviour
{
	// Modes

	public enum Mode
	{
		/// <summary>
		/// Each mode has an explicit integer value, so the numbers stay fixed if entries are
		/// reordered.
		/// </summary>
		NotInitialized = 0,
		Initialized = 1,
		Dialog = 2,
		Menu = 3,
		Monitor = 4,
		Preferences = 5
	};

    //
    // GUI_UV - defines
    //
    public static Vector4 GUI_UV_EXIT_BUTTON = new Vector4(512.0f, 256.0f, 768.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_PREFERENCES_BUTTON = new Vector4(768.0f, 256.0f, 1024.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_HELP_BUTTON = new Vector4(768.0f, 0.0f, 1024.0f, 256.0f) / 1024.0f;
    public static Vector4 GUI_UV_RATEIT_BUTTON = new Vector4(512.0f, 0.0f, 768.0f, 256.0f) / 1024.0f;
    public static Vector4 GUI_UV_CREDITS_BUTTON = new Vector4(256.0f, 0.0f, 512.0f, 256.0f) / 1024.0f;
    public static Vector4 GUI_UV_HEADLINE = new Vector4(128.0f, 896.0f, 256.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_BOTTOMLINE = new Vector4(384.0f, 896.0f, 512.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_LABEL = new Vector4(256.0f, 896.0f, 384.0f, 1024.0f) / 1024.0f;
    /// <summary>
    /// Each component is divided on its own here, which gives the same 0 to 1 result as dividing
    /// the whole vector; for example 962/1024 is about 0.939.
    /// </summary>
    public static Vector4 GUI_UV_FIELD = new Vector4(0.0f, 962.0f/ 1024.0f, 64.0f / 1024.0f, 1024.0f / 1024.0f);
    public static Vector4 GUI_UV_GREY_LINE = new Vector4(0.0f / 1024.0f, 898.0f, 64.0f, 960.0f) / 1024.0f;
    public static Vector4 GUI_UV_DROPDOWN_OPEN = new Vector4(768.0f, 768.0f, 1024.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_RADIO_BOX_HEADER = new Vector4(0.0f, 256.0f, 256.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_RADIO_BOX_VALUE = new Vector4(256.0f, 256.0f, 512.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_RADIO_BUTTON_OFF = new Vector4(0.0f, 256.0f, 256.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_RADIO_BUTTON_ON = new Vector4(256.0f, 256.0f, 512.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_RADIO_BOX_FOOTER = new Vector4(256.0f, 0.0f, 512.0f, 256.0f) / 1024.0f;
    public static Vector4 GUI_UV_TEXT_INPUT = new Vector4(0.0f, 0.0f, 256.0f, 256.0f) / 1024.0f;
    public static Vector4 GUI_UV_TEXT_INPUT_CURSOR = new Vector4(384.0f, 128.0f, 640.0f, 384.0f) / 1024.0f;
    public static Vector4 GUI_UV_TEXT_OPEN = new Vector4(256.0f, 768.0f, 512.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_HOME_BUTTON = new Vector4(0.0f, 768.0f, 256.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_CLIENT_BUTTON = new Vector4(512.0f, 0.0f, 1024.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_SERVER_BUTTON = new Vector4(512.0f, 512.0f, 1024.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_ACTIVITY_BUTTON = new Vector4(0.0f, 384.0f, 512.0f, 896.0f) / 1024.0f;
    public static Vector4 GUI_UV_ACTIVITY_ZZZSLEEP = new Vector4(0.0f, 0.0f, 512.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_UV_PREFERENCES_BOTTOM = new Vector4(384.0f, 896.0f, 512.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_BLANK = new Vector4(512.0f, 768.0f, 576.0f, 832.0f) / 1024.0f;
    public static Vector4 GUI_UV_SCROLL_BLEND_TOP = new Vector4(640.0f, 896.0f, 768.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_SCROLL_BLEND_BOTTOM = new Vector4(512.0f, 896.0f, 640.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_MICROPHONE = new Vector4(0.0f, 512.0f, 256.0f, 768.0f) / 1024.0f;
    public static Vector4 GUI_UV_BATTERY = new Vector4(256.0f, 512.0f, 512.0f, 768.0f) / 1024.0f;
    public static Vector4 GUI_UV_CONNECTION = new Vector4(512.0f, 512.0f, 768.0f, 768.0f) / 1024.0f;
    public static Vector4 GUI_UV_VOLUME = new Vector4(768.0f, 512.0f, 1024.0f, 768.0f) / 1024.0f;
    /// <summary>
    /// These rectangles are written straight as 0 to 1 fractions and are not divided by 1024.
    /// </summary>
    public static Vector4 GUI_UV_WARNING_SIGN = new Vector4(0.505f, 0.38f, 0.995f, 0.87f);
    public static Vector4 GUI_UV_WAITING_CIRCLE = new Vector4(0.0f / 1024.0f, 0.0f / 1024.0f, 384.0f / 1024.0f, 384.0f / 1024.0f);
    public static Vector4 GUI_UV_UPGRADE = new Vector4(0.63f, 0.005f, 0.995f, 0.37f);
    public static Vector4 GUI_UV_UPGRADE_BUTTON = new Vector4(0.005f, 0.38f, 0.495f, 0.87f);

    public static Vector4 GUI_UV_TITLE = new Vector4(0.0f, 512.0f, 512.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_UV_BLACK = new Vector4(896.0f, 896.0f, 1024.0f, 1024.0f) / 1024.0f;
    /// <summary>
    /// Covers the whole texture: (0, 0, 1024, 1024) / 1024 gives (0, 0, 1, 1).
    /// </summary>
    public static Vector4 GUI_FULL = new Vector4(0.0f, 0.0f, 1024.0f, 1024.0f) / 1024.0f;
    public static Vector4 GUI_EXIT = new Vector4(512.0f, 256.0f, 768.0f, 512.0f) / 1024.0f;
    public static Vector4 GUI_DUMMY = new Vector4(0.0f, 0.0f, 0.0f, 0.0f) / 1024.0f;

    public GameObject statePrefab;
    public GameObject backgroundSetupPrefab;

    public State state;
    
    public GameInput gameInput;

    /// <summary>
    /// Stays NotInitialized until the first Initialize call; Initialize uses that value to create
    /// State only once.
    /// </summary>
    public Game.Mode mode = Game.Mode.NotInitialized;

    // VERSION
    
    public static int VERSION = 2;
    
    // DEBUG
    
    public static bool IS_DEBUG_ON = false;

    // other
    
    public static float PARENTAL_GATE_DURATION = 3.0f;
    public static int MAX_WIDTH = 1536; // iPad @ iOS 7 didn't display grey line, Retina Nexus 7 ok
    
    // net, monitor, menu, preferences
    
    Net net;
    Monitor monitor;
    Menu menu;
    Preferences preferences;
    float volume; // we cannot use AudioListener.volume since it is over ridden when no audio is played
    
    public bool showTrialDialog;
    public bool showVersionDialog;
    
	void Awake ()
    {
        // The object outlives scene loads, so Initialize can be called again from later scenes on
        // the same instance.
        DontDestroyOnLoad(this);

        mode = Game.Mode.NotInitialized;

        // Captures the startup volume so the Menu and Preferences modes have a value to restore.
        volume = AudioListener.volume;
        
        showTrialDialog = false;
        showVersionDialog = false;
    }
    
	public void Initialize(Game.Mode m)
    {
        GameObject go;
        
        // The State prefab and the GameInput lookup happen only on the first call; later calls
        // reuse them and only search the new scene's objects again.
        if (mode == Game.Mode.NotInitialized)
        {
            go = UnityEngine.Object.Instantiate(statePrefab) as GameObject;
            state = go.GetComponent<State>();
            state.Initialize(this);

            gameInput = GetComponent<GameInput>();

            mode = Game.Mode.Initialized;
        }
        // GameInput is switched back on every time Initialize runs, even when the State already
        // exists.
        gameInput.enabled = true;

        // A path starting with "/" matches only a root-level object; if none is found the field
        // keeps its earlier value.
        go = GameObject.Find("/Net");
        if (go != null)
        {
            net = go.GetComponent<Net>();
            net.Initialize(this);
        }

        // Net has to be looked up before this, because Monitor receives the net reference during
        // its own Initialize.
        go = GameObject.Find("/Monitor");
        if (go != null)
        {
            monitor = go.GetComponent<Monitor>();
            monitor.Initialize(this, net);
        }
        
        go = GameObject.Find("/Menu");
        if (go != null)
        {
            menu = go.GetComponent<Menu>();
            menu.Initialize(this, gameInput);
        }
        
        go = GameObject.Find("/Preferences");
        if (go != null)
        {
            preferences = go.GetComponent<Preferences>();
            preferences.Initialize(this, gameInput);
        }
        
        // Runs last so that the mode switch can reach the menu, monitor and preferences references
        // set above.
        SetGameMode(m);
    }
    


    // Use this for initialization
    void Start()
    {
    }

    public void SetGameMode(Game.Mode mode_)
    {
        // Clears the GUI elements registered by the previous screen before the next screen builds
        // its own.
        gameInput.DeRegisterGUI();

        mode = mode_;

        // Each of the three handled modes touches menu, monitor and preferences, so all three must
        // be set; any other mode only changes the field and leaves every object's active state as
        // it was.
        if (mode == Game.Mode.Menu)
        {
            AudioListener.volume   = this.volume;
            Screen.sleepTimeout    = SleepTimeout.SystemSetting;

            menu.gameObject.SetActive(true);
            menu.Restart();

            monitor.gameObject.SetActive(false);
            preferences.gameObject.SetActive(false);
        }
        else if (mode == Game.Mode.Monitor)
        {
            // Keeps the screen awake while the monitor runs; the other two modes return to the
            // system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            monitor.gameObject.SetActive(true);
            monitor.Restart();

            menu.gameObject.SetActive(false);
            preferences.gameObject.SetActive(false);
        }
        else if (mode == Game.Mode.Preferences)
        {
            AudioListener.volume = this.volume;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            preferences.gameObject.SetActive(true);
            preferences.Restart();

            menu.gameObject.SetActive(false);
            monitor.gameObject.SetActive(false);
        }
    }
    
    public void ResetAudioActivityTimer()
    {
        monitor.ResetAudioActivityTimer();
    }
    
    
    // called from Net when finishing client connect or server accept
    public void SetConnectionStatus(int connectedClients)
    {
        // Cleared on every connection change, so the battery warning can appear again for the new
        // connection state.
        monitor.hasBatteryWarningBeenShown = false;

        // Any positive count gives a green lamp and fresh battery lamps; zero or a negative count
        // gives yellow.
        if (connectedClients > 0)
        {
            monitor.SetConnectionLamp(Lamp.State.Green);
            monitor.UpdateBatteryLamps();
        }
        else
        {
            monitor.SetConnectionLamp(Lamp.State.Yellow);
        }
    }
    
    
    public void PlayPayed()
    {
        // Product 0 is the one SwitchToProductAcquired treats as the paid unlock.
        BuyProduct(0);
    }
    
    public void RateIt()
    {
        state.jniBridge.ShowMarketDialog();
    }
    
    public void SwitchToProductAcquired(int id)
    {
        // The paygate is changed only when the menu is the active screen; in other modes only the
        // ad and the flag change.
        if (id == 0) // Play payed
        {
            state.HideAd();
            state.jniBridge.isProduct0Acquired = true;
            if (mode == Game.Mode.Menu)
            {
                menu.RemovePaygate();
            }
        }
        else
        {
            // Any id other than 0 brings the ad back and, in Menu mode, shows the paygate again.
            state.ShowAd();
            if (mode == Game.Mode.Menu)
            {
                menu.ShowPaygate();
            }
        }
    }
    
    public void BuyProduct(int id)
    {
        state.jniBridge.BuyProduct(id);
    }
    
    // menu actions
    
    public void StartServer()
    {
        // The mode switch activates and restarts the monitor before its mode is set, and the
        // volume is saved before the network starts; StartClient does not save the volume.
        SetGameMode(Game.Mode.Monitor);
        monitor.SetMode(Monitor.Modes.Server);
        
        volume = AudioListener.volume;
        
        net.StartServer();
    }
        
    public void StartClient()
    {
        SetGameMode(Game.Mode.Monitor);
        monitor.SetMode(Monitor.Modes.Client);
        
        net.StartClient();
    }
    
    public void ExecuteButton(string name, int id)
    {
    }
    
	public void AbortDueToVersion()
	{
		// The flag is set before returning to the menu, so it is already visible once the menu
		// screen opens.
		showVersionDialog = true;
		monitor.ToMenu();
	}
	
	public void WarningDueToVersion()
	{
		// Any open dialog is closed first, so the version warning built from State dialog 46 takes
		// its place.
		monitor.CloseDialog();
        monitor.ToWarningDialog(state.GetDialog(46));
	}
    
    // called from Server: sends warning to client 
    public void ActivateWarningSoundLoop()
    {
        monitor.ActivateWarningSoundLoop();
    }
    
    public void CheckForOpenTalkToBabyConnection(string ipAddress)
    {
        monitor.CheckForOpenTalkToBabyConnection(ipAddress);
    }
    
    // debug management
    
    public static void MyDebug(string t)
    {
        // Logs only while IS_DEBUG_ON is true; otherwise the message is dropped.
        if (IS_DEBUG_ON) Debug.Log(t);
    }
}
