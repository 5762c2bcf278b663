using UnityEngine;

namespace NC.Map
{
    /// <summary>
    /// Used to define every possible start location for the player
    /// </summary>
    [CreateAssetMenu(fileName = "StartLocationProperties", menuName = "Night Call/Start Location Properties")]
    public class StartLocationProperties : ScriptableObject
    {
        /// <summary>
        /// Candidate start points for the player.
        /// </summary>
        public PoILocation[] locations;
    }
}
