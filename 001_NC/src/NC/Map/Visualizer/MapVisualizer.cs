/*
 * Scene-wide map view hub: it exposes the camera controller's zoom, raises OnMapZoomUpdate when
 * the ratio changes, locks or unlocks camera controls and places the destination icon. The static
 * instance is set when the object is constructed and cleared in OnDestroy.
 */
using UnityEngine;

namespace NC.Map.Visualizer {
    public class MapVisualizer : MonoBehaviour {

        public delegate void EventOnMapClicked      (Vector2 point);
        public delegate void EventOnMapZoomUpdate   (float zoom_ratio);

        MapSettingsScript _settings;

        #region member properties
        [SerializeField] GameObject         _map_tile_prefab;

        [SerializeField] MapAgentProperties _map_agent_props;
        [SerializeField] Transform          _destination_object;
        [SerializeField] MapCameraController _cam_controller;

        float _last_zoom_ratio;

        NC.Map.Navigation.MapNavigator _map_navigator;
        #endregion

        #region properties
        public float zoom_ratio             => _cam_controller.zoom_ratio;
        public MapCameraController cam_controller => _cam_controller;
        #endregion

        #region Delegates
        public EventOnMapClicked        OnMapClicked;
        public EventOnMapZoomUpdate     OnMapZoomUpdate;
        #endregion

        #region Unity Methods

        /// <summary>
        /// Setting instance in the constructor makes it available before Awake; each new
        /// MapVisualizer overwrites it.
        /// </summary>
        public MapVisualizer() {
            instance = this;
        }

        public static MapVisualizer instance {
            get;
            private set;
        }

        void OnDestroy() {
            instance = null;
        }

        void Start () {

            _settings = MapSettings.instance.settings;

            HideDestinationIcon();
        }

    	#region UPDATE

    	void Update(){
            if( _cam_controller == null ){
                Debug.LogError("Camera Controller is not valid.");
                return;
            }

            // _last_zoom_ratio only advances while someone is subscribed, so a change made with no
            // listener is reported to the first listener on the next Update.
            if( OnMapZoomUpdate != null && _last_zoom_ratio != zoom_ratio ){ 
            	OnMapZoomUpdate?.Invoke(zoom_ratio);
            	_last_zoom_ratio = zoom_ratio;
            }
        }
        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// ActivateCamControl unlocks the camera controller's input and ReleaseCamControl locks it.
        /// </summary>
        public void ActivateCamControl(){
            if( _cam_controller != null )
                _cam_controller.LockControls(false);
        }

        public void ReleaseCamControl(){
            if( _cam_controller != null )
                _cam_controller.LockControls(true);
        }

        public void HideDestinationIcon(){
            // The icon is moved far off the map rather than disabled, so ShowDestinationIcon only
            // has to set a position.
            _destination_object.position = Vector3.one*-10000f;
        }

        public void ShowDestinationIcon(Vector3 world_position){
            _destination_object.position = world_position;
        }
        #endregion
    }
}
