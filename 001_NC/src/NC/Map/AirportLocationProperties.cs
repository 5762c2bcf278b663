/*
 * Editor asset holding a single PoI location, created from the asset menu.
 */
using NC.Map;
using UnityEngine;

namespace NC.Map
{
    [CreateAssetMenu(fileName = "AirportLocationProperties", menuName = "Night Call/Airport Location Properties")]
    public class AirportLocationProperties : ScriptableObject
    {
        public PoILocation location;
    }
}
