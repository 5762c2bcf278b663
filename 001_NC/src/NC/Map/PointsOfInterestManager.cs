/*
 * Singleton that spawns, tracks and removes the map's point-of-interest icons and relays their
 * cursor events. The Add and Create methods find a network node and go through CreatePoI, which
 * takes the prefab from the configuration asset, places it in world space and subscribes to the
 * icon's hover, exit and select actions. Live icons are kept in _icons, which ShowIcons and
 * HideIcons walk to animate icons in or out. The destroy methods keep that list and the
 * subscriptions in step. Clicking an icon tracks a single current selection and re-raises the
 * event through OnPoISelected.
 */
using DG.Tweening;
using NC.Car;
using NC.Dialogs.Display;
using NC.Game;
using NC.GasStation;
using NC.Investigation;
using NC.Map.Navigation;
using NC.Map.UI;
using NC.Passengers;
using NC.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NC.Map {
    using NC.Inputs;
    using MM;

    public class PointsOfInterestManager : MonoBehaviour {
        #region Singleton

        /// <summary>
        /// Set by the first Awake. A later instance destroys only its own component, not its
        /// GameObject.
        /// </summary>
        public static PointsOfInterestManager instance { get; private set; }

        #endregion

        #region Variables

            [SerializeField] private PointsOfInterestConfiguration poi_config;
            [SerializeField] private GamePaceConfiguration pace_config;
            [SerializeField] private Transform icon_root;

            /// <summary>
            /// Every icon created by CreatePoI and not yet destroyed. Inactive icons stay listed,
            /// so they can be reused or shown later.
            /// </summary>
            private List<PointOfInterestIcon> _icons;

            private Configurator _configurator;

            /// <summary>
            /// Icon whose Select was last called; HideIcons clears it without calling Deselect.
            /// </summary>
            private PointOfInterestIcon _current_selected_icon;

        #endregion

        #region Unity lifecycle

        protected virtual void Awake() {
            if (instance == null) {
                instance = this;
            } else {
                Destroy(this);
            }

            _icons = new List<PointOfInterestIcon>();

            if (poi_config == null) {
                Debug.LogError("Missing PoI configuration !", this);
            }
        }

        protected virtual void Start() {
            _configurator = Configurator.instance;
            // Only logs the problem; the reference is kept even when it is invalid.
            if (_configurator == null || _configurator.game_props == null) {
                Debug.LogError("Configurator is not valid.");
            }
        }

        #endregion

        #region Events

            /// <summary>
            /// Raised after a clicked icon becomes the current selection, and also on repeat clicks
            /// of the icon that is already selected.
            /// </summary>
            public System.Action<PointOfInterestIcon> OnPoISelected;
	
            /// <summary>
            /// Relayed from an icon's OnMapHovered, and OnPoILostFocus below relays OnMapExit.
            /// </summary>
            public System.Action<PointOfInterestIcon> OnPoIFocused;
        
            public System.Action<PointOfInterestIcon> OnPoILostFocus;

        #endregion

        /// <summary>
        /// Linear search that returns the first entry with a matching type. It logs an error and
        /// returns null when none matches, and CreatePoI treats that as a failure.
        /// </summary>
        private PoIPrefab GetPoIPrefab(EPoIType poi) {
            foreach (PoIPrefab i in poi_config.prefabs) {
                if (i.poi_type == poi)
                    return i;
            }

            Debug.LogError("No prefab found for PoI " + poi);
            return null;
        }

        /// <summary>
        /// Returns an existing icon in two cases before it instantiates anything. With unique set,
        /// it returns the first icon of the same type. With a related object, it reactivates and
        /// returns the icon already bound to that object. Otherwise it spawns the prefab, places
        /// it, binds it and subscribes to its cursor actions. It returns null when no prefab is
        /// configured or the spawned prefab has no PointOfInterestIcon.
        /// </summary>
        protected virtual PointOfInterestIcon CreatePoI(EPoIType poi, object related_object, Node node, bool start_active, bool unique = false) {
            // if we are searching for a unique type of PoI, check if one of that type exists.
            if (unique) {
                foreach (PointOfInterestIcon i in _icons) {
                    if (i.PoI_Type == poi) {
                        return i;
                    }
                }
            }

            PoIPrefab pre = GetPoIPrefab(poi);

            if (pre == null)
                return null;

            if (pre.prefab == null)
                return null;

            // if there's an object to link it too, check if it hasn't already been created and just reactivate it if so.
            if (related_object != null) {
                foreach (PointOfInterestIcon i in _icons) {
                    if (i.poi_object == related_object) {
                        i.gameObject.SetActive(true);
                        return i;
                    }
                }
            }

            GameObject obj = Instantiate(pre.prefab);
            if (obj != null) {
                obj.transform.SetParent(icon_root);

                // Adds a random offset of at most 0.001 game units, so two icons on one node don't
                // share an exact position.
                Vector3 pos = (UnityEngine.Random.insideUnitCircle * 0.001f) + node.game_position;
                // Converts the game position to world space relative to the superloop world
                // center, then turns the 2D result into a Vector3 through ToVector3SwapYZ(0).
                obj.transform.position = (MapSettings.instance.settings.GameToWorldPosition(pos) - MapSettings.instance.settings.superloop_data.world_center).ToVector3SwapYZ(0);

                PointOfInterestIcon comp = obj.GetComponent<PointOfInterestIcon>();
                if (comp != null) {
                    // Icons created with start_active false stay hidden until ShowIcons or Show
                    // activates them.
                    obj.SetActive(start_active);
                    comp.SetPoint(poi, related_object, node);
                    comp.OnMapSelected += OnIconClicked;
                    comp.OnMapHovered += OnIconHovered;
                    comp.OnMapExit += OnIconExit;
                    _icons.Add(comp);
                    return comp;
                }
            } else {
                Destroy(obj);
            }

            return null;
        }

        public void DestroyAllIcons() {
            // Iterates backwards because DestroyIcon removes each icon from _icons as it goes.
            for (int i = _icons.Count - 1; i >= 0; i--) {
                DestroyIcon(_icons[i]);
            }
        }

        /// <summary>
        /// Destroys only the first icon bound to the given object and does nothing when none
        /// matches.
        /// </summary>
        public void DestroyIcon(object related_object) {
            for (int i = 0; i < _icons.Count; i++) {
                if (_icons[i].poi_object == related_object) {
                    DestroyIcon(_icons[i]);
                    return;
                }
            }
        }

        private void DestroyIcon(PointOfInterestIcon icon) {
            if (icon == null) return;

            icon.OnMapExit -= OnIconExit;
            icon.OnMapSelected -= OnIconClicked;
            icon.OnMapHovered -= OnIconHovered;
            
            Destroy(icon.gameObject);

            // Unity defers the GameObject's destruction to the end of the frame, but the list
            // entry is removed at once.
            _icons.Remove(icon);
        }

        private void OnIconHovered( PointOfInterestIcon icon ) {
            if ( OnPoIFocused != null )
                OnPoIFocused(icon);
        }

        private void OnIconExit( PointOfInterestIcon icon ) {
            if ( OnPoILostFocus != null )
                OnPoILostFocus(icon);
        }

        private void OnIconClicked(PointOfInterestIcon icon) {
            // A newly clicked icon gets a pulse cursor, the previous selection is deselected and
            // the new icon is selected. Clicking the selected icon again skips all of that but
            // still raises OnPoISelected.
            if ( icon != _current_selected_icon )
            {
                CursorBehaviour.instance.InstantiatePulseCursor();
                if ( _current_selected_icon != null )
                {
                    _current_selected_icon.Deselect();
                }

                _current_selected_icon = icon;
                icon.Select();

            }


            if ( icon != null )
            { 
                if (OnPoISelected != null)
                    OnPoISelected(icon);
            }
        }

        /// <summary>
        /// Without animation, every listed icon is activated and the callback runs at once. With
        /// animation, the callback runs when the coroutine finishes.
        /// </summary>
        public void ShowIcons(bool animate, System.Action callback) {
            if (animate) {
                StartCoroutine(ShowIconsWithAnimations(callback));
            } else {
                foreach (PointOfInterestIcon icon in _icons) {
                    icon.gameObject.SetActive(true);
                }

                callback?.Invoke();
            }
        }

        /// <summary>
        /// Reveals icons in three waves. Other icons appear 0.015 s apart, then after 1 s
        /// investigation icons appear 0.3 s apart, with another 1 s pause only if there was at
        /// least one. Passengers then appear 0.3 s apart, and a final 1 s passes before the
        /// callback. For example, 2 other icons, no investigations and 1 passenger take 0.03 + 1 +
        /// 0.3 + 1 = 2.33 s.
        /// </summary>
        private IEnumerator ShowIconsWithAnimations(System.Action callback) {
            foreach (PointOfInterestIcon icon in _icons)
            {
                bool is_passenger_or_poi = icon is MapPassengerIcon || icon is InvestigationIcon;
                if (!is_passenger_or_poi)
                {
                    icon.Show(0.45f);
                    yield return new WaitForSeconds(0.015f);
                }
            }

            yield return new WaitForSeconds(1.0f);

            bool has_investigation_pois = false;
            foreach (PointOfInterestIcon icon in _icons)
            {
                bool is_poi = icon is InvestigationIcon;
                if (is_poi)
                {
                    has_investigation_pois = true;
                    icon.Show(0.45f);
                    yield return new WaitForSeconds(0.3f);
                }
            }

            if (has_investigation_pois)
            {
                yield return new WaitForSeconds(1.0f);
            }

            foreach (PointOfInterestIcon icon in _icons)
            {
                bool is_passenger = icon is MapPassengerIcon;
                if (is_passenger)
                {
                    icon.Show(0.45f);
                    yield return new WaitForSeconds(0.3f);
                }
            }

            yield return new WaitForSeconds(1.0f);

            // Callback
            callback?.Invoke();
        }

        public void HideIcons(bool animate) {
            // Drops the selection before the icons go, without calling Deselect.
            _current_selected_icon = null;

            // Either way the icons end up destroyed, not just hidden. The animated path destroys
            // them n × 0.015 + 0.3 s after the call, so 10 icons go after 0.45 s.
            if (!animate) {
                DestroyAllIcons();
            } else {
                StartCoroutine(HideIconsWithAnimations());
            }
        }

        private IEnumerator HideIconsWithAnimations() {
            foreach ( PointOfInterestIcon icon in _icons )
            {
                icon.Hide( 0.25f );
                yield return new WaitForSeconds( 0.015f );
            }

            yield return new WaitForSeconds( 0.3f );

            DestroyAllIcons();

            yield return null;
        }

        /// <summary>
        /// Destroys every icon and clears the list in one step, instead of handling each icon
        /// through DestroyIcon.
        /// </summary>
        public void ClearPath() {
            foreach (PointOfInterestIcon icon in _icons) {
                icon.OnMapSelected -= OnIconClicked;
                Destroy(icon.gameObject);
            }

            _icons.Clear();
        }

        /// <summary>
        /// With a pickup location set, picks a random node inside that area, converted from world
        /// to game units. Otherwise it draws from nodes within the appearance radius around the car
        /// and redraws while the node is closer than a third of that radius, up to 5 draws. With a
        /// radius of 30, nodes under 10 units are redrawn, but the fifth draw is kept even if it is
        /// near. Returns null with an error when no node is found.
        /// </summary>
        public MapPassengerIcon AddPassengerForEncounter( PassengerObject passenger, PassengerEncounter encounter, int n ) {
          if ( encounter.pickup_location.is_set ) {
            MapSettingsScript settings = MapSettings.instance.settings;
            
            Vector2 game_pos_center = settings.WorldToGamePosition( encounter.pickup_location.position_world );
            float game_radius = settings.WorldToGameSize( encounter.pickup_location.radius_world );

            Node n_node = MapNavigator.instance.GetRandomNodeInRadius( game_pos_center, game_radius );
            if ( n_node != null ) {
              Debug.Log( $"Passenger {passenger.display_name} pickup location set at {game_pos_center} r={game_radius}" );
              return CreatePassengerPoI( passenger, encounter, n_node, n );
            }
            else {
              Debug.LogError("AddPassengerForEncounter: No node found in radius.");
            }
          } else {
            Debug.Log( $"Passenger {passenger.display_name} ({encounter.dialog_container.name}) no pickup location." );
            
            // Pooled list, returned to the pool on both branches below.
            List<Node> nodes = ListPool<Node>.GetList();
            MapNavigator.instance.GetNodesInRadius(CarManager.instance.GetPosition(), Configurator.instance.game_props.appearance_radius, nodes);
            
            if (nodes.Count > 0)
            {
              Node trigger_node = null;
              int itt = 0;
              // At least one draw always happens, and the loop stops after 5 draws whatever their
              // distance.
              do
              {
                trigger_node = nodes[Random.Range(0, nodes.Count)];
                itt++;
              }while (Vector2.Distance(trigger_node.game_position, CarManager.instance.GetPosition()) < (Configurator.instance.game_props.appearance_radius / 3.0f) && itt < 5);
              ListExtension.ReturnToListPool(nodes);

              return CreatePassengerPoI( passenger, encounter, trigger_node, n );
            }
            else
            {
              ListExtension.ReturnToListPool(nodes);
              
              Debug.LogError("AddPassengerForEncounter: Unable to find node in radius.");
            }
          }
          
          return null;
        }

        /// <summary>
        /// New icons start inactive. For a passenger that already has an icon, CreatePoI
        /// reactivates it and the passenger data and number below are set again.
        /// </summary>
        private MapPassengerIcon CreatePassengerPoI(PassengerObject passenger, PassengerEncounter encounter, Node node, int n) {
            PointOfInterestIcon icon = CreatePoI(EPoIType.Passenger, passenger, node, false);

            // The cast yields null when the spawned icon isn't a MapPassengerIcon, and that null
            // is returned.
            MapPassengerIcon passenger_icon = (icon as MapPassengerIcon);
            if (passenger_icon != null) {
                passenger_icon.SetPassengerPoint(passenger, encounter);
                passenger_icon.SetPassengerNumber(n);
            }

            return passenger_icon;
        }

        public GasStationIcon CreateGasStation( GasStationObject data, bool start_active = false ) {
            Node n = MapSettings.instance.settings.map_network.GetClosestNodeGame(data.game_position);
            // No related object is passed, so each call spawns a new icon, even for the same
            // station.
            PointOfInterestIcon icon = CreatePoI(EPoIType.GasStation, null, n, start_active);

            GasStationIcon gas_icon = (icon as GasStationIcon);
            if ( gas_icon != null ) {
                gas_icon.gas_station = data;
            }

            return gas_icon;
        }

        public void AddRoom( bool start_active = false, bool animate = false ) {
            PoILocation location_data = Configurator.instance.game_props.room_location;
            Node n = MapSettings.instance.settings.map_network.GetClosestNodeWorld(location_data.world_position);
            // Passed as unique, so a repeat call returns the existing Room icon without changing
            // whether it is active.
            PointOfInterestIcon icon = CreatePoI(EPoIType.Room, null, n, start_active, true);

            if ( animate ) {
                icon.Show(0.45f);
            }
        }
        
        public InvestigationIcon CreateInvestigation( InvestigationPoI data, bool is_visited, bool start_active = false ) {
            Node n = MapSettings.instance.settings.map_network.GetClosestNodeWorld(data.world_position);
            PointOfInterestIcon icon = CreatePoI(EPoIType.Investigation, null, n, start_active);

            InvestigationIcon investigation_icon = (icon as InvestigationIcon);
            if ( investigation_icon != null ) {
                investigation_icon.investigation_data = data;
                // A visited investigation is marked locked.
                investigation_icon.locked = is_visited;
            }

            return investigation_icon;
        }

        /// <summary>
        /// Delegates to the pace asset with the night and encounter counts.
        /// </summary>
        public NightPaceConfig GetPaceConfig(int night_count, int encounter_count) {
            return pace_config.GetPaceConfig( night_count, encounter_count );
        }
    }
}
