// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): cameras, renderers, lights, animators, colliders, GL, Gizmos, Graphics. They hold the values set on them and draw nothing; a camera's projection maths is worked out for real. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		Matrix4x4? projection;
		public static Camera main
		{
			get
			{
				return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
			}
		}
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		/// <summary>
		/// Fixed constants here, at Unity's default near and far values; in Unity, nearClipPlane
		/// and farClipPlane are settable camera properties. The projection matrix and the
		/// screen-ray maths always use these two numbers.
		/// </summary>
		const float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		/// <summary>Viewport rect, 0..1.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}
		float? aspect_set;
		public float aspect
		{
			get { Rect r = pixelRect; return aspect_set ?? (r.height > 0f ? r.width / r.height : 1f); }
			set { aspect_set = value; }
		}
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (projection.HasValue) return projection.Value;
				Matrix4x4 m = Matrix4x4.zero;
				float n = nearClipPlane, f = farClipPlane;
				if (orthographic)
				{
					m[0, 0] = 1f / (orthographicSize * aspect); m[1, 1] = 1f / orthographicSize;
					m[2, 2] = -2f / (f - n); m[2, 3] = -(f + n) / (f - n); m[3, 3] = 1f;
				}
				else
				{
					float c = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
					m[0, 0] = c / aspect; m[1, 1] = c;
					m[2, 2] = (f + n) / (n - f); m[2, 3] = 2f * f * n / (n - f); m[3, 2] = -1f;
				}
				return m;
			}
			set { projection = value; }
		}
		public void ResetProjectionMatrix() { projection = null; }

		float HalfHeight(float depth) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth; }
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(l.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			Vector3 l = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			Vector3 a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), b = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
		readonly List<KeyValuePair<CameraEvent, CommandBuffer>> buffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();
		/// <summary>
		/// Buffers are only stored and never executed, unlike Unity, which runs them at the given
		/// camera event; RemoveCommandBuffer drops every stored pair that matches both the event
		/// and the buffer.
		/// </summary>
		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { buffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer)); }
		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { buffers.RemoveAll(b => b.Key == evt && b.Value == buffer); }
	}

	public class Renderer : Component
	{
		Material[] materials = new Material[1];
		bool is_enabled = true;
		public bool enabled { get { return is_enabled; } set { is_enabled = value; } }
		public Material sharedMaterial { get { return materials.Length > 0 ? materials[0] : null; } set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; } }
		/// <summary>The engine hands out an own copy on first use; here the shared one.</summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		public Material[] sharedMaterials { get { return (Material[])materials.Clone(); } set { materials = (Material[])value.Clone(); } }
		public int sortingOrder { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		/// <summary>
		/// A zero-size box at the object's position, unlike Unity, which gives the world-space box
		/// around what the renderer draws; SkinnedMeshRenderer and SpriteMask inherit this.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return base.bounds;
				Bounds b = f.sharedMesh.bounds;
				Vector3 c = transform.TransformPoint(b.center);
				Bounds r = new Bounds(c, Vector3.zero);
				for (int i = 0; i < 8; i++)
					r.Encapsulate(transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return r;
			}
		}
	}
	public class SkinnedMeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public override Bounds bounds
		{
			get
			{
				// Assumes a fixed 100 pixels per unit and centres the box on the transform,
				// ignoring the sprite's own pixels-per-unit, its pivot and the object's rotation,
				// all of which Unity takes into account; for example, a 200 by 50 pixel rect at
				// scale 1 gives size (2, 0.5, 0).
				Vector3 s = sprite != null ? new Vector3(sprite.textureRect.width, sprite.textureRect.height, 0f) / 100f : Vector3.zero;
				return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
			}
		}
	}

	public class SpriteMask : Renderer
	{
		public int frontSortingOrder { get; set; }
		public int backSortingOrder { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, Math.Max(0, value)); } }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Gives the shared mesh itself, or a new one stored as shared when none is set, whereas
		/// Unity's mesh property hands out a per-object copy, so edits here also reach every other
		/// filter that uses the same mesh.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	/// <summary>Keeps the values set on it.</summary>
	public class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetColor(string name, Color value) { values[name] = value; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public float shadowStrength { get; set; } = 1f;
	}

	public class AudioSource : Behaviour { }

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	/// <summary>A world-space canvas's graphics are pointed at through its event camera (the main one when unset).</summary>
	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// As with Renderer, the base gives a zero-size box at the position rather than Unity's
		/// world-space box around the collider.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		/// <summary>
		/// The size is scaled but not rotated, so a rotated box gives a smaller box here than
		/// Unity's world-space bounds would.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public class ParticleSystem : Component
	{
		public struct ShapeModule
		{
			internal ParticleSystem owner;
			public Vector3 scale { get { return owner.shape_scale; } set { owner.shape_scale = value; } }
		}
		Vector3 shape_scale = Vector3.one;
		public ShapeModule shape { get { return new ShapeModule { owner = this }; } }
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	/// <summary>Keeps its parameters and triggers; plays nothing.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
		public void ResetTrigger(string name) { parameters.Remove(StringToHash(name)); }
		/// <summary>
		/// Always a default state, with shortNameHash 0 and normalizedTime 0, whatever layer is
		/// asked for; Unity reports the state actually playing.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		/// <summary>CRC-32 of the name, as the engine hashes them.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0, uv1;
	}

	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static class GL
	{
		public const int QUADS = 7;
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Viewport(Rect pixelRect) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord2(float x, float y) { }
		public static void TexCoord3(float x, float y, float z) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	/// <summary>Editor drawing: holds color and matrix, draws nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireMesh(Mesh mesh) { }
	}

	public static class Graphics
	{
		/// <summary>
		/// Both overloads leave dest untouched, whereas Unity copies or renders source into dest.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum CameraEvent { AfterEverything = 22 }
	public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
	public enum CullMode { Off = 0, Front = 1, Back = 2 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	/// <summary>Keeps the global vectors set on it.</summary>
	public class CommandBuffer
	{
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		public void SetGlobalVector(string name, Vector4 value) { vectors[name] = value; }
		public void Release() { vectors.Clear(); }
	}
}
