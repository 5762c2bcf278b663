using UnityEngine;

/// <summary>
/// Vector helpers and 2D geometry of the map generators. Segment tests are strict: segments that only touch
/// (a shared end point, or lying on one line) do not intersect.
/// </summary>
public static class ExtraMath
{
    /// <summary>
    /// Turns v a quarter turn clockwise: (x, y) gives (y, -x), so a clockwise outline's edges turn inward.
    /// </summary>
    public static Vector2 Rotate2D90(this Vector2 v)
    {
        return new Vector2(v.y, -v.x);
    }

    /// <summary>
    /// Swaps y and z: a world point (x, height, z) gives the map-plane point (x, z, height).
    /// </summary>
    public static Vector3 SwapYZ(this Vector3 v)
    {
        return new Vector3(v.x, v.z, v.y);
    }

    /// <summary>
    /// The map-plane point (x, y) as the world point (x, y_value, y).
    /// </summary>
    public static Vector3 ToVector3SwapYZ(this Vector2 v, float y_value = 0f)
    {
        return new Vector3(v.x, y_value, v.y);
    }

    /// <summary>
    /// Same as ToVector3SwapYZ: (x, y) gives (x, y_value, y).
    /// </summary>
    public static Vector3 GetXYZfromXZ(this Vector2 v, float y_value = 0f)
    {
        return new Vector3(v.x, y_value, v.y);
    }

    public static Vector4 SetW(this Vector3 v, float w)
    {
        return new Vector4(v.x, v.y, v.z, w);
    }

    /// <summary>
    /// Each component capped at max.
    /// </summary>
    public static Vector3 Min(this Vector3 v, float max)
    {
        return new Vector3(Mathf.Min(v.x, max), Mathf.Min(v.y, max), Mathf.Min(v.z, max));
    }

    /// <summary>
    /// Each component floored at min.
    /// </summary>
    public static Vector3 Max(this Vector3 v, float min)
    {
        return new Vector3(Mathf.Max(v.x, min), Mathf.Max(v.y, min), Mathf.Max(v.z, min));
    }

    public static Vector3 Round(this Vector3 v)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }

    public static Vector3 Abs(this Vector3 v)
    {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }

    private static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    /// <summary>
    /// Whether segment a0-a1 crosses segment b0-b1.
    /// </summary>
    public static bool LineIntersection(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
    {
        return Cross(a1 - a0, b0 - a0) * Cross(a1 - a0, b1 - a0) < 0
            && Cross(b1 - b0, a0 - b0) * Cross(b1 - b0, a1 - b0) < 0;
    }

    /// <summary>
    /// Whether segment p0-p1 crosses an edge of the triangle v0 v1 v2.
    /// </summary>
    public static bool LineTriangleIntersection(Vector2 p0, Vector2 p1, Vector2 v0, Vector2 v1, Vector2 v2)
    {
        return LineIntersection(p0, p1, v0, v1) || LineIntersection(p0, p1, v1, v2) || LineIntersection(p0, p1, v2, v0);
    }

    /// <summary>
    /// Whether segment p0-p1 crosses an edge of the quad q0 q1 q2 q3.
    /// </summary>
    public static bool LineQuadIntersection(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1, Vector2 q2, Vector2 q3)
    {
        return LineIntersection(p0, p1, q0, q1) || LineIntersection(p0, p1, q1, q2)
            || LineIntersection(p0, p1, q2, q3) || LineIntersection(p0, p1, q3, q0);
    }

    /// <summary>
    /// Whether the boxes min0-max0 and min1-max1 overlap, borders included.
    /// </summary>
    public static bool RectsIntersect(Vector2 min0, Vector2 max0, Vector2 min1, Vector2 max1)
    {
        return min0.x <= max1.x && min1.x <= max0.x && min0.y <= max1.y && min1.y <= max0.y;
    }

    /// <summary>
    /// Distance from p to the nearest point of segment a-b.
    /// </summary>
    public static float DistanceTolineSegment(Vector2 a, Vector2 b, Vector2 p)
    {
        Vector2 ab = b - a;
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
        return Vector2.Distance(p, a + ab * t);
    }
}
