using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public class BlockMeshGenerator : MonoBehaviour
{
    private IEnumerator routine;
    
    [SerializeField]
    private DistanceFieldGenerator distanceField;

    [SerializeField]
    private RoadGraphGenerator roadGraphGenerator;

    [SerializeField]
    private ModulePlacer modulePlacer;

    [SerializeField]
    private Transform gen_center;
    
    [SerializeField]
    private Transform blockMeshContainer;

    private Vector3 gen_center_pos;

    [SerializeField]
    private int currentBlock = -1;

    [SerializeField]
    private List<int> ungeneratedBlocks = new List<int>();

    [SerializeField]
    private List<int> generatedBlocks = new List<int>();

    [SerializeField]
    private List<BlockMesh> ungeneratedBlockMeshes = new List<BlockMesh>();
    
    [SerializeField]
    private List<BlockMesh> generatedBlockMeshes = new List<BlockMesh>();

    private List<int> border = new List<int>();
    private List<int> testBorder = new List<int>();
    private List<int> quads = new List<int>();
    private List<int> tris = new List<int>();
    private List<int> depths = new List<int>();
    private List<Vector2> positions = new List<Vector2>();
    private List<Vector2> delta = new List<Vector2>();
    private List<bool> keys = new List<bool>();
    private Dictionary<Vector2, int> dict = new Dictionary<Vector2, int>();

    private const float targetSide = 64f;

    /**
     *Public API
     */

    private void Start()
    {
        // The ascending loop leaves the list sorted as the search expects.
        for(int i = 0; i < roadGraphGenerator.blocks.Count; i++)
        {
            ungeneratedBlocks.Add(i);
        }
    }

    /// <summary>
    /// Returns a pooled BlockMesh when one is free, otherwise creates one under blockMeshContainer
    /// on its layer; either way it is active and counted as generated.
    /// </summary>
    public BlockMesh GetBlockMesh()
    {
        BlockMesh blockMesh;
        if(ungeneratedBlockMeshes.Count > 0)
        {
            // Taking from the end keeps the removal O(1).
            blockMesh = ungeneratedBlockMeshes[ungeneratedBlockMeshes.Count - 1];
            ungeneratedBlockMeshes.RemoveAt(ungeneratedBlockMeshes.Count - 1);
        }
        else
        {
            blockMesh = new GameObject("BlockMesh").AddComponent<BlockMesh>();
            blockMesh.mr = blockMesh.gameObject.AddComponent<MeshRenderer>();
            blockMesh.mf = blockMesh.gameObject.AddComponent<MeshFilter>();
            blockMesh.mf.sharedMesh = new Mesh();
            blockMesh.transform.SetParent(blockMeshContainer);
            blockMesh.gameObject.layer = blockMeshContainer.gameObject.layer;
        }
        blockMesh.gameObject.SetActive(true);
        generatedBlockMeshes.Add(blockMesh);
        return blockMesh;
    }
    
    /**
     *Start Core Algorithm
     */

    private void Update()
    {
        if(routine == null)
        {
            //cache the camera location
            gen_center_pos = gen_center.transform.position;

            //iterate over all the generated blocks and remove them if they are far away from center
            //clean up any block meshes that have a null block set
            var blocks = roadGraphGenerator.blocks;
            var camPos2 = new Vector2(gen_center_pos.x, gen_center_pos.z);
            // Walks generated blocks backwards so RemoveAt(i) never skips the next entry.
            for(int i = generatedBlocks.Count - 1; i >= 0; i--)
            {
                var b = generatedBlocks[i];
                var block = blocks[b];

                var closestPos2 = new Vector2(
                    Mathf.Clamp(camPos2.x, block.min.x, block.max.x),
                    Mathf.Clamp(camPos2.y, block.min.y, block.max.y));
                var sqrDistance = (closestPos2 -  camPos2).sqrMagnitude;
                // A generated block is recycled once the nearest point of its bounds is more than
                // 800 units from the viewpoint; candidates must lie within 200, so a block cannot
                // flip between states on small movements.
                if(sqrDistance > 800 * 800)
                {
                    generatedBlocks.RemoveAt(i);
                    var insert = ungeneratedBlocks.Count;
                    // Insertion keeps ungeneratedBlocks sorted ascending by block index, which the
                    // search below relies on to stop early.
                    while(insert > 0 && b < ungeneratedBlocks[insert - 1])
                    {
                        insert--;
                    }
                    ungeneratedBlocks.Insert(insert, b);

                    // Every mesh tagged with the recycled block goes back to the pool with its
                    // mesh cleared and hidden, so GetBlockMesh can reuse it without stale
                    // geometry.
                    for(int j = generatedBlockMeshes.Count - 1; j >= 0; j--)
                    {
                        BlockMesh other = generatedBlockMeshes[j];
                        if(other.block == b)
                        {   
                            other.block = -1;
                            other.mf.sharedMesh.Clear();
                            other.gameObject.SetActive(false);
                            ungeneratedBlockMeshes.Add(other);
                            generatedBlockMeshes.RemoveAt(j);
                        }
                    }
                }
            }

            //iterate over all the ungenerated blocks and find one that is close to center
            //build search bounds
            var roadMeshBoundsExpansion = Vector2.one * 200;
            var searchBoundsMin = camPos2 - roadMeshBoundsExpansion;
            var ungeneratedBlock = -1;
            var ungeneratedIndex = -1;
            var sqrMinDistance = 200f * 200f;
            // Scans from the end of the sorted list and breaks at the first block whose max.x is
            // left of the search box, so only the tail of the list is tested.
            for(int i = ungeneratedBlocks.Count - 1; i >= 0; i--)
            {
                var biS = ungeneratedBlocks[i];
                var bl = blocks[biS];

                if(bl.max.x < searchBoundsMin.x)
                {
                    //we've reach the end of relevant blocks in candidates
                    //since candidates is sorted by x coordinate
                    break;
                }

                var closestPos2 = new Vector2(
                    Mathf.Clamp(camPos2.x, bl.min.x, bl.max.x),
                    Mathf.Clamp(camPos2.y, bl.min.y, bl.max.y));
                var sqrDistance = (closestPos2 -  camPos2).sqrMagnitude;
                // The bounds distance is a lower bound on the curb distances, so a block already
                // no closer than the best can be skipped before its curbs are checked.
                if(sqrDistance >= sqrMinDistance)
                {continue;}

                // The distance is refined with each curb snippet's bounds and only ever shrinks,
                // taking the smallest of bounds and curbs.
                for(int j = 0; j < bl.curbs.Count; j++)
                {
                    var snippet = roadGraphGenerator.snippets[bl.curbs[j].snippet];
                    closestPos2 = new Vector2(
                        Mathf.Clamp(camPos2.x, snippet.min.x, snippet.max.x),
                        Mathf.Clamp(camPos2.y, snippet.min.y, snippet.max.y));
                    sqrDistance = Mathf.Min(sqrDistance, (closestPos2 -  camPos2).sqrMagnitude);
                }
                if(sqrDistance >= sqrMinDistance)
                {continue;}
                sqrMinDistance = sqrDistance;
                ungeneratedBlock = biS;
                ungeneratedIndex = i;
            }
            // The chosen block leaves the ungenerated list at once, so it is not picked again
            // while its routine runs.
            if(ungeneratedIndex != -1)
            {
                currentBlock = ungeneratedBlock;
                ungeneratedBlocks.RemoveAt(ungeneratedIndex);
            }
            // Generation starts only when a block was found; with none in range currentBlock stays
            // -1 and the next frame searches again.
            if(currentBlock != -1)
            {
                routine = GenerateBlock();
            }
        }
        else
        {
            // Advances the generator for up to about 8 ms per frame; each MoveNext runs up to the
            // next yield, so one long step can overrun the budget.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            while(stopwatch.ElapsedMilliseconds < 8)
            {
                // On completion the block is recorded as generated and currentBlock is reset,
                // which lets the next Update search again.
                if(!routine.MoveNext())
                {
                    routine = null;
                    generatedBlocks.Add(currentBlock);
                    currentBlock = -1;
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Builds the ground mesh for currentBlock as a coroutine, yielding between steps so Update can
    /// spread the work over frames. Vertex indices below startBorderCount are curb border points
    /// and are never moved by the smoothing passes.
    /// </summary>
    private IEnumerator GenerateBlock()
    {
        var block = roadGraphGenerator.blocks[currentBlock];

        // Working lists come from ListPool and are returned at the end; positions is set to null
        // after its return so it is not used afterwards.
        border = ListPool<int>.GetList();
        testBorder = ListPool<int>.GetList();
        quads = ListPool<int>.GetList();
        tris = ListPool<int>.GetList();
        depths = ListPool<int>.GetList();

        positions = ListPool<Vector2>.GetList();

        /**
         *Create a subidivided Border
         */

        delta = ListPool<Vector2>.GetList();
        keys = ListPool<bool>.GetList();
        delta.Clear();
        positions.Clear();
        border.Clear();
        quads.Clear();
        tris.Clear();
        dict.Clear();
        keys.Clear();
        {

            for(int bC = 0; bC < block.curbs.Count; bC++)
            {
                var curb = block.curbs[bC];
                var snippet = roadGraphGenerator.snippets[curb.snippet];

                // Each curb is cut into pieces as close to targetSide as whole numbers allow, with
                // at least one; e.g. a 150-unit snippet gives round(2.34)=2 pieces of 75.
                int segmentCount = Mathf.RoundToInt(snippet.length / targetSide);
                segmentCount = Mathf.Max(1, segmentCount);
                float segmentLength = snippet.length / segmentCount;
                
                float distance = 0;
                
                var prevV = roadGraphGenerator.GetVertAtSnippet(snippet, 0, curb.side);
                // Yields once per curb so sampling a long block is spread across frames.
                yield return null;

                float totalDist = 0;
                for(int i = 1; i < snippet.count && segmentCount > 0; i++)
                {
                    var v = roadGraphGenerator.GetVertAtSnippet(snippet, i, curb.side);
                    float dist = distance + (prevV - v).magnitude;

                    // Places a sample every segmentLength along the polyline, interpolating inside
                    // the current edge; segmentCount caps the samples so float error cannot add an
                    // extra one at the end.
                    while(totalDist < dist && segmentCount > 0)
                    {
                        Vector2 pos = Vector2.Lerp(prevV, v, Mathf.InverseLerp(distance, dist, totalDist));

                        int foundI = -1;
                        // Curbs that meet share end points; the dictionary reuses the index and
                        // skips it when it equals the last border entry so the border never
                        // repeats a vertex twice in a row.
                        if(dict.TryGetValue(pos, out foundI))
                        {
                            // Reads border's last element; this relies on the first sample of the
                            // first curb not already being in the dictionary, which holds because
                            // it is cleared above.
                            if(foundI != border[border.Count - 1])
                            {
                                border.Add(foundI);
                            }
                        }
                        else
                        {
                            foundI = positions.Count;
                            positions.Add(pos);
                            dict.Add(pos, foundI);
                            border.Add(foundI);
                        }
                        segmentCount--;
                        totalDist += segmentLength;
                    }
                    prevV = v;
                    distance = dist;
                }
            }
        }
        // Cleared so the midpoint lookup below only contains subdivided points.
        dict.Clear();
        
        /**
         *Add sub quads to the border
         */

        if(positions.Count > 0)
        {
            // Starting from the last border point makes the first midpoint close the loop between
            // the end and the start.
            var last = positions[border[border.Count - 1]];
            for(int i = 0, c = border.Count; i < c; i++)
            {
                var curr = positions[border[i]];
                var mid = (last + curr) / 2;
                int foundI = -1;
                // Midpoints are stored in positions and dict but not inserted into border; the
                // quad-cutting pass later finds them by exact Vector2 key to share edge vertices
                // with the curb.
                if(!dict.TryGetValue(mid, out foundI))
                {
                    //this key doesn't already exist so this is a subdivided pos
                    foundI = positions.Count;
                    positions.Add(mid);
                    dict.Add(mid, foundI);
                }
                last = curr;
            }
        }

        /**
         *Initialize all the necessary lists for depth
         */

        for(int i = 0; i < positions.Count; i++)
        {
            depths.Add(0);
        }
        // Everything added so far (samples plus midpoints) counts as fixed border; later checks
        // such as i >= startBorderCount decide what may move.
        int startBorderCount = positions.Count;



        /**
         *Remove Inward Facing Curves
         * 
         *And find potential quads to make
         */

        //subdivided border can contain vertices with radical angle difference due to assumptions made during sub segmentation
        //we should try and find concave angles and adjust those vertices to produce a convex angle
        //we should also try to find vertices that may have ran away into the inside of the road network


        for(int i = 0, index = -1; i < border.Count + 2 && border.Count > 4; i++)
        {
            yield return null;

            // index is advanced before use, so starting at -1 makes the first window start at
            // border[0].
            index = (index + 1) % border.Count;
            
            int b0 = (index + 0) % border.Count;
            int b1 = (index + 1) % border.Count;
            int b2 = (index + 2) % border.Count;
            int b3 = (index + 3) % border.Count;
            
            int i0 = border[b0];
            int i1 = border[b1];
            int i2 = border[b2];
            int i3 = border[b3];
            
            var v0 = positions[i0];
            var v1 = positions[i1];
            var v2 = positions[i2];
            var v3 = positions[i3];
            int d0 = depths[i0];
            int d1 = depths[i1];
            int d2 = depths[i2];
            int d3 = depths[i3];

            var diff01 = v0 - v1;
            var diff12 = v1 - v2;
            var diff23 = v2 - v3;
            // Adding 180 turns SignedAngle into the interior turn angle at v1, in 0..360; e.g.
            // three collinear points give 180.
            float angle012 = 180 + Vector2.SignedAngle(diff01, diff12);
            float angle123 = 180 + Vector2.SignedAngle(diff12, diff23);

            DebugDrawLine(v0, v1, Color.blue, 0);
            DebugDrawLine(v1, v2, Color.green, 0);
            DebugDrawLine(v2, v3, Color.green, 0);

            // Turn angles above 270 are left unchanged.
            if(angle012 > 270)
            {
                //problematic segment is not inward pointing
                continue;
            }
            else if(angle012 > 135 && angle123 > 135 && Mathf.Min(d1 + 1, d2 + 1) <= 3)
            {
                //this segment is inward pointing

                //we can try to subdivide this incase a sub quad can clean up the messy seg
                //should we insert points and shift them to the outside avoiding the inward segment?

                //middle quad
                var dir = -ExtraMath.Rotate2D90(diff12).normalized;
                var offset = dir * targetSide;
                var v21 = v1 + offset;
                var v22 = v2 + offset;

                var q0 = v1;
                // The test quad is stretched 1.5x past the new points so border edges that would
                // come close to it also count as hits.
                var q1 = Vector2.LerpUnclamped(v2, v21, 1.5f);
                var q2 = Vector2.LerpUnclamped(v1, v22, 1.5f);
                var q3 = v2;

                //q0 - q1, q1 - q2, q2 - q3, q3 - q0 will form our new outline
                //we need to ensure this does not intersect any other edges (not edges we intend to replace
                bool intersectsOther = true;

                var prev = positions[border[(index + 2) % border.Count]];

                // Starts at the edge after v2 and stops before coming back to v1, skipping the
                // edge being replaced.
                for(int k = 3; k < border.Count + 1 && intersectsOther; k++)
                {
                    var other = positions[border[(index + k) % border.Count]];
                    if(ExtraMath.LineQuadIntersection(prev, other, q0, q1, q2, q3))
                    {
                        intersectsOther = false;
                        break;
                    }
                    prev = other;
                }

                DebugDrawLine(v1, v21, Color.blue, 0);
                DebugDrawLine(v21, v22, Color.blue, 0);
                DebugDrawLine(v22, v2, Color.blue, 0);
                DebugDrawLine(q0, q1, Color.yellow, 0);
                DebugDrawLine(q1, q2, Color.yellow, 0);
                DebugDrawLine(q2, q3, Color.yellow, 0);

                if(!intersectsOther)
                {

                }
                else
                {
                    int i2_1 = positions.Count;
                    int i2_2 = positions.Count + 1;
                    positions.Add(v21);
                    positions.Add(v22);

                    depths.Add(d1 + 1);
                    depths.Add(d2 + 1);
                    
                    // Inserting i2_2 then i2_1 at the same slot leaves the order v1, i2_1, i2_2,
                    // v2, so the border goes around the new quad.
                    border.Insert(b2, i2_2);
                    border.Insert(b2, i2_1);

                    quads.Add(i1);
                    quads.Add(i2);
                    quads.Add(i2_2);
                    quads.Add(i2_1);
                    TryEvenQuad(i1, i2, i2_2, i2_1, v1, v2, v22, v21, startBorderCount);

                    // Skips the window past the two inserted points; i is reset so the full pass
                    // restarts.
                    index += 2;
                    i = 0;
                    continue;
                }
            }

            /**
             *Remove Sharp Centric Edges
             */

            if(angle012 < 135 && angle123 < 135)
            {
                var dd = v3 - v0;
                // Closes the sharp corner v0..v3 into one quad only when the closing edge is under
                // two targetSides and the new corners at v3 and v0 stay under 170 degrees.
                if(dd.magnitude < targetSide * 2 &&
                    180 + Vector2.SignedAngle(diff23, dd) < 170 &&
                    180 + Vector2.SignedAngle(dd, diff01) < 170)
                {
                    bool intersectsOther = true;
                    var prev = positions[border[(index + 3) % border.Count]];

                    for(int k = 4; k < border.Count + 1 && intersectsOther; k++)
                    {
                        var other = positions[border[(index + k) % border.Count]];
                        if(ExtraMath.LineQuadIntersection(prev, other, v0, v1, v2, v3))
                        {
                            intersectsOther = false;
                            break;
                        }
                        prev = other;
                    }

                    if(intersectsOther)
                    {
                        quads.Add(i0);
                        quads.Add(i1);
                        quads.Add(i2);
                        quads.Add(i3);
                        
                        // Once v1 and v2 leave the border, v0 and v3 become neighbours, so each
                        // can be at most one deeper than the other.
                        depths[i0] = Mathf.Min(d0, d3 + 1);
                        depths[i3] = Mathf.Min(d3, d0 + 1);

                        // Removes the larger index first so the smaller one still points at the
                        // same entry.
                        border.RemoveAt(Mathf.Max(b1, b2));
                        border.RemoveAt(Mathf.Min(b1, b2));

                        TryEvenQuad(i0, i1, i2, i3, v0, v1, v2, v3, startBorderCount);

                        i = 0;
                        // Moves index back two places modulo the count so the next window starts
                        // just before the joined corner.
                        index += border.Count - 2;
                        continue;
                    }
                }
                
            }

            /**
             *Remove Bad Points on Border
             */
            
            if(angle123 < 45)
            {
                // Only when one of the two points is an interior point (index at or above
                // startBorderCount) may a sharp spike be merged; pure curb spikes are kept.
                if(i1 >= startBorderCount || i3 >= startBorderCount)
                {
                    // The lower index is kept and the higher one deleted, so removing the higher
                    // index shifts fewer indices.
                    bool isLeft = i1 < i3;
                    int leftIndex = isLeft ? i1 : i3;
                    int rightIndex = isLeft ? i3 : i1;

                    var test2 = positions[leftIndex];
                    var leftPos = test2;
                    
                    // When the kept point is interior it is tentatively moved to the midpoint of
                    // v1 and v3; curb points keep their position.
                    if(leftIndex >= startBorderCount)
                    {
                        //simulate a removal
                        leftPos = (v1 + v3) / 2;
                    }

                    testBorder.Clear();
                    testBorder.AddRange(border);
                    // Removes v2 and the removed neighbour from a copy, larger position first, so
                    // the border can be tested without changing the real one.
                    testBorder.RemoveAt(Mathf.Max(b2, isLeft ? b3 : b1));
                    testBorder.RemoveAt(Mathf.Min(b2, isLeft ? b3 : b1));
                
                    positions[leftIndex] = leftPos;

                    bool intersectsOther = true;
                    // Checks every pair of edges in the reduced border for a crossing; this is
                    // quadratic in the border length.
                    for(int j = 0; j < testBorder.Count && intersectsOther; j++)
                    {
                        var pos0 = positions[testBorder[j]];
                        var pos1 = positions[testBorder[(j + 1) % testBorder.Count]];
                        for(int k = j + 1; k < testBorder.Count && intersectsOther; k++)
                        {
                            var other0 = positions[testBorder[k]];
                            var other1 = positions[testBorder[(k + 1) % testBorder.Count]];
                            if(ExtraMath.LineIntersection(pos0, pos1, other0, other1))
                            {
                                intersectsOther = false;
                                break;
                            }
                        }
                    }

                    if(intersectsOther)
                    {
                        depths[leftIndex] = Mathf.Min(d1, d3);
                        // Deleting from positions shifts every later index down by one, so quads,
                        // tris and border are renumbered below to match.
                        positions.RemoveAt(rightIndex);
                        depths.RemoveAt(rightIndex);

                        //reset border to be the new border
                        border.Clear();
                        border.AddRange(testBorder);

                        for(int j = 0; j < quads.Count; j++)
                        {
                            if(quads[j] == rightIndex)
                            {
                                quads[j] = leftIndex;
                            }
                            else if(quads[j] > rightIndex)
                            {
                                quads[j]--;
                            }
                        }
                        for(int j = 0; j < tris.Count; j++)
                        {
                            if(tris[j] == rightIndex)
                            {
                                tris[j] = leftIndex;
                            }
                            else if(tris[j] > rightIndex)
                            {
                                tris[j]--;
                            }
                        }
                        for(int j = 0; j < border.Count; j++)
                        {
                            if(border[j] > rightIndex)
                            {
                                border[j]--;
                            }
                        }
                        
                        i = 0;
                        // Steps index back one because the border lost an entry before the window.
                        index--;
                        continue;
                    }
                    else
                    {
                        // The merge would make the border cross itself, so the tentative position
                        // is undone.
                        positions[leftIndex] = test2;
                    }
                }
            }

            /**
             *Extra Tris
             */

            if(angle012 < 45)
            {
                //this angle is too small to be a partial quad we should triangulate the angle
                bool intersectsOther = true;
                // Starts with the closing edge from the last border point to the first so the
                // whole loop is tested against the triangle.
                var prev = positions[border[border.Count - 1]];
                for(int j = 0; j < border.Count && intersectsOther; j++)
                {
                    var next = positions[border[j]];
                    if(ExtraMath.LineTriangleIntersection(prev, next, v0, v1, v2))
                    {
                        intersectsOther = false;
                        break;
                    }
                    prev = next;
                }

                if(intersectsOther)
                {
                    tris.Add(i0);
                    tris.Add(i1);
                    tris.Add(i2);

                    // Each corner's depth becomes at most one more than its neighbours' in the new
                    // triangle.
                    depths[i0] = Mathf.Min(Mathf.Min(d0, d1 + 1), d2 + 1);
                    depths[i1] = Mathf.Min(Mathf.Min(d0 + 1, d1), d2 + 1);
                    depths[i2] = Mathf.Min(Mathf.Min(d0 + 1, d1 + 1), d2);

                    // Only the tip v1 leaves the border; v0 and v2 become adjacent.
                    border.RemoveAt(b1);
                    
                    i = 0;
                    continue;
                }
            }

            /**
             *Extra Quads
             */
            if(angle012 < 135 && angle012 > 60 &&
                Mathf.Min(Mathf.Min(d0 + 1, d1 + 1), d2 + 1) <= 3)
            {
                //look for a quad we could make here
                var v12 = v2 - v1 + v0;
                
                var q0 = v0;
                var q1 = v1;
                var q2 = v2;
                // The test corner is pushed 1.3x past v12 from v1 so the check includes a margin.
                var q3 = Vector2.LerpUnclamped(v1, v12, 1.3f);
                
                bool intersectsOther = true;

                var prev = positions[border[(index + 2) % border.Count]];

                for(int j = 3; j < border.Count + 1 && intersectsOther; j++)
                {
                    var other = positions[border[(index + j) % border.Count]];
                    if(ExtraMath.LineQuadIntersection(prev, other, q0, q1, q2, q3))
                    {
                        intersectsOther = false;
                        break;
                    }
                    prev = other;
                }

                //remove the other segment join
                //we assume v0 and v2 are subdivided vertices

                DebugDrawLine(v0, v12, Color.blue, 0);
                DebugDrawLine(v12, v2, Color.blue, 0);
                DebugDrawLine(q0, q3, Color.yellow, 0);
                DebugDrawLine(q3, q2, Color.yellow, 0);

                if(!intersectsOther)
                {

                }
                else
                {
                    int i12 = positions.Count;
                    positions.Add(v12);

                    depths.Add(Mathf.Min(Mathf.Min(d0 + 1, d1 + 1), d2 + 1));
                    depths[i0] = Mathf.Min(d0, d1 + 1);
                    depths[i2] = Mathf.Min(d2, d1 + 1);

                    quads.Add(i0);
                    quads.Add(i1);
                    quads.Add(i2);
                    quads.Add(i12);
                    // v1 is replaced in place by the new corner, so the border length stays the
                    // same and the window then moves on one.
                    border[b1] = i12;
                    TryEvenQuad(i0, i1, i2, i12, v0, v1, v2, v12, startBorderCount);

                    index++;
                    i = 0;
                }
            }
        }


        /**
         *At this point declare a ear clipping pass
         *for all the remaining outside vertices
         * 
         *Should outside vertices be inserted into the triangulation pass?
         *Skipping annoying quads seems smart performance wise if something
         *like ear clipping can work well
         * 
         *Also moving triangles towards the center makes it less likely that
         *we run into really bad edge cases
         *
         *Remove triangles that are too small to house a module
         * 
         *We shouldn't have any problems with constraining quads to the road
         *network since we know all the quads will always be outside of the road
         *network due to our startBorderCount rule with modifying positions
         */

        while(border.Count > 2)
        {
            yield return null;
            
            //find angle that is closest to 180
            float smallestAngle = float.MaxValue;
            int smallestAngleIndex = -1;
            Vector2 bestDiff01 = Vector2.zero;
            Vector2 bestDiff12 = Vector2.zero;
            for(int i = 0; i < border.Count; i++)
            {
                int index0 = (i + 0) % border.Count;
                int index1 = (i + 1) % border.Count;
                int index2 = (i + 2) % border.Count;

                int bI0 = border[index0];
                int bI1 = border[index1];
                int bI2 = border[index2];
                
                var v0 = positions[bI0];
                var v1 = positions[bI1];
                var v2 = positions[bI2];

                var diff01 = v0 - v1;
                var diff12 = v1 - v2;
                float angle012 = 180 + Vector2.SignedAngle(diff01, diff12);
                // Ties still go through because only a strictly larger angle is skipped; the later
                // vertex wins.
                if(angle012 > smallestAngle)
                {
                    continue;
                }
                
                bool intersectsOther = true;
                var prev = positions[border[border.Count - 1]];
                for(int j = 0; j < border.Count && intersectsOther; j++)
                {
                    var next = positions[border[j]];
                    if(ExtraMath.LineIntersection(prev, next, v0, v2))
                    {
                        intersectsOther = false;
                        break;
                    }
                    prev = next;
                }

                if(!intersectsOther)
                {
                    continue;
                }
                smallestAngleIndex = i;
                smallestAngle = angle012;
                bestDiff01 = diff01;
                bestDiff12 = diff12;
            }

            if(smallestAngleIndex != -1)
            {
                int index0 = (smallestAngleIndex + 0) % border.Count;
                int index1 = (smallestAngleIndex + 1) % border.Count;
                int index2 = (smallestAngleIndex + 2) % border.Count;

                int bI0 = border[index0];
                int bI1 = border[index1];
                int bI2 = border[index2];

                tris.Add(bI0);
                tris.Add(bI1);
                tris.Add(bI2);

                border.RemoveAt(index1);
            }
            else
            {
                break;
            }
        }

        /**
         *Remove Bad Tris
         * 
         *Remove really small tris
         */
        border.Clear();
        {
            // The threshold is compared with squared lengths, so 64 * 1.7 = 108.8 becomes about
            // 11837.
            float sqrMagThreshold = targetSide * 1.7f;
            sqrMagThreshold *= sqrMagThreshold;
            for(int i = tris.Count - 3; i >= 0; i -= 3)
            {
                var i0 = tris[i + 0];
                var i1 = tris[i + 1];
                var i2 = tris[i + 2];
                var d0 = depths[i0];
                var d1 = depths[i1];
                var d2 = depths[i2];
                var v0 = positions[i0];
                var v1 = positions[i1];
                var v2 = positions[i2];

                var d01 = v0 - v1;
                var d12 = v1 - v2;
                var d20 = v2 - v0;

                var sqrMag0 = d01.sqrMagnitude;
                var sqrMag1 = d12.sqrMagnitude;
                var sqrMag2 = d20.sqrMagnitude;

                // Triangles touching any vertex with depth below 3 are kept whatever their size.
                if(d0 < 3 || d1 < 3 || d2 < 3)
                {
                    continue;
                }

                // Deep triangles whose three sides are all shorter than the threshold are kept;
                // deep triangles with any longer side are removed.
                if(sqrMag0 < sqrMagThreshold && sqrMag1 < sqrMagThreshold && sqrMag2 < sqrMagThreshold)
                {
                    continue;
                }
                tris.RemoveRange(i, 3);
            }
        }

        
        // delta gets one slot per position; vertices added after this point have no slot until it
        // is grown again.
        for(int i = delta.Count; i < positions.Count; i++)
        {
            delta.Add(Vector2.zero);
        }

        {
            // Rotating by -120 degrees three times returns a vector to itself, the triangle
            // version of the four 90-degree turns used for quads.
            Quaternion q = Quaternion.Euler(0, 0, -120);

            for(int k = 0; k < 6; k++)
            {
                yield return null;
                
                /**
                 *Even Quads
                 */

                for(int i = 0; i < quads.Count; i += 4)
                {
                    var i0 = quads[(i + 0)];
                    var i1 = quads[(i + 1)];
                    var i2 = quads[(i + 2)];
                    var i3 = quads[(i + 3)];

                    var v0 = positions[i0];
                    var v1 = positions[i1];
                    var v2 = positions[i2];
                    var v3 = positions[i3];

                    // Averages the four corners after turning each by its place in the cycle,
                    // giving one spoke; turning the spoke 90 degrees each time gives a square
                    // target, and each corner moves 30% of the way there.
                    var cvf = (v0 + v1 + v2 + v3) / 4;

                    var d0 = v0 - cvf;
                    d0 = ExtraMath.Rotate2D90(d0);
                    d0 += v1 - cvf;
                    d0 = ExtraMath.Rotate2D90(d0);
                    d0 += v2 - cvf;
                    d0 = ExtraMath.Rotate2D90(d0);
                    d0 += v3 - cvf;
                    d0 /= 4;

                    delta[i3] += (cvf + d0 - v3) * 0.3f;
                    d0 = ExtraMath.Rotate2D90(d0);
                    delta[i0] += (cvf + d0 - v0) * 0.3f;
                    d0 = ExtraMath.Rotate2D90(d0);
                    delta[i1] += (cvf + d0 - v1) * 0.3f;
                    d0 = ExtraMath.Rotate2D90(d0);
                    delta[i2] += (cvf + d0 - v2) * 0.3f;
                }
                
                /**
                 *Even Out Tris
                 */

                for(int i = 0; i < tris.Count; i += 3)
                {
                    var i0 = tris[(i + 0)];
                    var i1 = tris[(i + 1)];
                    var i2 = tris[(i + 2)];

                    var v0 = positions[i0];
                    var v1 = positions[i1];
                    var v2 = positions[i2];

                    var cvf = (v0 + v1 + v2) / 3;

                    var d0 = v0 - cvf;
                    d0 = (Vector2)(q * d0);
                    d0 += v1 - cvf;
                    d0 = (Vector2)(q * d0);
                    d0 += v2 - cvf;
                    d0 /= 3;

                    delta[i2] += (cvf + d0 - v2) * 0.3f;
                    d0 = (Vector2)(q * d0);
                    delta[i0] += (cvf + d0 - v0) * 0.3f;
                    d0 = (Vector2)(q * d0);
                    delta[i1] += (cvf + d0 - v1) * 0.3f;
                }

                /**
                 *Update positions to account for deltas
                 */

                for(int i = startBorderCount; i < positions.Count; i++)
                {
                    positions[i] += delta[i];
                    delta[i] = Vector2.zero;
                }
            }
        }


        /**
         *Combine Tris into Quads
         */
        if(true)
        {
            // The loop runs again only when a merge happens (s is reset to 0); each round searches
            // every triangle pair, so it is quadratic per merge and repeats until no pair
            // qualifies.
            for(int s = 1; s < 2 && tris.Count >= 6; s++)
            {
                int bestI = -1;
                int bestJ = -1;
                int bestI0 = -1;
                int bestI1 = -1;
                int bestI2 = -1;
                int bestI3 = -1;
                float lowestCost = float.MaxValue;
                
                yield return null;
                for(int i = 0; i < tris.Count; i += 3)
                for(int j = i + 3; j < tris.Count; j += 3)
                {
                    for(int k = 0; k < 3; k++)
                    {
                        var i0 = tris[i + k % 3];
                        var i1 = tris[i + (k + 1) % 3];
                        var i2 = tris[i + (k + 2) % 3];
                        for(int l = 0; l < 3; l++)
                        {
                            var j0 = tris[j + l % 3];
                            var j1 = tris[j + (l + 1) % 3];
                            var j2 = tris[j + (l + 2) % 3];

                            // Two triangles may merge only if they share an edge in opposite
                            // directions (i0=j2, i2=j0), i.e. have the same winding; j1 becomes
                            // the fourth corner.
                            if(!(i0 == j2 && i2 == j0))
                            {continue;}

                            var q0 = i0;
                            var q1 = i1;
                            var q2 = i2;
                            var q3 = j1;

                            var v0 = positions[q0];
                            var v1 = positions[q1];
                            var v2 = positions[q2];
                            var v3 = positions[q3];

                            //test how far the quad is from being a rectangle
                            //we should also ensure all inner angles are < 180
                            //order should be good since we know the original
                            //angles were between 0 and 360

                            l = 3;
                            // Forces both rotation loops to end after the first shared edge
                            // between these two triangles is found.
                            k = 3;

                            //i0 i1 i2 i3
                            //j0 j1 j2 j3
                            //j2 j1 j0 j3

                            //i1 = j0
                            //i2 = j3
                            //i3 = j2
                            //i0 = j1
                            
                            float angle0123 = Vector2.SignedAngle(v3 - v0, v0 - v1);
                            float angle1230 = Vector2.SignedAngle(v1 - v2, v2 - v3);

                            DebugDrawLine(v0, v1, Color.blue, 0);
                            DebugDrawLine(v1, v2, Color.blue, 0);
                            DebugDrawLine(v2, v3, Color.blue, 0);
                            DebugDrawLine(v3, v0, Color.blue, 0);

                            // A positive signed angle at either of the two new corners rejects the
                            // pair.
                            if(angle0123 > 0 || angle1230 > 0)
                            {
                                continue;
                            }

                            // The lowest cost wins, i.e. the most negative sum of the two corner
                            // angles.
                            float cost = angle0123 + angle1230;

                            if(cost > lowestCost)
                            {
                                continue;
                            }

                            bestI = i;
                            bestJ = j;

                            bestI0 = q0;
                            bestI1 = q1;
                            bestI2 = q2;
                            bestI3 = q3;

                            lowestCost = cost;
                        }
                    }
                }

                if(bestI != -1)
                {
                    quads.Add(bestI0);
                    quads.Add(bestI1);
                    quads.Add(bestI2);
                    quads.Add(bestI3);

                    // Removes the later triangle first because bestJ > bestI, so bestI stays
                    // valid.
                    tris.RemoveRange(bestJ, 3);
                    tris.RemoveRange(bestI, 3);

                    s = 0;
                }
            }
        }

        /**
         *Remove Actual Bad Tris
         * 
         *Remove really small tris
         */
        {
            // Same rule as the earlier removal with a tighter limit: 64 * 1.2 = 76.8, about 5898
            // squared.
            float sqrMagThreshold = targetSide * 1.2f;
            sqrMagThreshold *= sqrMagThreshold;
            for(int i = tris.Count - 3; i >= 0; i -= 3)
            {
                var i0 = tris[i + 0];
                var i1 = tris[i + 1];
                var i2 = tris[i + 2];
                var d0 = depths[i0];
                var d1 = depths[i1];
                var d2 = depths[i2];
                var v0 = positions[i0];
                var v1 = positions[i1];
                var v2 = positions[i2];

                var d01 = v0 - v1;
                var d12 = v1 - v2;
                var d20 = v2 - v0;

                var sqrMag0 = d01.sqrMagnitude;
                var sqrMag1 = d12.sqrMagnitude;
                var sqrMag2 = d20.sqrMagnitude;

                if(d0 < 3 || d1 < 3 || d2 < 3)
                {
                    continue;
                }

                if(sqrMag0 < sqrMagThreshold && sqrMag1 < sqrMagThreshold && sqrMag2 < sqrMagThreshold)
                {
                    continue;
                }
                tris.RemoveRange(i, 3);
            }
        }

        /**
         *Expand Tris into Quads
         */
        
        {
            for(int i = 0; i < quads.Count; i += 4)
            {
                for(int k = 0; k < 4; k++)
                {
                    var i0 = quads[i + (k + 0) % 4];
                    var i1 = quads[i + (k + 1) % 4];
                    var i2 = quads[i + (k + 2) % 4];
                    var i3 = quads[i + (k + 3) % 4];

                    var v0 = positions[i0];
                    var v1 = positions[i1];
                    var v2 = positions[i2];
                    var v3 = positions[i3];

                    var q012 = v0 - v1;
                    var q123 = v1 - v2;
                    float angle = 180 + Vector2.SignedAngle(q012, q123);
                    // A quad with a corner close to straight (over 170 degrees) is split into two
                    // triangles on the i1-i3 diagonal.
                    if(angle > 170)
                    {
                        tris.Add(i0);
                        tris.Add(i1);
                        tris.Add(i3);

                        tris.Add(i1);
                        tris.Add(i2);
                        tris.Add(i3);
                        quads.RemoveRange(i, 4);
                        // Moves i back so the loop visits the quad that shifted into this slot
                        // after removal.
                        i -= 4;
                        k = 4;
                    }
                }
            }
        }

        /**
         *Subdivide Quad Mesh
         */

        /**
         *Pull Remaining Tris into Quads
         */
        border.Clear();
        // Original quads move into border so quads can be refilled with subdivided ones.
        border.AddRange(quads);
        quads.Clear();
        {
            var center = (block.max + block.min) / 2;

            //cut quads
            for(int i = border.Count - 4; i >= 0; i -= 4)
            {
                yield return null;

                var i0 = border[i + 0];
                var i1 = border[i + 1];
                var i2 = border[i + 2];
                var i3 = border[i + 3];

                var v0 = positions[i0];
                var v1 = positions[i1];
                var v2 = positions[i2];
                var v3 = positions[i3];

                var p0 = (v0 + v1) / 2;
                var p1 = (v1 + v2) / 2;
                var p2 = (v2 + v3) / 2;
                var p3 = (v3 + v0) / 2;

                int j0 = -1;
                // Midpoints are found by exact Vector2 key so neighbouring shapes share them. An
                // interior midpoint is removed from the dictionary after use since at most two
                // faces share an edge; curb midpoints stay so every face on the curb reuses them.
                if(dict.TryGetValue(p0, out j0))
                {
                    if(i0 >= startBorderCount)
                    {
                        //remove subdivided point
                        //we're about to use it!
                        dict.Remove(p0);
                    }
                    //else don't remove outside border segs
                }
                else
                {
                    j0 = positions.Count;
                    positions.Add(p0);
                    dict.Add(p0, j0);
                }

                int j1 = -1;
                if(dict.TryGetValue(p1, out j1))
                {
                    //else don't remove outside border segs
                    if(j1 >= startBorderCount)
                    {
                        dict.Remove(p1);
                    }
                }
                else
                {
                    j1 = positions.Count;
                    positions.Add(p1);
                    dict.Add(p1, j1);
                }

                int j2 = -1;
                if(dict.TryGetValue(p2, out j2))
                {
                    //else don't remove outside border segs
                    if(j2 >= startBorderCount)
                    {
                        dict.Remove(p2);
                    }
                }
                else
                {
                    j2 = positions.Count;
                    positions.Add(p2);
                    dict.Add(p2, j2);
                }

                int j3 = -1;
                if(dict.TryGetValue(p3, out j3))
                {
                    //else don't remove outside border segs
                    if(j3 >= startBorderCount)
                    {
                        dict.Remove(p3);
                    }
                }
                else
                {
                    j3 = positions.Count;
                    positions.Add(p3);
                    dict.Add(p3, j3);
                }

                var centerIndex = positions.Count;
                var centerPos = (v0 + v1 + v2 + v3) / 4;
                positions.Add(centerPos);

                testBorder.Clear();
                //group positive inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j0);
                testBorder.Add(i1);
                testBorder.Add(j1);

                //group negative inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j1);
                testBorder.Add(i2);
                testBorder.Add(j2);
                
                //group negative inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j2);
                testBorder.Add(i3);
                testBorder.Add(j3);

                //group positive inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j3);
                testBorder.Add(i0);
                testBorder.Add(j0);

                int index = quads.Count;
                // Orders each group of 16 indices (four subquads) by the angle of its centre
                // around the block centre, using the previous group's first vertex, which is a
                // centre.
                float angle = GetSort(center, centerPos);
                while(index > 0 && angle < GetSort(center, positions[quads[index - 16]]))
                {
                    index -= 16;
                }
                quads.InsertRange(index, testBorder);
            }


            //best tri quads
            for(int i = tris.Count - 3; i >= 0; i -= 3)
            {
                yield return null;

                var i0 = tris[i + 0];
                var i1 = tris[i + 1];
                var i2 = tris[i + 2];

                var v0 = positions[i0];
                var v1 = positions[i1];
                var v2 = positions[i2];

                var p0 = (v0 + v1) / 2;
                var p1 = (v1 + v2) / 2;
                var p2 = (v2 + v0) / 2;

                int j0 = -1;
                if(dict.TryGetValue(p0, out j0))
                {
                    //else don't remove outside border segs
                    if(j0 >= startBorderCount)
                    {
                        dict.Remove(p0);
                    }
                }
                else
                {
                    j0 = positions.Count;
                    positions.Add(p0);
                    dict.Add(p0, j0);
                }

                int j1 = -1;
                if(dict.TryGetValue(p1, out j1))
                {
                    //else don't remove outside border segs
                    if(j1 >= startBorderCount)
                    {
                        dict.Remove(p1);
                    }
                }
                else
                {
                    j1 = positions.Count;
                    positions.Add(p1);
                    dict.Add(p1, j1);
                }

                int j2 = -1;
                if(dict.TryGetValue(p2, out j2))
                {
                    //else don't remove outside border segs
                    if(j2 >= startBorderCount)
                    {
                        dict.Remove(p2);
                    }
                }
                else
                {
                    j2 = positions.Count;
                    positions.Add(p2);
                    dict.Add(p2, j2);
                }

                var centerIndex = positions.Count;
                // A triangle becomes three quads through its edge midpoints and centroid.
                var centerPos = (v0 + v1 + v2) / 3;
                positions.Add(centerPos);
                
                tris.RemoveRange(i, 3);

                testBorder.Clear();
                //group positive inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j0);
                testBorder.Add(i1);
                testBorder.Add(j1);
                //group negative inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j1);
                testBorder.Add(i2);
                testBorder.Add(j2);
                //group positive inner quad
                testBorder.Add(centerIndex);
                testBorder.Add(j2);
                testBorder.Add(i0);
                testBorder.Add(j0);

                int index = quads.Count;
                float angle = GetSort(center, v0);
                // Steps back four at a time, comparing with each quad's first vertex; earlier
                // entries are groups of 16 whose first vertices are centres, so this order only
                // roughly matches the quad order.
                while(index > 0 && angle < GetSort(center, positions[quads[index - 4]]))
                {
                    index -= 4;
                }
                quads.InsertRange(index, testBorder);
            }
        }

        /**
         *Clean Up
         */

        border.Clear();
        testBorder.Clear();
        for(int i = 0; i < delta.Count; i++)
        {
            delta[i] = Vector2.zero;
        }
        // Grows delta to cover the midpoints and centres added by subdivision before smoothing
        // uses them.
        for(int i = delta.Count; i < positions.Count; i++)
        {
            delta.Add(Vector2.zero);
        }

        /**
         *Even Out Quads
         */
        
        for(int k = 0; k < 10; k++)
        {
            yield return null;
            for(int i = 0; i < quads.Count; i += 4)
            {
                var i0 = quads[(i + 0)];
                var i1 = quads[(i + 1)];
                var i2 = quads[(i + 2)];
                var i3 = quads[(i + 3)];

                var v0 = positions[i0];
                var v1 = positions[i1];
                var v2 = positions[i2];
                var v3 = positions[i3];

                var cvf = (v0 + v1 + v2 + v3) / 4;
                var d = v0 - cvf;
                d = ExtraMath.Rotate2D90(d);
                d += v1 - cvf;
                d = ExtraMath.Rotate2D90(d);
                d += v2 - cvf;
                d = ExtraMath.Rotate2D90(d);
                d += v3 - cvf;
                d /= 4;

                delta[i3] += (cvf + d - v3) * 0.3f;
                d = ExtraMath.Rotate2D90(d);
                delta[i0] += (cvf + d - v0) * 0.3f;
                d = ExtraMath.Rotate2D90(d);
                delta[i1] += (cvf + d - v1) * 0.3f;
                d = ExtraMath.Rotate2D90(d);
                delta[i2] += (cvf + d - v2) * 0.3f;
            }

            // Only interior vertices move, so shared curb points keep their places.
            for(int i = startBorderCount; i < positions.Count; i++)
            {
                positions[i] += delta[i];
                delta[i] = Vector2.zero;
            }
        }

        for(int i = 0; i < positions.Count; i++)
        {
            delta[i] = Vector2.zero;
        }
        
        /**
         *Check Self Collisions
         */
        
        for(int i = 0; i < quads.Count; i += 4)
        {
            var i0 = quads[(i + 0)];
            var i1 = quads[(i + 1)];
            var i2 = quads[(i + 2)];
            var i3 = quads[(i + 3)];

            var v0 = positions[i0];
            var v1 = positions[i1];
            var v2 = positions[i2];
            var v3 = positions[i3];

            var p0 = v0 - v1;
            var p1 = v1 - v2;
            var p2 = v2 - v3;
            var p3 = v3 - v0;

            // delta is reused as a per-vertex sum of interior turn angles over all quads using it.
            delta[i0] += new Vector2(Vector2.SignedAngle(p3, p0) + 180, 0);
            delta[i1] += new Vector2(Vector2.SignedAngle(p0, p1) + 180, 0);
            delta[i2] += new Vector2(Vector2.SignedAngle(p1, p2) + 180, 0);
            delta[i3] += new Vector2(Vector2.SignedAngle(p2, p3) + 180, 0);
        }

        
        for(int i = 0; i < positions.Count; i++)
        {
            // A vertex whose turn angles add up to less than 349 degrees is flagged true; such
            // vertices skip the road and terrain checks below.
            keys.Add(delta[i].x < 349);
        }
        
        /**
         *Cull Quads By World Space Height
         */
        
        {
            List<SpriteRenderer> sprites = ListPool<SpriteRenderer>.GetList();
            distanceField.GetSpriteRenderers(block.bounds, sprites);

            // Border vertices are always false. Interior vertices already flagged true are kept;
            // the rest become true only when they are 10 units or more from every curb road and
            // the distance field there is above 0.4.
            for(int i = 0; i < keys.Count; i++)
            {
                if(i < startBorderCount)
                {
                    //this is a border vert we don't care about these
                    keys[i] = false;
                    continue;
                }
                if(keys[i])
                {
                    continue;
                }

                var pos = positions[i];

                bool nearRoad = false;
                for(int j = 0; j < block.curbs.Count && !nearRoad; j++)
                {
                    var curb = block.curbs[j];
                    var snippet = roadGraphGenerator.snippets[curb.snippet];
                    // 4 * 2.5 = 10 units, used both to grow snippet bounds for a quick rejection
                    // and as the distance limit.
                    float cullExp = 4f * 2.5f;
                    var min = snippet.min - (Vector2.one * cullExp);
                    var max = snippet.max + (Vector2.one * cullExp);

                    bool intersects = ExtraMath.RectsIntersect(
                        min, max,
                        pos, pos);
                    
                    if(!intersects)
                    {
                        continue;
                    }

                    //is this point within 10 units of the defined road?
                    var prev = roadGraphGenerator.GetVertAtSnippet(snippet, 0, true);
                    for(int k = 1; k < snippet.count; k++)
                    {
                        var next = roadGraphGenerator.GetVertAtSnippet(snippet, k, true);
                        if(ExtraMath.DistanceTolineSegment(prev, next, pos) < cullExp)
                        {
                            nearRoad = true;
                            break;
                        }
                        prev = next;
                    }
                }

                keys[i] = !nearRoad && distanceField.SampleValue(positions[i]) > 0.4f;
            }
            
            ListExtension.ReturnToListPool(sprites);
        }

        /**
         *Set Bad Quad Positions to RoadNetwork
         */

        depths.Clear();
        // Depth is reused as a marker: border vertices start at 1, others at 0.
        for(int i = 0; i < keys.Count; i++)
        {
            depths.Add(i < startBorderCount ? 1 : 0);
        }

        {
            // Resetting k to 0 whenever a vertex is marked repeats the pass until nothing changes,
            // spreading the mark along quad edges through false-key vertices connected to the
            // border.
            for(int k = 1; k < 2; k++)
            {
                yield return null;

                for(int i = 0; i < quads.Count; i += 4)
                {
                    var i0 = quads[(i + 0)];
                    var i1 = quads[(i + 1)];
                    var i2 = quads[(i + 2)];
                    var i3 = quads[(i + 3)];

                    var d0 = depths[i0];
                    var d1 = depths[i1];
                    var d2 = depths[i2];
                    var d3 = depths[i3];

                    var k0 = keys[i0];
                    var k1 = keys[i1];
                    var k2 = keys[i2];
                    var k3 = keys[i3];

                    var t0 = d0 == 1 && !k0;
                    var t1 = d1 == 1 && !k1;
                    var t2 = d2 == 1 && !k2;
                    var t3 = d3 == 1 && !k3;

                    if(d0 == 0 && !k0)
                    {
                        if(t1 || t3)
                        {
                            depths[i0] = 1;
                            k = 0;
                        }
                    }
                    if(d1 == 0 && !k1)
                    {
                        if(t0 || t2)
                        {
                            depths[i1] = 1;
                            k = 0;
                        }
                    }
                    if(d2 == 0 && !k2)
                    {
                        if(t1 || t3)
                        {
                            depths[i2] = 1;
                            k = 0;
                        }
                    }
                    if(d3 == 0 && !k3)
                    {
                        if(t2 || t0)
                        {
                            depths[i3] = 1;
                            k = 0;
                        }
                    }
                }
            }
        }
        // Only quads with a marked vertex are kept; the rest are removed before modules are
        // placed.
        for(int i = quads.Count - 4; i >= 0; i -= 4)
        {
            if(depths[quads[i + 0]] == 1)
            {
                continue;
            }
            if(depths[quads[i + 1]] == 1)
            {
                continue;
            }
            if(depths[quads[i + 2]] == 1)
            {
                continue;
            }
            if(depths[quads[i + 3]] == 1)
            {
                continue;
            }
            quads.RemoveRange(i, 4);
        }

        // Runs the placer's steps one per frame; the lists are only returned to the pool after
        // placement has finished.
        foreach(var step in modulePlacer.PlaceModules(positions, quads, keys, block, currentBlock, this))
        {
            yield return null;
        }

        ListExtension.ReturnToListPool(delta);
        ListExtension.ReturnToListPool(positions);
        ListExtension.ReturnToListPool(border);
        ListExtension.ReturnToListPool(testBorder);
        ListExtension.ReturnToListPool(quads);
        ListExtension.ReturnToListPool(tris);
        ListExtension.ReturnToListPool(keys);
        ListExtension.ReturnToListPool(depths);
        positions = null;
        yield break;
    }

    /// <summary>
    /// Inserts a quad before any later quads whose first vertex has a larger angle around center,
    /// searching from the end since output tends to arrive in order.
    /// </summary>
    private void AddSortedQuad(int i0, int i1, int i2, int i3, Vector2 v0, Vector2 center)
    {
        //we should sort the quad outputs
        //counter-clockwise

        //go through the quads backwards since they should already be roughly sorted this way

        float sort = GetSort(v0, center);

        int index = quads.Count;
        while(index > 0 && sort < GetSort(positions[quads[index - 4]], center))
        {
            index -= 4;
        }
        quads.Insert(index, i3);
        quads.Insert(index, i2);
        quads.Insert(index, i1);
        quads.Insert(index, i0);
    }

    /// <summary>
    /// Angle from pos - center to +x, in -180..180.
    /// </summary>
    private float GetSort(Vector2 pos, Vector2 center)
    {
        return Vector2.SignedAngle(pos - center, Vector2.right);
    }

    /// <summary>
    /// Pulls a new quad toward a square with half-diagonal near targetSide * sqrt(2) / 2 = 45.25,
    /// moving only non-border corners; if the border then crosses itself the quad's original
    /// corners are restored.
    /// </summary>
    private void TryEvenQuad(
        int i0, int i1, int i2, int i3,
        Vector2 v00, Vector2 v01, Vector2 v02, Vector2 v03,
        int startBorderCount)
    {
        var cvf = (v00 + v01 + v02 + v03) / 4;

        var d0 = v00 - cvf;
        d0 = ExtraMath.Rotate2D90(d0);
        d0 += v01 - cvf;
        d0 = ExtraMath.Rotate2D90(d0);
        d0 += v02 - cvf;
        d0 = ExtraMath.Rotate2D90(d0);
        d0 += v03 - cvf;
        d0 /= 4;

        //lerp magnitude towards 64 * sqrt(2) / 2
        
        d0 = Vector2.Lerp(d0, d0.normalized * targetSide * Mathf.Sqrt(2) * 0.5f, 0.5f);

        var v03_ = Vector2.Lerp(v03, cvf + d0, 0.5f);
        d0 = ExtraMath.Rotate2D90(d0);
        var v00_ = Vector2.Lerp(v00, cvf + d0, 0.5f);
        d0 = ExtraMath.Rotate2D90(d0);
        var v01_ = Vector2.Lerp(v01, cvf + d0, 0.5f);
        d0 = ExtraMath.Rotate2D90(d0);
        var v02_ = Vector2.Lerp(v02, cvf + d0, 0.5f);

        if(i0 >= startBorderCount)
        {
            positions[i0] = v00_;
        }

        if(i1 >= startBorderCount)
        {
            positions[i1] = v01_;
        }
        
        if(i2 >= startBorderCount)
        {
            positions[i2] = v02_;
        }
        
        if(i3 >= startBorderCount)
        {
            positions[i3] = v03_;
        }

        bool intersectsOther = true;
        // Checks every pair of border edges; adjacent edges meeting at a shared vertex go to
        // LineIntersection as well.
        for(int j = 0; j < border.Count && intersectsOther; j++)
        {
            var pos0 = positions[border[j]];
            var pos1 = positions[border[(j + 1) % border.Count]];
            for(int k = j + 1; k < border.Count; k++)
            {
                var other0 = positions[border[k]];
                var other1 = positions[border[(k + 1) % border.Count]];
                if(ExtraMath.LineIntersection(pos0, pos1, other0, other1))
                {
                    intersectsOther = false;
                    break;
                }
            }
        }

        if(!intersectsOther)
        {
            // Restores all four corners; border corners were never moved, so rewriting them
            // changes nothing.
            positions[i0] = v00;
            positions[i1] = v01;
            positions[i2] = v02;
            positions[i3] = v03;
        }

        DebugDrawLine(v00_, v01_, Color.yellow, 0);
        DebugDrawLine(v01_, v02_, Color.yellow, 0);
        DebugDrawLine(v02_, v03_, Color.yellow, 0);
        DebugDrawLine(v03_, v00_, Color.yellow, 0);
    }

    private void DebugDrawLine(Vector2 pos0, Vector2 pos1, Color color, float duration = 0)
    {
        // Rotating 90 degrees about X maps the 2D plan onto Unity's ground plane so debug lines
        // line up with the world.
        var matrix = Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0));
        UnityEngine.Debug.DrawLine(
            matrix.MultiplyPoint(pos0),
            matrix.MultiplyPoint(pos1), color, duration);
    }
}
