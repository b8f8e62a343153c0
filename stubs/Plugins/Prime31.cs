// Stand-in for the Prime31 plug-in's GUI base class: an empty behaviour.
namespace Prime31
{
	public class MonoBehaviourGUI : UnityEngine.MonoBehaviour
	{
	}
}
