/*
 * Puts the inspector-set texture on this object's material on wake.
 */
using UnityEngine;

public class SetTexture : MonoBehaviour {

	public Texture2D tex;
	
	void Awake () {
		transform.renderer.material.mainTexture = tex;
	}
	
}
