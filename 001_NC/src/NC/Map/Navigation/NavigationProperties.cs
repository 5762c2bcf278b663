/*
 * Asset holding integer costs for default, closed and priority connections, created from the asset
 * menu.
 */
using UnityEngine;

namespace NC.Map.Navigation
{
    [CreateAssetMenu(fileName = "NavigationProperties", menuName = "Night Call/Map/Navigation Properties")]
    public class NavigationProperties : ScriptableObject
    {
        public int default_connection_cost;
        public int closed_connection_cost;
        public int priority_connection_cost;
    }

}
