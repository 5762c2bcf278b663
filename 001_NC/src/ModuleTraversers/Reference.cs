/*
 * Replaces a node with its option objects: one at random when placing, or every option when all is
 * set. The node and its own children are then dropped, and each option inherits the node's
 * accumulated matrix.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ModuleTraversers
{
	class Reference : ModuleTraverser
	{
		[SerializeField] private bool skewToFit;
		[SerializeField] private List<GameObject> options;

		protected override void AppendStack(List<TransformMatrix> stack, ref TransformMatrix tm, ref bool active, bool all)
		{
			if (all)
			{
				for (int i = 0; i < options.Count; i++)
				{
					AddOption(stack, tm, options[i]);
				}
			}
			else
			{
				// With no options the node stays active and keeps its children.
				if (options.Count == 0)
				{
					return;
				}

				int randomIndex = Random.Range(0, options.Count);
				GameObject randomOption = options[randomIndex];
				AddOption(stack, tm, randomOption);
			}

			active = false;
		}

		private void AddOption(List<TransformMatrix> stack, TransformMatrix input, GameObject option)
		{
			if (!option)
			{
				return;
			}

			TransformMatrix newTm = input;
			newTm.t = option.transform;
			// Without skewToFit, a skewed branch becomes rigid and samples the quad at the node's
			// position, taken from the matrix's translation column.
			if (input.skewed && !skewToFit)
			{
				newTm.skewed = false;
				newTm.samplePos = input.m.GetColumn(3);
			}

			stack.Add(newTm);
		}

		/// <summary>
		/// Draws a bright cube at the node and faint wire meshes of every option.
		/// </summary>
		private void OnDrawGizmos()
		{
			Gizmos.color = new Color(2, 2, 2, 1);
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawCube(Vector3.zero, Vector3.one);
			Gizmos.color = new Color(1, 1, 1, 0.1f);
			DrawStack(transform);
		}

		private void OnDrawGizmosSelected()
		{
			if (options != null)
			{
				foreach (GameObject go in options)
				{
					if (go)
					{
						Gizmos.DrawLine(transform.position, go.transform.position);
					}
				}
			}
		}
	}
}
