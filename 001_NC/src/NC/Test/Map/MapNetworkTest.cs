/*
 * Edit-mode helper that rebuilds child objects showing a map network: one sprite object per node
 * and one mesh object per road. Each generator first destroys every child of its root and then
 * recreates the objects from the asset, so repeated calls replace the objects rather than add
 * more.
 */
using UnityEngine;
using NC.Map;
using NC.Map.Navigation;

namespace NC.Test.Map
{
    [ExecuteInEditMode]
    public class MapNetworkTest : MonoBehaviour
    {
        [SerializeField] private MapNetwork map_network;
        [SerializeField] private ZoomLayersProperties zoom_layer_props;

        [SerializeField] private Transform _node_root;
        [SerializeField] private Transform _road_root;
        [SerializeField] private Sprite _node_icon;
        [SerializeField] private float _sprite_scale_factor;

        [SerializeField] private Material _road_mat;

        public void GenerateNodeObjects()
        {
            if (_node_root != null)
            {
                // Walks the children from last to first so that destroying one does not shift the
                // indices still to visit.
                for (var i = _node_root.childCount - 1; i >= 0; i--)
                {
                    DestroyImmediate(_node_root.GetChild(i).gameObject);
                }

                var i_node = 0;
                var node_enumerator = map_network.node_enumerator;
                while (node_enumerator.MoveNext())
                {
                    var node = node_enumerator.Current;

                    Vector3 p = node.game_position;

                    // The name is the node's list index, which is its ID, zero-padded: node 42
                    // becomes "00042".
                    var go = new GameObject(i_node.ToString("00000"));
                    go.transform.SetParent(_node_root);
                    go.transform.position = p;
                    var s = go.AddComponent<MapNodeTest>();
                    s.SetSprite(_node_icon);
                    s.AttachNode(node);
                    go.transform.localScale = Vector3.one * _sprite_scale_factor;
                    i_node++;
                }
            }
        }

        public void GenerateRoadObjects()
        {
            if (_road_root != null)
            {
                for (var i = _road_root.childCount - 1; i >= 0; i--)
                {
                    DestroyImmediate(_road_root.GetChild(i).gameObject);
                }

                var road_enumerator = map_network.road_enumerator;
                while (road_enumerator.MoveNext())
                {
                    var road = road_enumerator.Current;


                    // Roads without nodes are skipped, and a road whose mesh comes out invalid has
                    // its object removed.
                    if (road.node_count != 0)
                    {
                        var go = new GameObject(road.name);
                        go.transform.SetParent(_road_root);
                        var road_gen = new NavigationPathMeshGenerator(map_network.GetRoadNodes(road), go.transform, _road_mat);
                        if (!road_gen.valid_mesh)
                            DestroyImmediate(go);
                    }
                }
            }
        }

        void Update()
        {

        }
    }
}
