using System.Collections.Generic;
using UnityEngine;

namespace RoadGraph
{
	/// <summary>
	/// A city block: the area enclosed by roads, given as the curbs around it in clockwise order,
	/// each curb starting where the previous one ends. min and max bound it in map space; bounds is
	/// the same box in world space (map x, y become world x, z).
	/// </summary>
	[System.Serializable]
	public class Block
	{
		public List<Curb> curbs = new List<Curb>();
		public Vector2 min;
		public Vector2 max;
		public Bounds bounds;
		public ModuleSet.ModuleType moduleSetType = ModuleSet.ModuleType.Residential;
	}
}
