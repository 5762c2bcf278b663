/*
 * Merges the raw loops of the parent RawLoopExtractor into larger outlines, simplifies and
 * triangulates each one, and passes the results to a SuperLoopData asset. Update starts one run
 * once the extractor is ready and steps the enumerator for up to 100 ms per frame, so the yields
 * inside spread the work over frames; the Generate context menu restarts it. Each outline is
 * traced along a loop's vertices, switching to a neighbouring loop wherever a vertex meets one of
 * its vertices. It is then cleaned, ear-clipped and improved by edge flips before being added to
 * superLoops or invertedLoops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class SuperLoopGenerator : MonoBehaviour
{
    IEnumerator routine;

    [SerializeField]
    public List<SuperLoop> superLoops = new List<SuperLoop>();
    [SerializeField]
    public List<SuperLoop> invertedLoops = new List<SuperLoop>();

    [SerializeField]
    bool drawBounds;
    [SerializeField]
    int loopCount;

    [SerializeField]
    Color gizmoColor0 = Color.black;
    [SerializeField]
    Color gizmoColor1 = Color.red;

    [SerializeField]
    bool drawVerts = true;
    [SerializeField]
    bool drawLines = true;
    [SerializeField]
    bool drawTriangles = true;
    [SerializeField]
    SuperLoopData data;

    int superCount
    {
        get
        {
            return superLoops.Sum(x => x.count);
        }
    }
    
    IEnumerator Coroutine()
    {
        superLoops.Clear();
        invertedLoops.Clear();
        loopCount = 0;

        RawLoopExtractor extractor = GetComponentInParent<RawLoopExtractor>();
        List<Loop> loops = extractor.loops;
        SuperLoop superLoop = new SuperLoop();
        List<int> adjecentLoops = new List<int>();
        List<UInt16> remainingVerts = new List<ushort>();

        // One flag per raw-loop vertex, set as a trace passes through it. A marked vertex is never
        // chosen as a start, and a trace that reaches one fails. Marks left by failed traces
        // remain.
        bool[][] visited = new bool[loops.Count][];
        for (int j = 0; j < loops.Count; j++)
        {
            visited[j] = new bool[loops[j].count];
        }

        for (int iteration = 0; iteration < loops.Count; iteration++)
        {
            // Starts mid-list and wraps round: with 10 loops the order is 5 to 9, then 0 to 4.
            int loopIndex = (iteration + (loops.Count / 2)) % loops.Count;
            Loop loop = loops[loopIndex];

            if (loop.inverted)
                continue;

            GetAdjecentLoops(extractor, adjecentLoops, loopIndex);

            bool valid = false;
            int index = -1;

            // The start is the first unvisited vertex that lies within 0.1 units of no vertex of a
            // neighbouring loop whose bounds contain it; a loop with no such vertex is skipped.
            for (int j = 0; j < loop.count && !valid; j++)
            {
                yield return null;
                bool good = !visited[loopIndex][j];
                Vector2 v = loop.verts[j];

                for (int i = 0; i < adjecentLoops.Count && good; i++)
                {
                    Loop l = loops[adjecentLoops[i]];
                    if (!l.bounds.Contains(v))
                        continue;
                    for (int s = 0; s < l.verts.Count && good; s++)
                    {
                        if ((v - l.verts[s]).sqrMagnitude >= 0.01f)
                            continue;
                        good = false;
                    }
                }
                if (good)
                {
                    index = j;
                    valid = true;
                }
            }
            if (!valid)
                continue;

            Vector2 startVert = loops[loopIndex].verts[index];
            superLoop.Clear();
            superLoop.bounds = new Bounds(startVert, Vector3.forward);
            valid = false;

            // The trace succeeds on returning within 0.1 units of the start vertex. It fails on
            // reaching a visited vertex or after 100000 steps, and valid then stays false.
            for (int i = 0; i < 100000; i++)
            {
                yield return null;

                Vector2 vert0 = loop.verts[index];
                index = (index + 1) % loop.count;
                Vector2 vert1 = loop.verts[index];

                superLoop.verts.Add(vert1);
                superLoop.bounds.Encapsulate(vert1);

                if ((startVert - vert1).sqrMagnitude < 0.01f)
                {
                    valid = true;
                    break;
                }

                if (visited[loopIndex][index] == true)
                {
                    valid = false;
                    break;
                }
                visited[loopIndex][index] = true;

                // Where the new vertex meets a vertex of a neighbouring loop, the trace moves onto
                // that loop. The neighbour's outgoing edge is scored as 360 plus the signed angle
                // from the incoming edge, so the most counter-clockwise turn wins. Within each
                // neighbour, only the first matching vertex that beats the best score is taken,
                // and the current loop's own next edge is never scored.
                float bestScore = Single.MinValue;

                for (int j = 0; j < adjecentLoops.Count; j++)
                {
                    Loop l = loops[adjecentLoops[j]];
                    if (!l.bounds.Contains(vert1))
                        continue;

                    for (int k2 = 0; k2 < l.verts.Count; k2++)
                    {
                        if ((vert1 - l.verts[k2]).sqrMagnitude >= 0.01f)
                            continue;

                        Vector2 dir0 = vert1 - vert0;
                        Vector2 newDir = l.verts[(k2 + 1) % l.count] - vert1;
                        float score = 360 + Vector2.SignedAngle(dir0, newDir);
                        if (score > bestScore)
                        {
                            loopIndex = adjecentLoops[j];
                            loop = l;
                            index = k2;
                            bestScore = score;
                            break;
                        }
                    }
                }

                // Match scores lie between 180 and 540, so a positive best means the trace
                // switched loops and the neighbours must be gathered again.
                if (bestScore > 0)
                    GetAdjecentLoops(extractor, adjecentLoops, loopIndex);
            }

            if (!valid)
                continue;

            // Each side is padded by one unit before the size tests. The outline is dropped when
            // the padded size magnitude is under 10, or under 40 when CalculateInverted returns
            // true.
            superLoop.bounds.extents += Vector3.one;
            if (superLoop.bounds.size.magnitude < 10)
                continue;

            if (superLoop.CalculateInverted())
            {
                if (superLoop.bounds.size.magnitude < 40f)
                    continue;
            }

            // Merges neighbouring vertices closer than sqrt(2) into their midpoint, so (0,0) and
            // (1,0) become (0.5,0); j steps back to test the result against its new successor.
            for (int j = 0; j < superLoop.count; j++)
            {
                Vector2 v0 = superLoop.verts[j];
                Vector2 v1 = superLoop.verts[(j + 1) % superLoop.count];

                if ((v0 - v1).sqrMagnitude >= 2)
                    continue;

                superLoop.verts[j] = (v0 + v1) / 2;
                superLoop.verts.RemoveAt((j + 1) % superLoop.count);
                j--;
            }

            // Drops the middle vertex of any consecutive triple whose triangle has an area under
            // 4, computed as the base |v2 - v0| times v1's distance from it, halved. For (0,0),
            // (2,1), (4,0) the height is 1 and the area 2, so (2,1) is removed.
            for (int j = 0; j < superLoop.count; j++)
            {
                yield return null;
                Vector2 v0 = superLoop.verts[(j + 0) % superLoop.count];
                Vector2 v1 = superLoop.verts[(j + 1) % superLoop.count];
                Vector2 v2 = superLoop.verts[(j + 2) % superLoop.count];

                Vector2 foot = v2 - v0;
                float height = Vector2.Dot(new Vector2(-foot.y, foot.x).normalized, v1 - v0);
                float area = Mathf.Abs(foot.magnitude * height) * 0.5f;
                if (area >= 4)
                    continue;

                superLoop.verts.RemoveAt((j + 1) % superLoop.count);
                j--;
            }

            // The angle is taken between prev - v and v - next, so a straight run gives 0: for
            // prev (0,0), v (1,0), next (2,0) both vectors point along -x. Under 2 degrees (nearly
            // straight) or over 170 (doubling back), v is removed.
            for (int j = 0; j < superLoop.count; j++)
            {
                Vector2 v2 = superLoop.verts[(j - 1 + superLoop.count) % superLoop.count];
                Vector2 v1 = superLoop.verts[(j + 0) % superLoop.count];
                Vector2 v3 = superLoop.verts[(j + 1) % superLoop.count];

                Vector2 foot31 = v2 - v1;
                Vector2 foot32 = v1 - v3;

                float angle = Vector2.Angle(foot31, foot32);
                if (angle > 170)
                {
                    superLoop.verts.RemoveAt(j);
                    j--;
                }
                else if (angle < 2)
                {
                    superLoop.verts.RemoveAt(j);
                    j--;
                }
            }

            if (superLoop.count < 4)
                continue;

            loopCount++;

            superLoop.CalculateInverted();

            List<UInt16> tris = superLoop.tris;
            List<Vector2> verts = superLoop.verts;

            // Ear clipping works on indices into verts; for inverted outlines the order is
            // reversed before the orientation tests below.
            remainingVerts.Clear();
            for (UInt16 j = 0; j < verts.Count; j++)
            {
                remainingVerts.Add(j);
            }

            if (superLoop.inverted)
            {
                remainingVerts.Reverse();
            }

            // After each clip, max becomes j plus the shortened count, which allows another full
            // lap. The loop ends when two indices remain or a lap passes with no clip. A convex
            // square in the accepted winding clips once to three indices, then once more to two,
            // giving two triangles.
            for (int j = 0, max = remainingVerts.Count; remainingVerts.Count > 2 && j < max; j++)
            {
                yield return null;

                UInt16 i0 = remainingVerts[(j + 0) % remainingVerts.Count];
                UInt16 i1 = remainingVerts[(j + 1) % remainingVerts.Count];
                UInt16 i2 = remainingVerts[(j + 2) % remainingVerts.Count];

                Vector2 v0 = verts[i0];
                Vector2 v1 = verts[i1];
                Vector2 v2 = verts[i2];

                if (Vector2.Dot((v2 - v0).Rotate2D90(), v1 - v0) > 0)
                    continue;

                valid = true;
                // Tests the diagonal v0-v2 against every remaining edge from i2 round to the edge
                // ending at i0, leaving out the ear's own two edges.
                for (int k = 0; k < remainingVerts.Count - 2 && valid; k++)
                {
                    UInt16 i4 = remainingVerts[(j + k + 2) % remainingVerts.Count];
                    UInt16 i5 = remainingVerts[(j + k + 3) % remainingVerts.Count];

                    Vector2 v4 = verts[i4];
                    Vector2 v5 = verts[i5];

                    if (ExtraMath.LineIntersection(v0, v2, v4, v5))
                        valid = false;
                }

                // A remaining vertex strictly on the positive side of all three rotated edges lies
                // inside the ear and blocks it; the ear's own corners score zero on the edges they
                // lie on and are skipped.
                for (int k = 0; k < remainingVerts.Count && valid; k++)
                {
                    Vector2 v = verts[remainingVerts[(j + k + 0) % remainingVerts.Count]];
                    if (Vector2.Dot((v1 - v0).Rotate2D90(), v - v0) <= 0)
                        continue;
                    if (Vector2.Dot((v2 - v1).Rotate2D90(), v - v1) <= 0)
                        continue;
                    if (Vector2.Dot((v0 - v2).Rotate2D90(), v - v2) <= 0)
                        continue;

                    valid = false;
                }

                if (!valid)
                    continue;

                tris.Add(i0);
                tris.Add(i1);
                tris.Add(i2);

                remainingVerts.RemoveAt((j + 1) % remainingVerts.Count);
                max = j + remainingVerts.Count;
            }

            // Edge flipping: for each rotation (i00, i01, i02) of a triangle, find a rotation of
            // another triangle with i10 == i00 and i11 == i02. Such a triangle shares edge i00-i02
            // in reverse, which makes i12 the fourth corner of the quad. Indices wrap modulo
            // tris.Count, so the scan from j covers every other triangle.
            for (int j = 0, max = tris.Count; j < max; j += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    yield return null;

                    int ti00 = (j + (k + 0) % 3) % tris.Count;
                    int ti01 = (j + (k + 1) % 3) % tris.Count;
                    int ti02 = (j + (k + 2) % 3) % tris.Count;

                    UInt16 i00 = tris[ti00];
                    UInt16 i01 = tris[ti01];
                    UInt16 i02 = tris[ti02];

                    Vector2 v00 = verts[i00];
                    Vector2 v01 = verts[i01];
                    Vector2 v02 = verts[i02];
                    
                    float maxAngle00 = GetTriangleMaxAngle(v00, v01, v02);
                    for (int n = 3; n < tris.Count; n += 3)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            int ti10 = (j + n + (i + 0) % 3) % tris.Count;
                            int ti11 = (j + n + (i + 1) % 3) % tris.Count;
                            int ti12 = (j + n + (i + 2) % 3) % tris.Count;

                            UInt16 i10 = tris[ti10];
                            UInt16 i11 = tris[ti11];
                            UInt16 i12 = tris[ti12];

                            if (i00 != i10 || i02 != i11)
                                continue;

                            Vector2 v10 = verts[i10];
                            Vector2 v11 = verts[i11];
                            Vector2 v12 = verts[i12];

                            if (Vector2.Dot((v00 - v01).Rotate2D90(), v12 - v01) > 0)
                                continue;

                            if (Vector2.Dot((v02 - v01).Rotate2D90(), v12 - v01) < 0)
                                continue;

                            // A flip is made only when the flipped pair's largest angle is smaller
                            // than the current pair's.
                            float maxAngle10 = GetTriangleMaxAngle(v10, v11, v12);
                            float maxAngle01 = GetTriangleMaxAngle(v00, v01, v12);
                            float maxAngle11 = GetTriangleMaxAngle(v01, v11, v12);

                            float maxAngle0 = Mathf.Max(maxAngle00, maxAngle10);
                            float maxAngle1 = Mathf.Max(maxAngle01, maxAngle11);

                            if (maxAngle1 >= maxAngle0)
                                continue;

                            // The pair becomes (i00, i01, i12) and (i01, i02, i12), replacing
                            // diagonal i00-i02 with i01-i12. max moves a full lap past j, so
                            // triangles already passed are checked again.
                            tris[ti02] = i12;
                            tris[ti10] = i01;

                            max = j + tris.Count;
                            break;
                        }
                    }
                }
            }

            // superLoop is cleared and reused for the next trace, so a new SuperLoop built from it
            // is stored.
            if (superLoop.inverted)
                invertedLoops.Add(new SuperLoop(superLoop));
            else
                superLoops.Add(new SuperLoop(superLoop));

            superLoop.Clear();

            yield return null;
        }

        superLoop.Clear();

        UnityEngine.Debug.Log("Count " + superCount);
        UnityEngine.Debug.Log("maxVerCount " + superLoops.Max(x => x.count));
        UnityEngine.Debug.Log("SuperLoops.Count " + superLoops.Count);

        // Copies are handed on, as SetContent takes the loops it places out of its lists.
        data.SetContent(new List<SuperLoop>(superLoops), new List<SuperLoop>(invertedLoops), (Vector2)extractor.extents + extractor.maxExtents, extractor.bounds.center);
    }

    /// <summary>
    /// Collects the indices of non-inverted loops around the one at index, excluding that loop, by
    /// scanning outwards in both directions through extractor.loops. Each scan stops after the
    /// first loop whose center x lies beyond the current loop's bounds by more than maxExtents.x;
    /// loops further along the list are not examined.
    /// </summary>
    private void GetAdjecentLoops(RawLoopExtractor extractor, List<int> adjecentLoops, int index)
    {
        Loop l0 = extractor.loops[index];

        adjecentLoops.Clear();
        for (int i = index + 1; i < extractor.loops.Count; i++)
        {
            Loop l1 = extractor.loops[i];
            if (l1.bounds.Intersects(l1.bounds))
            {
                if (!l1.inverted)
                {
                    adjecentLoops.Add(i);
                }
            }

            if (l1.bounds.center.x > l0.bounds.max.x + extractor.maxExtents.x)
                break;
        }

        for (int i = index - 1; i >= 0; i--)
        {
            Loop l1 = extractor.loops[i];
            if (l1.bounds.Intersects(l1.bounds))
            {
                if (!l1.inverted)
                {
                    adjecentLoops.Add(i);
                }
            }

            if (l1.bounds.center.x < l0.bounds.min.x - extractor.maxExtents.x)
                break;
        }
    }

    /// <summary>
    /// Returns the largest interior angle in degrees; the three Angle calls measure the corners at
    /// v1, v2 and v0. For (0,0), (1,0), (0,1) it gives 90.
    /// </summary>
    float GetTriangleMaxAngle(Vector2 v0, Vector2 v1, Vector2 v2)
    {
        Vector2 d0 = v0 - v1;
        Vector2 d1 = v1 - v2;
        Vector2 d2 = v2 - v0;
        return Mathf.Max(Mathf.Max(Vector2.Angle(d0, -d1), Vector2.Angle(d1, -d2)), Vector2.Angle(d2, -d0));
    }
    
    /// <summary>
    /// _rawloop_ready makes the automatic start happen only once, on the first frame the extractor
    /// reports ready.
    /// </summary>
    void Update()
    {
        if (!_rawloop_ready && GetComponentInParent<RawLoopExtractor>().ready)
        {
            _rawloop_ready = true;
            StartGeneration();
        }

        // Advances the enumerator until 100 ms pass or it finishes; each yield return null inside
        // it is a point where the time is checked.
        if (routine != null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 100)
            {
                if (!routine.MoveNext())
                    return;
            }
        }
    }

    [ContextMenu("Generate")]
    void StartGeneration()
    {
        routine = Coroutine();
    }

    bool _rawloop_ready;
}
