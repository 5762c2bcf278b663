/*
 * Moves a position along a NavigationPath over time. The only travel state is travel_ratio; both
 * distances are derived from it and the path length. Each Update or SetNewRatio stores a fresh
 * smoothed sample, which position, world_position and rotation read.
 */
using System.Linq;

using UnityEngine;

using NC.Car;
using NC.Map.Navigation;
using ELLEDEX.Utils;

namespace NC.Map.Navigation
{
    /// <summary>
    /// Class used to follow a navigation path, sampling the smoothed position and rotation along it
    /// </summary>
    public class NavigationPathFollower 
    {
        public float remaining_distance => _path.distance - travel_distance;
        public float travel_distance => _path.distance * travel_ratio;
        public float travel_ratio { get; private set; }
        
        public Vector2 position => pathSample.gamePos;
        public Vector2 world_position => pathSample.worldPos;
        public Quaternion rotation => pathSample.rotation;
        public NavigationPath.PathSample pathSample { get; private set; }

        public Node first_node => _path.node_path[ 0 ];

        private NavigationPath _path;
        
        public NavigationPathFollower( NavigationPath path )
        {
            _path = path;
            travel_ratio = 0.0f;

            pathSample = _path.SmoothSampleDistance( 0.0f );
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// Example: a 200-unit path at ratio 0.5 with delta 0.1 and speed 50 reaches distance 105,
        /// ratio 0.525. A zero-length path jumps straight to 1 without resampling.
        /// </summary>
        public float Update( float delta_time, float travel_speed )
        {
            float new_distance = travel_distance + delta_time * travel_speed;

            if ( _path.distance == 0.0f )
            {
                travel_ratio = 1.0f;
                return 1.0f;
            }

                
            // The ratio is capped at 1, while sampling uses the uncapped distance, which
            // SmoothSampleDistance holds at the end point.
            travel_ratio = Mathf.Min( 1.0f, new_distance / _path.distance );
            pathSample = _path.SmoothSampleDistance( new_distance );

            return travel_ratio;
        }

        public void SetNewRatio( float ratio )
        {
            if (_path != null) 
            {
                travel_ratio = Mathf.Clamp( ratio, 0.0f, 1.0f );
                pathSample = _path.SmoothSampleDistance( travel_distance );
            }
            else 
            {
                travel_ratio = 1.0f;
            }
        }

        /// <summary>
        /// pathSample still describes the previous path until the next Update or SetNewRatio.
        /// </summary>
        public void UpdatePath( NavigationPath new_path )
        {
            _path = new_path;
            travel_ratio = 0.0f;
        }
    }
}
