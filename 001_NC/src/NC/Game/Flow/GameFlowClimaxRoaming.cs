/*
 * Game flow state for driving to the accused suspect's climax encounter on the map. Enter reads
 * the accused suspect from the save, takes its first climax encounter, places that passenger's
 * icon on the map, records the meeting, sets roaming speed and subscribes to point-of-interest and
 * path events. Focusing a selectable icon asks the car for a path, which OnPathFound shows as a
 * preview. Selecting the passenger icon turns the last found path into the real route and starts
 * the car. Update waits until the car has stopped at the selected node, then hands over to
 * GameFlowClimaxSelection.
 */
using NC.Cameras;
using NC.Car;
using NC.Inputs;
using NC.Map;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Passengers;
using NC.Save;
using NC.UI;
using UnityEngine;

namespace NC.Game.Flow
{
    public class GameFlowClimaxRoaming : IGameFlowState
    {
        PassengerObjectScript _accused_suspect;
        PassengerEncounter _climax_encounter;
        Dialogs.DialogEncounter _dialog_encounter;
        bool _climax_over;
        bool _cop_ending;
        NavigationPathMeshGenerator _path_mesh_generator;
        NavigationPath _current_path;

        NavigationPath _last_path_found;
        Map.UI.PointOfInterestIcon focused_icon;
        PassengerObject _selected_passenger;
        Node _selected_node;
        EPoIType _selected_poi;
        NavigationPathMeshGenerator _path_meshgenerator;
        NavigationPathMeshGenerator _preview_path_meshgenerator;

        public EGameFlowState GetStateType()
        {
            return EGameFlowState.roaming_climax;
        }

        public void Enter()
        {
            // Force recenter
            CameraHolder.instance.FocusDefault();

            // Show cursor
            CursorBehaviour.instance.ShowCursor();

            ViewportResizer.instance.ShowMap(ViewportResizer.TransitionType.BeginNight, false, null);

            _accused_suspect = PassengerObject.GetScript(SaveManager.instance.current_save.investigation.accused_suspect_id);
            // If there is no accused suspect, or no climax encounter below, Enter logs and returns
            // before any subscription. The state then does nothing, because Update never finds a
            // selected node.
            if (_accused_suspect == null)
            {
                Debug.LogError("GameFlow Game Outro can't find a valid accused suspect.");
                return;
            }

            _climax_encounter = null;
            // The first encounter flagged is_climax wins; any later ones are ignored.
            for (int i = 0; i < _accused_suspect.encounters.Count; i++)
            {
                if (_accused_suspect.encounters[i].is_climax)
                {
                    _climax_encounter = _accused_suspect.encounters[i];
                    break;
                }
            }

            if (_climax_encounter == null)
            {
                Debug.LogError("Accused suspect (" + _accused_suspect.name + ") has no climax scene.");
                return;
            }
            
            // Spawn a passenger in car and display it
            AppearancePassenger passenger = new AppearancePassenger(new PassengerObject(_accused_suspect), _climax_encounter);
            Vector2 position = CarManager.instance.GetPosition();
            Map.UI.MapPassengerIcon icon = PointsOfInterestManager.instance.AddPassengerForEncounter(passenger.passenger, passenger.encounter, 0);
            // The position saved with the met encounter is the node the icon was placed on; it
            // replaces the car position read above.
            position = icon.node.position;

            // Save has met it
            SaveManager.instance.current_save.current_night.SaveMetEncounter(passenger.passenger, position);

            // Resume car and go like hell!
            CarManager.instance.SetMaxSpeed(Configurator.instance.game_props.car_props.roaming_speed);

            // Exit removes these three handlers and OnPathFound, so every Enter must be matched by
            // an Exit.
            PointsOfInterestManager.instance.OnPoISelected += OnPoISelected;
            PointsOfInterestManager.instance.OnPoIFocused += OnPoIFocused;
            PointsOfInterestManager.instance.OnPoILostFocus += OnPoILostFocus;

            MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, MapVisualizer.instance.cam_controller.camera_props.default_zoom_ratio);

            CarManager.instance.OnPathFound += OnPathFound;

            // Display poi
            PointsOfInterestManager.instance.ShowIcons(true, () => {
                // Map camera control is enabled only in the completion callback of ShowIcons.
                MapVisualizer.instance.ActivateCamControl();
            }); 
        }

        void OnPoISelected(Map.UI.PointOfInterestIcon icon)
        {
            if (icon == null)
            {
                Debug.LogError("Null Icon selected");
                return;
            }
            // Non-selectable icons are ignored without touching the current selection.
            if(!icon.is_selectable)
            {
                return;
            }
            // Reset path
            _current_path = null;

            // The previous selection is cleared first, so a non-passenger icon leaves nothing
            // selected and starts no travel.
            _selected_passenger = null;
            _selected_node = null;

            // Specific
            if (icon is Map.UI.MapPassengerIcon)
            {
                Map.UI.MapPassengerIcon passenger_icon = (Map.UI.MapPassengerIcon)icon;
                Debug.Log("Passenger selected: " + passenger_icon.passenger.display_name);
                OnMapPassengerSelected(passenger_icon.passenger, passenger_icon.encounter, passenger_icon.node);
            }
        }

        /// <summary>
        /// Called for the passenger icon. It moves the car only when the car is not already at the
        /// node.
        /// </summary>
        void OnPoISelected(EPoIType poi_type, Node node)
        {
            _selected_node = node;
            _selected_poi = poi_type;

            if (!IsCloseToSelectedNode())
            {
                // Debug pulse
                CursorBehaviour.instance.InstantiatePulseCursor();

                // Car - NavigationAgent - MapVisualizer
                _current_path = _last_path_found;

                //Hide preview and create real path
                ClearPath(ref _preview_path_meshgenerator);
                // The route is whatever path the last focus produced through OnPathFound. When
                // none arrived, _current_path is null and the block below leaves the car stopped.
                DisplayPath(_current_path, ref _path_meshgenerator);
                CarManager.instance.PlanTravel(_current_path, true);

                // Send to the next point
                if (_current_path != null)
                {
                    CarManager.instance.SetPathMeshGenerator(_path_meshgenerator);
                    CarManager.instance.StartCar();
                    MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, MapVisualizer.instance.cam_controller.camera_props.default_zoom_ratio);

                    _path_meshgenerator.Flash(0.25f);
                }
            }
        }

        void OnPoILostFocus(Map.UI.PointOfInterestIcon icon)
        {
            // Only the currently focused icon is cleared, so a late lost-focus from an older icon
            // does not drop a newer focus. The cursor, preview and friction are reset in either
            // case.
            if (focused_icon == icon)
            {
                focused_icon = null;
            }

            CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);
            ClearPath(ref _preview_path_meshgenerator);

            InputManager.instance.Actions.SetFriction(false);
        }

        void OnPoIFocused(Map.UI.PointOfInterestIcon icon)
        {
            // Friction is switched on while a selectable icon is focused and switched off again in
            // OnPoILostFocus.
            if (icon.is_selectable)
            {
                focused_icon = icon;
                CursorBehaviour.instance.ChangeCursorType(ECursorType.focused);
                // The result comes back through OnPathFound, which keeps it only while
                // focused_icon is set.
                CarManager.instance.FindPathToPoint(icon.node.game_position);
                InputManager.instance.Actions.SetFriction(true);
            }
        }

        void OnMapPassengerSelected(PassengerObject passenger, PassengerEncounter encounter, Node node)
        {
            // Without enough gas the tank panel is pinged and no passenger or node is selected.
            if (SaveManager.instance.current_save.HasEnoughGasFor(2.0f))
            {
                _selected_passenger = passenger;
                // Find specific poi
                OnPoISelected(Map.EPoIType.Passenger, node);
            }
            else
            {
                GasTankPanel.instance.Ping();
            }
        }

        void ClearPath(ref NavigationPathMeshGenerator gen)
        {
            // The field is taken by ref so the caller's field is nulled as well as the mesh
            // cleared.
            if (gen != null)
            {
                gen.Clear();
                gen = null;
            }
        }

        void DisplayPath(NavigationPath path, ref NavigationPathMeshGenerator gen, bool preview = false)
        {
            // The previous mesh held in this field is cleared first, so each field owns at most
            // one path mesh.
            ClearPath(ref gen);

            Material material = Configurator.instance.game_props.map_agent_props.path_material;
            if (preview) {
                material = Configurator.instance.game_props.map_agent_props.path_material_preview;
            }

            // The mesh is built from _last_path_found, which equals the path argument for both
            // callers in this state.
            gen = new NavigationPathMeshGenerator(_last_path_found, CarManager.instance.transform.parent, material);
        }

        bool IsCloseToSelectedNode()
        {
            // A node counts as reached when it lies within 0.01 map units of the car. With no
            // selected node this returns false.
            return (_selected_node != null) && Vector2.Distance(CarManager.instance.GetPosition(), _selected_node.game_position) < 0.01f;
        }

        void OnPathFound(NavigationPath path)
        {
            if (focused_icon != null)
            {
                // Paths that arrive with no focused icon are dropped, so a stale search cannot
                // bring the preview back after focus is lost.
                _last_path_found = path;
                
                DisplayPath(path, ref _preview_path_meshgenerator, true);
            }
        }

        public void Exit()
        {
            // This undoes the subscriptions from Enter. If Enter returned early they were never
            // added, and removing a handler that is not subscribed has no effect.
            PointsOfInterestManager.instance.OnPoISelected -= OnPoISelected;
            PointsOfInterestManager.instance.OnPoIFocused -= OnPoIFocused;
            PointsOfInterestManager.instance.OnPoILostFocus -= OnPoILostFocus;
            CarManager.instance.OnPathFound -= OnPathFound;

            if (_path_mesh_generator != null)
            {
                _path_mesh_generator.Clear();
                _path_mesh_generator = null;
            }
        }

        public IGameFlowState Update()
        {
            
            // Arrival needs both a stopped car and a nearby node, so passing the node while still
            // traveling does not end the state.
            if (!CarManager.instance.is_traveling && IsCloseToSelectedNode()) {

                ClearPath(ref _preview_path_meshgenerator);
                ClearPath(ref _path_meshgenerator);

                CarManager.instance.GenerateOutsideFromPosition(new Vector3(0.005f, 0.005f), false);

                // Nulling the node keeps this branch from firing again.
                _selected_node = null;
                Debug.Log("Just arrived to "+_selected_poi);
                // The passenger handed on is the one set together with the node in
                // OnMapPassengerSelected.
                return new GameFlowClimaxSelection(_selected_passenger);
            }
            

            return null;
        }

        public void DrawGizmos()
        {
        }

        public void OnStopAsked()
        {
        }
    }
}
