// Stand-in for the Unity engine (UnityEngine): Quaternion and Matrix4x4, computed for real (Unity's left-handed conventions, Euler order Z, X, Y). Not the engine; it lets the scripts run outside it.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}
		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized; float h = angle * Mathf.Deg2Rad * 0.5f; float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			return n > 0f ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : q;
		}
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
		static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float d = Dot(a, b);
			if (d < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
			if (d > 0.9995f) return LerpUnclamped(a, b, t);
			double th = Math.Acos(d), s = Math.Sin(th);
			float wa = (float)(Math.Sin((1 - t) * th) / s), wb = (float)(Math.Sin(t * th) / s);
			return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
		}
		static Quaternion Normalize(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			return m < 1E-12f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			float angle = Vector3.Angle(from, to);
			if (axis.sqrMagnitude < 1E-12f)
			{
				if (angle < 90f) return identity;
				axis = Vector3.Cross(from, Math.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up);
			}
			return AngleAxis(angle, axis);
		}
		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward vector silently gives identity here, while Unity also logs "Look
			// rotation viewing vector is zero" before returning identity.
			if (f.sqrMagnitude < 1E-12f) return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1E-12f) r = Vector3.Cross(Math.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}
		internal static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2)
		{
			float m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z;
			float tr = m00 + m11 + m22, s;
			if (tr > 0f) { s = (float)Math.Sqrt(tr + 1f) * 2f; return Normalize(new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s)); }
			if (m00 > m11 && m00 > m22) { s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f; return Normalize(new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s)); }
			if (m11 > m22) { s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f; return Normalize(new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s)); }
			s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return Normalize(new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s));
		}
		public Vector3 eulerAngles
		{
			get
			{
				Vector3 c0 = this * Vector3.right, c1 = this * Vector3.up, c2 = this * Vector3.forward;
				float sx = Mathf.Clamp(-c2.y, -1f, 1f);
				float ex = (float)Math.Asin(sx), ey, ez;
				if (Math.Abs(sx) < 0.9999f) { ey = (float)Math.Atan2(c2.x, c2.z); ez = (float)Math.Atan2(c0.y, c1.y); }
				else { ey = (float)Math.Atan2(-c0.z, c0.x); ez = 0f; }
				return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}
		static float Wrap(float a) { a %= 360f; return a < 0f ? a + 360f : a; }
		public bool Equals(Quaternion o) { return x == o.x && y == o.y && z == o.z && w == o.w; }
		public override bool Equals(object o) { return o is Quaternion q && Equals(q); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
	}

	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
		public float this[int row, int column] { get { return this[row + column * 4]; } set { this[row + column * 4] = value; } }
		public float this[int index]
		{
			get
			{
				// Any index outside 0 to 14, whether negative or above 15, reads m33 here, and the
				// setter writes m33. Unity throws IndexOutOfRangeException for an index outside 0
				// to 15.
				switch (index)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; default: return m33;
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; default: m33 = value; break;
				}
			}
		}

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}
		public static Matrix4x4 zero { get { return new Matrix4x4(); } }
		public static Matrix4x4 identity { get { Matrix4x4 r = zero; r[0, 0] = r[1, 1] = r[2, 2] = r[3, 3] = 1f; return r; } }

		public Vector4 GetColumn(int c) { return new Vector4(this[0, c], this[1, c], this[2, c], this[3, c]); }

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = zero;
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float s = 0f;
					for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
					r[i, j] = s;
				}
			return r;
		}
		public static Vector4 operator *(Matrix4x4 a, Vector4 v)
		{
			Vector4 r = new Vector4();
			for (int i = 0; i < 4; i++) r[i] = a[i, 0] * v.x + a[i, 1] * v.y + a[i, 2] * v.z + a[i, 3] * v.w;
			return r;
		}
		public Vector3 MultiplyPoint(Vector3 p)
		{
			Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
			// When w comes out as 0, the point is returned undivided here, while Unity divides by
			// w in every case.
			return r.w != 0f && r.w != 1f ? new Vector3(r.x / r.w, r.y / r.w, r.z / r.w) : new Vector3(r.x, r.y, r.z);
		}
		public Vector3 MultiplyPoint3x4(Vector3 p) { Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f); return new Vector3(r.x, r.y, r.z); }
		public Vector3 MultiplyVector(Vector3 v) { Vector4 r = this * new Vector4(v.x, v.y, v.z, 0f); return new Vector3(r.x, r.y, r.z); }

		public static Matrix4x4 Translate(Vector3 v) { Matrix4x4 r = identity; r[0, 3] = v.x; r[1, 3] = v.y; r[2, 3] = v.z; return r; }
		public static Matrix4x4 Scale(Vector3 v) { Matrix4x4 r = identity; r[0, 0] = v.x; r[1, 1] = v.y; r[2, 2] = v.z; return r; }
		public static Matrix4x4 Rotate(Quaternion q)
		{
			Matrix4x4 r = identity;
			Vector3 c0 = q * Vector3.right, c1 = q * Vector3.up, c2 = q * Vector3.forward;
			r[0, 0] = c0.x; r[1, 0] = c0.y; r[2, 0] = c0.z;
			r[0, 1] = c1.x; r[1, 1] = c1.y; r[2, 1] = c1.z;
			r[0, 2] = c2.x; r[1, 2] = c2.y; r[2, 2] = c2.z;
			return r;
		}
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return Translate(pos) * Rotate(q) * Scale(s); }

		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, i + 4] = 1; }
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
					if (Math.Abs(a[p, c]) < 1e-12) return zero;
					for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
					double d = a[c, c];
					for (int j = 0; j < 8; j++) a[c, j] /= d;
					for (int i = 0; i < 4; i++)
						if (i != c) { double f = a[i, c]; for (int j = 0; j < 8; j++) a[i, j] -= f * a[c, j]; }
				}
				Matrix4x4 r = zero;
				for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, j + 4];
				return r;
			}
		}
		public bool Equals(Matrix4x4 o) { for (int i = 0; i < 16; i++) if (this[i] != o[i]) return false; return true; }
		public override bool Equals(object o) { return o is Matrix4x4 x && Equals(x); }
		public override int GetHashCode() { int h = 0; for (int i = 0; i < 16; i++) h = h * 31 + this[i].GetHashCode(); return h; }
		/// <summary>
		/// This compares all sixteen entries exactly. Unity's == compares the four columns with
		/// Vector4's ==, which accepts a small difference.
		/// </summary>
		public static bool operator ==(Matrix4x4 a, Matrix4x4 b) { return a.Equals(b); }
		public static bool operator !=(Matrix4x4 a, Matrix4x4 b) { return !a.Equals(b); }
	}
}
