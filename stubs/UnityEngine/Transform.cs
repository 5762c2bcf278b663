// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, world values computed through the parents. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parent_tr;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		Vector3 local_position;
		Quaternion local_rotation = Quaternion.identity;
		Vector3 local_scale = Vector3.one;

		internal void CopyFrom(Transform t)
		{
			local_position = t.local_position; local_rotation = t.local_rotation; local_scale = t.local_scale;
			parent_tr = t.parent_tr;
			children.AddRange(t.children);
			if (parent_tr != null) parent_tr.children[parent_tr.children.IndexOf(t)] = this;
			foreach (Transform c in children) c.parent_tr = this;
		}

		public Transform parent { get { return parent_tr; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parent_tr)) return;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			if (parent_tr != null) { go.scene_data = root.go.scene_data; parent_tr.children.Remove(this); }
			parent_tr = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				local_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			bool now = go.activeInHierarchy;
			if (was != now) { if (now) go.Activated(); else go.Deactivated(); }
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.parent_tr != null) t = t.parent_tr; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		/// <summary>
		/// This method is private in the stub, so only SetAsFirstSibling and SetAsLastSibling reach
		/// it, while Unity's Transform.SetSiblingIndex is public. A root transform is left where it
		/// is, whereas Unity reorders root objects within the scene.
		/// </summary>
		void SetSiblingIndex(int index)
		{
			if (parent_tr == null) return;
			List<Transform> l = parent_tr.children;
			l.Remove(this);
			l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		/// <summary>A child by name, or by path "a/b".</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.children) if (c.go.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
		public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(local_position, local_rotation, local_scale);
				return parent_tr != null ? parent_tr.localToWorldMatrix * m : m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return parent_tr != null ? parent_tr.TransformPoint(local_position) : local_position; }
			set { local_position = parent_tr != null ? parent_tr.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return parent_tr != null ? parent_tr.rotation * local_rotation : local_rotation; }
			set { local_rotation = parent_tr != null ? Quaternion.Inverse(parent_tr.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parent_tr != null ? Vector3.Scale(parent_tr.lossyScale, local_scale) : local_scale; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public void Translate(Vector3 t) { Translate(t, Space.Self); }
		public void Translate(Vector3 t, Space space) { position += space == Space.Self ? rotation * t : t; }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space space)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (space == Space.Self) local_rotation = local_rotation * q;
			else rotation = q * rotation;
		}
	}

	/// <summary>Holds the layout values; rect is worked out from the parent's rect and the anchors (no layout pass).</summary>
	public sealed class RectTransform : Transform
	{
		Vector2 anchor_min = new Vector2(0.5f, 0.5f), anchor_max = new Vector2(0.5f, 0.5f), pivot_v = new Vector2(0.5f, 0.5f), size_delta = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return anchor_min; } set { anchor_min = value; } }
		public Vector2 anchorMax { get { return anchor_max; } set { anchor_max = value; } }
		public Vector2 pivot { get { return pivot_v; } set { pivot_v = value; } }
		public Vector2 sizeDelta { get { return size_delta; } set { size_delta = value; } }

		Rect ParentRect { get { RectTransform p = parent_tr as RectTransform; return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 a = anchor_min + Vector2.Scale(anchor_max - anchor_min, pivot_v);
				return pr.min + Vector2.Scale(pr.size, a);
			}
		}
		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect.size, anchor_max - anchor_min) + size_delta;
				return new Rect(-Vector2.Scale(pivot_v, size), size);
			}
		}
		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference; }
			set { Vector2 p = value + AnchorReference; localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(size_delta, pivot_v); }
			set { Vector2 d = value - offsetMin; size_delta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot_v); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(size_delta, Vector2.one - pivot_v); }
			set { Vector2 d = value - offsetMax; size_delta += d; anchoredPosition += Vector2.Scale(d, pivot_v); }
		}
		/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
