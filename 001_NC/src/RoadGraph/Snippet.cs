using System.Collections.Generic;
using UnityEngine;

namespace RoadGraph
{
	/// <summary>
	/// A piece of road between two junctions (or a junction and a dead end), as a polyline.
	/// </summary>
	[System.Serializable]
	public class Snippet
	{
		public List<Vector2> verts = new List<Vector2>();
		public Vector2 min;
		public Vector2 max;
		public float length;

		public int count { get => verts.Count; }

		/// <summary>
		/// Sets min, max and length from the points.
		/// </summary>
		public void CalculateBounds()
		{
			min = max = verts[0];
			length = 0;
			for (int i = 1; i < verts.Count; i++)
			{
				min = Vector2.Min(min, verts[i]);
				max = Vector2.Max(max, verts[i]);
				length += (verts[i] - verts[i - 1]).magnitude;
			}
		}
	}
}
