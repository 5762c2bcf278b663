/*
 * Fills a city block with modules as a coroutine. For each quad of grid points it forms a 4-bit
 * key from the corner flags, picks a random oriented module filed under that key, and maps the
 * module's 0..1 footprint onto the quad by blending the four corner positions. Each mesh in the
 * module, as expanded by ModuleTraverser, is appended to per-material vertex, normal, uv and
 * triangle lists, which are written into BlockMesh objects from the BlockMeshGenerator. meshDict
 * and indexes are instance state reused on every call, so overlapping runs on one placer would
 * share them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModulePlacer : MonoBehaviour
{
	[SerializeField] private ModuleManager moduleManager;
	private int[] indexes = new int[4];
	private Dictionary<Material, MeshLists> meshDict = new Dictionary<Material, MeshLists>();

	/// <summary>
	/// quads holds four point indexes per quad. The coroutine yields once before each quad so the
	/// work spreads over frames, and it stops at once when no set of the block's type exists.
	/// </summary>
	public IEnumerable PlaceModules(List<Vector2> positions, List<int> quads, List<bool> keys, RoadGraph.Block block,
									int blockIndex, BlockMeshGenerator blockMeshGenerator)
	{
		List<Vector3> srcVerts = ListPool<Vector3>.GetList();
		List<Vector3> srcNormals = ListPool<Vector3>.GetList();
		List<Vector2> srcUvs = ListPool<Vector2>.GetList();
		List<int> srcTris = ListPool<int>.GetList();
		List<TransformMatrix> stack = ListPool<TransformMatrix>.GetList();
		List<ModuleTraverser> traversers = ListPool<ModuleTraverser>.GetList();

		meshDict.Clear();

		ModuleSet moduleSet = moduleManager.GetModuleSet(block.moduleSetType);
		if (!moduleSet)
		{
			yield break;
		}

		for (int i = 0; i < quads.Count; i += 4)
		{
			yield return null;

			// Corner j of the quad adds 2^j when its point's key is true. For example, flags true,
			// false, true, true give 1+4+8=13, the same encoding ModuleSet uses to file modules.
			int key = 0;
			for (int j = 0, mul = 1; j < 4; j++)
			{
				if (keys[quads[i + j]])
				{
					key += mul;
				}

				mul *= 2;
			}

			List<ModuleSet.OrientedModule> moduleList = moduleSet.orientedModules[key].list;
			ModuleSet.OrientedModule mod = moduleList[Random.Range(0, moduleList.Count)];

			Module module = mod.module;
			bool flipped = mod.flipped;

			// Reorders the quad's points into the module's corner slots for the chosen
			// orientation. Orientation 0 sends quad corners 0, 1, 2, 3 to slots 2, 1, 0, 3, and
			// orientation 4 (flipped) sends them to 3, 0, 1, 2.
			for (int j = 0; j < 4; j++)
			{
				int index = (mod.orientation + j) % 4;
				if (flipped)
				{
					index = (3 + index) % 4;
				}
				else
				{
					index = 3 - (1 + index) % 4;
				}

				indexes[index] = quads[i + j];
			}

			Vector3 v0 = positions[indexes[0]].GetXYZfromXZ(0);
			Vector3 v1 = positions[indexes[1]].GetXYZfromXZ(0);
			Vector3 v2 = positions[indexes[2]].GetXYZfromXZ(0);
			Vector3 v3 = positions[indexes[3]].GetXYZfromXZ(0);

			// Each corner gets a frame whose origin is that corner, with x along an adjacent edge,
			// then up, then z along the other edge. These frames are blended for skewed normals
			// and for rigid placement.
			Matrix4x4 m0 = new Matrix4x4((v1 - v0).normalized, Vector3.up, (v3 - v0).normalized, v0.SetW(1));
			Matrix4x4 m1 = new Matrix4x4((v1 - v0).normalized, Vector3.up, (v2 - v1).normalized, v1.SetW(1));
			Matrix4x4 m2 = new Matrix4x4((v2 - v3).normalized, Vector3.up, (v2 - v1).normalized, v2.SetW(1));
			Matrix4x4 m3 = new Matrix4x4((v2 - v3).normalized, Vector3.up, (v3 - v0).normalized, v3.SetW(1));
			Matrix4x4 worldTolerp = module.GetWorldToLerpMatrix();

			ModuleTraverser.PopulateStack(stack, traversers, module.transform);
			for (int j = 0; j < stack.Count; j++)
			{
				TransformMatrix tm = stack[j];
				Transform t = tm.t;
				MeshFilter mf = t.GetComponent<MeshFilter>();
				if (!mf)
				{
					continue;
				}

				MeshRenderer mr = mf.GetComponent<MeshRenderer>();
				if (!mr)
				{
					continue;
				}

				Mesh mesh = mf.sharedMesh;
				mesh.GetVertices(srcVerts);
				mesh.GetNormals(srcNormals);
				mesh.GetTriangles(srcTris, 0);
				mesh.GetUVs(0, srcUvs);

				// Each material has one MeshLists. When adding this mesh would take the lists past
				// 10000 vertices, they are written to their BlockMesh and a fresh BlockMesh starts
				// for that material. A single source mesh larger than that is still added whole.
				if (!meshDict.TryGetValue(mr.sharedMaterial, out MeshLists meshLists))
				{
					meshLists = new MeshLists();
					meshLists.GetLists();
					meshLists.blockMesh = blockMeshGenerator.GetBlockMesh();
					// Each block mesh sits at the block's centre, and vertices are later converted
					// into its local space.
					Vector2 pos = (block.max + block.min) * 0.5f;
					meshLists.blockMesh.transform.position = new Vector3(pos.x, 0, pos.y);
					meshLists.blockMesh.mr.sharedMaterial = mr.sharedMaterial;
					meshLists.blockMesh.block = blockIndex;
					meshDict.Add(mr.sharedMaterial, meshLists);
				}
				else if (srcVerts.Count + meshLists.verts.Count > 10000)
				{
					meshLists.ApplyToMesh();
					meshLists.ReturnLists();
					meshLists = new MeshLists();
					meshLists.GetLists();
					meshLists.blockMesh = blockMeshGenerator.GetBlockMesh();
					Vector2 pos = (block.max + block.min) * 0.5f;
					meshLists.blockMesh.transform.position = new Vector3(pos.x, 0, pos.y);
					meshLists.blockMesh.mr.sharedMaterial = mr.sharedMaterial;
					meshLists.blockMesh.block = blockIndex;
					meshDict[mr.sharedMaterial] = meshLists;
				}

				// Winding is reversed when exactly one of two things holds: the module is flipped,
				// or the accumulated matrix mirrors space (its three axes have a negative triple
				// product, as a negative RandomTransform scale produces).
				bool flip = flipped ^
							Vector3.Dot(
								Vector3.Cross(tm.m.GetColumn(0), tm.m.GetColumn(1)),
								tm.m.GetColumn(2)) < 0;

				if (flip)
				{
					// startingIndex offsets source indexes past the vertices already in the lists,
					// and swapping the last two indexes of each triangle reverses its winding.
					for (int k = 0, startingIndex = meshLists.verts.Count; k < srcTris.Count; k += 3)
					{
						meshLists.tris.Add(startingIndex + srcTris[k]);
						meshLists.tris.Add(startingIndex + srcTris[k + 2]);
						meshLists.tris.Add(startingIndex + srcTris[k + 1]);
					}
				}
				else
				{
					for (int k = 0, startingIndex = meshLists.verts.Count; k < srcTris.Count; k++)
					{
						meshLists.tris.Add(startingIndex + srcTris[k]);
					}
				}

				// Skewed meshes bend per vertex. The module-space point becomes 0..1 lerp
				// coordinates, and its x and z are replaced by the bilinear mix of the four quad
				// corners, while y keeps the module-local height. For example, lerp (0.5, y, 0.5)
				// gives each corner weight 0.25 and lands at the quad's average.
				if (tm.skewed)
				{
					Matrix4x4 t1 = worldTolerp * tm.m;
					for (int k = 0; k < srcVerts.Count; k++)
					{
						Vector3 vert = srcVerts[k];
						Vector3 lerp = t1.MultiplyPoint(vert);
						Vector3 lerpOpp = Vector3.one - lerp;
						float m0Lerp = lerpOpp.x * lerpOpp.z;
						float m1Lerp = lerp.x * lerpOpp.z;
						float m2Lerp = lerp.x * lerp.z;
						float m3Lerp = lerpOpp.x * lerp.z;

						Vector3 v = Vector3.zero;
						v += v0 * m0Lerp;
						v += v1 * m1Lerp;
						v += v2 * m2Lerp;
						v += v3 * m3Lerp;
						v.y = lerp.y;
						v = meshLists.blockMesh.transform.InverseTransformPoint(v);

						meshLists.verts.Add(v);
						
						// Normals use the same weights, taking the normal through each corner's
						// frame and renormalizing the sum.
						Vector3 normal = srcNormals[k];
						Vector3 n = Vector3.zero;
						n += (m0 * tm.m).MultiplyVector(normal) * m0Lerp;
						n += (m1 * tm.m).MultiplyVector(normal) * m1Lerp;
						n += (m2 * tm.m).MultiplyVector(normal) * m2Lerp;
						n += (m3 * tm.m).MultiplyVector(normal) * m3Lerp;
						n.Normalize();

						meshLists.normals.Add(n);
					}
				}
				else
				{
					Vector3 lerp = worldTolerp.MultiplyPoint(tm.samplePos);
					Vector3 lerpOpp = Vector3.one - lerp;
					float m0Lerp = lerpOpp.x * lerpOpp.z;
					float m1Lerp = lerp.x * lerpOpp.z;
					float m2Lerp = lerp.x * lerp.z;
					float m3Lerp = lerpOpp.x * lerp.z;

					Vector4 x = Vector4.zero;

					x = flipped ? new Vector4(x.z, 0, -x.x) : new Vector4(-x.z, 0, x.x);
					x += m0.GetColumn(2) * m0Lerp;
					x += m1.GetColumn(2) * m1Lerp;
					x += m2.GetColumn(2) * m2Lerp;
					x += m3.GetColumn(2) * m3Lerp;

					Vector4 o = Vector4.zero;
					o += m0.GetColumn(3) * m0Lerp;
					o += m1.GetColumn(3) * m1Lerp;
					o += m2.GetColumn(3) * m2Lerp;
					o += m3.GetColumn(3) * m3Lerp;
					o.y = lerp.y;

					// The first column is x turned a quarter turn in the ground plane, with the
					// direction chosen by flipped, and the origin o carries the sample's height.
					Matrix4x4 t1 = new Matrix4x4(
						flipped ? new Vector4(-x.z, 0, x.x) : new Vector4(x.z, 0, -x.x),
						Vector3.up,
						x,
						o);

					// Read right to left: the mesh goes into module world space, shifts so the
					// sample point is the origin, takes the blended frame, and is then converted
					// into the block mesh's local space.
					Matrix4x4 vertexMatrix = meshLists.blockMesh.transform.worldToLocalMatrix * t1 * Matrix4x4.Translate(-tm.samplePos) * tm.m;
					for (int k = 0; k < srcVerts.Count; k++)
					{
						Vector3 v = srcVerts[k];
						v = vertexMatrix.MultiplyPoint(v);
						meshLists.verts.Add(v);

						Vector3 normal = srcNormals[k];
						normal = vertexMatrix.MultiplyVector(normal);
						meshLists.normals.Add(normal.normalized);
					}
				}

				// UVs are copied unchanged, matching the order in which vertices were appended
				// above.
				meshLists.uvs.AddRange(srcUvs);
			}

			// PopulateStack only appends, so the stack is emptied before the next quad.
			stack.Clear();
		}

		srcVerts.ReturnToListPool();
		srcNormals.ReturnToListPool();
		srcUvs.ReturnToListPool();
		srcTris.ReturnToListPool();

		// Writes out the last lists for every material, including any that a split left partly
		// filled.
		foreach (KeyValuePair<Material, MeshLists> meshList in meshDict)
		{
			meshList.Value.ApplyToMesh();
			meshList.Value.ReturnLists();
		}

		meshDict.Clear();
		stack.ReturnToListPool();
		traversers.ReturnToListPool();
	}

	/// <summary>
	/// MeshLists is a struct, but the copy in meshDict and the local copy hold the same list and
	/// BlockMesh references. Appends through either copy are therefore seen by both, and the
	/// dictionary entry is reassigned only when the lists are swapped.
	/// </summary>
	struct MeshLists
	{
		public List<Vector3> verts;
		public List<Vector3> normals;
		public List<Vector2> uvs;
		public List<int> tris;
		public BlockMesh blockMesh;

		public void GetLists()
		{
			verts = ListPool<Vector3>.GetList();
			normals = ListPool<Vector3>.GetList();
			uvs = ListPool<Vector2>.GetList();
			tris = ListPool<int>.GetList();
		}

		public void ReturnLists()
		{
			verts.ReturnToListPool();
			normals.ReturnToListPool();
			uvs.ReturnToListPool();
			tris.ReturnToListPool();
			verts = null;
			normals = null;
			uvs = null;
			tris = null;
		}

		/// <summary>
		/// Clears and refills the BlockMesh's existing shared mesh, records its vertex count, and
		/// recalculates bounds for the new vertices.
		/// </summary>
		public void ApplyToMesh()
		{
			Mesh mesh = blockMesh.mf.sharedMesh;
			mesh.Clear();
			mesh.SetVertices(verts);
			mesh.SetNormals(normals);
			mesh.SetUVs(0, uvs);
			mesh.SetTriangles(tris, 0);
			blockMesh.vertCount = verts.Count;
			mesh.RecalculateBounds();
		}
	}
}
