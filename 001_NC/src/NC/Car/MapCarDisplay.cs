/*
 * Moves, turns and scales a car marker on the map to follow the car. Start subscribes to the map
 * zoom event and to the car manager's position, warp and rotation events. Game positions are
 * converted to map world coordinates, offset by the superloop world center, and placed with Y and
 * Z swapped. Ordinary updates ease toward their target, while a warp jumps straight to it. Zoom
 * scales only the icon child, through a curve from the shared map agent properties.
 */
using NC.Car;
using NC.Map.Visualizer;
using TMPro;
using UnityEngine;

namespace NC.Car
{
    public class MapCarDisplay : MonoBehaviour
    {
        [SerializeField] private Transform _car_icon;

        private MapAgentProperties _props;

        private Configurator _configurator;

        // Start is called before the first frame update
        void Start()
        {
            _configurator = Configurator.instance;

            if (_configurator == null || _configurator.game_props == null)
            {
                Debug.LogError("Configurator is not valid.");
            }

            if (_configurator.game_props.map_agent_props == null)
            {
                Debug.LogError("Map agent props is not valid on configurator.");

            }

            // Kept so that OnMapZoomUpdate can evaluate the zoom curve without going back to the
            // configurator.
            _props = _configurator.game_props.map_agent_props;

            MapVisualizer.instance.OnMapZoomUpdate += OnMapZoomUpdate;

            CarManager.instance.OnCarPositionUpdate += OnPositionUpdate;
            CarManager.instance.OnWarp += OnWarp;
            CarManager.instance.OnCarRotationUpdate += OnRotationUpdate;


        }

 



        private void OnWarp(Vector3 warp_position)
        {
            Vector2 car_position = Map.MapSettings.instance.settings.GameToWorldPosition(warp_position);
            // Positions are expressed relative to the world center, so the center of the superloop
            // maps to the origin of this transform's space.
            car_position -= Map.MapSettings.instance.settings.superloop_data.world_center;

            transform.position = car_position.ToVector3SwapYZ();

        }

        private void OnRotationUpdate(Quaternion new_rotation)
        {

            // Turns the car rotation into map space: first a 90 degree tilt about X applied on the
            // left, then a 180 degree turn about Z applied on the right in local space.
            new_rotation = Quaternion.Euler(new Vector3(90, 0, 0)) * new_rotation * Quaternion.Euler(new Vector3(0, 0, 180));
            // Time.deltaTime is used as the interpolation factor, so each event covers only a
            // fraction of the remaining angle (about 0.017 at 60 fps) instead of snapping.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, new_rotation, Time.deltaTime);
        }

        private void OnPositionUpdate(Vector2 new_position)
        {
            Vector2 car_position = Map.MapSettings.instance.settings.GameToWorldPosition(new_position);

            car_position -= Map.MapSettings.instance.settings.superloop_data.world_center;

            // Eases toward the target by a deltaTime fraction, unlike OnWarp, which sets the
            // position directly.
            transform.position = Vector3.Lerp(transform.position, car_position.ToVector3SwapYZ(), Time.deltaTime);

        }

        public void OnMapZoomUpdate(float zoom_ratio)
        {
            Vector3 new_scale = Vector3.one * _props.zoom_curve.Evaluate(zoom_ratio);

            _car_icon.localScale = new_scale;
        }

        
    }
}
