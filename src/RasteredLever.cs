/*
 * Touch slider that snaps to one of sixteen steps and sets either sensitivity or volume through
 * AudioManager. Both Initialize overloads must run before Start, which applies pos. After Select,
 * Update follows that finger's horizontal moves until it lifts. Local moves are saved in State,
 * and sensitivity is also sent to the remote side. SetPositionRemotely applies a received step
 * without saving or resending it.
 */
using UnityEngine;

public class RasteredLever : MonoBehaviour
{
	private enum Modes
	{
		Off,
		Selected
	}



	private int finger;
	private Modes mode;
	private Game game;
	private static float RASTER_STEPS = 16;
	/// <summary>
	/// One step in normalised width: 1/16 = 0.0625.
	/// </summary>
	public static float RASTER = 1.0f / RASTER_STEPS;
	public int pos;
	private State state;

	private Vector3 lowerLeftInPixel;
	private float widthInPixel;

	private AudioManager audioManager;
	
	public enum LeverType
	{
		Sensitivity,
		Volume
	}
	
	
	private LeverType type;
	

	
	private void Awake ()
	{
		mode = Modes.Off;
	}
	
	public void Initialize (LeverType t, int p, Vector3 lowerLeft, float width)
	{
		type = t;
		pos = p;
		lowerLeftInPixel = lowerLeft;
		widthInPixel = width;
		
	}
	
	public void Initialize (State s, AudioManager aM)
	{
		audioManager = aM;
		state = s;
		game = state.game;
	}
	
	private void Start ()
	{
		SetPositionLocally (pos);
	}
	
	
	private void Update ()
	{
			
			if (mode == Modes.Selected) {
	
				if (game.gameInput.isTouchMoved [finger]) {
	
					
					// The finger's position, normalised to 0..1 across the lever width.
					float pixelPosFinger	= (game.gameInput.touchPosition [finger].x - lowerLeftInPixel.x) / widthInPixel;
							
					pixelPosFinger 		= Mathf.Clamp	(pixelPosFinger,	0		,1);
		
					// Example: a lever 400 wide starting at x 100 with the finger at 300 gives
					// 0.5, and 0.5 / 0.0625 = 8. The ends are clamped to 1..15, so touch never
					// reaches 0 or 16.
					pos = (int)Mathf.Clamp	(Mathf.Round (pixelPosFinger / RASTER), 1, RASTER_STEPS - 1);
		
		
					SetPositionLocally (pos);
				}
			
				if (game.gameInput.isTouchUp [finger]) {
					mode = Modes.Off;
				}
			}
		
	}
	
	
	
	public void Select (int f)
	{
		finger = f;
		mode = Modes.Selected;
	}
	
	private void SetPositionLocally (int position)
	{
		SetPosition (position);
		
		if (type == LeverType.Sensitivity) {
			state.SetPreferenceSensitivityKnobPos (position);

			audioManager.SendSensitivityKnobPos	(position);
		} else   {
			if (type == LeverType.Volume) {

					state.SetPreferenceVolumeKnobPos (position);
			}
		}
		
	}
	
	private void SetPosition (int position)
	{
		Vector3 pos = transform.localPosition;
		// Step 8 puts the lever at x 0, step 1 at -0.4375 and step 15 at 0.4375.
		pos.x =  -0.5f + (position / RASTER_STEPS);
		transform.localPosition = pos;
		
		if (type == LeverType.Sensitivity) {
			audioManager.SetSensitivity (position, position * RASTER);
		} else {
			if (type == LeverType.Volume) {
				// Volume divides by 15, so step 15 is full volume 1.0.
				audioManager.SetVolume (position * 1.0f / 15.0f);
			}
		}
	}
	
	public void SetPositionRemotely (int position)
	{
		pos = position;
		SetPosition (position);
	}
	

	
}
