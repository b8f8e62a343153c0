// The host's stand-in for the engine's scene and prefab files: it builds scene 0 (intro) and scene 1
// (main) with every object and prefab the scripts look up, with blank placeholder art.
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
	static GameObject guiPrefab, gamePrefab, netSyncPrefab, lampPrefab, knobPrefab;

	/// <summary>Builds the prefabs, then scene 0.</summary>
	public static void Start()
	{
		string screen = Settings.Get("MONITOR_SCREEN");
		if (screen != null && screen.Contains("x"))
		{
			Screen.width = int.Parse(screen.Split('x')[0]);
			Screen.height = int.Parse(screen.Split('x')[1]);
		}
		EngineLoop.executionOrder[typeof(GameInput)] = -100;
		EngineLoop.sceneBuilder = Build;
		EngineLoop.BeginScene();
		BuildPrefabs();
		Build(0);
		EngineLoop.EndScene();
	}

	static void BuildPrefabs()
	{
		guiPrefab = Prefab("GUI");
		MyGUI gui = guiPrefab.AddComponent<MyGUI>();
		gui.materials = new Material[10];
		for (int i = 0; i < gui.materials.Length; i++)
			gui.materials[i] = new Material { name = "GUI material " + i, mainTexture = Blank(null, 4) };

		GameObject statePrefab = Prefab("State");
		State state = statePrefab.AddComponent<State>();
		state.sounds = new AudioClip[5];
		// A tenth of a second each: 4410 samples of one channel at 44100 Hz.
		for (int i = 0; i < state.sounds.Length; i++) state.sounds[i] = AudioClip.Create("Sound " + i, 4410, 1, 44100, false, false);
		statePrefab.AddComponent<Languages>();
		statePrefab.AddComponent<AudioSource>();

		gamePrefab = Prefab("Game");
		gamePrefab.AddComponent<Game>().statePrefab = statePrefab;
		gamePrefab.AddComponent<GameInput>();

		netSyncPrefab = Prefab("NetSync");
		netSyncPrefab.AddComponent<NetSync>();
		netSyncPrefab.AddComponent<NetworkView>();
		Network.RegisterPrefab(netSyncPrefab);

		lampPrefab = Prefab("Lamp");
		lampPrefab.AddComponent<Lamp>();
		Quad("Mesh", lampPrefab.transform, 0, 0, 0, 1, 1);
		lampPrefab.transform.localScale = new Vector3(0.05f, 0.05f, 1);

		knobPrefab = Prefab("Knob");
		knobPrefab.AddComponent<MeshFilter>();
		knobPrefab.AddComponent<MeshRenderer>().material.mainTexture = Blank("Knob", 4);
		knobPrefab.AddComponent<BoxCollider>();
		knobPrefab.transform.localScale = new Vector3(0.06f, 0.1f, 1);

		foreach (GameObject prefab in new[] { guiPrefab, statePrefab, gamePrefab, netSyncPrefab, lampPrefab, knobPrefab }) EngineLoop.MakePrefab(prefab);
	}

	static void Build(int level)
	{
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		// At z -100 the camera lies behind every object, which sit between z 0 and -4, so rays
		// cast along +z from it reach them all.
		camera.transform.position = new Vector3(0, 0, -100);
		if (level == 0) BuildIntro(); else BuildMain();
	}

	static void BuildIntro()
	{
		GameObject go = new GameObject("IntroScene");
		IntroScene intro = go.AddComponent<IntroScene>();
		intro.titleTexture = Blank("Title", 16);
		intro.loadingTexture = Blank("Loading", 16);
		intro.promoTextures = new[] { Blank("Promo 0", 16), Blank("Promo 1", 16), Blank("Promo 2", 16) };
		intro.guiPrefab = guiPrefab;
		go.AddComponent<Languages>();
		go.AddComponent<GameInput>();
	}

	static void BuildMain()
	{
		// Seed wakes first: it hands the scene to Game, which puts the screens in Menu mode.
		Seed seed = new GameObject("Seed").AddComponent<Seed>();
		seed.gamePrefab = gamePrefab;
		seed.mode = Game.Mode.Menu;

		GameObject net = new GameObject("Net");
		net.AddComponent<Net>().netSyncPrefab = netSyncPrefab;
		// Announcements go to this machine unless a setting names another address.
		net.AddComponent<LANBroadcastService>().broadcastAddress = Settings.Get("MONITOR_BROADCAST_ADDRESS") ?? "127.0.0.1";

		new GameObject("Menu").AddComponent<Menu>().guiPrefab = guiPrefab;
		new GameObject("Preferences").AddComponent<Preferences>().guiPrefab = guiPrefab;

		GameObject monitor = new GameObject("Monitor");
		monitor.AddComponent<Monitor>().guiPrefab = guiPrefab;
		Transform m = monitor.transform;
		Lamp(m, "Lamp Connection", -0.75f, 0.44f);
		Lamp(m, "Lamp Battery Recording", -0.65f, 0.44f);
		Lamp(m, "Lamp Battery Self", 0.75f, 0.44f);
		GameObject circle = Quad("Waiting Circle", m, 0, 0, -4, 0.15f, 0.15f);
		circle.AddComponent<Mesh3D>();
		Mesh3D.SetUVMapping(circle.GetComponent<MeshFilter>().mesh, new Vector2(Game.GUI_UV_WAITING_CIRCLE.x, Game.GUI_UV_WAITING_CIRCLE.y), new Vector2(Game.GUI_UV_WAITING_CIRCLE.z, Game.GUI_UV_WAITING_CIRCLE.w));
		Text(Empty("Battery Percentage", m, -0.65f, 0.38f, -1).transform, "Text", 0.1f, 0.04f);

		GameObject anchor = Empty("VideoPreviewAnchor", m, 0, 0.13f, -1);
		GameObject preview = Quad("VideoPreview", anchor.transform, 0, 0.13f, -1, 1, 1);
		preview.AddComponent<BoxCollider>();
		preview.AddComponent<VideoPreview>();
		Text(anchor.transform, "Timestamp", 0.2f, 0.04f);
		Quad("Symbol Finger Gesture", m, -0.3f, -0.05f, -1.5f, 0.06f, 0.06f);
		Quad("Symbol Pinch Gesture", m, 0.3f, -0.05f, -1.5f, 0.06f, 0.06f);
		Quad("Symbol No Camera", m, 0, 0.13f, -1.5f, 0.15f, 0.15f).SetActive(false);

		GameObject audio = Empty("AudioManager", m, 0, 0, -1);
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioManager>();
		GameObject talk = Quad("TalkToBaby", audio.transform, 0, -0.42f, -1, 0.24f, 0.12f);
		talk.AddComponent<BoxCollider>();
		Lamp(talk.transform, "Lamp Left", -0.12f, -0.42f);
		Lamp(talk.transform, "Lamp Right", 0.12f, -0.42f);
		talk.AddComponent<TalkToBaby>();

		GameObject sensitivity = Empty("AudioSensitivity", audio.transform, 0, -0.17f, -1);
		AudioSensitivity s = sensitivity.AddComponent<AudioSensitivity>();
		s.sensitivityLampPrefab = lampPrefab;
		s.knobPrefab = knobPrefab;
		Quad("SensitivityBackground", sensitivity.transform, 0, -0.17f, -1, 0.9f, 0.08f);
		Quad("SensitivityLampsBackground", sensitivity.transform, 0, -0.12f, -1, 0.9f, 0.06f);

		GameObject volume = Empty("AudioVolume", audio.transform, 0, -0.29f, -1);
		volume.AddComponent<AudioVolume>().knobPrefab = knobPrefab;
		Quad("VolumeBackground", volume.transform, 0, -0.29f, -1, 0.9f, 0.06f);

		Empty("VideoManager", m, 0, 0, 0).AddComponent<VideoManager>();
	}

	static GameObject Prefab(string name)
	{
		return new GameObject(name);
	}

	static GameObject Empty(string name, Transform parent, float x, float y, float z)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = new Vector3(x, y, z);
		return go;
	}

	static GameObject Quad(string name, Transform parent, float x, float y, float z, float w, float h)
	{
		GameObject go = Empty(name, parent, x, y, z);
		go.transform.localScale = new Vector3(w, h, 1);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().material.mainTexture = Blank(name, 4);
		return go;
	}

	static void Lamp(Transform parent, string name, float x, float y)
	{
		GameObject go = Empty(name, parent, x, y, -1.2f);
		go.transform.localScale = new Vector3(0.05f, 0.05f, 1);
		Quad("Mesh", go.transform, x, y, -1.2f, 0.05f, 0.05f);
		go.AddComponent<Lamp>();
	}

	static void Text(Transform parent, string name, float w, float h)
	{
		GameObject go = Empty(name, parent, parent.position.x, parent.position.y, parent.position.z - 0.1f);
		go.transform.localScale = new Vector3(w, h, 1);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<CCText>().Text = "";
	}

	/// <summary>Blank placeholder art: a grey square.</summary>
	static Texture2D Blank(string name, int size)
	{
		Texture2D t = new Texture2D(size, size) { name = name };
		Color32[] pixels = new Color32[size * size];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(128, 128, 128, 255);
		t.SetPixels32(pixels);
		return t;
	}
}
