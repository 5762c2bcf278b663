/*
 * Base for map objects whose scale follows the map zoom. Awake reads the shared map agent
 * properties and subscribes to the visualizer's zoom event. OnDestroy unsubscribes while the
 * visualizer still exists. Each zoom update evaluates the curve at the zoom ratio, applies the
 * result uniformly to the transform and keeps it in zoom_scale for subclasses.
 */
using UnityEngine;


namespace NC.Map.Visualizer {
    public class MapAgent : MonoBehaviour {
        private const float MIN_ZOOM = 0.1f;
        private const float MAX_ZOOM = 1f;

        protected MapAgentProperties _agent_props;

        protected Vector3 zoom_scale = Vector3.one;

        protected float bonus_scale;

        /// <summary>
        /// Do not use.
        /// </summary>
        private bool _init = false;
        protected bool _auto_update_scale = true;

        protected virtual void Awake()
        {
            _agent_props = Configurator.instance.game_props.map_agent_props;

            MapVisualizer.instance.OnMapZoomUpdate += OnMapZoomUpdate;
        }

        protected virtual void Start()
        {

        }

        protected virtual void Update() {
        }

        protected virtual void OnDestroy()
        {
            // Checked because the visualizer may already be gone when this object is destroyed.
            if(MapVisualizer.instance != null)
            {

                MapVisualizer.instance.OnMapZoomUpdate -= OnMapZoomUpdate;
            }
        }

        public virtual void OnMapZoomUpdate(float zoom_ratio)
        {
            Vector3 new_scale = Vector3.one * _agent_props.zoom_curve.Evaluate(zoom_ratio);
            transform.localScale = new_scale;

            // Stored separately so subclasses can combine the zoom scale with their own scaling.
            zoom_scale = new_scale;
        }

    }
}
