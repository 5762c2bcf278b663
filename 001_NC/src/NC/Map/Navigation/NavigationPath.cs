
/*
 * Turns an ordered array of map nodes into a measured route and answers position queries along it.
 * The constructor first sums the segment lengths. It then gives each node a NavigationPathPoint
 * holding its distance from the start and its fraction of the total, and copies intersection nodes
 * into a second array. GetPosition and the point finders interpolate linearly between those
 * precomputed ratios. SmoothSampleDistance instead rounds each corner with a quadratic Bezier
 * capped by smoothingDistance, the same cap NavigationPathMeshGenerator uses for its corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace NC.Map.Navigation
{
    public class NavigationPath
    {
        /// <summary>
        /// One sampled spot: a world position plus the travel direction there. The game position
        /// and rotation are derived on each read, not stored.
        /// </summary>
        public struct PathSample
        {
            public Vector2 worldPos;
            public Vector2 direction;

            public Vector2 gamePos => MapSettings.instance.settings.WorldToGamePosition(worldPos);
            public Quaternion rotation => Quaternion.LookRotation(new Vector3(direction.x, direction.y, 0f), Vector3.forward);
        }

        /// <summary>
        /// Furthest a corner curve reaches back along the incoming segment or forward along the
        /// outgoing one. Shorter segments use half their length instead.
        /// </summary>
        public const float smoothingDistance = 30f;

        #region Public Properties
        public NavigationPathPoint[] path { get; private set; }
        public NavigationPathPoint[] intersection_path { get; private set; }
        public NavigationPathPoint origin { get { return path[0]; } }
        public NavigationPathPoint destination { get { return path[path.Length - 1]; } }
        public Node[] node_path { get; private set; }
        public Node[] node_intersection_path { get; private set; }
        public float distance { get; private set; }
        public bool is_valid { get; private set; }
        #endregion
        /// <summary>
        /// A null or empty array leaves is_valid false and every array null, so callers must check
        /// is_valid before any query.
        /// </summary>
        public NavigationPath( Node[] path )
        {
            if ( path == null || path.Length == 0 )
            {
                is_valid = false;
                return;
            }

            is_valid = true;

            node_path = path;

            distance = 0.0f;
            // The total is needed before the loop below, because each ratio divides by it.
            // Example: nodes at (0,0), (30,40), (30,100) give 50 + 60 = 110.
            for ( int i = 1; i < path.Length; i++ ) distance += UnityEngine.Vector2.Distance( path[ i - 1 ].position, path[ i ].position );
            
            this.path = new NavigationPathPoint[ path.Length ];
            List<NavigationPathPoint> inter_path = new List<NavigationPathPoint>();

            float d = 0.0f;

            for ( int i = 0; i < path.Length; i++ )
            {
                // Running distance from the first node. With the example above the points get
                // distances 0, 50, 110 and ratios 0, about 0.45, 1.
                d = i == 0 ? 0.0f : d + UnityEngine.Vector2.Distance( path[ i - 1 ].position, path[ i ].position );
                this.path[ i ] = new NavigationPathPoint( path[ i ], d, d / distance );

                if ( path[ i ].is_intersection ) inter_path.Add( this.path[ i ] );
            }

            intersection_path = inter_path.ToArray();
        }

        #region Path Sampling
        /// <summary>
        /// Only an exact position match returns a ratio; any other position, and the last point,
        /// yield 0.
        /// </summary>
        public float GetRatio( Vector2 world_position )
        {
            for ( int i = 0; i < path.Length - 1; i++ )
            {
                if ( world_position == path[ i ].world_position ) return path[ i ].path_ratio;
            }

            return 0.0f;
        }
        public PathSample SmoothSampleRatio ( float traveled_ratio )
        {
            return SmoothSampleDistance( traveled_ratio * distance );
        }
        /// <summary>
        /// Walks corner by corner: p2 is the corner, p1 the point before it and p3 the point after,
        /// with repeated positions skipped. Each corner owns the stretch from p1edge to p3edge.
        /// Before p1edge the sample lies on the straight p1–p2 segment; inside the stretch it lies
        /// on a quadratic Bezier. Example: distances 0, 100, 140 give p3edge 100 + min(20, 30) =
        /// 120 and p1edge 100 − min(50, 30) = 70. So 50 lies on the straight part and 95 sits at
        /// curve parameter 0.5.
        /// </summary>
        public PathSample SmoothSampleDistance ( float traveled_distance )
        {
            NavigationPathPoint p1 = path[ 0 ];
            NavigationPathPoint p2 = p1;

            int idx = 1;
            // Moves p2 past points sharing the start position so the first segment has a length.
            // With a single point p2 stays equal to p1 and the direction comes out as the zero
            // vector.
            while (p2.world_position == p1.world_position && idx < path.Length)
            {
                p2 = path[ idx++ ];
            }

            for ( ; idx < path.Length; idx++ )
            {
                NavigationPathPoint p3 = path[ idx ];

                if ( p3.world_position == p2.world_position ) continue;

                float p23d = p3.dist_to_start - p2.dist_to_start;
                var bezierp23dist = Mathf.Min( p23d * .5f, smoothingDistance );
                var p3edge = p2.dist_to_start + bezierp23dist;

                if ( traveled_distance < p3edge )
                {
                    float p12d = p2.dist_to_start - p1.dist_to_start;
                    var bezierp12d = Mathf.Min( p12d * .5f, smoothingDistance );
                    var p1edge = p2.dist_to_start - bezierp12d;

                    if ( traveled_distance <= p1edge )
                    {
                        return new PathSample
                        {
                            worldPos = Vector2.Lerp( p1.world_position, p2.world_position, Mathf.InverseLerp( p1.dist_to_start, p2.dist_to_start, traveled_distance ) ),
                            direction = (p2.world_position - p1.world_position).normalized
                        };
                    }

                    // The curve parameter is linear in path distance across the corner's stretch,
                    // not in length along the curve.
                    float lerp = Mathf.InverseLerp( p1edge, p3edge, traveled_distance );
                    float omlerp = 1.0f - lerp;

                    // The entry and exit control points lie on p1–p2 and p2–p3 at the capped
                    // reach, with the corner itself as the middle control point; the direction
                    // below is the normalized Bezier derivative.
                    Vector2 p12 = Vector2.MoveTowards( p2.world_position, p1.world_position, bezierp12d );
                    Vector2 p23 = p2.world_position;
                    Vector2 p34 = Vector2.MoveTowards( p2.world_position, p3.world_position, bezierp23dist );

                    return new PathSample
                    {
                        worldPos = omlerp * omlerp * p12 + 2 * omlerp * lerp * p23 + lerp * lerp * p34,
                        direction = (2 * omlerp * ( p23 - p12 ) + 2 * lerp * ( p34 - p23 )).normalized
                    };
                }

                p1 = p2;
                p2 = p3;
            }


            // Past the last corner, the sample stays on the final segment. InverseLerp clamps, so
            // distances beyond the end stay on the last point.
            return new PathSample
            {
                worldPos = Vector2.Lerp( p1.world_position, p2.world_position, Mathf.InverseLerp( p1.dist_to_start, p2.dist_to_start, traveled_distance ) ),
                direction = (p2.world_position - p1.world_position).normalized
            };
        }
        #endregion
        
        /// <summary>
        /// Finds the first segment whose end ratio reaches the clamped ratio and interpolates
        /// linearly, without smoothing. Example: ratios 0, 0.25, 1 and input 0.5 give the second
        /// segment at (0.5 − 0.25) / 0.75 = 1/3. world selects node positions over game positions.
        /// </summary>
        public Vector2 GetPosition( float traveled_ratio, bool world = false )
        {
            traveled_ratio = traveled_ratio < 0.0f ? 0.0f : traveled_ratio > 1.0f ? 1.0f : traveled_ratio;
            for ( int i = 0; i < path.Length - 1; i++ )
            {
                if ( path[ i + 1 ].path_ratio >= traveled_ratio )
                {
                    NavigationPathPoint first_point = path[ i ];
                    NavigationPathPoint second_point = path[ i + 1 ];

                    float ratio = ( traveled_ratio - first_point.path_ratio ) / ( second_point.path_ratio - first_point.path_ratio );
                    
                    if ( !world )
                        return Vector2.Lerp( first_point.game_position, second_point.game_position, ratio );
                    return Vector2.Lerp( first_point.map_node.position, second_point.map_node.position, ratio );
                }
            }

            return Vector2.zero;
        }

        /// <summary>
        /// Returns the first point at or after the ratio whose node is an intersection. The last
        /// point is never checked, and null comes back when none matches.
        /// </summary>
        public NavigationPathPoint GetNextIntersectionPoint( float traveled_ratio )
        {
            traveled_ratio = traveled_ratio < 0.0f ? 0.0f : traveled_ratio > 1.0f ? 1.0f : traveled_ratio;
            for ( int i = 0; i < path.Length - 1; i++ )
            {
                if ( path[ i ].path_ratio >= traveled_ratio && path[ i ].map_node.is_intersection )
                {
                    return path[ i ];
                }
            }

            return null;
        }

        /// <summary>
        /// Ratio 0 gives the second point and ratio 1 the last point. Otherwise it returns the
        /// first point whose ratio is at or past the input, which can be a point exactly at it.
        /// </summary>
        public NavigationPathPoint GetNextPoint( float traveled_ratio )
        {
            traveled_ratio = Mathf.Clamp( traveled_ratio, 0.0f, 1.0f );

            if ( traveled_ratio == 0.0f  && path.Length >= 2) return path[ 1 ]; // Get second point
            if ( traveled_ratio == 1.0f ) return path[ path.Length - 1 ]; // Get last point

            for ( int i = 0; i < path.Length; i++ )
            {
                if ( path[ i ].path_ratio >= traveled_ratio )
                {
                    return path[ i ];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the point just before the first point whose ratio reaches the input; at ratio 1
        /// this is the second to last point.
        /// </summary>
        public NavigationPathPoint GetLastPoint( float traveled_ratio )
        {
            if ( path == null ) return null;
            
            traveled_ratio = Mathf.Clamp( traveled_ratio, 0.0f, 1.0f );

            if ( traveled_ratio == 0.0f ) return path[ 0 ]; // Get first point
            if ( traveled_ratio == 1.0f && path.Length > 1 ) return path[ path.Length - 2 ]; // Get previous point

            for ( int i = 0; i < path.Length; i++ )
            {
                if ( path[ i ].path_ratio >= traveled_ratio )
                {
                    return path[ i - 1 ];
                }
            }

            return null;
        }

        public NavigationPathPoint GetRandomPoint()
        {
            if ( path == null || path.Length == 0 ) return null;
            var i = UnityEngine.Random.Range( 0, path.Length );

            return path[ i ];
        }

        /// <summary>
        /// Interpolates the current game position as GetPosition does. It then takes the angle of
        /// the vector from the next point back to that position and adds 90 degrees for a Z
        /// rotation.
        /// </summary>
        public Quaternion GetRotationToNextPoint( float traveled_ratio )
        {
            traveled_ratio = Mathf.Clamp( traveled_ratio, 0.0f, 1.0f );
            
            for ( int i = 0; i < path.Length - 1; i++ )
            {
                if ( path[ i + 1 ].path_ratio >= traveled_ratio )
                {
                    NavigationPathPoint first_point = path[ i ];
                    NavigationPathPoint second_point = path[ i + 1 ];

                    float ratio = ( traveled_ratio - first_point.path_ratio ) / ( second_point.path_ratio - first_point.path_ratio );
                    Vector2 pos = Vector2.Lerp( first_point.game_position, second_point.game_position, ratio );

                    Vector2 diff = pos - second_point.game_position;
                    float angle = Mathf.Atan2( diff.y, diff.x ) * Mathf.Rad2Deg;
                    angle = angle < 360.0f ? angle + 360.0f : angle;

                    return Quaternion.Euler( 0.0f, 0.0f, angle + 90.0f );
                }
            }

            return Quaternion.identity;
        }

        /// <summary>
        /// Positions are relative to the superloop world center. The first is the exact spot at
        /// traveled_ratio, then each remaining point follows, with consecutive duplicates dropped.
        /// Example: remaining points at ratios 0.4 and 1 with input 0.5 start 1/6 of the way
        /// between them.
        /// </summary>
        public Vector2[] GetPathPointPositions( float traveled_ratio = 0.0f, bool only_intersections = false )
        {
            List<Vector2> positions = new List<Vector2>();
            NavigationPathPoint[] points = GetPathPoints( traveled_ratio, only_intersections );

            var center = MapSettings.instance.settings.superloop_data.world_center;

            if ( points != null && points.Length > 1 )
            {
                positions.Add( Vector2.Lerp( points[ 0 ].world_position - center, points[ 1 ].world_position - center, ( traveled_ratio - points[ 0 ].path_ratio ) / ( points[ 1 ].path_ratio - points[ 0 ].path_ratio ) ) );
            }

            for ( int i = 1; i < points.Length; i++ )
            {
                if ( positions[ positions.Count - 1 ] == points[ i ].world_position - center ) continue;

                positions.Add( points[ i ].world_position - center );
            }

            return positions.ToArray();
        }

        /// <summary>
        /// Returns the start of the segment holding the ratio and every later point whose game
        /// position differs from the one added before it. The final point is always added. Example:
        /// ratios 0, 0.4, 1 with input 0.5 return the second and third points.
        /// </summary>
        public NavigationPathPoint[] GetPathPoints( float traveled_ratio = 0.0f, bool only_intersections = false )
        {
            NavigationPathPoint[] path_to_use = only_intersections ? intersection_path : path;
            traveled_ratio = Mathf.Clamp( traveled_ratio, 0.0f, 1.0f );
            List<NavigationPathPoint> points = new List<NavigationPathPoint>();

            for ( int i = 0; i < path_to_use.Length - 1; i++ )
            {
                if ( points.Count != 0 )
                {
                    if ( points[ points.Count - 1 ].game_position != path_to_use[i].game_position )
                        points.Add( path_to_use[ i ] );
                    

                    continue;
                }

                if ( path_to_use[ i + 1 ].path_ratio > traveled_ratio )
                {
                    points.Add( path_to_use[ i ] );
                }
            }

            points.Add( path_to_use[ path_to_use.Count()-1 ] );

            return points.ToArray();
        }

        public NavigationPathPoint GetPathPoint( Node node )
        {
            if ( path != null )
            {
                foreach ( NavigationPathPoint p in path ) if ( p.map_node == node ) return p;
            }

            return null;
        }

        /// <summary>
        /// Only the order of path changes: each point keeps its dist_to_start and path_ratio, and
        /// node_path, intersection_path and distance stay as they were.
        /// </summary>
        public void Reverse()
        {
            if (path != null)
            {
                path = path.Reverse().ToArray();
            }
        }
    }
}
