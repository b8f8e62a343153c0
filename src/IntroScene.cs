/*
 * Runs the intro scene, which shows a title and loading image for two seconds and then loads scene
 * 1. On every fourth launch on iPhone or Android it first shows a promo image in turn, with a
 * cancel button that goes on to the title. Tapping the promo starts a hold check: the store link
 * opens only if the same finger stays down for Game.PARENTAL_GATE_DURATION seconds, and lifting it
 * sooner cancels. The launch count and the next promo index are kept in PlayerPrefs between runs.
 */
using UnityEngine;

public class IntroScene : MonoBehaviour {

	public Texture2D titleTexture, loadingTexture;
	public Texture2D[] promoTextures;
	static string[] PROMO_URLS_IOS = new string[]{"itms://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=APP_STORE_ID_1","itms://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=APP_STORE_ID_2","itms://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=APP_STORE_ID_3"};
	static string[] PROMO_URLS_ANDROID = new string[]{"market://details?id=com.syravia.babyrattle","market://details?id=com.syravia.musicbox","market://details?id=com.syravia.krakel"};

	bool isTitleShown;
	float startTime;

	int lastPromoShown;
	int startupCounter;
	int promoID;
	bool isParentalGatePressed;
	
	Languages languages;
	public MyGUI gui;
	public GameObject guiPrefab;
	GameInput gameInput;
	
	int container;
	int centerButton, cancelButton, promoLabel;
	int finger;

	void Awake(){
		languages = GetComponent<Languages>();
		languages.Initialize(GetMyLocale());
		
		gameInput = GetComponent<GameInput>();
		gameInput.Initialize(new GameDelegate(DispatchGameInput));
		
		isParentalGatePressed = false;
		
		// The stored count is read before it is increased, so the first launch sees 0 and the
		// fifth launch sees 4.
		startupCounter = PlayerPrefs.GetInt("startupCounter", 0);
		PlayerPrefs.SetInt("startupCounter", startupCounter + 1);
		lastPromoShown = PlayerPrefs.GetInt("lastPromoShown", 0);
	}
	
	public int GetMyLocale()
	{
		// Always returns 0, so Languages is always set up with locale 0.
		return 0;
	}

	// Use this for initialization
	void Start () {
		gui = ((GameObject)Instantiate(guiPrefab)).GetComponent<MyGUI>();
		gui.Initialize(languages.GetLanguage(), new PlaySoundDelegate(PlaySound), gameInput);
		gui.CenterOnScreen(gui.transform);
		gui.ResizeToScreenSize(gui.transform);
		
		container = gui.AddContainer();
		// The black image is square, using the GUI height for both width and height.
		gui.AddImage(container, new Vector3(gui.GetSize().y, gui.GetSize().y,  gui.GetSize().z), MyGUI.GUIAlignment.Center, 0.0f, MyGUI.GUIAlignment.Center, 0.0f, Game.GUI_UV_BLACK, 7);
		gui.containers[container].AddZLevel(2.0f);


		// Zero is excluded on purpose, because 0 % 4 is also 0; with counts 4, 8, 12 and so on a
		// promo is shown on iPhone or Android, and any other platform goes to the title.
		if(startupCounter != 0 && startupCounter % 4 == 0){
			
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				ShowPromo(lastPromoShown);
				return;
			}

			if(Application.platform == RuntimePlatform.Android){
				ShowPromo(lastPromoShown);
				return;
			}

		}
		
		// if no promo -> display title
		ShowTitle();

	}

	// Update is called once per frame
	void Update () {
	
		if(isTitleShown){
			// The title timer counts from the startTime set in ShowTitle.
			if(Time.time > startTime + 2.0f){
				Application.LoadLevel(1);
			}
		} else
		{
			if(isParentalGatePressed){
				
				// startTime was reset in ToPromo, so this measures how long the finger has been
				// held on the promo.
				if(Time.time > startTime + Game.PARENTAL_GATE_DURATION){
				
					if(Application.platform == RuntimePlatform.IPhonePlayer){
						  // promoID must be a valid index into both URL arrays, which hold three
						  // entries each.
						  Application.OpenURL(PROMO_URLS_IOS[promoID]);
					} else if(Application.platform == RuntimePlatform.Android){
						 Application.OpenURL(PROMO_URLS_ANDROID[promoID]);
					}
					
					isParentalGatePressed = false;
					
				} else {
					
					// Only the finger that pressed the promo can cancel the hold by lifting.
					if(gameInput.isTouchUp[finger]){
						
						isParentalGatePressed = false;
					}
					
				}
			}
		}
		
	}


	void ShowPromo(int id){
		// The promo shown is the stored index; the index is then moved on and saved for the next
		// promo launch.
		promoID = id;
		
		lastPromoShown += 1;
		// Wraps at the number of promo textures: with three textures, after showing index 2 the
		// stored value becomes 0.
		if(lastPromoShown == promoTextures.Length) lastPromoShown = 0;
		
		PlayerPrefs.SetInt("lastPromoShown", lastPromoShown);
		
		TouchDelegateInfo cbti = new TouchDelegateInfo(ToTitle);
		cancelButton = gui.AddImageButton(container, new Vector3(0.1f, 0.1f, 1.0f), cbti, MyGUI.GUIAlignment.Right, 0.05f, MyGUI.GUIAlignment.Bottom, 0.05f, Game.GUI_EXIT, 1);

		TouchDelegateInfo info = new TouchDelegateInfo(ToPromo);
		centerButton = gui.AddImageButton(container, new Vector3(gui.GetSize().x * 0.75f, gui.GetSize().x * 0.75f, gui.GetSize().z), info, MyGUI.GUIAlignment.Center, 0.0f, MyGUI.GUIAlignment.Center, 0.0f, Game.GUI_FULL, 0);
		gui.imageButtons[centerButton].myRenderer.material.mainTexture = promoTextures[promoID];
		 
		 promoLabel = gui.AddLabel(languages.GetDialog(60) + languages.GetDialog(62) + "\n\n" + languages.GetDialog(61), container, new Vector3(1, 1, 1), MyGUI.GUIAlignment.Center, 0.0f, MyGUI.GUIAlignment.Top, -0.35f, 1.0f, 0.25f, 3, 
													   MyGUI.GUIBackground.None, Game.GUI_DUMMY);
		gui.labelsCC[promoLabel].text.renderer.material.color = new Color(255, 255, 255);

	}
	
	void ShowTitle(){
		int id = gui.AddImage(container, new Vector3(gui.GetSize().x * 0.75f, gui.GetSize().x * 0.75f, gui.GetSize().z),  MyGUI.GUIAlignment.Center, 0.0f, MyGUI.GUIAlignment.Center, 0.2f, Game.GUI_FULL, 5);
		gui.images[id].myRenderer.material.mainTexture = titleTexture;
		
		id = gui.AddImage(container, new Vector3(gui.GetSize().x * 0.3f, gui.GetSize().x * 0.3f, gui.GetSize().z),  MyGUI.GUIAlignment.Center, 0.0f, MyGUI.GUIAlignment.Center, -0.3f, Game.GUI_FULL, 5);
		gui.images[id].myRenderer.material.mainTexture = loadingTexture;
		
		// Shared with the hold check; once isTitleShown is true, Update ignores the hold state and
		// only counts the two seconds.
		startTime = Time.time;
		isTitleShown = true;
		
	}
	
	private void ToTitle(GUITouchDown g)
	{
		// Hides the promo elements; Update's title branch then takes over even if a hold was in
		// progress.
		gui.imageButtons[centerButton].Hide();
		gui.imageButtons[cancelButton].Hide();
		gui.labelsCC[promoLabel].Hide();
		
		ShowTitle();
	}

	private void ToPromo(GUITouchDown g)
	{
		// Stores the touching finger and the press time, which Update uses to time the hold or
		// cancel it.
		finger = g.finger;
		
		isParentalGatePressed = true;
		startTime = Time.time;

	}
	
	public void DispatchGameInput()
	{
	}

	public void PlaySound(int id)
	{
	}
	
}
