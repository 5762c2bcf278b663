// Stand-in for the Unity engine (UnityEngine): Color, Color32, Rect, Bounds, Ray, Random (seedable xorshift), AnimationCurve, computed for real. Not the engine; it lets the scripts run outside it.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
		public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
		public static Color operator *(Color x, float d) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		public static Color operator /(Color x, float d) { return new Color(x.r / d, x.g / d, x.b / d, x.a / d); }
		public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
		public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
		public static bool operator ==(Color x, Color y) { return (Vector4)x == (Vector4)y; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }
		/// <summary>
		/// The components are compared with ==, so a colour with a NaN component is never equal to
		/// itself here. Unity's Color.Equals compares each component with float.Equals, which
		/// counts NaN as equal to NaN.
		/// </summary>
		public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
		public override bool Equals(object o) { return o is Color c && Equals(c); }
		public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
		public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	[Serializable]
	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		static byte B(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
		public static implicit operator Color32(Color c) { return new Color32(B(c.r), B(c.g), B(c.b), B(c.a)); }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
		public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}

	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField] float m_XMin, m_YMin, m_Width, m_Height;
		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }
		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public float xMin { get { return Math.Min(m_XMin, m_XMin + m_Width); } set { float o = xMax; m_XMin = value; m_Width = o - m_XMin; } }
		public float yMin { get { return Math.Min(m_YMin, m_YMin + m_Height); } set { float o = yMax; m_YMin = value; m_Height = o - m_YMin; } }
		public float xMax { get { return Math.Max(m_XMin, m_XMin + m_Width); } set { m_Width = value - m_XMin; } }
		public float yMax { get { return Math.Max(m_YMin, m_YMin + m_Height); } set { m_Height = value - m_YMin; } }
		public Vector2 position { get { return new Vector2(m_XMin, m_YMin); } set { m_XMin = value.x; m_YMin = value.y; } }
		public Vector2 size { get { return new Vector2(m_Width, m_Height); } set { m_Width = value.x; m_Height = value.y; } }
		public Vector2 center { get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); } set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }
		public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
		public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
		/// <summary>
		/// As with Color, == makes a NaN field unequal to itself. Unity's Rect.Equals uses
		/// float.Equals on each field, where NaN equals NaN.
		/// </summary>
		public bool Equals(Rect o) { return m_XMin == o.m_XMin && m_YMin == o.m_YMin && m_Width == o.m_Width && m_Height == o.m_Height; }
		public override bool Equals(object o) { return o is Rect r && Equals(r); }
		public override int GetHashCode() { return m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	[Serializable]
	public struct Bounds
	{
		[SerializeField] Vector3 m_Center, m_Extents;
		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }
		void SetMinMax(Vector3 mn, Vector3 mx) { m_Extents = (mx - mn) * 0.5f; m_Center = mn + m_Extents; }
		public bool Contains(Vector3 p)
		{
			Vector3 a = min, b = max;
			return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
		}
		public bool Intersects(Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}
		public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
		public void Encapsulate(Bounds o) { Encapsulate(o.min); Encapsulate(o.max); }
		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents); }
	}

	public struct Ray
	{
		Vector3 dir;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
	}

	/// <summary>The engine's random generator: xorshift128, seeded with InitState.</summary>
	public static class Random
	{
		[Serializable]
		public struct State { [SerializeField] internal uint s0, s1, s2, s3; }

		static State st = Seeded(Environment.TickCount);

		static State Seeded(int seed)
		{
			State s = new State();
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1u;
			s.s2 = s.s1 * 1812433253u + 1u;
			s.s3 = s.s2 * 1812433253u + 1u;
			return s;
		}
		public static void InitState(int seed) { st = Seeded(seed); }
		public static State state { get { return st; } set { st = value; } }

		static uint Next()
		{
			uint t = st.s0 ^ (st.s0 << 11);
			st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
			st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
			return st.s3;
		}
		/// <summary>In [0, 1], both ends included.</summary>
		public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }
		/// <summary>max excluded (max returned only when min == max).</summary>
		public static int Range(int min, int max)
		{
			if (min >= max) return min;
			return min + (int)(Next() % (uint)(max - min));
		}
		/// <summary>Both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
	}

	/// <summary>Hermite curve through its keys (JSON: {"keys":[{"time":..,"value":..,"inTangent":..,"outTangent":..}]}); clamped outside.</summary>
	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// This is a public array field in the stub, so writing keys[i] changes the curve at once.
		/// In Unity, keys is a property that returns a copy, and changes take effect only when the
		/// array is assigned back.
		/// </summary>
		public Keyframe[] keys = new Keyframe[0];
		public float Evaluate(float t)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (t <= keys[0].time) return keys[0].value;
			Keyframe last = keys[keys.Length - 1];
			if (t >= last.time) return last.value;
			for (int i = 0; i < keys.Length - 1; i++)
			{
				Keyframe a = keys[i], b = keys[i + 1];
				if (t > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
				float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
					+ (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
			}
			return last.value;
		}
	}
}
