/*
 * Displays a lamp state by pointing the UVs of the child object named "Mesh" at one quadrant of
 * its texture; SetState stores the state, recomputes the corners and applies them, and Awake
 * starts the lamp Off.
 */
using UnityEngine;

public class Lamp : MonoBehaviour {
	public enum State { Off, Red, Yellow, Green };
	State state;

	Vector2 uv0;
	Vector2 uv1;
	Mesh mesh;


	void Awake() {
		mesh = transform.Find("Mesh").GetComponent<MeshFilter>().mesh;
		SetState (State.Off);
	}

	public void SetState(State s) {
		state = s;
		SetUVs();
		Mesh3D.SetUVMapping (mesh, uv0, uv1);
	}

	public Lamp.State GetState() {
		return state;
	}

	private void SetUVs() {
		// uv0 and uv1 are opposite corners of a half-unit square; for example, Red spans (0.5,
		// 0.5) to (1, 1).
		switch (state) {
		case State.Off:
			uv0 = new Vector2(0.0f, 0.5f);
			uv1 = new Vector2(0.5f, 1.0f);
			break;
		case State.Red:
			uv0 = new Vector2(0.5f, 0.5f);
			uv1 = new Vector2(1.0f, 1.0f);
			break;
		case State.Yellow:
			uv0 = new Vector2(0.0f, 0.0f);
			uv1 = new Vector2(0.5f, 0.5f);
			break;
		case State.Green:
			uv0 = new Vector2(0.5f, 0.0f);
			uv1 = new Vector2(1.0f, 0.5f);
			break;
		}
	}
}
