/*
 * Asset that maps each PoI type to the prefab spawned for it; the manager takes the first entry
 * matching a type.
 */
using System;
using UnityEngine;

namespace NC.Map
{
	[Serializable]
	public class PoIPrefab {
		public EPoIType poi_type;
		public GameObject prefab;
	}

	[CreateAssetMenu( fileName = "PoI_Configuration", menuName = "Night Call/Points of Interest/PoI Configuration")]
	public class PointsOfInterestConfiguration : ScriptableObject {
		public PoIPrefab[] prefabs;
	}
}
