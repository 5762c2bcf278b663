/*
 * Shared settings for map agents: path materials for preview and final display, a zoom curve and a
 * starting scale.
 */
using UnityEngine;

namespace NC.Map.Visualizer
{
    [CreateAssetMenu(fileName = "MapAgentProperties", menuName = "Night Call/Map/Map Agent Properties")]
    public class MapAgentProperties : ScriptableObject
    {
        public Material path_material_preview;
        public Material path_material;

        public AnimationCurve zoom_curve;
        public float origin_scale = 0.1f;
    }
}
