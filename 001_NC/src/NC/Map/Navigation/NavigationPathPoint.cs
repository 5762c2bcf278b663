/*
 * Holds one node of a NavigationPath with its distance from the start and its fraction of the
 * total length. Positions are copied from the node once, in the constructor. Only _node is a
 * serialized field, since Unity does not serialize auto-properties.
 */
using UnityEngine;

namespace NC.Map.Navigation
{
    [System.Serializable]
    public class NavigationPathPoint
    {
        [SerializeField] private Node _node;

        public NavigationPathPoint( Node map_node, float dist_to_start, float path_ratio )
        {
            this._node = map_node;

            this.dist_to_start = dist_to_start;
            this.path_ratio = path_ratio;

            this.game_position = this.map_node.game_position;
            this.world_position = this.map_node.position;
        }

        public Node map_node => _node;
        public Vector2 game_position { get; private set; }
        public Vector2 world_position { get; private set; }
        public float path_ratio { get; private set; }
        public float dist_to_start { get; private set; }
    }
}
