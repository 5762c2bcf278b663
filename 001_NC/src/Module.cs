/*
 * Describes one placeable tile: four serialized corner flags read by index, a 32-unit import box
 * around its position, and a matrix that maps its local 32×32 footprint onto a 0..1 square. The
 * editor gizmo draws that square and one marker per corner.
 */
using UnityEngine;

[SelectionBase]
public class Module : MonoBehaviour
{
	[SerializeField] private bool corner0;
	[SerializeField] private bool corner1;
	[SerializeField] private bool corner2;
	[SerializeField] private bool corner3;

	public Bounds importBounds => new Bounds(transform.position, Vector3.one * 32);

	public bool GetCornerAt(int index)
	{
		switch (index)
		{
			case 0:
				return corner0;
			case 1:
				return corner1;
			case 2:
				return corner2;
			case 3:
				return corner3;
			default:
				Debug.LogError("Corner out of bounds");
				return false;
		}
	}

	/// <summary>
	/// Local x and z in -16..16 map to 0..1. For example, x=-16 gives -16*(0.5/16)+0.5=0 and x=16
	/// gives 1, while y passes through as module-local height.
	/// </summary>
	public Matrix4x4 GetWorldToLerpMatrix()
	{
		return Matrix4x4.Translate(new Vector3(0.5f, 0, 0.5f)) *
			   Matrix4x4.Scale(new Vector3(0.5f / 16, 1, 0.5f / 16)) *
			   transform.worldToLocalMatrix;
	}

	private void OnDrawGizmos()
	{
		Gizmos.matrix = GetWorldToLerpMatrix().inverse;
		Gizmos.DrawWireCube(Vector3.one / 2, new Vector3(1, 0, 1));

		Gizmos.matrix = transform.localToWorldMatrix;
		// Corner i is drawn at (15,15) turned by Rotate2D90 i times, black when its flag is set
		// and bright white otherwise.
		Vector2 corner = new Vector2(15, 15);
		for (int i = 0; i < 4; i++)
		{
			Gizmos.color = this.GetCornerAt(i) ? Color.black : Color.white * 2;
			Gizmos.DrawCube(new Vector3(corner.x, 0, corner.y), new Vector3(2, 0.2f, 2));
			corner = corner.Rotate2D90();
		}
	}
}
