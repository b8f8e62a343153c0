using UnityEngine;

/// <summary>
/// Bootstraps the scene. It reuses an existing controller or creates one, then passes it this
/// scene's mode.
/// </summary>
public class Seed : MonoBehaviour {
	
	//editor properties
	public GameObject gamePrefab;
	public Game.Mode mode;
	
	private Game game;

	void Awake () {
	
		//access game if already exists
		GameObject g = GameObject.Find("Game(Clone)");
		if(g == null){
			//create new game if doesnt exist
			game = (Instantiate(gamePrefab) as GameObject).GetComponent<Game>();
		} else { 
			game = g.GetComponent<Game>(); 
		}
		// Initialize runs on every scene load, whether the controller is new or reused.
		game.Initialize(mode);
	}
	
}
