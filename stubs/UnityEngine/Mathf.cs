// Stand-in for the Unity engine (UnityEngine): Mathf, computed with System.Math.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int Max(int a, int b) { return a > b ? a : b; }
	}
}
