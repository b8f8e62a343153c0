using UnityEngine;
using System.Collections.Generic;

public delegate void TouchDelegate();
public delegate void TouchDelegateInfo(GUITouchDown g);
public delegate void PlaySoundDelegate(int id);
public delegate void GameDelegate();
public delegate void DropdownDelegate(int id);
public delegate void TextInputDelegate(string text);
public delegate int DropdownOpenDelegate(int containerID, DropdownDelegate dropdownSelect, RadioBox rB);

/// <summary>
/// The finger and screen position of a new touch.
/// </summary>
public class GUITouchDown
{
	public int finger;
	public Vector2 position;

	public GUITouchDown(int f, Vector2 p)
	{
		finger = f;
		position = p;
	}
}

/// <summary>
/// Builds a screen's GUI out of quads: containers hold elements placed by alignment and offset, or
/// stacked top-down. Each Add method returns the index of the new element in its list. The int beside
/// each UV rectangle picks one of the prefab's materials.
/// </summary>
public class MyGUI : MonoBehaviour
{
	public enum GUIAlignment { Left, Right, Top, Bottom, Center };
	public enum GUIBackground { None, Quad, QuadWithCollider, NinePatch };

	public Material[] materials;

	public List<Container> containers = new List<Container>();
	public List<MyGUIElement> images = new List<MyGUIElement>();
	public List<MyGUIElement> buttons = new List<MyGUIElement>();
	public List<MyGUIElement> imageButtons = new List<MyGUIElement>();
	public List<MyGUIElement> dims = new List<MyGUIElement>();
	public List<LabelCC> labelsCC = new List<LabelCC>();
	public List<TextInput> textInputs = new List<TextInput>();

	/// <summary>
	/// Height in view units of one unit of text size, for the stacked elements.
	/// </summary>
	public static float STACK_HEIGHT = 0.3f;
	/// <summary>
	/// Elements lie this much in front of their container.
	/// </summary>
	public static float ELEMENT_Z = 0.1f;
	public static int CLICK_SOUND = (int)State.Sound.Click;

	private PlaySoundDelegate playSound;
	internal GameInput gameInput;
	private Vector3 size;
	private TextInput inFocus;
	private string textBeforeFocus;
	private int dropdownDialog = -1;

	public void Initialize(int lang, PlaySoundDelegate p, GameInput g)
	{
		playSound = p;
		gameInput = g;
		gameInput.gui = this;
		gameInput.zLevel = float.MaxValue;
	}

	void Update()
	{
		if (inFocus == null || !inFocus) return;
		foreach (char c in Input.inputString)
		{
			if (c == '\n' || c == '\r')
			{
				TextInput input = inFocus;
				inFocus = null;
				input.SetFocus(false);
				input.onEditEnd(input.value);
				return;
			}
			else if (c == '\b')
			{
				if (inFocus.value.Length > 0) inFocus.UpdateTextInput(inFocus.value.Substring(0, inFocus.value.Length - 1));
			}
			else if (inFocus.value.Length < inFocus.maxLength)
			{
				inFocus.UpdateTextInput(inFocus.value + c);
			}
		}
	}

	// screen

	public void CenterOnScreen(Transform t)
	{
		Vector3 c = Camera.main.transform.position;
		t.position = new Vector3(c.x, c.y, 0);
	}

	/// <summary>
	/// The GUI takes the camera's view: aspect units wide and 1 unit high.
	/// </summary>
	public void ResizeToScreenSize(Transform t)
	{
		t.localScale = Vector3.one;
		size = new Vector3(Camera.main.orthographicSize * 2f * Camera.main.aspect, Camera.main.orthographicSize * 2f, 1f);
	}

	public Vector3 GetSize()
	{
		return size;
	}

	public Vector3 GetCenter()
	{
		return transform.position;
	}

	public void SetGameInputZLevel(float z)
	{
		gameInput.zLevel = z;
	}

	public void ResetGameInputZLevel()
	{
		gameInput.zLevel = float.MaxValue;
	}

	/// <summary>
	/// Ends the edit of a text input without handing its text on; the text shown before comes back.
	/// </summary>
	public void DeleteGUIInFocus()
	{
		if (inFocus != null && inFocus)
		{
			inFocus.UpdateTextInput(textBeforeFocus);
			inFocus.SetFocus(false);
		}
		inFocus = null;
	}

	internal void Focus(TextInput input)
	{
		DeleteGUIInFocus();
		inFocus = input;
		textBeforeFocus = input.value;
		input.UpdateTextInput("");
		input.SetFocus(true);
	}

	internal void PlayClick()
	{
		if (playSound != null) playSound(CLICK_SOUND);
	}

	// containers

	/// <summary>
	/// A container of the GUI's whole size, at its centre.
	/// </summary>
	public int AddContainer()
	{
		return NewContainer(transform, size, transform.position, true);
	}

	/// <summary>
	/// A fixed container is centred on the position. Otherwise the position is its top centre and it
	/// grows downward with what is stacked into it.
	/// </summary>
	public int AddContainer(int parent, Vector3 s, Vector3 position, bool isFixed)
	{
		return NewContainer(containers[parent].transform, s, position, isFixed);
	}

	public int AddContainer(int parent, Vector3 s, Vector3 position, TouchDelegate onTouch, MyGUI.GUIBackground background, int material, Vector4 uv, bool isFixed)
	{
		int id = AddContainer(parent, s, position, isFixed);
		Container c = containers[id];
		if (background != GUIBackground.None)
		{
			MyGUIElement e = NewQuad("Background", c.transform, new Vector3(s.x, s.y, 1), c.GetCenter(), material, uv, background == GUIBackground.QuadWithCollider);
			e.onTouch = onTouch;
			c.background = e.gameObject;
		}
		return id;
	}

	/// <summary>
	/// A fixed container whose top centre is given; what is stacked into it scrolls with a drag on
	/// its background, and only what lies inside its rectangle shows.
	/// </summary>
	public int AddContainerScrollable(int parent, Vector3 s, Vector2 top, MyGUI.GUIBackground background, int material, Vector4 uv, int materialTop, Vector4 uvTop, int materialBottom, Vector4 uvBottom)
	{
		Vector3 center = new Vector3(top.x, top.y - s.y / 2f, containers[parent].transform.position.z);
		int id = AddContainer(parent, s, center, null, background, material, uv, true);
		Container c = containers[id];
		c.content = new GameObject("Content").transform;
		c.content.parent = c.transform;
		c.content.position = c.transform.position;
		if (c.background != null)
		{
			c.background.GetComponent<MyGUIElement>().onTouchInfo = c.BeginScroll;
		}
		float blend = s.y * 0.05f;
		NewQuad("Blend Top", c.transform, new Vector3(s.x, blend, 1), new Vector3(center.x, top.y - blend / 2f, center.z - ELEMENT_Z * 2f), materialTop, uvTop, false);
		NewQuad("Blend Bottom", c.transform, new Vector3(s.x, blend, 1), new Vector3(center.x, top.y - s.y + blend / 2f, center.z - ELEMENT_Z * 2f), materialBottom, uvBottom, false);
		return id;
	}

	private int NewContainer(Transform parent, Vector3 s, Vector3 position, bool isFixed)
	{
		GameObject go = new GameObject("Container " + containers.Count);
		go.transform.parent = parent;
		go.transform.position = position;
		Container c = go.AddComponent<Container>();
		c.Initialize(this, s, isFixed);
		containers.Add(c);
		return containers.Count - 1;
	}

	// images and buttons

	public int AddImage(int container, Vector3 s, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, Vector4 uv, int material)
	{
		Container c = containers[container];
		images.Add(NewQuad("Image", c.Parent(), s, c.Place(s, h, hOffset, v, vOffset), material, uv, false));
		return images.Count - 1;
	}

	/// <summary>
	/// Stacked below what the container holds.
	/// </summary>
	public int AddImage(int container, Vector3 s, Vector4 uv, int material)
	{
		Container c = containers[container];
		images.Add(NewQuad("Image", c.Parent(), s, c.Stack(s.y), material, uv, false));
		c.Clip();
		return images.Count - 1;
	}

	public int AddButton(int container, Vector3 s, TouchDelegate onTouch, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, Vector4 uv, int material)
	{
		return AddButton(container, s, onTouch, h, hOffset, v, vOffset, uv, material, true);
	}

	/// <summary>
	/// playsSound: whether a touch plays the click.
	/// </summary>
	public int AddButton(int container, Vector3 s, TouchDelegate onTouch, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, Vector4 uv, int material, bool playsSound)
	{
		Container c = containers[container];
		MyGUIElement e = NewQuad("Button", c.Parent(), s, c.Place(s, h, hOffset, v, vOffset), material, uv, true);
		e.onTouch = onTouch;
		e.playsSound = playsSound;
		buttons.Add(e);
		return buttons.Count - 1;
	}

	public int AddImageButton(int container, Vector3 s, TouchDelegateInfo onTouch, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, Vector4 uv, int material)
	{
		Container c = containers[container];
		MyGUIElement e = NewQuad("Image Button", c.Parent(), s, c.Place(s, h, hOffset, v, vOffset), material, uv, true);
		e.onTouchInfo = onTouch;
		e.playsSound = true;
		imageButtons.Add(e);
		return imageButtons.Count - 1;
	}

	/// <summary>
	/// A half-dark quad over the whole container that takes every touch there.
	/// </summary>
	public int AddDim(int container, TouchDelegate onTouch)
	{
		Container c = containers[container];
		Vector3 s = c.GetSize();
		MyGUIElement e = NewQuad("Dim", c.transform, new Vector3(s.x, s.y, 1), c.GetCenter(), 0, new Vector4(0, 0, 1, 1), true);
		e.myRenderer.material.color = new Color(0, 0, 0, 0.5f);
		e.onTouch = onTouch;
		dims.Add(e);
		return dims.Count - 1;
	}

	// labels

	public int AddLabel(string text, int container, Vector3 s, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, float padding, float textSize, int textMaterial, MyGUI.GUIBackground background, Vector4 uv)
	{
		return AddLabel(text, container, s, h, hOffset, v, vOffset, padding, textSize, textMaterial, background, uv, 0);
	}

	public int AddLabel(string text, int container, Vector3 s, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset, float padding, float textSize, int textMaterial, MyGUI.GUIBackground background, Vector4 uv, int material)
	{
		Container c = containers[container];
		return NewLabel(text, c.Parent(), s, c.Place(s, h, hOffset, v, vOffset), padding, textMaterial, background, uv, material);
	}

	/// <summary>
	/// Stacked below what the container holds, as wide as the container.
	/// </summary>
	public int AddLabel(string text, int container, MyGUI.GUIAlignment alignment, MyGUI.GUIBackground background, float offset, float padding, float textSize, int textMaterial, int material, Vector4 uv)
	{
		Container c = containers[container];
		Vector3 s = new Vector3(c.GetSize().x, textSize * STACK_HEIGHT + padding * 2f, 1f);
		int id = NewLabel(text, c.Parent(), s, c.Stack(s.y) + new Vector3(offset, 0, 0), padding, textMaterial, background, uv, material);
		c.Clip();
		return id;
	}

	/// <summary>
	/// A stacked label with an icon at its left; padding holds left, right, top and bottom.
	/// </summary>
	public int AddImageLabel(string text, int container, MyGUI.GUIAlignment alignment, MyGUI.GUIBackground background, float offset, Vector4 padding, float textSize, int material, Vector4 uv, int imageMaterial, Vector4 imageUV, float imageSize, int textMaterial)
	{
		Container c = containers[container];
		Vector3 s = new Vector3(c.GetSize().x, Mathf.Max(textSize * STACK_HEIGHT, imageSize) + padding.z + padding.w, 1f);
		Vector3 position = c.Stack(s.y) + new Vector3(offset, 0, 0);
		int id = NewLabel(text, c.Parent(), s, position, 0, textMaterial, background, uv, material);
		LabelCC label = labelsCC[id];
		label.text.transform.parent = null;
		label.text.transform.localScale = new Vector3(s.x - padding.x - padding.y, s.y - padding.z - padding.w, 1f);
		label.text.transform.parent = label.transform;
		label.text.transform.position = position + new Vector3((padding.x - padding.y) / 2f, (padding.w - padding.z) / 2f, -ELEMENT_Z);
		NewQuad("Icon", label.transform, new Vector3(imageSize, imageSize, 1f), new Vector3(position.x - s.x / 2f + padding.x / 2f, position.y, position.z - ELEMENT_Z), imageMaterial, imageUV, false);
		c.Clip();
		return id;
	}

	private int NewLabel(string text, Transform parent, Vector3 s, Vector3 position, float padding, int textMaterial, MyGUI.GUIBackground background, Vector4 uv, int material)
	{
		LabelCC label = NewQuad<LabelCC>("Label", parent, s, position, material, uv, background == GUIBackground.QuadWithCollider);
		label.myRenderer.enabled = background != GUIBackground.None;
		// A padding that would leave no room for the text is not applied.
		if (padding * 2f >= Mathf.Min(s.x, s.y)) padding = 0;
		label.text = NewText(label.transform, new Vector3(s.x - padding * 2f, s.y - padding * 2f, 1f), position, textMaterial, text);
		labelsCC.Add(label);
		return labelsCC.Count - 1;
	}

	private CCText NewText(Transform parent, Vector3 s, Vector3 position, int material, string text)
	{
		GameObject go = new GameObject("Text");
		go.transform.localScale = s;
		go.transform.position = position + new Vector3(0, 0, -ELEMENT_Z);
		go.transform.parent = parent;
		go.AddComponent<MeshRenderer>().material = new Material(materials[material]);
		CCText t = go.AddComponent<CCText>();
		t.Text = text;
		return t;
	}

	// dropdowns and radios

	/// <summary>
	/// Shows the chosen option; a touch opens a dialog that open fills, and a radio chosen there is
	/// handed to select and shown.
	/// </summary>
	public int AddDropdown(string[] options, int selected, int container, MyGUI.GUIAlignment alignment, MyGUI.GUIBackground background, float offset, float padding, float textSize, int material, Vector4 uv, DropdownDelegate select, DropdownOpenDelegate open, Vector4 openUV, int openMaterial, int textMaterial)
	{
		int id = AddLabel(selected >= 0 && selected < options.Length ? options[selected] : " ", container, alignment, background, offset, padding, textSize, textMaterial, material, uv);
		LabelCC label = labelsCC[id];
		if (label.GetComponent<BoxCollider>() == null) label.gameObject.AddComponent<BoxCollider>();
		Vector3 s = label.transform.localScale;
		Vector3 p = label.transform.position;
		NewQuad("Open", label.transform, new Vector3(s.y * 0.6f, s.y * 0.6f, 1f), new Vector3(p.x + s.x / 2f - s.y * 0.5f, p.y, p.z - ELEMENT_Z), openMaterial, openUV, false);
		label.dropdownOptions = options;
		label.onSelect = select;
		label.onOpen = open;
		label.playsSound = true;
		return id;
	}

	internal void OpenDropdown(LabelCC dropdown)
	{
		Container main = containers[0];
		dropdownDialog = AddContainer(0, size, new Vector3(GetCenter().x, GetCenter().y, main.transform.position.z - 10f), true);
		int dim = AddDim(dropdownDialog, CloseDropdown);
		SetGameInputZLevel(dims[dim].transform.position.z);
		int box = AddContainer(dropdownDialog, new Vector3(size.x * 0.85f, size.y * 0.75f, 1f), new Vector3(GetCenter().x, GetCenter().y + 0.4f, containers[dropdownDialog].transform.position.z - 2f), false);
		RadioBox rB = new RadioBox();
		DropdownDelegate choose = delegate (int i)
		{
			CloseDropdown();
			dropdown.SetText(dropdown.dropdownOptions[i]);
			dropdown.onSelect(i);
		};
		rB.Check(dropdown.onOpen(box, choose, rB));
	}

	private void CloseDropdown()
	{
		if (dropdownDialog == -1) return;
		Destroy(containers[dropdownDialog].gameObject);
		ResetGameInputZLevel();
		dropdownDialog = -1;
	}

	/// <summary>
	/// A stacked row with a radio button at its left; a touch hands its index to select.
	/// </summary>
	public int AddRadio(string text, int container, MyGUI.GUIAlignment alignment, MyGUI.GUIBackground background, float offset, float padding, float textSize, int textMaterial, int material, Vector4 uv, DropdownDelegate select, int index, Vector4 uvOn, Vector4 uvOff, RadioBox rB, int radioMaterial)
	{
		int id = AddLabel(text, container, alignment, background, offset, padding, textSize, textMaterial, material, uv);
		LabelCC label = labelsCC[id];
		if (label.GetComponent<BoxCollider>() == null) label.gameObject.AddComponent<BoxCollider>();
		Vector3 s = label.transform.localScale;
		Vector3 p = label.transform.position;
		label.radioButton = NewQuad("Radio", label.transform, new Vector3(s.y * 0.6f, s.y * 0.6f, 1f), new Vector3(p.x - s.x / 2f + s.y * 0.5f, p.y, p.z - ELEMENT_Z), radioMaterial, uvOff, false);
		label.radioIndex = index;
		label.uvOn = uvOn;
		label.uvOff = uvOff;
		label.onSelect = select;
		label.playsSound = true;
		rB.radios.Add(label);
		return id;
	}

	// text input

	/// <summary>
	/// A stacked field: a touch gives it the focus, typed text edits it up to maxLength, and the end of
	/// the edit hands the text to onEditEnd.
	/// </summary>
	public int AddTextInput(string text, int container, MyGUI.GUIAlignment alignment, MyGUI.GUIBackground background, float offset, float padding, float textSize, int material, Vector4 uv, int inputMaterial, Vector4 inputUV, int cursorMaterial, Vector4 cursorUV, int openMaterial, Vector4 openUV, int maxLength, TextInputDelegate onEditEnd, int textMaterial)
	{
		Container c = containers[container];
		Vector3 s = new Vector3(c.GetSize().x, textSize * STACK_HEIGHT + padding * 2f, 1f);
		Vector3 p = c.Stack(s.y) + new Vector3(offset, 0, 0);
		TextInput input = NewQuad<TextInput>("Text Input", c.Parent(), s, p, material, uv, true);
		input.playsSound = true;
		NewQuad("Field", input.transform, new Vector3(s.x * 0.6f, s.y * 0.8f, 1f), new Vector3(p.x, p.y, p.z - ELEMENT_Z), inputMaterial, inputUV, false);
		input.text = NewText(input.transform, new Vector3(s.x * 0.6f, s.y * 0.8f, 1f), new Vector3(p.x, p.y, p.z - ELEMENT_Z), textMaterial, text);
		input.cursor = NewQuad("Cursor", input.transform, new Vector3(s.y * 0.1f, s.y * 0.6f, 1f), new Vector3(p.x + s.x * 0.3f, p.y, p.z - ELEMENT_Z * 2f), cursorMaterial, cursorUV, false).gameObject;
		input.open = NewQuad("Open", input.transform, new Vector3(s.y * 0.6f, s.y * 0.6f, 1f), new Vector3(p.x + s.x / 2f - s.y * 0.5f, p.y, p.z - ELEMENT_Z), openMaterial, openUV, false).gameObject;
		input.value = text;
		input.maxLength = maxLength;
		input.onEditEnd = onEditEnd;
		input.SetFocus(false);
		textInputs.Add(input);
		c.Clip();
		return textInputs.Count - 1;
	}

	// quads

	private MyGUIElement NewQuad(string name, Transform parent, Vector3 s, Vector3 position, int material, Vector4 uv, bool withCollider)
	{
		return NewQuad<MyGUIElement>(name, parent, s, position, material, uv, withCollider);
	}

	private T NewQuad<T>(string name, Transform parent, Vector3 s, Vector3 position, int material, Vector4 uv, bool withCollider) where T : MyGUIElement, new()
	{
		GameObject go = new GameObject(name);
		go.transform.localScale = new Vector3(s.x, s.y, 1f);
		go.transform.position = position;
		go.transform.parent = parent;
		Mesh3D.SetUVMapping(go.AddComponent<MeshFilter>().mesh, new Vector2(uv.x, uv.y), new Vector2(uv.z, uv.w));
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.material = new Material(materials[material]);
		if (withCollider) go.AddComponent<BoxCollider>();
		T e = go.AddComponent<T>();
		e.gui = this;
		e.myRenderer = r;
		return e;
	}
}

/// <summary>
/// A rectangle of the GUI that places its elements.
/// </summary>
public class Container : MonoBehaviour
{
	public GameObject background;
	public Transform content;
	public int scrollFinger = -1;

	private MyGUI gui;
	private Vector3 size;
	private bool isFixed;
	private float zLevel;
	private float stacked;
	private float scroll;
	private float lastScrollY;

	public void Initialize(MyGUI g, Vector3 s, bool f)
	{
		gui = g;
		size = s;
		isFixed = f;
	}

	public Vector3 GetSize()
	{
		return isFixed ? size : new Vector3(size.x, stacked, size.z);
	}

	public Vector3 GetCenter()
	{
		Vector3 p = transform.position;
		return isFixed ? p : new Vector3(p.x, p.y - stacked / 2f, p.z);
	}

	/// <summary>
	/// Elements added from now on lie this much further in front.
	/// </summary>
	public void AddZLevel(float z)
	{
		zLevel += z;
	}

	/// <summary>
	/// Places an existing object in this container, as an element of the given size.
	/// </summary>
	public void AddElement(Transform t, Vector3 s, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset)
	{
		t.parent = transform;
		t.localScale = new Vector3(s.x, s.y, t.localScale.z);
		t.position = Place(s, h, hOffset, v, vOffset);
	}

	internal Transform Parent()
	{
		return content != null ? content : transform;
	}

	internal Vector3 Place(Vector3 s, MyGUI.GUIAlignment h, float hOffset, MyGUI.GUIAlignment v, float vOffset)
	{
		Vector3 c = GetCenter();
		Vector3 d = GetSize();
		float x = c.x + hOffset;
		if (h == MyGUI.GUIAlignment.Left) x = c.x - d.x / 2f + hOffset + s.x / 2f;
		else if (h == MyGUI.GUIAlignment.Right) x = c.x + d.x / 2f - hOffset - s.x / 2f;
		float y = c.y + vOffset;
		if (v == MyGUI.GUIAlignment.Top) y = c.y + d.y / 2f - vOffset - s.y / 2f;
		else if (v == MyGUI.GUIAlignment.Bottom) y = c.y - d.y / 2f + vOffset + s.y / 2f;
		return new Vector3(x, y, c.z - MyGUI.ELEMENT_Z - zLevel);
	}

	/// <summary>
	/// The centre of the next stacked element of the given height.
	/// </summary>
	internal Vector3 Stack(float height)
	{
		Transform t = Parent();
		float top = isFixed ? t.position.y + size.y / 2f : t.position.y;
		Vector3 p = new Vector3(t.position.x, top - stacked - height / 2f, t.position.z - MyGUI.ELEMENT_Z - zLevel);
		stacked += height;
		return p;
	}

	internal void BeginScroll(GUITouchDown g)
	{
		scrollFinger = g.finger;
		lastScrollY = g.position.y;
	}

	void Update()
	{
		if (scrollFinger < 0) return;
		GameInput input = gui.gameInput;
		if (input.isTouchMoved[scrollFinger])
		{
			float y = input.touchPosition[scrollFinger].y;
			scroll = Mathf.Clamp(scroll + (y - lastScrollY) * gui.GetSize().y / Screen.height, 0, Mathf.Max(0, stacked - size.y));
			lastScrollY = y;
			content.position = new Vector3(transform.position.x, transform.position.y + scroll, transform.position.z);
			Clip();
		}
		if (input.isTouchUp[scrollFinger]) scrollFinger = -1;
	}

	/// <summary>
	/// In a scrolling container only the elements inside its rectangle show and take touches.
	/// </summary>
	internal void Clip()
	{
		if (content == null) return;
		float top = transform.position.y + size.y / 2f, bottom = transform.position.y - size.y / 2f;
		foreach (Transform t in content)
		{
			float half = t.localScale.y / 2f;
			t.gameObject.SetActive(t.position.y + half <= top + 0.0001f && t.position.y - half >= bottom - 0.0001f);
		}
	}
}

/// <summary>
/// An image, button, image button, dim or container background: a quad that a touch may reach.
/// </summary>
public class MyGUIElement : MonoBehaviour
{
	public MyGUI gui;
	public MeshRenderer myRenderer;
	public TouchDelegate onTouch;
	public TouchDelegateInfo onTouchInfo;
	public bool playsSound;

	public virtual void TouchDown(GUITouchDown g)
	{
		if (playsSound) gui.PlayClick();
		if (onTouch != null) onTouch();
		if (onTouchInfo != null) onTouchInfo(g);
	}

	public virtual void Show()
	{
		if (myRenderer != null) myRenderer.enabled = true;
		if (collider != null) collider.enabled = true;
	}

	public virtual void Hide()
	{
		if (myRenderer != null) myRenderer.enabled = false;
		if (collider != null) collider.enabled = false;
	}

	public void SetAlpha(float a)
	{
		Color c = myRenderer.material.color;
		myRenderer.material.color = new Color(c.r, c.g, c.b, a);
	}
}

/// <summary>
/// A text on an optional background; dropdowns and radios are labels too.
/// </summary>
public class LabelCC : MyGUIElement
{
	public CCText text;
	public string[] dropdownOptions;
	public DropdownDelegate onSelect;
	public DropdownOpenDelegate onOpen;
	public MyGUIElement radioButton;
	public int radioIndex;
	public Vector4 uvOn;
	public Vector4 uvOff;

	public void SetText(string t)
	{
		text.Text = t;
	}

	public override void TouchDown(GUITouchDown g)
	{
		base.TouchDown(g);
		if (onOpen != null) gui.OpenDropdown(this);
		else if (onSelect != null) onSelect(radioIndex);
	}

	public override void Hide()
	{
		base.Hide();
		text.renderer.enabled = false;
	}

	public override void Show()
	{
		base.Show();
		text.renderer.enabled = true;
	}
}

/// <summary>
/// The radios of an open dropdown; one of them is checked.
/// </summary>
public class RadioBox
{
	public List<LabelCC> radios = new List<LabelCC>();

	public void Check(int index)
	{
		foreach (LabelCC r in radios)
		{
			Vector4 uv = r.radioIndex == index ? r.uvOn : r.uvOff;
			Mesh3D.SetUVMapping(r.radioButton.GetComponent<MeshFilter>().mesh, new Vector2(uv.x, uv.y), new Vector2(uv.z, uv.w));
		}
	}
}

/// <summary>
/// A field that takes typed text while it has the focus.
/// </summary>
public class TextInput : MyGUIElement
{
	public CCText text;
	public GameObject cursor;
	public GameObject open;
	public string value;
	public int maxLength;
	public TextInputDelegate onEditEnd;

	public override void TouchDown(GUITouchDown g)
	{
		base.TouchDown(g);
		gui.Focus(this);
	}

	public void UpdateTextInput(string t)
	{
		value = t;
		text.Text = t;
	}

	internal void SetFocus(bool f)
	{
		cursor.SetActive(f);
		open.SetActive(!f);
	}
}
