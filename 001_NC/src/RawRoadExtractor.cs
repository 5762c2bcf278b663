/*
 * Parses GeoJSON road line strings the same way, frame-sliced, with each line becoming a Loop in
 * RawLoopExtractor's centred space. Near-duplicate neighbours are merged without wrapping, and
 * roads end sorted by box centre x. Unlike the polygon extractor, it has no length filter and no
 * ready flag. Gizmos draw open polylines, vertex markers and boxes.
 */
using GeoJSON;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using UnityEngine.UIElements;

public class RawRoadExtractor : MonoBehaviour
{
    [SerializeField] TextAsset encodedGeoJSON;

    [SerializeField]
    public List<Loop> roads = new List<Loop>();

    [SerializeField]
    private bool drawVerts = true;

    [SerializeField]
    private bool drawLines = true;

    [SerializeField]
    private bool drawBounds = false;

    IEnumerator routine;
    public Vector2 maxExtents;

    int vertCount { get => roads.Sum(x => x.count); }

    IEnumerator Coroutine()
    {
        roads.Clear();
        maxExtents = Vector2.zero;

        // Needs a RawLoopExtractor on the same object; its bounds is read once on the first step,
        // so the roads share its origin only if that component has computed them by then.
        Vector2 center = GetComponent<RawLoopExtractor>().bounds.center;

        FeatureCollection collection = GeoJSON.GeoJSONObject.Deserialize(encodedGeoJSON.text) as FeatureCollection;
        foreach (FeatureObject feature in collection.features)
        {
            // Each inner list is one line string.
            foreach (List<PositionObject> coordinates in (feature.geometry as ArrayArrayGeometryObject).coordinates)
            {
                Loop loop = new Loop();

                foreach (PositionObject coordinate in coordinates)
                {
                    loop.verts.Add(coordinate.pos - center);
                    yield return null;
                }

                // Roads are open lines, but these helpers treat them as closed. The winding
                // also compares the last point with the first.
                loop.CalculateInverted();
                loop.CalculateBounds();
                maxExtents = Vector2.Max(maxExtents, loop.bounds.extents);

                roads.Add(loop);
            }
        }

        for (int i = 0; i < roads.Count; i++)
        {
            yield return null;

            Loop loop = roads[i];

            // Stops before the last index, so the last and first points are never merged and open
            // lines stay open; (0,0), (0.05,0), (5,0) still becomes (0.025,0), (5,0).
            for (int j = 0; j < loop.count - 1; j++)
            {
                Vector2 v0 = loop.verts[(j)];
                Vector2 v1 = loop.verts[(j + 1) % loop.count];

                if ((v0 - v1).sqrMagnitude < .01f)
                {
                    loop.verts[j] = (v0 + v1) / 2;
                    loop.verts.RemoveAt((j + 1) % loop.count);
                    j--;
                }
            }
        }

        UnityEngine.Debug.Log("RemoveOverlappingVerts " + vertCount);

        // Ascending; no completion flag is set afterwards.
        roads.Sort((a, b) => { return a.bounds.center.x.CompareTo(b.bounds.center.x); });
    }

    void Update()
    {
        if (routine != null)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // Steps until the routine ends or 30 ms of this frame elapse.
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
        Gizmos.matrix = transform.localToWorldMatrix * Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0));

        if (drawLines)
        {
            foreach (Loop loop in roads)
            {
                // No closing segment from the last point to the first.
                for (int i = 0; i < loop.verts.Count - 1; i++)
                {
                    Gizmos.DrawLine(loop.verts[i], loop.verts[i + 1]);
                }
            }
        }

        if (drawVerts)
        {
            foreach (Loop loop in roads)
            {
                for (int i = 0; i < loop.verts.Count; i++)
                {
                    // Marker sizes vary between 0.8 and 1.2 with sin(i), so adjacent vertices are
                    // easier to tell apart.
                    Gizmos.DrawWireCube(loop.verts[i], Vector3.one * (1 + .2f * Mathf.Sin(i)));
                }
            }
        }

        if (drawBounds)
        {
            foreach (Loop loop in roads)
            {
                Gizmos.DrawWireCube(loop.bounds.center, loop.bounds.size);
            }
        }
    }
}
