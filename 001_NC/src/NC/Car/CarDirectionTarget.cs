/*
 * Collects road nodes that lie within a distance band around the car and within an angle limit of
 * a reference vector. The constructor takes the map camera, the car manager and the limits from
 * the configurator's car properties, and logs an error if they are missing. UpdateNodeArray then
 * fills a fresh array with matching nodes from the road network, up to the node limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NC.Map.Visualizer;
using NC.Map.Navigation;
using NC.Map;

namespace NC.Car
{
    public class CarDirectionTarget
    {
        private Camera _camera;
        private CarManager _car_manager;
        private Node[] _nodes;
        private int _node_count;
        private bool _looking_for_target;
        private float _last_change;

        private readonly int MAX_NODES;
        private readonly float MAX_ANGLE;
        private readonly float DISTANCE_BEFORE_FETCH;
        private readonly float MIN_DISTANCE;
        private readonly float MAX_DISTANCE;
        private readonly float DELAY_BEFORE_FETCH;

        private Vector2 _up_vector = Vector2.zero;
        private Configurator _configurator;

        public CarDirectionTarget()
        {
            _camera = MapVisualizer.instance.cam_controller.camera;
            _car_manager = CarManager.instance;

            _configurator = Configurator.instance;

            if (_configurator == null || !_configurator.game_props)
            {
                Debug.LogError("Configurator is not valid.");
            }

            if (_configurator != null && _configurator.game_props != null && _configurator.game_props.car_props != null)
            {
                MAX_NODES = _configurator.game_props.car_props.max_node_per_fetch;
                MAX_ANGLE = _configurator.game_props.car_props.fetch_angle;
                DISTANCE_BEFORE_FETCH = _configurator.game_props.car_props.min_distance_before_fetch;
                DELAY_BEFORE_FETCH = _configurator.game_props.car_props.delay_before_fetch;
                MIN_DISTANCE = _configurator.game_props.car_props.min_fetch_distance;
                MAX_DISTANCE = _configurator.game_props.car_props.max_fetch_distance;
            }
            else
            {
                // When the props are missing, the readonly limits keep their default of zero.
                Debug.LogError("Configurator is not valid (missing props).");
            }
        }

        // return node count
        private int UpdateNodeArray()
        {
            // A new array is made on every call, and entries beyond the returned count stay null.
            _nodes = new Node[MAX_NODES];

            int node_count = 0;

            System.Collections.IEnumerator enumerator = MapNavigator.instance.road_network.node_enumerator;

            Vector2 player_pos = CarManager.instance.GetPosition();

            // MoveNext runs before the count check, so once the array is full one more node is
            // stepped over and the loop ends. With MAX_NODES at zero, no node is kept and 0 is
            // returned.
            while (enumerator.MoveNext() && node_count < MAX_NODES)
            {
                Node node = enumerator.Current as Node;

                Vector2 dir = node.game_position - player_pos;
                float angle = Vector3.Angle(dir, _up_vector);
                float dist = Vector2.Distance(node.game_position, player_pos);

                // The distance band is inclusive at both ends: with limits of 5 and 50, a node 5
                // away is kept and a node 50.1 away is not.
                if (angle < MAX_ANGLE && dist >= MIN_DISTANCE && dist <= MAX_DISTANCE)
                {
                    _nodes[node_count++] = node;
                }
            }

            return node_count;
        }
    }
}
