/*
 * Builds simple house meshes for the SuperLoops found around gen_center: extruded walls, an
 * optional inset sloped roof and a flat top. The work is spread over frames. Generate compares the
 * current loops with the existing House objects, destroys stale ones, and creates and queues new
 * ones. Update then runs one GenerateHouse iterator at a time within about 30 ms per frame, and
 * takes the next queued house once the current one finishes. When the queue is empty, a change in
 * the car's position triggers a fresh Generate.
 */
using NC.Car;
using NC.Map;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using UnityEngine.Rendering;

public class HouseGenerator : MonoBehaviour
{
    [SerializeField] SuperLoopData _superloop_data;
    /// <summary>
    /// The iterator for the house being built is left in place after it finishes; a finished
    /// iterator's MoveNext returns false, so Update falls through to the queue.
    /// </summary>
    IEnumerator routine;

    /// <summary>
    /// Each entry is a pair of pixel rows in texture for one wall strip, x the top row and y the
    /// bottom row; the span divided by pixelsPerMeter gives the wall height.
    /// </summary>
    [SerializeField] List<Vector2> wallPixels;
    /// <summary>
    /// Candidate roof strips in the same row-pair form, tried in list order until one fits; the
    /// first entry is read before any check, so the list must not be empty.
    /// </summary>
    [SerializeField] List<Vector2> roofPixels;
    [SerializeField] Texture2D texture;

    /// <summary>
    /// Created in Start, and Generate reads it, so Generate depends on Start having run.
    /// </summary>
    List<House> houses;
    /// <summary>
    /// Houses waiting for a mesh, in order; GenerateHouse(House) removes its house only after
    /// finishing, so the head stays queued while it is being built.
    /// </summary>
    [SerializeField] List<House> housesToGenerate;
    [SerializeField] Material house_mat;

    [SerializeField] Transform gen_center;
    /// <summary>
    /// Last car position seen; each idle frame compares against it to decide whether to regenerate.
    /// </summary>
    Vector2 center_last_pos;

    public SuperLoopData superloop_data { get => _superloop_data; }

    [ContextMenu("Generate")]
    void Generate()
    {
        List<SuperLoop> new_loops = GetLoops();

        // With no loops found, the existing houses are kept as they are.
        if (new_loops == null || new_loops.Count == 0)
        {
            return;
        }

        // Loops are matched by reference, since SuperLoop overrides neither == nor Equals, so a
        // loop counts as existing only if the same instance was returned before.
        List<SuperLoop> notExistant = new List<SuperLoop>();
        for (int i = 0; i < new_loops.Count; i++)
        {
            if (!houses.Any(x => x.loop == new_loops[i]))
            {
                notExistant.Add(new_loops[i]);
            }
        }

        List<House> HousesToBeRemoved = new List<House>();
        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = houses.Count - 1; i >= 0; i--)
        {
            if (!new_loops.Contains(houses[i].loop))
            {
                HousesToBeRemoved.Add(houses[i]);
                houses.RemoveAt(i);
            }
        }

        for (int i = 0; i < HousesToBeRemoved.Count; i++)
        {
            Destroy(HousesToBeRemoved[i].gameObject);
        }
        HousesToBeRemoved.Clear();

        ////Should I create  new houses?
        for (int i = 0; i < notExistant.Count; i++)
        {
            GameObject houseObj = new GameObject("House");
            houseObj.layer = LayerMask.NameToLayer("Outside");

            House house = houseObj.AddComponent<House>();
            houseObj.transform.SetParent(transform);

            house.SetLoop(notExistant[i]);
            // Each house gets its own copy of house_mat, so a change to one house's material
            // leaves the others alone.
            house.SetMaterial(new Material(house_mat));

            houses.Add(house);
            QueueHouse(house);
        }
    }

    void Start()
    {
        houses = new List<House>();
    }

    void Update()
    {
        // The MoveNext in the condition runs one step; the loop then keeps stepping until the
        // routine ends or 30 ms of this frame have passed.
        if (routine != null && routine.MoveNext())
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            while (watch.ElapsedMilliseconds < 30 && routine.MoveNext())
            {
                ;
            }
        }
        else if (housesToGenerate.Count > 0)
        {
            // Starts on the head of the queue; the wrapper removes it on completion, so a later
            // frame picks the following house.
            routine = GenerateHouse(housesToGenerate[0]);
        }
        else if (CarManager.instance != null)
        {
            // The car position is only compared for change.
            Vector2 newpos = MapSettings.instance.settings.GameToWorldPosition(CarManager.instance.GetPosition());
            // Regeneration happens only when idle and the position has changed; the first idle
            // frame compares against the default zero vector.
            if (center_last_pos != newpos)
            {
                routine = null;
                housesToGenerate.Clear();
                Generate();

                center_last_pos = newpos;
            }
        }
    }

    [SerializeField]
    float pixelsPerMeter = 64;

    private List<Vector3> verts = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<Vector3> normals = new List<Vector3>();
    private List<int> tris = new List<int>();

    /// <summary>
    /// 2D roof outline with one point per loop vertex in the same order, so loop.tris also indexes
    /// it.
    /// </summary>
    private List<Vector2> roofVerts = new List<Vector2>();

    List<SuperLoop> GetLoops()
    {
        if (_superloop_data == null || gen_center == null)
            return null;

        // Loops are looked up at gen_center's position after SwapYZ; null is returned when the
        // data or the centre is unassigned.
        List<SuperLoop> loops = _superloop_data.GetSuperLoopsAtPos(gen_center.position.SwapYZ());

        return loops;
    }

    public void QueueHouse(House house)
    {
        // Skips duplicates, so one queuing builds a house once.
        if (!housesToGenerate.Contains(house))
            housesToGenerate.Add(house);
    }

    private IEnumerator GenerateHouse(House house)
    {
        // Yields once per inner step so that Update's time budget also paces the inner routine,
        // then removes the house from the queue.
        IEnumerator houseRoutine = GenerateHouse(house, house.loop);
        while (houseRoutine.MoveNext())
        {
            yield return null;
        }

        housesToGenerate.Remove(house);
    }

    private IEnumerator GenerateHouse(House house, SuperLoop loop)
    {
        // Unity's == also reports destroyed components as null, so a house destroyed by Generate
        // while queued is skipped.
        if (house == null)
            yield break;

        Mesh mesh = house.GetMesh();
        // The mesh stays empty until the Set calls at the end, so the house shows nothing while it
        // is being built.
        mesh.Clear();

        // One random wall strip per house; the int overload of Random.Range excludes its upper
        // bound, so every index can be picked.
        Vector2 wallPixel = wallPixels[UnityEngine.Random.Range(0, wallPixels.Count)];
        float roofHeight = 2f;
        float height = (wallPixel.y - wallPixel.x) / pixelsPerMeter;
        // Converts metres to U: at 64 pixels per metre and a 512-wide texture, each metre advances
        // U by 0.125.
        float du = pixelsPerMeter / texture.width;

        Vector3 up = Vector3.up;
        Vector3 pos = house.transform.position;

        // Treats loop points (x, y) as positions on the world XZ plane, since the 90° X rotation
        // sends y to z, and converts them into the house's local space.
        Matrix4x4 matrix = house.transform.worldToLocalMatrix * Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0));

        verts.Clear();
        normals.Clear();
        uvs.Clear();
        tris.Clear();

        {
            int startCount = verts.Count;
            // Pixel rows count from the top of the texture while V grows upward, hence 1 minus the
            // row fraction; vMin maps the strip's bottom row.
            float vMin = 1f - wallPixel.y / texture.height;
            float vMax = 1f - wallPixel.x / texture.height;

            float u = 0f;
            // One quad per edge, including the closing edge from the last vertex back to the
            // first.
            for (int i = 0; i < loop.count; i++)
            {
                yield return null;

                Vector3 v0 = loop.verts[i % loop.count];
                Vector3 v1 = loop.verts[(i + 1) % loop.count];

                // Horizontal normal perpendicular to the edge; the side it faces follows the
                // loop's winding.
                Vector3 normal = Vector3.Cross(matrix.MultiplyVector(v1 - v0), up).normalized;
                float mag = (v0 - v1).magnitude;

                // Indices refer to the four vertices added just below (bottom and top at v0, then
                // bottom and top at v1), forming triangles (0,2,1) and (1,2,3).
                tris.Add(verts.Count + 0);
                tris.Add(verts.Count + 2);
                tris.Add(verts.Count + 1);
                tris.Add(verts.Count + 1);
                tris.Add(verts.Count + 2);
                tris.Add(verts.Count + 3);

                verts.Add(matrix.MultiplyPoint(v0));
                verts.Add(matrix.MultiplyPoint(v0) + up * height);
                verts.Add(matrix.MultiplyPoint(v1));
                verts.Add(matrix.MultiplyPoint(v1) + up * height);

                uvs.Add(new Vector2(u, vMin));
                uvs.Add(new Vector2(u, vMax));

                // U keeps growing around the loop, so the texture runs on across corners.
                u += (v0 - v1).magnitude * du;

                uvs.Add(new Vector2(u, vMin));
                uvs.Add(new Vector2(u, vMax));

                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
            }
        }

        {
            int vertCount = loop.count;

            bool hasRoof = false;

            // Slope of 2 up per 1 across; a 128-pixel strip at 64 per metre is 2 m long, giving an
            // inset of about 0.89 m and a rise of about 1.79 m.
            Vector2 slant = new Vector2(1, 2).normalized;
            Vector2 roofPixel = roofPixels[0];
            // Stops at the first strip whose inset roof passes every check; if none passes,
            // roofPixel stays as the last one tried.
            for (int i = 0; i < roofPixels.Count && !hasRoof; i++)
            {

                yield return null;

                roofPixel = roofPixels[i];

                float roofLength = (roofPixel.y - roofPixel.x) / pixelsPerMeter;
                float offset = slant.x * roofLength;
                roofHeight = slant.y * roofLength;

                roofVerts.Clear();
                hasRoof = true;

                // Each roof point is its loop vertex pushed by offset along the averaged
                // perpendiculars of its two adjacent edges.
                for (int j = 0; j < vertCount && hasRoof; j++)
                {
                    Vector2 v0 = loop.verts[(j - 1 + vertCount) % vertCount];
                    Vector2 v1 = loop.verts[j];
                    Vector2 v2 = loop.verts[(j + 1) % vertCount];

                    Vector2 diff1 = ExtraMath.Rotate2D90(v1 - v0).normalized;
                    Vector2 diff2 = ExtraMath.Rotate2D90(v2 - v1).normalized;
                    Vector2 diff3 = (diff1 + diff2).normalized;
                    diff3 *= offset;
                    roofVerts.Add(v1 + diff3);
                }

                // Rejects the strip when any roof triangle taken from loop.tris has a positive
                // signed turn at its middle vertex.
                for (int j = 0; j < loop.tris.Count && hasRoof; j += 3)
                {
                    Vector2 v0 = roofVerts[loop.tris[j]];
                    Vector2 v1 = roofVerts[loop.tris[j + 1]];
                    Vector2 v2 = roofVerts[loop.tris[j + 2]];

                    float ang = Vector2.SignedAngle(v0 - v1, v1 - v2);

                    if (ang > 0)
                        hasRoof = false;
                }

                // Further rejects a positive turn from a roof point through its loop vertex to the
                // next one, and below, any sloped quad's top edge that turns positively.
                for (int j = 0; j < vertCount && hasRoof; j++)
                {
                    Vector2 v0 = roofVerts[j % vertCount];
                    Vector2 v1 = loop.verts[j % vertCount];
                    Vector2 v2 = loop.verts[(j + 1) % vertCount];

                    float ang = Vector2.SignedAngle(v0 - v1, v1 - v2);

                    if (ang > 0)
                        hasRoof = false;
                }

                for (int j = 0; j < vertCount && hasRoof; j++)
                {
                    Vector2 v0 = loop.verts[(j + 1) % vertCount];
                    Vector2 v1 = roofVerts[(j + 1) % vertCount];
                    Vector2 v2 = roofVerts[j % vertCount];

                    float ang = Vector2.SignedAngle(v0 - v1, v1 - v2);

                    if (ang > 0)
                        hasRoof = false;
                }
            }

            float vMin = 1f - roofPixel.y / texture.height;
            float vMax = 1f - roofPixel.x / texture.height;

            // Sloped faces: one quad from each wall-top edge up to the matching inset edge.
            if (hasRoof)
            {
                float u = 0f;
                for (int i = 0; i < vertCount && hasRoof; i++)
                {
                    Vector2 v0 = loop.verts[i]; //bottom left
                    Vector2 v1 = loop.verts[(i + 1) % vertCount]; // bottom right
                    Vector2 v2 = roofVerts[i]; //top left
                    Vector2 v3 = roofVerts[(i + 1) % vertCount]; // top right

                    Vector3 ev0 = matrix.MultiplyPoint(v0) + up * (height);
                    Vector3 ev1 = matrix.MultiplyPoint(v1) + up * (height);
                    Vector3 ev2 = matrix.MultiplyPoint(v2) + up * (height + roofHeight);
                    Vector3 ev3 = matrix.MultiplyPoint(v3) + up * (height + roofHeight);
                    Vector3 normal = Vector3.Cross(ev1 - ev0, ev2 - ev0).normalized;

                    tris.Add(verts.Count + 0);
                    tris.Add(verts.Count + 2);
                    tris.Add(verts.Count + 1);
                    tris.Add(verts.Count + 1);
                    tris.Add(verts.Count + 2);
                    tris.Add(verts.Count + 3);

                    verts.Add(ev0);
                    verts.Add(ev2);
                    verts.Add(ev1);
                    verts.Add(ev3);

                    normals.Add(normal);
                    normals.Add(normal);
                    normals.Add(normal);
                    normals.Add(normal);

                    // The top corners take U from their projection onto the bottom edge direction,
                    // so the strip is not sheared across the slope.
                    Vector2 uvToUse = (v1 - v0).normalized;

                    uvs.Add(new Vector2(u, vMin));
                    uvs.Add(new Vector2(u + Vector2.Dot(uvToUse, v2 - v0) * du, vMax));
                    uvs.Add(new Vector2(u + Vector2.Dot(uvToUse, v1 - v0) * du, vMin));
                    uvs.Add(new Vector2(u + Vector2.Dot(uvToUse, v3 - v0) * du, vMax));

                    u += ((v0 - v1).magnitude) * du;
                }
            }
            else
            {
                // No roof fits, so the flat top sits directly on the walls with the loop's own
                // outline.
                roofVerts.Clear();
                roofVerts.AddRange(loop.verts);
                roofHeight = 0;
            }

            int vertStartIndex = verts.Count;
            for (int i = 0; i < vertCount; i++)
            {
                verts.Add(matrix.MultiplyPoint(roofVerts[i]) + up * (height + roofHeight));
                normals.Add(up);
                // Every top vertex has the same UV (U 0 at the strip's top row), so the whole cap
                // samples one texel.
                uvs.Add(new Vector2(0, vMax));
            }

            for (int i = 0; i < loop.tris.Count; i++)
            {
                // loop.tris is reused with an offset, since roofVerts follows the loop's vertex
                // order.
                tris.Add(vertStartIndex + loop.tris[i]);
            }
        }

        ////Actually commit the changes
        mesh.SetVertices(verts);
        // Vertices are set before the triangles, because triangle indices must refer to vertices
        // already in the mesh.
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(tris, 0);
    }

    private void OnDrawGizmos()
    {
        // Shows the loop data's bounds in the editor when data is assigned.
        if (_superloop_data != null)
        {
            _superloop_data.DrawBounds();
        }
    }
}
