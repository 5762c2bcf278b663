using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a thick line mesh through the _points transforms, rounding sharp corners, and rebuilds it
/// every frame, in edit mode too.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class MeshGenerator : MonoBehaviour
{

    [SerializeField]
    List<Transform> _points;
    Mesh _mesh;

    float _thickness;
    int _curve_count;

    // Update is called once per frame
    void Update()
    {
        // Thickness and the default curve count are reset each frame, so inspector-style tuning
        // has to happen here.
        _thickness = 1.0f;
        _curve_count = 10;

        List<Vector2> points = new List<Vector2>();

        for (int i = 0; i < _points.Count; i++)
        {
            // End points are kept as they are; only inner points can become rounded corners.
            if (i == 0 || i == _points.Count - 1)
            {
                points.Add(_points[i].position);
            }
            else
            {
                Vector2 v0 = _points[i - 1].position;
                Vector2 v1 = _points[i].position;
                Vector2 v2 = _points[i + 1].position;

                float angle = Vector2.Angle(v0 - v1, v2 - v1);
                // Only corners sharper than 100 degrees are rounded; wider ones keep the original
                // point.
                if (angle < 100)
                {
                    // determine curve number
                    _curve_count = angle < 20 ? 30 : angle < 45 ? 20 : angle < 90 ? 10 : 5;

                    // these are the two points we need to fillet
                    Vector2 cP1 = v1 + (v0 - v1).normalized * (_thickness / 5);
                    // Both fillet points sit thickness/5 from the corner along each edge, e.g. 0.2
                    // units with thickness 1.
                    Vector2 cP2 = v1 + (v2 - v1).normalized * (_thickness / 5);

                    // this is the center around which we are going to generate the curve vertices
                    Vector2 cC = cP2 + (cP1 - cP2) / 2f;

                    // this is the radius of the curve
                    float cRadius = Vector2.Distance(cP1, cP2) / 2f;

                    // this is the angle offset
                    float cAngleOffset_sign = (cP1.x - cC.x) * (v1.y - cC.y) - (cP1.y - cC.y) * (v1.x - cC.x);
                    // Start angle of the arc at the first fillet point, in degrees, measured from
                    // the +x direction; converted to radians below.
                    float cAngleOffset_value_deg = Mathf.Atan2(cP1.y - cC.y, cP1.x - cC.x) * Mathf.Rad2Deg;
                    // Half a turn split into _curve_count steps; the sign picks the sweep
                    // direction, e.g. 10 steps give PI/10 each.
                    float cAngleOffset_increment = ((cAngleOffset_sign >= 0 ? 1 : -1) * Mathf.PI) / _curve_count;

                    // Inclusive bound, so _curve_count + 1 vertices are added and both arc ends
                    // are covered.
                    for (int j = 0; j <= _curve_count; ++j)
                    {
                        float x = cC.x + cRadius * Mathf.Cos(cAngleOffset_increment * j + cAngleOffset_value_deg * Mathf.Deg2Rad);
                        float y = cC.y + cRadius * Mathf.Sin(cAngleOffset_increment * j + cAngleOffset_value_deg * Mathf.Deg2Rad);
                        points.Add(new Vector2(x, y));
                    }
                }
                else
                {
                    points.Add(_points[i].position);
                }
            }

        }

        Vector2 temp_min_point = Vector2.zero;
        // The min point is computed but not used here; the mesh field is created once and reused.
        CreateMesh(points.ToArray(), _thickness, ref _mesh, out temp_min_point);
        GetComponent<MeshFilter>().mesh = _mesh;

    }

    /// <summary>
    /// Turns a polyline into one quad per segment, each with 4 vertices and 6 triangle indices.
    /// </summary>
    public void CreateMesh(Vector2[] path_points, float thickness, ref Mesh mesh, out Vector2 min_point)
    {
        if (mesh == null)
            mesh = new Mesh();
        else
            mesh.Clear();


        // determine min point
        min_point = Vector2.zero;

        // determine the number of segments this mesh will create, always less number of path points by 1
        int num_segments = path_points.Length - 1;

        // Fewer than two points leave the mesh cleared and empty.
        if (num_segments <= 0)
            return;

        // create mesh arrays
        Vector3[] vertices = new Vector3[num_segments * 4];
        Color32[] colors = new Color32[vertices.Length];
        int[] triangles = new int[num_segments * 2 * 3];
        Vector2[] uv = new Vector2[num_segments * 4];

        // function variables in loop

        Vector2 v0;
        Vector2 v1;
        int index;

        // the direction of the last segment
        Vector2 dir_prev = Vector2.zero;

        // the direction of this segment
        Vector2 dir;

        // the normal of the segment
        Vector2 normal;


        // Lowest x and y over all points, taken separately, so it need not be one of the points.
        min_point = path_points[0];

        foreach (var point in path_points)
        {
            min_point.x = point.x < min_point.x ? point.x : min_point.x;
            min_point.y = point.y < min_point.y ? point.y : min_point.y;
        }

        // build quad for each segment
        for (int i = 0; i < num_segments; ++i)
        {
            // load the two path points
            v0 = path_points[i];
            v1 = path_points[i + 1];


            // build the four vertices
            index = i * 4;
            dir = (v1 - v0).normalized;
            // Right-hand perpendicular of the segment direction; the quad edges sit half the
            // thickness to each side.
            normal = new Vector2(dir.y, -dir.x);
            vertices[index + 0] = v0 + normal * -thickness / 2.0f;
            vertices[index + 1] = v1 + normal * -thickness / 2.0f;
            vertices[index + 2] = v0 + normal * thickness / 2.0f;
            vertices[index + 3] = v1 + normal * thickness / 2.0f;

            // if not the first segment, we need to deform the next edge to account
            // for the joint so that our lines don't have gaps and definition remains
            if (i != 0)
            {
                float angle = Vector3.Dot(dir, dir_prev);
                // Skip joint fitting when segments are almost parallel, where the intersection
                // would be near-infinite.
                if (Mathf.Abs(angle) < 0.9999f)
                {
                    int preindex = index - 4;
                    vertices[index] = LineIntersection(vertices[index], vertices[index + 1],
                        vertices[preindex], vertices[preindex + 1]);
                    // The earlier quad's end and this quad's start share the intersected corner,
                    // so no gap or overlap shows.
                    vertices[preindex + 1] = vertices[index];

                    vertices[index + 2] = LineIntersection(vertices[index + 2], vertices[index + 3],
                        vertices[preindex + 2], vertices[preindex + 3]);
                    vertices[preindex + 3] = vertices[index + 2];
                }
            }
            dir_prev = dir;

            // build the quad (two triangles,  counter clockwise)
            int tri_index = i * 6;
            triangles[tri_index + 0] = (i * 4) + 1;
            triangles[tri_index + 1] = (i * 4) + 3;
            triangles[tri_index + 2] = (i * 4) + 2;
            triangles[tri_index + 3] = (i * 4) + 1;
            triangles[tri_index + 4] = (i * 4) + 2;
            triangles[tri_index + 5] = (i * 4) + 0;

            // build uvs along the path
            float uvStart = index == 0 ? 0 : uv[index - 3].x;
            float directedDistance = Vector2.Distance(index == 0 ? vertices[0] : vertices[index - 3], vertices[index]) + uvStart;
            float directedDistanceForDot1 = Vector2.Distance(vertices[index], vertices[index + 1]) + uvStart;
            uv[index] = new Vector2(directedDistance, 0);
            uv[index + 1] = new Vector2(directedDistanceForDot1, 0);
            uv[index + 2] = new Vector2(directedDistance, 0);
            uv[index + 3] = new Vector2(directedDistanceForDot1, 0);

            Color32 debug_color = new Color32((byte) 1, (byte) 1, (byte) 0, (byte) 1);
            colors[index] = debug_color;
            colors[index + 1] = debug_color;
            colors[index + 2] = debug_color;
            colors[index + 3] = debug_color;
        }


        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors32 = colors;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Intersects two infinite lines using a determinant form; parallel lines divide
    /// by zero.
    /// </summary>
    public static Vector3 LineIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        float a1 = p1.x * p2.y - p1.y * p2.x;
        float a2 = p3.x * p4.y - p3.y * p4.x;
        float d = (p1.x - p2.x) * (p3.y - p4.y) - (p1.y - p2.y) * (p3.x - p4.x);
        float X = (a1 * (p3.x - p4.x) - (p1.x - p2.x) * a2) / d;
        float Y = (a1 * (p3.y - p4.y) - (p1.y - p2.y) * a2) / d;

        return new Vector3(X, Y);
    }
}
