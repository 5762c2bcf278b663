/*
 * A serializable pickup or dropoff area for a passenger, stored both as ratios and as world
 * values. GetPosition reads only the world centre and radius, converts them into game space, and
 * picks a random navigation node inside that circle that is not a dead end.
 */
using NC.Map;
using UnityEngine;

namespace NC.Passengers
{
    [System.Serializable]
    public struct PassengerLocationData
    {
        public PassengerEncounter.eLocationType type;

        public Vector2 position_ratio;
        public Vector2 position_world;
        public float   radius_ratio;
        public float   radius_world;

        public PassengerLocationData(PassengerEncounter.eLocationType type)
        {
            this = new PassengerLocationData();
            this.type = type;
        }

        public bool is_set
        {
            // The area counts as set when either pair has a non-zero position and a positive
            // radius. A ratio position with a zero radius and zero world values is not set.
            get { return (position_ratio != Vector2.zero && radius_ratio > 0) || (position_world != Vector2.zero && radius_world > 0); }
        }

        public void Reset()
        {
            position_ratio = Vector2.zero;
            position_world = Vector2.zero;
            radius_ratio   = 0.0f;
            radius_world   = 0.0f;
        }

        /// <summary>
        /// Recupera las coordenadas de pick/dropoff para el pasajero en las coordenadas de juego.
        /// </summary>
        public Vector2 GetPosition()
        {
            MapSettingsScript map = MapSettings.instance.settings;

            var pos    = map.WorldToGamePosition(position_world);
            var radius = map.WorldToGameSize(radius_world);

            var node_list = ListPool<Node>.GetList();
            Map.Navigation.MapNavigator.instance.GetNodesInRadius(pos, radius, node_list);

            if (node_list.Count != 0) {
                while (node_list.Count != 0) {
                    // Picks and removes a random node so each candidate is tried at most once;
                    // with four nodes and a value of 0.6 the index is 2.
                    int  index = (int)(Random.value * node_list.Count);
                    Node node  = node_list[index];
                    node_list.RemoveAt(index);

                    if (node._is_dead_end) continue;

                    return node.game_position;
                }
            }

            Debug.Log("No dropoff found, returning default position.");
            return Vector2.zero;
        }
    }
}
