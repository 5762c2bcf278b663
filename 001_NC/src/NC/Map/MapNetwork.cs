/*
 * Holds a serialized road map as a ScriptableObject: nodes with world and game positions, roads
 * that list node indices, and a per-node list of neighbour indices. A node's or road's ID is its
 * index in the owning list, so GetNodeByID and GetNodeID undo each other as long as the lists are
 * not reordered. Callers walk a road by turning its ID list into nodes and then into game-space
 * points. Nodes are found by nearest or random searches that pass over dead ends. A scene
 * component draws the same data as gizmos when selected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NC.Map
{
    [System.Serializable]
    public class Road
    {
        [SerializeField] protected string _name;
        [SerializeField] protected int _road_type_id;
        /// <summary>
        /// Indices into MapNetwork's node list, in road order; GetRoadNodes skips any entry of -1.
        /// </summary>
        [SerializeField] protected List<int> _node_ids;

        public string name => _name;
        public int road_type_id => _road_type_id;

        public IEnumerator<int> node_ids_enumerator => _node_ids.GetEnumerator();
        /// <summary>
        /// Reports zero when the list is null.
        /// </summary>
        public int node_count => _node_ids != null ? _node_ids.Count : 0;

        public bool ContainsNodeID(int id) => _node_ids.Contains(id);
        public void RemoveNodeID(int id) => _node_ids.Remove(id);
    }

    [System.Serializable]
    public class Node
    {
        [SerializeField] protected bool _intersect;
        [SerializeField] protected Vector2 _world_position;
        /// <summary>
        /// Used for pathfinding, road meshes and game-space distances; _world_position serves the
        /// world-space lookup and the gizmos.
        /// </summary>
        [SerializeField] protected Vector2 _game_position;
        /// <summary>
        /// Indices of neighbouring nodes in MapNetwork's node list; MapNavigator turns each one
        /// into a graph link into this node.
        /// </summary>
        [SerializeField] public List<int> _connected_node_ids;
        [SerializeField] protected List<int> _connected_road_ids;
        /// <summary>
        /// The nearest and random searches in MapNetwork leave dead-end nodes out, and the gizmos
        /// draw them as solid red boxes.
        /// </summary>
        [SerializeField] public bool _is_dead_end;

        public Vector2 position => _world_position;
        public Vector2 game_position => _game_position;

        public bool is_intersection => _intersect;

        public IEnumerator<int> connected_node_ids_enumerator => _connected_node_ids.GetEnumerator();
        public IEnumerator<int> connected_road_ids_enumerator => _connected_road_ids.GetEnumerator();
    }

    /// <summary>
    /// A node built at run time rather than loaded from the asset. It starts with one neighbour,
    /// next_node_id, and no roads, and it is neither an intersection nor a dead end.
    /// </summary>
    public class TempNode : Node
    {
        public TempNode(Vector2 game_pos, Vector2 world_pos, int next_node_id)
        {
            _game_position = game_pos;
            _world_position = world_pos;
            _connected_node_ids = new List<int>() { next_node_id };
            _connected_road_ids = new List<int>();
        }
    }

    [System.Serializable]
    public class RoadType
    {
        [SerializeField] protected string _name;
    }

    [System.Serializable]
    public class MapNetwork : ScriptableObject
    {
        [SerializeField] private List<Road> _roads;
        [SerializeField] public List<Node> _nodes;
        [SerializeField] private List<RoadType> _road_types;

        [SerializeField] private float[] _boundaries;

        public IEnumerator<Road> road_enumerator => _roads.GetEnumerator();
        public IEnumerator<Node> node_enumerator => _nodes.GetEnumerator();

        public int road_count => _roads.Count;
        public int node_count => _nodes.Count;

        public float[] bounds => _boundaries;

        /// <summary>
        /// IDs are list indices, so an out-of-range ID throws from the list indexer.
        /// </summary>
        public Road GetRoadByID(int id)
            => _roads[id];
        public Node GetNodeByID(int id)
            => _nodes[id];


        /// <summary>
        /// Linear search by reference; returns -1 when the node is not in the list.
        /// </summary>
        public int GetNodeID(Node node)
            => _nodes.IndexOf(node);
        public int GetRoadID(Road road)
            => _roads.IndexOf(road);


        /// <summary>
        /// Maps each node of the road to its game position, in road order. Returns null rather than
        /// an empty array when the road yields no nodes.
        /// </summary>
        public Vector2[] GetRoadPoints(Road road)
        {
            var nodes = GetRoadNodes(road);
            if (nodes == null || nodes.Length == 0)
                return null;

            var points = new Vector2[nodes.Length];
            for (int i = 0; i < nodes.Length; i++)
                points[i] = nodes[i].game_position;

            return points;
        }
        public Node[] GetRoadNodes(Road road)
        {
            if (road == null || road.node_count == 0)
                return null;

            var nodes = new List<Node>();

            var enumerator = road.node_ids_enumerator;
            while (enumerator.MoveNext())
            {
                // -1 marks an empty slot and yields no node, so the result can be shorter than
                // node_count. Example: IDs {4, -1, 7} give two nodes.
                if (enumerator.Current != -1)
                    nodes.Add(GetNodeByID(enumerator.Current));
            }

            return nodes.ToArray();
        }

        public Node GetClosestNodeWorld(Vector2 world_pos)
        {
            // -1 means no candidate yet. Squared distances skip the square root and rank nodes the
            // same way as true distances. If the list is empty or every node is a dead end, i_dist
            // stays -1 and the method returns null.
            float dist = -1.0f;
            float temp_dist = -1;
            int i_dist = -1;
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (!_nodes[i]._is_dead_end)
                {
                    temp_dist = (_nodes[i].position - world_pos).sqrMagnitude;
                    if (dist == -1.0f || temp_dist < dist)
                    {
                        i_dist = i;
                        dist = temp_dist;
                    }
                }
            }

            if (i_dist != -1)
            {
                return _nodes[i_dist];
            }
            return null;
        }



        public Node GetRandomNode()
        {
            // Makes up to 100 uniform draws (Random.Range's int upper bound is exclusive) and
            // returns the first node that is not a dead end. When most nodes are dead ends it can
            // return null even though a usable node exists.
            for (int i = 0; i < 100; i++)
            {
                var indx = Random.Range(0, node_count);
                if (!_nodes[indx]._is_dead_end)
                {
                    return _nodes[indx];
                }
            }
            Debug.LogError("Only dead ends were found.");
            return null;
        }

        /// <summary>
        /// Same search as GetClosestNodeWorld, but on game positions and with true distances, which
        /// pick the same winner.
        /// </summary>
        public Node GetClosestNodeGame(Vector2 game_pos)
        {
            float dist = -1.0f;
            float temp_dist = -1;
            int i_dist = -1;
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (!_nodes[i]._is_dead_end)
                {
                    temp_dist = Vector2.Distance(_nodes[i].game_position, game_pos);
                    if (dist == -1.0f || temp_dist < dist)
                    {
                        i_dist = i;
                        dist = temp_dist;
                    }
                }
            }

            if (i_dist != -1)
            {
                return _nodes[i_dist];
            }
            return null;
        }
    }

    public class MapNetworkGizmos : MonoBehaviour
    {
        [SerializeField] private MapNetwork mapNetwork;
        [SerializeField] private MapSettingsScript mapSettings;

        private void OnDrawGizmosSelected()
        {
            // A 90-degree turn about X moves the Y axis onto Z, so the 2D positions lie flat on
            // the XZ ground plane.
            Gizmos.matrix = Matrix4x4.Rotate(Quaternion.Euler(90.0f, 0.0f, 0.0f));
            Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);

            for (var id = 0; id < mapNetwork._nodes.Count; id++)
            {
                var point = mapNetwork._nodes[id];
                if (!point._is_dead_end)
                {
                    Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.1f);
                    Gizmos.DrawWireCube(point.position, Vector2.one * 3);
                }
                else
                {
                    Gizmos.color = new Color(1.0f, 0.1f, 0.1f, 0.9f);
                    Gizmos.DrawCube(point.position, Vector2.one * 10);
                }
                foreach (var next_id in point._connected_node_ids)
                {
                    // Draws a link only toward a neighbour whose ID is lower than this node's and
                    // above zero, so a link stored on both ends appears once.
                    if (next_id < id && next_id > 0)
                    {
                        var next = mapNetwork._nodes[next_id];
                        Gizmos.DrawLine(point.position, next.position);
                    }
                }
            }
        }
    }
}
