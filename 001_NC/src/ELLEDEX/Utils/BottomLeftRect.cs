/*
 * Serializable rectangle stored as a bottom-left origin plus a size, from which min, max, center
 * and dimensions are derived; origin (10,20) with size (4,6) gives max (14,26) and center (12,23).
 */
using UnityEngine;

namespace ELLEDEX.Utils
{
	[System.Serializable]
	public class BottomLeftRect
	{
		[SerializeField] private Vector2 _origin;
		[SerializeField] private Vector2 _size;

		public BottomLeftRect(Vector2 origin, Vector2 size)
		{
			_origin = origin;
			_size = size;
		}

		public Vector2 min  => _origin;
		public Vector2 max  => _origin + _size;
		public Vector2 center  => _origin + _size/2;
		public Vector2 size  => _size;
		public float width  => _size.x;
		public float height  => _size.y;

		public override string ToString()
		{
			return min + " " + max + " (" + center + ")";
		}
	}
}
