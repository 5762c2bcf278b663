/*
 * Moves the car along navigation paths and publishes where it is. A CarStateMachine gives a speed
 * ratio each frame, which Update scales by the maximum speed from SetMaxSpeed and feeds, with
 * frame time, to a NavigationPathFollower. The resulting position and rotation go out through the
 * delegate events, and the path mesh and car lights follow them. PlanTravel installs a path,
 * either warping to its start or merging it into the current trip, and FindPathToPoint asks
 * MapNavigator for routes. StartCarStateMachine has to run before travel is planned, because
 * PlanTravel, ClearTravel and Update use the state machine directly.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using NC.Extensions;
using NC.Map;
using NC.Map.Navigation;
using UnityEngine;

namespace NC.Car {
    public class CarManager : MonoBehaviour, IMapObject {

        [SerializeField]
        private OutsideLandscape _outside_landscape = null;
        [SerializeField]
        private CarCameraShake _car_camera = null;
        [SerializeField]
        private CarLightsController _car_lights = null;

        [SerializeField]
        private NC.Passengers.PassengerObjectScript _driver_script = null;
        [SerializeField]
        private Transform _driver_anchor = null;
        private NC.Passengers.DriverAnimationManager _driver_anim_manager = null;

        private NavigationPathMeshGenerator _path_meshgenerator = null;
        private NavigationPathFollower _path_follower = null;
        /// <summary>
        /// The two nodes whose mutual connection is cut for a running path search; null when
        /// nothing is cut.
        /// </summary>
        private Node[] _path_cut_nodes = null;

        private NavigationPath _current_path = null;

        private float _driver_next_anim = 0f;

        private CarStateMachine _car_state = null;

        private CarProperties _car_props = null;

        // Position can be outside of node (map edge)
        private Vector3 _position = Vector3.zero;

        public delegate void EventOnTravelOver(NavigationPath path);
        /// <summary>
        /// Raised by CompleteStop with the path that ended, before that path is cleared.
        /// </summary>
        public EventOnTravelOver OnTravelOver = null;

        public delegate void EventOnPathFound(NavigationPath path);
        public EventOnPathFound OnPathFound = null;

        public delegate void EventOnCarPositionUpdate(Vector2 new_position);
        public EventOnCarPositionUpdate OnCarPositionUpdate = null;

        public delegate void EventOnCarRotationUpdate(Quaternion new_rotation);
        public EventOnCarRotationUpdate OnCarRotationUpdate = null;

        private Configurator _configurator = null;

        /// <summary>
        /// Scales the state machine's speed ratio. It is 0 until SetMaxSpeed runs, so the car does
        /// not move before that.
        /// </summary>
        private float _max_speed;

        public NC.Passengers.DriverAnimationManager driver_anim_manager {
            get { return _driver_anim_manager; }
        }

        public bool is_traveling {
            // False when no state machine exists, so the car counts as not traveling before
            // StartCarStateMachine.
            get { return _car_state == null ? false : _car_state.is_traveling; }
        }

        public delegate void EventOnWarp(Vector3 warp_position);
        public EventOnWarp OnWarp = null;

        private bool _warping = false;
        public bool is_warping {
            get { return _warping; }
        }

        public float traveled_ratio {
            get { return _path_follower != null ? _path_follower.travel_ratio : 0f; }
        }

        public float traveled_distance {
            get { return _path_follower != null ? _path_follower.travel_distance : 0f; }
        }

        public float remaining_distance {
            get { return _path_follower != null ? _path_follower.remaining_distance : 0f; }
        }

        public CarLightsController car_lights {
            get { return _car_lights; }
        }

        public NavigationPath current_path {
            get { return _current_path; }
        }

        public static CarManager instance { get; private set; }
        private void Awake() {
            // The first CarManager to wake becomes the instance; later ones do not replace it.
            instance = instance == null ? this : instance;
        }

        private void Start() {
            _configurator = Configurator.instance;

            if (_configurator == null || _configurator.game_props == null) {
                Debug.LogError("Configurator not valid.");
            }

            _car_props = _configurator.game_props.car_props;

            if (_car_props == null) {
                Debug.LogError("Car props are not valid.");
            }

            // The default driver is set up first. CompleteStop below does nothing while no state
            // machine exists, because is_traveling is then false.
            RevertDriver();
            DefineDriverAnim();

            CompleteStop();

            if (MapNavigator.instance != null) {
                StartCoroutine(StartOutside());
            }
        }

        /// <summary>
        /// The previous driver instance is destroyed unless destroy_instance is false. The new one
        /// is placed at the driver anchor and receives the car lights controller.
        /// </summary>
        public void SwapDriver(NC.Passengers.PassengerObjectScript new_driver_script, bool destroy_instance = true) {
            if (destroy_instance && _driver_anim_manager != null) {
                _driver_anim_manager.DestroyInstance();
            }

            _driver_anim_manager = new NC.Passengers.DriverAnimationManager(new NC.Passengers.PassengerInstance(new NC.Passengers.PassengerObject(new_driver_script), _driver_anchor, _car_lights));
        }

        public void RevertDriver() {
            SwapDriver(_driver_script);
        }

        private System.Collections.IEnumerator StartOutside() {
            yield return new WaitForSeconds(0.2f); //Temporary solution to issue with map not loaded yet
            GenerateOutsideFromPosition(new Vector3(-0.05f, 0f, 0f), true);
        }

        public void GenerateOutsideFromPosition(Vector3 distance, bool sync) {
            MapNavigator.instance.FindPath(_position, _position + distance, delegate (Pathfinding.Path p) {
                NavigationPath path = p.ToNavigationPath();
                path.Reverse();
            });
        }

        private void OnDestroy() {
            // Stops the car interior sound through the state machine.
            StopCarStateMachine();
        }

        public void StartCarStateMachine() {
            _car_state = new CarStateMachine();
        }

        public void StopCarStateMachine() {
            if (_car_state != null) {
                _car_state.Destroy();
            }
        }

        /// <summary>
        /// The old generator's mesh is cleared before the reference is replaced.
        /// </summary>
        public void SetPathMeshGenerator(NavigationPathMeshGenerator path_mesh_generator) {
            if (_path_meshgenerator != null) {
                _path_meshgenerator.Clear();
            }

            _path_meshgenerator = path_mesh_generator;
        }

        private void DefineDriverAnim() {
            _driver_next_anim = ELLEDEX.Utils.TimeManager.instance.game_time + UnityEngine.Random.value * 10; // In 0-10s
        }

        private void UpdatePosition(Vector2 new_position) {
            _position = new_position;

            if (OnCarPositionUpdate != null) {
                OnCarPositionUpdate(_position);
            }
        }

        /// <summary>
        /// Null nodes are ignored. The follower is dropped, so the next PlanTravel builds a new one
        /// from the warp point.
        /// </summary>
        public void WarpToNode(Node node) {
            if (node != null) {
                StopCar();

                if (_path_follower != null) {
                    _path_follower.Destroy();
                    _path_follower = null;
                }

                _position = node.game_position;

                if (OnWarp != null) {
                    OnWarp(node.game_position);
                }
            }
        }

        public void WarpToRandomPosition(Vector2 point, float radius = 0f) {
            Node nearest_node = MapNavigator.instance.GetRandomNodeInRadius(point, radius);

            if (nearest_node != null) {
                WarpToNode(nearest_node);
            } else {
                Debug.LogError("No point to warp to.");
            }
        }

        /// <summary>
        /// Moves the follower to a fraction of the path and reports the new position through
        /// OnWarp; without a follower nothing happens.
        /// </summary>
        public void TravelToRatio(float ratio) {
            if (_path_follower != null) {
                _path_follower.SetNewRatio(ratio);

                if (OnWarp != null) {
                    OnWarp(_path_follower.position);
                }
            }
        }

        public NavigationPath PlanTravel(NavigationPath path, bool merge_paths = true) {
            if (path != null && path.is_valid) {
                // Merging applies only while the car is traveling on an existing path.
                bool was_using_path_finding = is_traveling && _current_path != null;

                // Try to merge paths
                if (was_using_path_finding && merge_paths) {
                    List<Node> node_list = new List<Node>(_current_path.node_path);
                    List<Node> new_node_list = new List<Node>(path.node_path);

                    // If the new path's first node lies anywhere on the current path, a temporary
                    // node at the car's position is put in front of it, so the car continues from
                    // where it is. Example: with current path A-B-C-D, the car between B and C,
                    // and a new path C-E, the result is car-C-E.
                    for (int i = 0; i < node_list.Count; i++) {
                        if (node_list[i] == new_node_list[0]) {
                            int node_id = MapNavigator.instance.GetNodeID(node_list[0]);

                            new_node_list.Insert(0, new TempNode(_position, MapSettings.instance.settings.GameToWorldPosition(_position), node_id));

                            path = new NavigationPath(new_node_list.ToArray());
                            break;
                        }
                    }
                }
                // Speed goes to 0 and the current path is dropped, but the follower is kept for
                // the branch below.
                ClearTravel();

                // A fresh trip warps to the first node and stays stopped until StartCar is called.
                // A running trip asks for speed 1 in the same frame as ClearTravel's 0, so the
                // state machine only sees 1 and the car keeps moving.
                if (!was_using_path_finding || _path_follower == null) {
                    WarpToNode(path.node_path[0]);
                    _path_follower = new NavigationPathFollower(path);
                } else {
                    StartCar();
                    _path_follower.UpdatePath(path);
                }

                _current_path = path;

                // Generate path mesh
                if (_path_meshgenerator != null) {
                    _path_meshgenerator.Clear();
                }

                // A new mesh generator is built for every planned path, under this object's
                // parent, using the path material from the game properties.
                _path_meshgenerator = new NavigationPathMeshGenerator(path, instance.transform.parent, Configurator.instance.game_props.map_agent_props.path_material);

                return _current_path;
            }
            // A null or invalid path returns null and changes nothing.
            return null;
        }

        public void StopTravelAtPoint(Node node) {
            if (is_traveling && _current_path != null) {
                StopTravelAtPoint(_current_path.GetPathPoint(node));
            }
        }

        public void StopTravelAtPoint(NavigationPathPoint point) {
            if (is_traveling && point != null) {
                // Speed is set to 0 only when the point's ratio is at or behind the traveled
                // ratio, that is, when the point has already been reached; a point still ahead is
                // ignored.
                if (point.path_ratio <= traveled_ratio) {
                    _car_state.SetSpeed(0f);
                }
            }
        }

        public void StartCar() {
            if (_car_state != null) {
                _car_state.SetSpeed(1f);
            }
        }

        public void StopCar() {
            if (_car_state != null) {
                _car_state.SetSpeed(0f);
            }
        }

        public void SetMaxSpeed(float max_speed) {
            _max_speed = max_speed;
        }

        public void Update() {
            // Only reschedules the next driver animation time once that time has passed.
            if (ELLEDEX.Utils.TimeManager.instance.game_time >= _driver_next_anim) {
                DefineDriverAnim();
            }

            float speed_ratio = 0f;

            if (_path_follower != null) {
                bool was_traveling = is_traveling;

                // Relies on the state machine existing once a follower exists.
                speed_ratio = _car_state.Update();
                // Example: a ratio of 0.5 with a max speed of 10 lets the follower move at up to
                // 5.
                float max_speed = speed_ratio * _max_speed;

                _path_follower.Update(ELLEDEX.Utils.TimeManager.instance.delta_time, max_speed);
                UpdatePosition(_path_follower.position);

                if (OnCarRotationUpdate != null) {
                    OnCarRotationUpdate(_path_follower.rotation);
                }

                // Update path mesh
                if (_path_meshgenerator != null) {
                    _path_meshgenerator.CreateMesh(traveled_ratio);
                }

                // OnTravelOver fires only once here. CompleteStop sets speed 0, and on the next
                // frame the state becomes Stopping, which no longer counts as traveling.
                if (traveled_ratio >= 1f) {
                    CompleteStop();
                }
            }

            if (_car_lights != null) {
                // Without a follower the lights get a ratio of 0, and their cycle holds still.
                _car_lights.UpdatePassingLights(speed_ratio);
            }
        }

        /// <summary>
        /// Without total_clear the follower and the path mesh stay, so the car keeps its place on
        /// the old path.
        /// </summary>
        public void ClearTravel(bool total_clear = false) {
            _car_state.SetSpeed(0f);

            _current_path = null;

            if (total_clear) {
                _path_follower = null;

                if (_path_meshgenerator != null) {
                    _path_meshgenerator.Clear();
                }
            }
        }

        public void StartWarping() {
            _warping = true;
        }

        public void StopWarping() {
            _warping = false;
        }

        public void FindPathToPoint(Vector3 start_position, Vector3 point, Pathfinding.OnPathDelegate callback) {
            if (is_traveling && _current_path != null) {
                // While traveling, the search starts from the point GetNextIntersectionPoint
                // returns for the traveled ratio, if there is one, instead of from start_position.
                NavigationPathPoint last_passed_intersection_point = _current_path.GetNextIntersectionPoint(traveled_ratio);

                if (last_passed_intersection_point != null) {
                    start_position = last_passed_intersection_point.game_position;
                }

                NavigationPathPoint next_point = _current_path.GetNextPoint(traveled_ratio);
                NavigationPathPoint last_point = _current_path.GetLastPoint(traveled_ratio);


                if (next_point != null && last_point != null) {
                    // The current segment is cut in both directions so the new route cannot make a
                    // U-turn on it; the path callback reconnects it.
                    _path_cut_nodes = new Node[] { last_point.map_node, next_point.map_node };

                    MapNavigator.instance.CutNodeConnection(_path_cut_nodes[0], _path_cut_nodes[1]);
                    MapNavigator.instance.CutNodeConnection(_path_cut_nodes[1], _path_cut_nodes[0]);
                }
            }

            // The cut nodes are restored before the given callback runs.
            MapNavigator.instance.FindPath(start_position, point, delegate (Pathfinding.Path p) {
                if (_path_cut_nodes != null) {
                    MapNavigator.instance.ConnectNodes(_path_cut_nodes[0], _path_cut_nodes[1]);
                    MapNavigator.instance.ConnectNodes(_path_cut_nodes[1], _path_cut_nodes[0]);

                    _path_cut_nodes = null;
                }

                if (callback != null) {
                    callback(p);
                }
            });
        }

        public void FindPathToPoint(Vector3 point) {
            FindPathToPoint(_position, point, PathFoundComplete);
        }

        /// <summary>
        /// Converts the search result and passes it to OnPathFound listeners.
        /// </summary>
        private void PathFoundComplete(Pathfinding.Path p) {
            if (OnPathFound != null) {
                OnPathFound(p.ToNavigationPath());
            }
        }

        /// <summary>
        /// Does nothing unless the car is traveling. Otherwise it reports the finished path and
        /// clears it while keeping the follower.
        /// </summary>
        public void CompleteStop() {
            if (is_traveling) {

                if (OnTravelOver != null) {
                    OnTravelOver(_current_path);
                }

                ClearTravel(false);
            }
        }

        public Vector2 GetPosition() {
            return _position;
        }

        public Vector2 GetWorldPosition() {
            // _position is kept in game coordinates; this converts it through the map settings.
            return MapSettings.instance.settings.GameToWorldPosition(_position);
        }

        public Quaternion GetRotation() {
            if (_path_follower != null) {
                return _path_follower.rotation;
            }

            // Returns identity when no follower exists, for example right after a warp.
            return Quaternion.identity;
        }
    }
}
