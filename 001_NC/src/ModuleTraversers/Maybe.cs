/*
 * Keeps a node and its children with the given probability, and always when all is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ModuleTraversers
{
	class Maybe : ModuleTraverser
	{
		[SerializeField, Range(0, 1)] private float probability = 0.5f;

		protected override void AppendStack(List<TransformMatrix> stack, ref TransformMatrix tm, ref bool active, bool all)
		{
			active = Random.value < probability || all;
		}
	}
}
