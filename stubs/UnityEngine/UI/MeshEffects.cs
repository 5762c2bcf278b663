// Stand-in for the Unity engine (UnityEngine.UI): mesh effects and the vertex helper. Not the engine; it lets the scripts run outside it: no mesh is built.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();

		public int currentVertCount { get { return m_Vertices.Count; } }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
