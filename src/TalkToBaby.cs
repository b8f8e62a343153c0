/*
 * Push-to-talk button: Select lights both lamps red and starts talk-to-baby audio. When that
 * finger lifts, Update ends it, turning the lamps off and stopping the audio. Awake needs child
 * objects named Lamp Left and Lamp Right.
 */
using UnityEngine;

public class TalkToBaby : MonoBehaviour
{

	private enum Modes
	{
		Off,
		Selected
	}

	
	private int finger;
	private Modes mode;
	private Game game;
	private State state;
	
	public Lamp lampLeft;
	public Lamp lampRight;

	private AudioManager audioManager;
	
	private void Awake ()
	{
		mode = Modes.Off;
		lampLeft = transform.Find ("Lamp Left").GetComponent<Lamp> ();
		lampRight = transform.Find ("Lamp Right").GetComponent<Lamp> ();
	}
	
	public void Initialize (State s, AudioManager aM)
	{
		audioManager = aM;
		state = s;
		game = state.game;
	}
	
	
	
	
	private void Update ()
	{
		
		if (mode == Modes.Selected) {

			if (game.gameInput.isTouchUp [finger]) {
				DeSelect ();	
			}
		}
		
	}
	
	
	
	public void Select (GUITouchDown g)
	{
		finger = g.finger;
		mode = Modes.Selected;
		lampLeft.SetState (Lamp.State.Red);
		lampRight.SetState (Lamp.State.Red);

		audioManager.StartClientTalkToBaby ();
	}
	
	private void DeSelect ()
	{
		SwitchOff ();
			audioManager.StopClientTalkToBaby ();
	}
	
	/// <summary>
	/// Resets mode and lamps only, without calling StopClientTalkToBaby.
	/// </summary>
	public void SwitchOff ()
	{
		mode = Modes.Off;
		lampLeft.SetState (Lamp.State.Off);
		lampRight.SetState (Lamp.State.Off);
	}
	
}
