/*
 * Parses a GeoJSON polygon collection into Loop outlines over several frames. Every point is
 * centred on a box around each feature's first position. Rings under 40 units around are dropped
 * and near-coincident neighbours are merged; the loops are then sorted by box centre x, and ready
 * is set last. Update advances the iterator for up to about 30 ms per frame, starting from Start
 * or the context menu. RawRoadExtractor reads this bounds to share the same origin.
 */
using GeoJSON;

using NC.Map;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;

public class RawLoopExtractor : MonoBehaviour
{
    [SerializeField] TextAsset encodedGeoJSON;

    [SerializeField]
    public List<Loop> loops = new List<Loop>();

    [SerializeField]
    private Color gizmoColor = Color.black;

    IEnumerator routine;
    public Vector2 maxExtents;
    public Vector3 extents;
    public Bounds bounds;
    public bool draw_gizmos;
    public bool ready;

    int vertCount { get => loops.Sum(x => x.count); }

    IEnumerator Coroutine()
    {
        loops.Clear();
        maxExtents = Vector3.zero;
        extents = Vector2.zero;

        FeatureCollection collection = GeoJSON.GeoJSONObject.Deserialize(encodedGeoJSON.text) as FeatureCollection;

        {
            PositionObject firstPos = collection.features[0].geometry.FirstPosition();
            // Longitude goes to x and latitude to y; only each feature's first position is
            // encapsulated, so later points don't widen the box.
            bounds = new Bounds(new Vector3(firstPos.longitude, firstPos.latitude), Vector3.zero);
            foreach (FeatureObject feature in collection.features)
            {
                PositionObject pos = feature.geometry.FirstPosition();
                bounds.Encapsulate(pos.pos);
            }
        }

        Vector2 center = bounds.center;

        foreach (FeatureObject feature in collection.features)
        {
            // Each inner list is one ring of the polygon geometry.
            foreach (List<PositionObject> coordinates in (feature.geometry as ArrayArrayArrayGeometryObject).coordinates)
            {
                yield return null;
                float totalDistance = 0;
                // The perimeter includes the closing segment back to the first point.
                for (int i = 0; i < coordinates.Count; i++)
                {
                    Vector2 pos0 = coordinates[(i)].pos;
                    Vector2 pos1 = coordinates[(i + 1) % coordinates.Count].pos;

                    totalDistance += (pos0 - pos1).magnitude;
                }

                // Rings shorter than 40 units around are skipped, in the units of the GeoJSON
                // positions.
                if (totalDistance < 40)
                    continue;

                Loop loop = new Loop();

                foreach (PositionObject coordinate in coordinates)
                {
                    loop.verts.Add(coordinate.pos - center);
                    yield return null;
                }

                loop.CalculateInverted();
                loop.CalculateBounds();
                maxExtents = Vector3.Max(maxExtents, loop.bounds.extents);
                // Keeps, as absolute values, the loop centre farthest from the origin.
                extents = Vector3.Distance(loop.bounds.center, Vector3.zero) > Vector3.Distance(extents, Vector3.zero) ? loop.bounds.center.Abs() : extents;

                loops.Add(loop);
            }
        }

        for (int i = 0; i < loops.Count; i++)
        {
            yield return null;

            Loop loop = loops[i];

            for (int j = 0; j < loop.count; j++)
            {
                Vector2 v0 = loop.verts[(j)];
                Vector2 v1 = loop.verts[(j + 1) % loop.count];

                // Neighbours closer than 0.1 merge into their midpoint, and j-- rechecks the
                // merged point against its new neighbour; for example, (0,0), (0.05,0), (5,0)
                // becomes (0.025,0), (5,0); at the last index, the removed point is index 0.
                if ((v0 - v1).sqrMagnitude < .01f)
                {
                    loop.verts[j] = (v0 + v1) / 2;
                    loop.verts.RemoveAt((j + 1) % loop.count);
                    j--;
                }
            }
        }

        UnityEngine.Debug.Log("RemoveOverlappingVerts " + vertCount);

        // Ascending by box centre x.
        loops.Sort((a, b) => { return a.bounds.center.x.CompareTo(b.bounds.center.x); });

        // Set only after every step has run, so other code can check it before using loops.
        ready = true;
        yield break;
    }

    void Update()
    {
        if (routine != null)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            while (watch.ElapsedMilliseconds < 30 && routine.MoveNext())
            {
                ;
            }
        }
    }

    void Start()
    {
        StartGeneration();
    }

    [ContextMenu("Test")]
    void StartGeneration()
    {
        routine = Coroutine();
    }

    public void OnDrawGizmos()
    {
        if (draw_gizmos)
        {
            Gizmos.color = gizmoColor;
            // Maps the loops' y to z with the same 90° rotation HouseGenerator uses, and draws
            // them closed.
            Gizmos.matrix = transform.localToWorldMatrix * Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0));

            foreach (Loop loop in loops)
            {
                for (int i = 0; i < loop.verts.Count; i++)
                {
                    Gizmos.DrawLine(loop.verts[i], loop.verts[(i + 1) % loop.verts.Count]);
                }
            }
        }
    }
}
