/*
 * Builds and owns a ribbon mesh that draws a NavigationPath on a "Path" object in the Map layer.
 * Construction creates the object, a renderer with its own material copy, a TravelPath component
 * and a mesh filter. It then calls CreateMesh, which takes the remaining positions from
 * GetPathPointPositions and hands them to the static builder. The builder rounds each corner with
 * the same capped quadratic Bezier as NavigationPath.SmoothSampleDistance. Flash animates a shader
 * value on the material copy, and Clear destroys the object.
 */
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using ELLEDEX.Utils;

using UnityEngine;
using UnityEngine.Rendering;

namespace NC.Map.Navigation
{
    public class NavigationPathMeshGenerator
    {
        public const float DEFAULT_THICKNESS = 90.0f;

        private NavigationPath _path;
        private Transform _parent;
        private MeshRenderer _mesh_renderer;
        private MeshFilter _mesh_filter;
        private Mesh _mesh;
        
        private float _thickness;
        private float _traveled_ratio;

        /// <summary>
        /// Tweened from 0 to 1 and back by Flash, and copied to the material by DoFlash.
        /// </summary>
        private float _flash_value = 0;
        private Sequence _flash_sequence;

        public GameObject gameobject { get; private set; }
        public Bounds mesh_bounds => _mesh_renderer != null ? _mesh_renderer.bounds : new Bounds();
        public bool valid_mesh { get; private set; }

        /// <summary>
        /// An invalid node array still creates the object and renderer; CreateMesh then returns
        /// without building.
        /// </summary>
        public NavigationPathMeshGenerator( Node[] nodes, Transform parent, Material path_mat )
        {
            BuildPathMeshGen( new NavigationPath( nodes ), parent, path_mat );
        }

        public NavigationPathMeshGenerator( NavigationPath path, Transform parent, Material path_mat )
        {
            BuildPathMeshGen( path, parent, path_mat );
        }

        private void BuildPathMeshGen( NavigationPath path, Transform parent, Material path_mat )
        {
            _parent = parent;
            
            gameobject = new GameObject( "Path" );
            gameobject.transform.SetParent(_parent);
            gameobject.layer = LayerMask.NameToLayer( "Map" );

            _thickness = DEFAULT_THICKNESS;

            _mesh_renderer = gameobject.AddComponent<MeshRenderer>();
            // TravelPath reads sharedMaterial in its Start, which runs after this method, so it
            // picks up the copy assigned below.
            gameobject.AddComponent<TravelPath>();

            _mesh_renderer.shadowCastingMode = ShadowCastingMode.Off;
            _mesh_renderer.receiveShadows = false;
            _mesh_renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            // Each generator gets its own copy, so values set on it leave other paths unchanged.
            _mesh_renderer.sharedMaterial = new Material( path_mat );

            _mesh_filter = gameobject.AddComponent<MeshFilter>();

            _path = path;
            CreateMesh();
        }

        /// <summary>
        /// Two tweens of half the duration each move the field up to 1 and back to 0. Starting
        /// DoFlash copies the value into the material.
        /// </summary>
        public void Flash( float flash_duration = 2.0f )
        {
            _flash_sequence = DOTween.Sequence();
            _flash_sequence.Append( DOTween.To( () => _flash_value, x => _flash_value = x, 1.0f, flash_duration / 2 ) );
            _flash_sequence.Append( DOTween.To( () => _flash_value, x => _flash_value = x, 0.0f, flash_duration / 2 ) );

            DoFlash();
        }

        /// <summary>
        /// Reschedules itself about every 16 ms, ignoring time scale, until the sequence completes
        /// or is killed.
        /// </summary>
        private void DoFlash()
        {
            _mesh_renderer.sharedMaterial.SetFloat( "_FlashRatio", _flash_value );
            
            if ( _flash_sequence != null && _flash_sequence.IsActive() && !_flash_sequence.IsComplete() )
                DOVirtual.DelayedCall( 16.0f / 1000.0f, this.DoFlash, true );
        }

        /// <summary>
        /// Rebuilds with a scaled thickness, then restores the previous value for later rebuilds.
        /// </summary>
        public void CreateMeshWithSize( float size_factor )
        {
            float old_thickness = _thickness;
            _thickness = DEFAULT_THICKNESS * size_factor;

            CreateMesh();

            _thickness = old_thickness;
        }

        /// <summary>
        /// traveled_ratio trims the front so only the part still ahead is drawn. With fewer than
        /// two positions the mesh is cleared and valid_mesh turns false.
        /// </summary>
        public void CreateMesh( float traveled_ratio = 0.0f )
        {
            if ( _path == null || !_path.is_valid ) return;

            if ( _mesh_filter == null ) return;

            _traveled_ratio = traveled_ratio;

            Vector2[] path_points = _path.GetPathPointPositions( _traveled_ratio );
            if ( path_points == null || path_points.Length <= 1 )
            {
                valid_mesh = false;

                if ( _mesh != null ) _mesh.Clear();
                return;
            }

            CreateMesh( path_points, _thickness, ref _mesh );
            
            _mesh_filter.mesh = _mesh;
            // Vertices are already positions relative to the world center, so the object is placed
            // at the origin.
            gameobject.transform.position = Vector3.zero;
            valid_mesh = true;
        }

        /// <summary>
        /// Creates and saves the mesh generated with the provided path positions
        /// </summary>
        /// <param name="path_points">Path points positions to use</param>        
        public static void CreateMesh( Vector2[] path_points, float thickness, ref Mesh mesh )
        {
            // Reuses the caller's mesh when there is one. path_points must hold at least two
            // entries.
            if ( !mesh ) mesh = new Mesh();
            else mesh.Clear();

            // =============================================================================================
            // Build mesh

            List<Vector3> vertices = ListPool<Vector3>.GetList();
            // Each station adds three vertices at one position, differing only in normal (−side,
            // up, +side) and uv.y (1, 0, 1). uv.x is the distance so far, and the positions
            // themselves carry no width.
            List<Vector2> uvs = ListPool<Vector2>.GetList();
            List<Vector3> normals = ListPool<Vector3>.GetList();

            float curr_uvx = 0.0f;
            Vector3 prev = path_points[ 0 ].GetXYZfromXZ();
            Vector3 curr = path_points[ 1 ].GetXYZfromXZ();
            Bounds bds = new Bounds( prev, Vector3.zero );
            bds.Encapsulate( curr );

            Vector3 prevCurrDir = prev - curr;
            float prevCurrDist = prevCurrDir.magnitude;
            Vector3 currNextDir = prevCurrDir / prevCurrDist;

            vertices.Add( prev );
            vertices.Add( prev );
            vertices.Add( prev );

            Vector3 normal = new Vector3( currNextDir.z, 0, -currNextDir.x ).normalized;

            normals.Add( -normal );
            normals.Add( Vector3.up );
            normals.Add( normal );

            uvs.Add( new Vector2( curr_uvx, 1.0f ) );
            uvs.Add( new Vector2( curr_uvx, 0.0f ) );
            uvs.Add( new Vector2( curr_uvx, 1.0f ) );
            curr_uvx += prevCurrDist;


            // Each further point closes a corner at curr, and a point equal to curr is skipped. A
            // straight continuation has a zero angle and adds no stations, so a straight run
            // consists of its end stations only.
            for ( int i = 2; i < path_points.Length; i++ )
            {
                Vector3 next = path_points[ i ].GetXYZfromXZ();
                if ( next == curr )
                {
                    // Skip this point since is the same as the current one.
                    continue;
                }

                const float smoothingDistance = NavigationPath.smoothingDistance;
                bds.Encapsulate( next );

                Vector3 currNextDir2 = curr - next;
                var currNextDist2 = currNextDir2.magnitude;
                var currNextDir3 = currNextDir2 / currNextDist2;


                // The reach matches NavigationPath: half the segment, capped at smoothingDistance.
                // Example: segments of 100 and 40 give 30 and 20.
                var bezierPrevCurr = Mathf.Min( prevCurrDist * .5f, smoothingDistance ) ;
                var bezierCurrNext = Mathf.Min( currNextDist2 * .5f, smoothingDistance ) ;

                Vector3 leftOffsetCurrPrev = curr + currNextDir * bezierPrevCurr;
                Vector3 currCoord = curr;
                Vector3 leftOffsetCurrNext = curr - currNextDir3 * bezierCurrNext;

                // One curve segment per started 20 degrees of turn: a 90-degree corner gives 5
                // segments, so six stations at t = 0, 0.2, … 1.
                int num_smooth_vertices = Mathf.CeilToInt( Vector3.Angle( prevCurrDir, currNextDir3 ) / 20.0f );

                if ( num_smooth_vertices > 0 )
                {
                    for (int s = 0; s <= num_smooth_vertices; s++)
                    {
                        float t = s / (float)num_smooth_vertices;
                        var omt = 1 - t;
                    
                        Vector3 smoothBezierPoint = omt * omt * leftOffsetCurrPrev + 2.0f * omt * t * currCoord + t * t * leftOffsetCurrNext;
                        Vector3 smoothBezierTangent = 2.0f * omt * ( currCoord - leftOffsetCurrPrev ) + 2.0f * t * ( leftOffsetCurrNext - currCoord );

                        vertices.Add( smoothBezierPoint );
                        vertices.Add( smoothBezierPoint );
                        vertices.Add( smoothBezierPoint );

                        normal = new Vector3( -smoothBezierTangent.z, 0, smoothBezierTangent.x ).normalized;
                        normals.Add( -normal );
                        normals.Add( Vector3.up );
                        normals.Add( normal );

                        // uv.x runs from the curve's entry to its exit. In the 100/40 example it
                        // spans curr_uvx − 30 to curr_uvx + 20.
                        var uvx = curr_uvx - bezierPrevCurr + ( bezierPrevCurr + bezierCurrNext ) * t;
                        uvs.Add( new Vector2( uvx, 1.0f ) );
                        uvs.Add( new Vector2( uvx, 0.0f ) );
                        uvs.Add( new Vector2( uvx, 1.0f ) );
                    }
                }


                curr_uvx += currNextDist2;

                prev = curr;
                curr = next;
                prevCurrDir = currNextDir2;
                prevCurrDist = currNextDist2;
                currNextDir = currNextDir3;
            }


            // The closing station at the last point uses the last segment's normal.
            vertices.Add( curr );
            vertices.Add( curr );
            vertices.Add( curr );

            normal = new Vector3( currNextDir.z, 0, -currNextDir.x ).normalized;
            normals.Add( -normal );
            normals.Add( Vector3.up );
            normals.Add( normal );

            uvs.Add( new Vector2( curr_uvx, 1.0f ) );
            uvs.Add( new Vector2( curr_uvx, 0.0f ) );
            uvs.Add( new Vector2( curr_uvx, 1.0f ) );

            mesh.Clear();

            List<int> triangles = ListPool<int>.GetList();
            // Joins each station (i, i+1, i+2) to the next one (i+3, i+4, i+5) with four
            // triangles, so two stations yield 12 indices.
            for ( int i = 0; i < vertices.Count - 3; i += 3 )
            {
                triangles.Add( i + 1 );
                triangles.Add( i + 0 );
                triangles.Add( i + 4 );
                triangles.Add( i + 2 );
                triangles.Add( i + 1 );
                triangles.Add( i + 4 );
                triangles.Add( i + 4 );
                triangles.Add( i + 2 );
                triangles.Add( i + 5 );
                triangles.Add( i + 4 );
                triangles.Add( i + 0 );
                triangles.Add( i + 3 );
            }
            // Reversing the whole list reverses each triangle's index order, which flips its
            // winding.
            triangles.Reverse();

            mesh.SetVertices( vertices );
            mesh.SetUVs( 0, uvs );
            mesh.SetNormals( normals );
            mesh.SetTriangles( triangles, 0 );
            // The bounds come from the path points alone.
            mesh.bounds = bds;

            // Lists return to the pool only after the Set calls above have handed their data to
            // the mesh.
            vertices.ReturnToListPool();
            normals.ReturnToListPool();
            uvs.ReturnToListPool();
            triangles.ReturnToListPool();
        }

        /// <summary>
        /// Intersects the infinite lines p1–p2 and p3–p4 in the XY plane using slope and intercept.
        /// Example: (0,0)–(1,1) and (0,2)–(1,1) give slopes 1 and −1 and intercepts 0 and 2, so x =
        /// 1 and y = 1.
        /// </summary>
        public static Vector3 LineIntersection( Vector3 p1, Vector3 p2, Vector3 p3,  Vector3  p4 )
        {
            float a = ( p2.y - p1.y ) / ( p2.x - p1.x );
            float b = ( p4.y - p3.y ) / ( p4.x - p3.x );
            float c = p1.y - p1.x * a;
            float e = p3.y - p3.x * b;

            float x = -( c - e ) / ( a - b );
            float y = a * x + c;
            return new Vector3( x, y );
        }

        public void Clear()
        {
            if ( _mesh != null ) _mesh.Clear();
            if ( gameobject != null ) GameObject.Destroy( gameobject );
        }

        public Mesh LastMesh => _mesh;
        public NavigationPath Path => _path; 
    }
}
