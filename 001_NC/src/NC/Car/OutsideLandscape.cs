/*
 * Moves a camera pivot to follow the car, converting its game position to world space relative to
 * the house generator's superloop center, and turns the pivot to a heading derived from the car's
 * rotation. LateUpdate eases toward that pose only while every reference is set and no warp is in
 * progress. The warp handler subscribed in Start snaps straight to the pose instead.
 */
using UnityEngine;
using NC.Map;

namespace NC.Car
{
    public class OutsideLandscape : MonoBehaviour
    {
        [SerializeField] private HouseGenerator _house_gen;
        [SerializeField] private Transform cam_pivot;

        private void Start()
        {
            // Paired with the removal in OnDestroy, so the manager stops calling this component
            // once it is gone.
            CarManager.instance.OnWarp += OnWarp;
        }

        private void OnDestroy()
        {
            CarManager.instance.OnWarp -= OnWarp;
        }

        void LateUpdate()
        {
            if (   this._house_gen != null
                && CarManager.instance != null 
                && MapSettings.instance != null 
                && !CarManager.instance.is_warping)
            {
                Vector2 pos = CarManager.instance.GetPosition();
                Vector2 world_pos = MapSettings.instance.settings.GameToWorldPosition(pos);
                SuperLoopData loop_data = _house_gen.superloop_data;

                world_pos -= loop_data.world_center;
                // Using Time.deltaTime as the blend factor covers that fraction of the remaining
                // gap each frame, about 1/60 at 60 fps, so the pivot trails the car.
                cam_pivot.position = Vector3.Lerp(cam_pivot.position, world_pos.ToVector3SwapYZ(0), Time.deltaTime);

                Quaternion car_rot = CarManager.instance.GetRotation();
                Vector3 euler = car_rot.eulerAngles.SwapYZ();
                euler.x = 0;
                // This works out to 180 minus y, rounded to a whole degree: a heading of 30
                // becomes -(30-90)+90 = 150.
                euler.y = Mathf.Round(-(euler.y - 90) + 90);
                euler.z = 0;
                cam_pivot.rotation = Quaternion.Lerp(cam_pivot.rotation, Quaternion.Euler(euler), Time.deltaTime);
            }
        }

        private void OnWarp(Vector3 node_position)
        {
            Vector2 pos = CarManager.instance.GetPosition();
            Vector2 world_pos = MapSettings.instance.settings.GameToWorldPosition(pos);
            SuperLoopData loop_data = _house_gen.superloop_data;

            world_pos -= loop_data.world_center;
            cam_pivot.position = world_pos.ToVector3SwapYZ(0);

            Quaternion car_rot = CarManager.instance.GetRotation();
            Vector3 euler = car_rot.eulerAngles.SwapYZ();
            euler.x = 0;
            euler.y = Mathf.Round(-(euler.y - 90) + 90);
            euler.z = 0;
            // Unlike LateUpdate, this assigns the target directly rather than easing toward it.
            cam_pivot.rotation = Quaternion.Euler(euler);
        }
    }
}
