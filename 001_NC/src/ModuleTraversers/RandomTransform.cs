/*
 * Applies a random yaw between the two angles and a uniform random scale to a node's accumulated
 * matrix, optionally negating the x or z scale with even odds. Nothing changes when all is set, so
 * gizmos show the plain layout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ModuleTraversers
{
	class RandomTransform : ModuleTraverser
	{
		[SerializeField] private float minRotation;
		[SerializeField] private float maxRotation;
		[SerializeField] private bool randomFlipX;
		[SerializeField] private bool randomFlipZ;
		[SerializeField] private float minScale = 1;
		[SerializeField] private float maxScale = 1;

		protected override void AppendStack(List<TransformMatrix> stack, ref TransformMatrix tm, ref bool active, bool all)
		{
			if (!all)
			{
				Vector3 scale = Vector3.one * Random.Range(minScale, maxScale);
				if (randomFlipX && Random.value < 0.5f)
				{
					scale.x = -scale.x;
				}

				if (randomFlipZ && Random.value < 0.5f)
				{
					scale.z = -scale.z;
				}

				// Post-multiplying affects this node and its children, and a negative scale
				// mirrors the matrix, which makes ModulePlacer reverse triangle winding.
				tm.m *= Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, Random.Range(minRotation, maxRotation), 0), scale);
			}
		}
	}
}
