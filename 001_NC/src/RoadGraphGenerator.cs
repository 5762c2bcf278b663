using RoadGraph;

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Turns the road lines of the RawRoadExtractor on the same object into a road graph. Roads are cut
/// into snippets at junctions (points that end a road or that roads share); the blocks are the
/// areas the snippets enclose. A curb walks a snippet in one direction: side true follows its
/// points, side false walks them back.
/// </summary>
public class RoadGraphGenerator : MonoBehaviour
{
    [SerializeField]
    public List<Snippet> snippets = new List<Snippet>();

    [SerializeField]
    public List<Block> blocks = new List<Block>();

    // Half-edge h walks snippet h / 2, forward when h is even; it leaves node ends[h] and its
    // reverse, h ^ 1, leaves node ends[h ^ 1].
    private List<int> ends = new List<int>();
    private List<List<int>> outgoing = new List<List<int>>();

    public Vector2 GetVertAtSnippet(Snippet snippet, int index, bool side)
    {
        return snippet.verts[side ? index : snippet.count - 1 - index];
    }

    [ContextMenu("Generate")]
    public void Generate()
    {
        List<Loop> roads = GetComponent<RawRoadExtractor>().roads;
        snippets.Clear();
        blocks.Clear();
        ends.Clear();
        outgoing.Clear();

        // Road ends count twice, so they are junctions like shared points.
        var uses = new Dictionary<Vector2, int>();
        foreach (Loop road in roads)
        {
            for (int i = 0; i < road.count; i++)
            {
                uses.TryGetValue(road.verts[i], out int n);
                uses[road.verts[i]] = n + (i == 0 || i == road.count - 1 ? 2 : 1);
            }
        }

        var nodes = new Dictionary<Vector2, int>();
        foreach (Loop road in roads)
        {
            Snippet snippet = null;
            for (int i = 0; i < road.count; i++)
            {
                Vector2 v = road.verts[i];
                if (snippet != null)
                {
                    snippet.verts.Add(v);
                }
                if (uses[v] < 2)
                {
                    continue;
                }
                if (snippet != null)
                {
                    snippet.CalculateBounds();
                    // A snippet of no length has no direction and is left out.
                    if (snippet.length > 0)
                    {
                        AddHalfEdge(nodes, snippet.verts[0]);
                        AddHalfEdge(nodes, v);
                        snippets.Add(snippet);
                    }
                }
                snippet = new Snippet();
                snippet.verts.Add(v);
            }
        }

        // Sorts each node's outgoing half-edges anticlockwise by direction.
        foreach (List<int> list in outgoing)
        {
            list.Sort((a, b) => GetAngle(a).CompareTo(GetAngle(b)));
        }

        // Walking every face with its area on the right: at each node the walk takes the sharpest
        // right turn, the next half-edge anticlockwise from the one it came back by. Blocks are
        // walked clockwise; the outside of a road network is walked anticlockwise and is no block.
        var visited = new bool[ends.Count];
        for (int start = 0; start < ends.Count; start++)
        {
            if (visited[start])
            {
                continue;
            }

            Block block = new Block();
            float area = 0;
            block.min = snippets[start / 2].min;
            block.max = snippets[start / 2].max;
            for (int h = start; !visited[h]; h = GetNext(h))
            {
                visited[h] = true;
                Curb curb = new Curb(h / 2, h % 2 == 0);
                block.curbs.Add(curb);

                Snippet snippet = snippets[curb.snippet];
                block.min = Vector2.Min(block.min, snippet.min);
                block.max = Vector2.Max(block.max, snippet.max);
                for (int i = 1; i < snippet.count; i++)
                {
                    Vector2 v0 = GetVertAtSnippet(snippet, i - 1, curb.side);
                    Vector2 v1 = GetVertAtSnippet(snippet, i, curb.side);
                    area += v0.x * v1.y - v1.x * v0.y;
                }
            }

            // A face that walks every road both ways (a tree of roads) encloses nothing.
            bool encloses = block.curbs.Exists(c => !block.curbs.Contains(new Curb(c.snippet, !c.side)));
            if (encloses && area < 0)
            {
                Vector2 center = (block.min + block.max) / 2;
                Vector2 size = block.max - block.min;
                block.bounds = new Bounds(new Vector3(center.x, 0, center.y), new Vector3(size.x, 0, size.y));
                blocks.Add(block);
            }
        }

        // BlockMeshGenerator searches blocks from the end and stops at the first one left of its
        // search box, so they are sorted by max.x.
        blocks.Sort((a, b) => a.max.x.CompareTo(b.max.x));
    }

    private void AddHalfEdge(Dictionary<Vector2, int> nodes, Vector2 pos)
    {
        if (!nodes.TryGetValue(pos, out int node))
        {
            node = nodes.Count;
            nodes.Add(pos, node);
            outgoing.Add(new List<int>());
        }
        outgoing[node].Add(ends.Count);
        ends.Add(node);
    }

    private float GetAngle(int h)
    {
        Snippet snippet = snippets[h / 2];
        Vector2 dir = GetVertAtSnippet(snippet, 1, h % 2 == 0) - GetVertAtSnippet(snippet, 0, h % 2 == 0);
        return Mathf.Atan2(dir.y, dir.x);
    }

    private int GetNext(int h)
    {
        List<int> list = outgoing[ends[h ^ 1]];
        return list[(list.IndexOf(h ^ 1) + 1) % list.Count];
    }
}
