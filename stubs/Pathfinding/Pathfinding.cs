// Small replacement for the A* Pathfinding Project (Pathfinding, AstarPath), outside code: a point graph searched with Dijkstra over its connection costs; paths are computed and called back at once.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>The pathfinding host; it holds one point graph, as the scene configures it.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public NavGraph[] graphs = new NavGraph[] { new PointGraph() };

    static AstarPath() { EngineLoop.OnReset += () => active = null; }

    void Awake() { active = this; }

    void OnDestroy() { if (active == this) active = null; }

    /// <summary>No search ever runs in the background, so graph edits run at once.</summary>
    public void AddWorkItem(Action item) { item(); }

    public static void StartPath(Path path, bool pushToFront = false)
    {
        if (active == null)
            path.Fail("No AstarPath is active");
        else
            path.Search(active.graphs);
        // The callback runs before StartPath returns, even after a failure, whereas the A*
        // Pathfinding Project queues the path, calculates it on a later update and calls back
        // then.
        if (path.callback != null) path.callback(path);
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState { NotCalculated, Error, Complete }

    /// <summary>Integer position: world units times 1000.</summary>
    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));
        }

        public static explicit operator Vector3(Int3 v)
        {
            return new Vector3(v.x / (float)Precision, v.y / (float)Precision, v.z / (float)Precision);
        }

        public static Int3 operator -(Int3 a, Int3 b) { return new Int3(a.x - b.x, a.y - b.y, a.z - b.z); }

        /// <summary>The length, rounded to a whole number, as a connection cost.</summary>
        public int costMagnitude { get { return (int)Math.Round(Math.Sqrt((double)x * x + (double)y * y + (double)z * z)); } }
    }

    public struct Connection
    {
        public GraphNode node;
        public uint cost;
        public Connection(GraphNode node, uint cost) { this.node = node; this.cost = cost; }
    }

    public abstract class GraphNode
    {
        public Int3 position;
        public readonly List<Connection> connections = new List<Connection>();

        /// <summary>One-way edge from this node to <paramref name="node"/>; an existing edge gets the new cost.</summary>
        public void AddConnection(GraphNode node, uint cost)
        {
            for (int i = 0; i < connections.Count; i++)
                if (connections[i].node == node) { connections[i] = new Connection(node, cost); return; }
            connections.Add(new Connection(node, cost));
        }

        public void RemoveConnection(GraphNode node)
        {
            connections.RemoveAll(c => c.node == node);
        }
    }

    public class PointNode : GraphNode { }

    public abstract class NavGraph { }

    public class PointGraph : NavGraph
    {
        public readonly List<PointNode> nodes = new List<PointNode>();
        public int nodeCount { get { return nodes.Count; } }

        public PointNode AddNode(Int3 position)
        {
            var node = new PointNode { position = position };
            nodes.Add(node);
            return node;
        }
    }

    public class Path
    {
        public OnPathDelegate callback;
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        public PathCompleteState CompleteState = PathCompleteState.NotCalculated;
        public string errorLog = "";
        public bool error { get { return CompleteState == PathCompleteState.Error; } }

        internal void Fail(string message)
        {
            CompleteState = PathCompleteState.Error;
            errorLog += message;
        }

        internal virtual void Search(NavGraph[] graphs) { Fail("Nothing to search"); }
    }

    /// <summary>From the node nearest the start point to the node nearest the end point.</summary>
    public class ABPath : Path
    {
        public Vector3 startPoint, endPoint;
        public GraphNode startNode, endNode;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { startPoint = start, endPoint = end, callback = callback };
        }

        static float SqrDistance(GraphNode node, Vector3 point)
        {
            Vector3 p = (Vector3)node.position;
            float dx = p.x - point.x, dy = p.y - point.y, dz = p.z - point.z;
            return dx * dx + dy * dy + dz * dz;
        }

        internal override void Search(NavGraph[] graphs)
        {
            var all = new List<GraphNode>();
            foreach (var graph in graphs)
                if (graph is PointGraph) all.AddRange(((PointGraph)graph).nodes);
            foreach (var node in all)
            {
                // Start and end nodes are the nearest of all point-graph nodes with no distance
                // limit and no walkability check, unlike the library's nearest-node query.
                if (startNode == null || SqrDistance(node, startPoint) < SqrDistance(startNode, startPoint)) startNode = node;
                if (endNode == null || SqrDistance(node, endPoint) < SqrDistance(endNode, endPoint)) endNode = node;
            }
            if (startNode == null) { Fail("The graph has no node"); return; }

            // Dijkstra over the one-way connections and their costs.
            var cost = new Dictionary<GraphNode, long> { { startNode, 0 } };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var done = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            open.Enqueue(startNode, 0);
            while (open.Count > 0)
            {
                GraphNode node = open.Dequeue();
                if (!done.Add(node)) continue;
                if (node == endNode) break;
                // Nodes here carry no walkable flag, tag or penalty, so only connection costs
                // count; the library also adds node penalties and skips unwalkable nodes.
                foreach (var c in node.connections)
                {
                    long next = cost[node] + c.cost;
                    long known;
                    if (done.Contains(c.node) || (cost.TryGetValue(c.node, out known) && known <= next)) continue;
                    cost[c.node] = next;
                    parent[c.node] = node;
                    open.Enqueue(c.node, next);
                }
            }
            if (!done.Contains(endNode)) { Fail("No path from the start node to the end node"); return; }

            for (GraphNode node = endNode; node != null; node = parent.ContainsKey(node) ? parent[node] : null)
                path.Add(node);
            path.Reverse();
            foreach (var node in path) vectorPath.Add((Vector3)node.position);
            CompleteState = PathCompleteState.Complete;
        }
    }
}
