/*
 * Builds an A* point graph from the map network and answers path and node queries against it.
 * Start takes its settings from MapSettings.instance, so that singleton must already exist. It
 * then queues graph building as an A* work item, so the graph changes only when the pathfinder
 * allows it. Until that work item sets is_ready, FindPath refuses requests and the node dictionary
 * is unset. The dictionary maps each graph node back to its map node and backs the radius, nearest
 * and connection methods.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Map.Navigation
{
    [RequireComponent(typeof(AstarPath))]
    public class MapNavigator : MonoBehaviour
    {
        private MapSettingsScript _settings;
        [SerializeField] private NavigationProperties _props;

        private Dictionary<GraphNode, Node> _node_dict;
        private AstarPath _pathfinder;
        public OnPathDelegate OnPathComplete;

        public MapNetwork road_network => _settings.map_network;
        public static MapNavigator instance { get; private set; }

        public bool is_ready { get; private set; }

        private void Awake()
        {
            if (instance == null)
                instance = this;
            else
                Destroy(this);
        }

        private void Start()
        {
            _settings = MapSettings.instance.settings;

            _pathfinder = GetComponent<AstarPath>();
            _pathfinder.AddWorkItem(PathFinderInit);
        }

        public Road GetRoadByID(int id)
            => road_network.GetRoadByID(id);
        public Node GetNodeByID(int id)
            => road_network.GetNodeByID(id);

        public int GetRoadID(Road road)
            => road_network.GetRoadID(road);
        public int GetNodeID(Node node)
            => road_network.GetNodeID(node);

        public Node GetRandomNode()
            => road_network.GetRandomNode();

        private void PathFinderInit()
        {
            _node_dict = new Dictionary<GraphNode, Node>();

            // The first graph is expected to be a point graph.
            var pointGraph = AstarPath.active.graphs[0] as PointGraph;

            var enumerator = road_network.node_enumerator;
            while (enumerator.MoveNext())
            {
                // The game position is widened to Vector3 with z zero, then converted to A*'s
                // integer coordinates.
                var graphNode = pointGraph.AddNode((Int3)(Vector3)enumerator.Current.game_position);
                _node_dict.Add(graphNode, enumerator.Current);
            }

            // Relies on graph node i being the one added for map node i, which holds when the
            // point graph starts empty. Each neighbour ID in node i's list adds a link from that
            // neighbour into node i, with a distance-based cost.
            for (var i = 0; i < pointGraph.nodeCount; i++)
            {
                var target = road_network.GetNodeByID(i);

                var nodeEnumerator = target.connected_node_ids_enumerator;
                while (nodeEnumerator.MoveNext())
                {
                    ConnectNodes(pointGraph.nodes[nodeEnumerator.Current], pointGraph.nodes[i]);
                }
            }
            is_ready = true;
        }

        public void GetNodesInRadius(Vector2 center, float radius, List<Node> nodes)
        {
            // Compares squared lengths, counts the boundary as inside, and appends without
            // clearing the list. Example: radius 5 keeps a node at offset (3, 4), since 25 <= 25.
            var sqr_radius = radius * radius;

            foreach (var item in _node_dict)
            {
                if ((item.Value.game_position - center).sqrMagnitude <= sqr_radius)
                {
                    nodes.Add(item.Value);
                }
            }
        }

        public Node GetRandomNodeInRadius(Vector2 position, float radius)
        {
            // The list comes from A*'s pool and is returned before the method exits. The result is
            // null when no node is in range.
            var list = ListPool<Node>.GetList();
            GetNodesInRadius(position, radius, list);

            var node = list.Count == 0 ? null : list[Random.Range(0, list.Count)];

            list.ReturnToListPool();

            return node;
        }

        public Node GetClosestNode(Vector2 position)
        {
            // Unlike MapNetwork's searches, this one includes dead ends. When distances are equal,
            // the first node met wins.
            var sqr_min = float.MaxValue;
            Node closest = null;

            foreach (var item in _node_dict)
            {
                var sqr_distance = (item.Value.game_position - position).sqrMagnitude;
                if (sqr_distance < sqr_min)
                {
                    closest = item.Value;
                    sqr_min = sqr_distance;
                }
            }

            return closest;
        }

        public void FindPath(Vector2 from, Vector2 to, OnPathDelegate callback = null)
        {
            if (!is_ready)
            {
                Debug.LogWarning("A path finding request is asked before MapNavigator is ready.");
                return;
            }

            // An explicit callback wins; otherwise OnPathComplete is used. The path is computed
            // asynchronously and delivered to that callback.
            var path = ABPath.Construct(from, to, callback == null && OnPathComplete != null ? OnPathComplete : callback);
            AstarPath.StartPath(path);
        }

        public Node GetNode(GraphNode graph_node)
            => _node_dict[graph_node];

        /// <summary>
        /// Adds a one-way link from a to b; if the link already exists, A* updates its cost.
        /// </summary>
        public void UpdateConnectionCost(GraphNode a, GraphNode b, int new_cost)
        {
            a.AddConnection(b, (uint)new_cost);
        }

        /// <summary>
        /// Finds both graph nodes in one linear scan. Removes only the a-to-b direction and does
        /// nothing if either node is not found.
        /// </summary>
        public void CutNodeConnection(Node a, Node b)
        {
            GraphNode gNode_a = null;
            GraphNode gNode_b = null;

            foreach (var item in _node_dict)
            {
                if (item.Value == b)
                    gNode_b = item.Key;

                if (item.Value == a)
                    gNode_a = item.Key;

                if (gNode_a != null && gNode_b != null)
                {
                    gNode_a.RemoveConnection(gNode_b);
                    break;
                }
            }
        }

        /// <summary>
        /// A cost of -1 means the distance between the graph node positions in A* integer units. Both
        /// nodes must already be in the dictionary.
        /// </summary>
        public void ConnectNodes(GraphNode a, GraphNode b, int cost = -1)
        {
            if (cost == -1)
                cost = (a.position - b.position).costMagnitude;

            UpdateConnectionCost(a, b, cost);
        }

        /// <summary>
        /// Uses the same scan as CutNodeConnection. Links a to b only, and does nothing when either
        /// node is missing.
        /// </summary>
        public void ConnectNodes(Node a, Node b, int cost = -1)
        {
            GraphNode gNode_a = null;
            GraphNode gNode_b = null;

            foreach (var item in _node_dict)
            {
                if (item.Value == b)
                    gNode_b = item.Key;

                if (item.Value == a)
                    gNode_a = item.Key;

                if (gNode_a != null && gNode_b != null)
                {
                    ConnectNodes(gNode_a, gNode_b, cost);
                    break;
                }
            }
        }
    }
}
