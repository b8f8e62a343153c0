using UnityEngine;

/// <summary>
/// A quad whose texture rectangle can be set, placed by its borders from the view's upper-left
/// corner.
/// </summary>
public class Mesh3D : MonoBehaviour
{
	public float borderTop;
	public float borderLeft;

	/// <summary>
	/// Maps the quad's corners to the rectangle from uv0 (lower left) to uv1 (upper right).
	/// </summary>
	public static void SetUVMapping(Mesh mesh, Vector2 uv0, Vector2 uv1)
	{
		mesh.uv = new Vector2[] { new Vector2(uv0.x, uv0.y), new Vector2(uv1.x, uv0.y), new Vector2(uv0.x, uv1.y), new Vector2(uv1.x, uv1.y) };
	}

	/// <summary>
	/// The centre goes borderLeft right of the view's left edge and borderTop below its top edge.
	/// </summary>
	public void SetPosition()
	{
		Camera cam = Camera.main;
		Vector3 c = cam.transform.position;
		float halfHeight = cam.orthographicSize;
		float halfWidth = halfHeight * cam.aspect;
		transform.position = new Vector3(c.x - halfWidth + borderLeft, c.y + halfHeight - borderTop, transform.position.z);
	}
}
