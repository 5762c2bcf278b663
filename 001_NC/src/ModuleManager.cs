/*
 * Builds the runtime module library in the editor. SetupModules clears the output object and
 * copies each input module set under it. For every module it clones the shared input meshes,
 * prunes them with Recursive to the geometry inside that module's import box, and copies reference
 * objects whose positions fall in the box. Each copied set then builds its oriented lookup and
 * takes the output object's layer. GetModuleSet picks a set of a given type, starting its scan at
 * a random offset so that sets of the same type are chosen at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModuleManager : MonoBehaviour
{
	[SerializeField] private GameObject inputMeshes;
	[SerializeField] private GameObject inputReferences;
	[SerializeField] private GameObject inputModuleSets;
	[SerializeField] private GameObject output;
	[SerializeField] private List<ModuleSet> moduleSets = new List<ModuleSet>();

	public ModuleSet GetModuleSet(ModuleSet.ModuleType moduleType = ModuleSet.ModuleType.Residential)
	{
		// With three sets and offset 2, indexes 2, 0 and 1 are checked in that order and the first
		// set of the wanted type wins. When none match or the list is empty, an error is logged
		// and null is returned.
		int offset = Random.Range(0, moduleSets.Count);
		for (int i = 0; i < moduleSets.Count; i++)
		{
			ModuleSet item = moduleSets[(i + offset) % moduleSets.Count];
			if (item.moduleType == moduleType)
			{
				return item;
			}
		}

		Debug.LogError("Module Set not found");
		return null;
	}

	[ContextMenu("SetupModules")]
	void SetupModules()
	{
		// Children are destroyed back to front so that each removal does not shift the indexes
		// still to visit.
		for (int i = output.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(output.transform.GetChild(i).gameObject);
		}

		moduleSets.Clear();
		ModuleSet[] allSets = inputModuleSets.GetComponentsInChildren<ModuleSet>();

		foreach (ModuleSet inputSet in allSets)
		{
			ModuleSet outputSet = Instantiate(inputSet, output.transform, true);

			Module[] outputModules = outputSet.GetComponentsInChildren<Module>();
			Module[] inputModules = inputSet.GetComponentsInChildren<Module>();

			// Input and output modules are paired by index, since the copy was made from the same
			// hierarchy as its source.
			for (int i = 0; i < outputModules.Length; i++)
			{
				Module inputModule = inputModules[i];
				Module outputModule = outputModules[i];

				Bounds bounds = inputModule.importBounds;
				// Extents grow by 1000 both up and down, so height never excludes geometry and
				// only the 32×32 footprint filters.
				bounds.extents += Vector3.up * 1000;

				// The meshes keep their world positions under the module, so the world-space
				// bounds can be compared directly with transformed vertices.
				GameObject go = Instantiate(inputMeshes, outputModule.transform, true);
				Recursive(go.transform, outputModule, bounds);

				for (int j = 0; j < inputReferences.transform.childCount; j++)
				{
					Transform inputRef = inputReferences.transform.GetChild(j);
					if (bounds.Contains(inputRef.transform.position))
					{
						Instantiate(inputRef, outputModule.transform, true);
					}
				}
			}

			// The input name replaces the name given by Instantiate, and the local position is
			// copied so the set sits under output where its source sat under its own parent.
			outputSet.name = inputSet.name;
			outputSet.SetupOrientedModules();
			SetLayerRecursive(outputSet.gameObject, output.layer);
			outputSet.transform.localPosition = inputSet.transform.localPosition;
			moduleSets.Add(outputSet);
		}
	}

	void SetLayerRecursive(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			SetLayerRecursive(go.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Trims the mesh on t to the triangles whose world-space centroid lies in bounds, then
	/// recurses into its children. It returns true when t or any descendant kept geometry;
	/// otherwise it destroys t's GameObject and returns false, so empty branches are pruned
	/// bottom-up. Kept geometry goes into a new Mesh assigned to the filter, leaving the shared
	/// source mesh as it was.
	/// </summary>
	bool Recursive(Transform t, Module module, Bounds bounds)
	{
		bool destroyNecessary = false;
		MeshFilter mf = t.GetComponent<MeshFilter>();
		if (mf)
		{
			List<Vector3> vertices = ListPool<Vector3>.GetList();
			List<Vector3> normals = ListPool<Vector3>.GetList();
			List<Vector2> uvs = ListPool<Vector2>.GetList();
			List<int> tris = ListPool<int>.GetList();
			List<int> usedVertices = ListPool<int>.GetList();

			Mesh mesh = mf.sharedMesh;
			mesh.GetVertices(vertices);
			mesh.GetNormals(normals);
			mesh.GetUVs(0, uvs);
			mesh.GetTriangles(tris, 0);

			bool anyInBounds = false;
			for (int i = 0; i < tris.Count; i += 3)
			{
				int tri0 = tris[i];
				int tri1 = tris[i + 1];
				int tri2 = tris[i + 2];

				Vector3 v0 = vertices[tri0];
				Vector3 v1 = vertices[tri1];
				Vector3 v2 = vertices[tri2];
				Vector3 averageVert = (v0 + v1 + v2) / 3;
				averageVert = mf.transform.TransformPoint(averageVert);
				if (bounds.Contains(averageVert))
				{
					if (!usedVertices.Contains(tri0)) usedVertices.Add(tri0);
					if (!usedVertices.Contains(tri1)) usedVertices.Add(tri1);
					if (!usedVertices.Contains(tri2)) usedVertices.Add(tri2);
					anyInBounds = true;
					continue;
				}

				// Removing a triangle shifts later ones down, so i steps back by 3 and the same
				// index is checked again.
				tris.RemoveRange(i, 3);
				i -= 3;
			}

			if (anyInBounds)
			{
				destroyNecessary = true;
				// Vertices are removed from the end, so indexes below i still match the original
				// numbering held in usedVertices. Every triangle index above i then drops by one
				// to keep pointing at the same vertex. For example, with vertices 0..4 and vertex
				// 2 unused, index 3 becomes 2 and index 4 becomes 3.
				for (int i = vertices.Count - 1; i >= 0; i--)
				{
					if (!usedVertices.Contains(i))
					{
						vertices.RemoveAt(i);
						normals.RemoveAt(i);
						uvs.RemoveAt(i);
						for (int j = 0; j < tris.Count; j++)
						{
							if (tris[j] > i)
							{
								tris[j]--;
							}
						}
					}
				}

				Mesh newMesh = new Mesh();
				newMesh.name = mf.sharedMesh.name;
				mf.sharedMesh = newMesh;
				newMesh.SetVertices(vertices);
				newMesh.SetNormals(normals);
				newMesh.SetUVs(0, uvs);
				newMesh.SetTriangles(tris, 0);
			}
			else
			{
				// None of this node's own triangles is in the bounds: its renderer and filter go,
				// so that only its children's geometry is placed.
				MeshRenderer mr = t.GetComponent<MeshRenderer>();
				if (mr) DestroyImmediate(mr);
				DestroyImmediate(mf);
			}

			vertices.ReturnToListPool();
			normals.ReturnToListPool();
			uvs.ReturnToListPool();
			tris.ReturnToListPool();
			usedVertices.ReturnToListPool();
		}

		// Children are visited back to front because a call may destroy the child it was given.
		for (int i = t.childCount - 1; i >= 0; i--)
		{
			if (Recursive(t.GetChild(i), module, bounds))
			{
				destroyNecessary = true;
			}
		}

		if (destroyNecessary)
		{
			return true;
		}

		DestroyImmediate(t.gameObject);
		return false;
	}


	[System.Serializable]
	public class OrientedModuleList
	{
		public List<OrientedModule> list = new List<OrientedModule>();
	}

	/// <summary>
	/// Orientation values 4..7 count as flipped and 0..3 as unflipped.
	/// </summary>
	[System.Serializable]
	public struct OrientedModule
	{
		public Module module;
		public int orientation;

		public bool flipped => orientation > 3;
	}
}
