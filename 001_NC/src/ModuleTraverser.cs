/*
 * Expands a module's transform hierarchy into a flat list of transforms with accumulated world
 * matrices. ModuleTraverser components on a node may change its matrix, cut off its children, or
 * add other objects in their place. PopulateStack walks breadth-first by appending to the list it
 * iterates, and DrawStack runs it with all set to show every option as wire meshes.
 */
using System.Collections.Generic;
using UnityEngine;

internal struct TransformMatrix
{
	public Transform t;
	public Matrix4x4 m;
	public bool skewed;
	public Vector3 samplePos;

	/// <summary>
	/// Returns a copy whose matrix is post-multiplied by t's local TRS, so a child's matrix builds
	/// on the parent's entry rather than its scene transform, and random changes from traversers
	/// carry down.
	/// </summary>
	public TransformMatrix SetT(Transform t)
	{
		TransformMatrix tm = this;
		tm.m *= Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
		tm.t = t;
		return tm;
	}
}

internal abstract class ModuleTraverser : MonoBehaviour
{
	protected abstract void AppendStack(List<TransformMatrix> stack, ref TransformMatrix tm, ref bool active, bool all);

	public static void PopulateStack(List<TransformMatrix> stack, List<ModuleTraverser> traversers, Transform origin,
									 bool all = false)
	{
		// The root starts skewed, so meshes bend to the quad unless a Reference switches a branch
		// to rigid.
		stack.Add(new TransformMatrix { t = origin, m = origin.localToWorldMatrix, skewed = true });
		for (int i = 0; i < stack.Count; i++)
		{
			TransformMatrix tm = stack[i];
			Transform t = tm.t;

			t.GetComponents<ModuleTraverser>(traversers);

			bool activeOnChildren = true;
			if (traversers.Count > 0)
			{
				// Traversers on a node run in component order until one clears activeOnChildren.
				// tm is then written back so that matrix changes apply to the node and its
				// children.
				for (int j = 0; j < traversers.Count && activeOnChildren; j++)
				{
					traversers[j].AppendStack(stack, ref tm, ref activeOnChildren, all);
				}

				stack[i] = tm;
			}

			if (activeOnChildren)
			{
				for (int j = 0; j < t.childCount; j++)
				{
					stack.Add(tm.SetT(t.GetChild(j)));
				}
			}
			else
			{
				// An inactive node is dropped, and i steps back so the entry that slides into its
				// slot is not skipped. A Reference clears the flag after appending its option, so
				// the option replaces the node further down the list.
				stack.RemoveAt(i);
				i--;
			}

			// Stops the walk with a logged error once more than 1000 entries have been processed.
			if (i > 1000)
			{
				Debug.LogError("i > 1000");
				break;
			}
		}

		traversers.Clear();
	}

	public static void DrawStack(Transform origin)
	{
		List<TransformMatrix> stack = ListPool<TransformMatrix>.GetList();
		List<ModuleTraverser> traversers = ListPool<ModuleTraverser>.GetList();

		PopulateStack(stack, traversers, origin, true);
		for (int i = 0; i < stack.Count; i++)
		{
			TransformMatrix tm = stack[i];

			MeshFilter meshFilter = tm.t.GetComponent<MeshFilter>();
			if (!meshFilter)
			{
				continue;
			}

			if (tm.skewed)
			{
				Gizmos.matrix = tm.m;
			}
			else
			{
				Gizmos.matrix = Matrix4x4.Translate(tm.samplePos) * tm.m;
			}

			Gizmos.matrix = tm.m;
			Gizmos.DrawWireMesh(meshFilter.sharedMesh);
		}

		traversers.ReturnToListPool();
		stack.ReturnToListPool();
	}
}
