// Stand-in for the CCText text plug-in: it holds its text; nothing is drawn.
using UnityEngine;

public class CCText : MonoBehaviour
{
	public string Text = "";
}
