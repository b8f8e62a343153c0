using UnityEngine;

/// <summary>
/// Reads the touches per finger and hands a new touch to what lies under it: a GUI element of the
/// registered GUI, the talk-to-baby button, a knob or the video preview. While a dialog has set a z
/// level, whatever lies behind it takes no touch.
/// </summary>
public class GameInput : MonoBehaviour
{
	public static int MAX_FINGERS = 10;

	public bool[] isTouchUp = new bool[MAX_FINGERS];
	public bool[] isTouchMoved = new bool[MAX_FINGERS];
	public Vector2[] touchPosition = new Vector2[MAX_FINGERS];
	public float lastTouchTime;
	public RaycastHit hit;

	public MyGUI gui;
	public float zLevel = float.MaxValue;

	private GameDelegate gameDelegate;

	public void Initialize(GameDelegate d)
	{
		gameDelegate = d;
	}

	/// <summary>
	/// The screen that built the GUI has gone: its elements and its z level no longer count.
	/// </summary>
	public void DeRegisterGUI()
	{
		gui = null;
		zLevel = float.MaxValue;
	}

	void Update()
	{
		for (int i = 0; i < MAX_FINGERS; i++)
		{
			isTouchUp[i] = false;
			isTouchMoved[i] = false;
		}

		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch t = Input.GetTouch(i);
			if (t.fingerId < 0 || t.fingerId >= MAX_FINGERS) continue;
			touchPosition[t.fingerId] = t.position;

			if (t.phase == TouchPhase.Began)
			{
				lastTouchTime = Time.time;
				TouchDown(t.fingerId, t.position);
			}
			else if (t.phase == TouchPhase.Moved)
			{
				isTouchMoved[t.fingerId] = true;
			}
			else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				isTouchUp[t.fingerId] = true;
			}
		}

		if (Input.touchCount > 0 && gameDelegate != null) gameDelegate();
	}

	/// <summary>
	/// The nearest collider at or in front of the z level takes the touch.
	/// </summary>
	private void TouchDown(int finger, Vector2 position)
	{
		GUITouchDown g = new GUITouchDown(finger, position);
		foreach (RaycastHit h in Physics.RaycastAll(Camera.main.ScreenPointToRay(position)))
		{
			if (h.point.z > zLevel + 0.001f) continue;

			GameObject go = h.collider.gameObject;
			MyGUIElement element = go.GetComponent<MyGUIElement>();
			if (element != null && (gui == null || element.gui != gui)) continue;
			hit = h;

			if (element != null)
			{
				element.TouchDown(g);
			}
			else if (go.GetComponent<TalkToBaby>() != null)
			{
				go.GetComponent<TalkToBaby>().Select(g);
			}
			else if (go.GetComponent<RasteredLever>() != null)
			{
				go.GetComponent<RasteredLever>().Select(finger);
			}
			else if (go.GetComponent<VideoPreview>() != null)
			{
				go.GetComponent<VideoPreview>().Select(g);
			}
			return;
		}
	}
}
