/*
 * Shows a pannable, zoomable grid of passenger profile cards built from the configured passenger
 * list and the common save's encounters. Appear creates or refreshes one card per passenger, fades
 * in the background and pops the cards in at random staggered delays. A second later it shows the
 * title and the detail panel and borrows the scene's action panel. Hide gives the action panel
 * back, fades the canvas out and then calls DeactivateAll. While the grid is open, Update turns
 * zoom and move input into scale and position changes on the grid root and clamps the result, and
 * cards report pointer focus back through OnProfileFocused and OnProfileUnfocused.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using DG;
using DG.Tweening;

using NC.Save;
using NC.Inputs;
using NC.UI;


namespace NC.Passengers {
    public class Passidex : MonoBehaviour
    {
        // SERIALIZED -------------------------------

        [SerializeField]    private Transform _grid_root = default;
        [SerializeField]    private GameObject _thumbnail_prefab = default;
        [SerializeField]    private UI.PassidexRevealDetailPanel _reveal_detail_ui = default;
        [SerializeField]    private GameObject _background = default;
        [SerializeField]    private GameObject _title = default;
        [SerializeField]    private CanvasGroup _canvas_group = default;

        // PUBLIC --------------------------------
        public static Passidex instance { get; private set; }

        // PRIVATE --------------------------------
        bool _is_moving_view = default;
        /// <summary>
        /// Set by Appear, and checked by OnProfileFocused so that focus events do nothing until the
        /// screen has been opened.
        /// </summary>
        bool _visible = default;
        bool _hide_cursor_on_hide = default;
        /// <summary>
        /// Cards are keyed by passenger script, so FillGrid creates each thumbnail once and reuses
        /// it on every later Appear.
        /// </summary>
        Dictionary<PassengerObjectScript, PassidexProfile> profiles = new Dictionary<PassengerObjectScript, PassidexProfile>();

        /// <summary>
        /// Appear looks the action panel up again each time it opens. _actions_parent stores its
        /// original parent so that Hide can put it back.
        /// </summary>
        ActionDisplayPanel _actions = default;
        Transform _actions_parent = default;

        // ---------------------------------------

        void Awake() {
            // The first instance becomes the shared singleton. Destroy(this) on a later copy
            // removes only this component and leaves its GameObject in place.
            if (instance == null)  {
                instance = this;
            } else {
                Destroy(this);
            }
        }

        /// <summary>
        /// The screen starts closed, so everything stays inactive until Appear is called.
        /// </summary>
        void Start() {
            _visible = false;
            DeactivateAll();
        }

        void Update() {
            InputActionSet actions = InputManager.instance.Actions;

            // Only the sign of the zoom value matters: any positive or negative value applies one
            // fixed 0.8 step per frame.
            float zoom = actions.GetZoomValue();
            if (zoom > 0) {
                ZoomIn();
            } else if (zoom < 0) {
                ZoomOut();
            }

            if (actions.map_move.WasPressed) {
                _is_moving_view = true;
            } else if (actions.map_move.WasReleased) {
                _is_moving_view = false;
            }

            // With mouse and keyboard, the board follows the pointer delta only while map_move is
            // held. On other devices it pans every frame by the negated map delta, so the board
            // moves opposite to the stick direction.
            if (!actions.IsMouseKeyboard() || _is_moving_view) {
                Vector2 deltaMove = actions.IsMouseKeyboard() ? actions.GetDeltaPos() : -actions.GetMapDeltaPos();

                MoveBoard(deltaMove);
            }

            RectTransform rect = (RectTransform) _grid_root;
            RectTransform parent = (RectTransform) transform.parent;

            Vector3 pos = rect.localPosition;
            // The allowed range grows with zoom. For example, a parent rect min of (-960,-540) at
            // scale 2 lets localPosition.x range from -1920 to 1920.
            Vector3 min = parent.rect.min * _grid_root.transform.localScale;
            Vector3 max = parent.rect.max * _grid_root.transform.localScale;
            pos.x = Mathf.Clamp(rect.localPosition.x, min.x, max.x);
            pos.y = Mathf.Clamp(rect.localPosition.y, min.y, max.y);
            rect.localPosition = pos;
        }

        void FillGrid() {
            if (CommonDataManager.IsLoaded) {
                PassengerHolderScript passengers = Configurator.instance.game_props.passengers;
                for (int i = 0; i < passengers.available_passengers.Count; i++) {
                    if (passengers.available_passengers[i] == null) continue;
                    PassengerObjectScript passenger = passengers.available_passengers[i];
                    if (passenger.id == 290) continue;
                    PassidexSaveEncounter save_encounter = GetSavedEncounter(passenger);
                    PassidexProfile profile = null;
                    // A card is instantiated only for a passenger that is not already in the
                    // dictionary. It is also given this Passidex so that its pointer callbacks can
                    // reach back here.
                    if (!profiles.TryGetValue(passenger, out profile)) {
                        GameObject thumbnail = Instantiate(_thumbnail_prefab, _grid_root);
                        profile = thumbnail.GetComponent<PassidexProfile>();
                        profile.SetPassidex(this);
                        profiles.Add(passenger, profile);
                    }
                    // Init runs on every fill, including for reused cards, so each card picks up
                    // encounters saved since the last opening.
                    profile.Init(passenger, save_encounter);
                }
            } else {
                Debug.LogError("Passidex: Unable to load common save.");
            }
        }

        /// <summary>
        /// Returns the first encounter whose passenger_id matches. A null result means the
        /// passenger has not been met, and the list itself may be null.
        /// </summary>
        PassidexSaveEncounter GetSavedEncounter(PassengerObjectScript passenger) {
            List<PassidexSaveEncounter> save_encounters = CommonDataManager.passidex_save.encounters;
            if (save_encounters != null) {
                for (int i = 0; i < save_encounters.Count; i++) {
                    PassidexSaveEncounter save_encounter = save_encounters[i];
                    if (save_encounter.passenger_id == passenger.id) {
                        return save_encounter;
                    }
                }
            }
            return null;
        }

        void ZoomIn()
        {
            // Hmmm, It's probably not exactly pixel-perfect as we should scale the full position (not delta)
            // Get current cursor in world position
            InputActionSet actions = InputManager.instance.Actions;
            Vector3 focalPos = (Vector2)actions.GetPosition();

            // Get offset from cursor and pivot
            Vector3 worldOffset = focalPos - _grid_root.position;

            Vector3 factor = _grid_root.localScale;
            float deltaZoom = 0.8f;
            // deltaZoom is recomputed from the scale that was actually applied. For example, a
            // scale of 4.6 would become 5.4; if Min(5) caps it at 5, the step becomes 0.4, and the
            // position correction below uses that smaller step.
            Vector3 newScale = (factor + Vector3.one*deltaZoom).Min(5);
            deltaZoom = newScale.x - factor.x;

            _grid_root.localScale = newScale;
            // This shifts the grid so the point under the cursor stays put. For example, an offset
            // of 100 at scale 1 with a 0.8 step moves the root back by 80, which is the distance
            // that point moved out when the scale grew to 1.8.
            _grid_root.position -= worldOffset * deltaZoom / factor.x;
        }

        void ZoomOut()
        {
            // Hmmm, It's probably not exactly pixel-perfect as we should scale the full position (not delta)
            // Get current cursor in world position
            InputActionSet actions = InputManager.instance.Actions;
            Vector3 focalPos = (Vector2)actions.GetPosition();

            // Get offset from cursor and pivot
            Vector3 worldOffset = focalPos - _grid_root.position;

            Vector3 factor = _grid_root.localScale;
            float deltaZoom = 0.8f;
            // This mirrors ZoomIn, with Max(1) keeping the scale from going below its starting
            // size.
            Vector3 newScale = (factor - Vector3.one*deltaZoom).Max(1);
            deltaZoom = factor.x - newScale.x;

            _grid_root.localScale = newScale;
            _grid_root.position += worldOffset * deltaZoom / factor.x;
        }

        void MoveBoard(Vector2 delta_move) {
            _grid_root.position += (Vector3)delta_move;
        }

        public void Appear() {
            CursorBehaviour.instance.ShowCursor();

            FillGrid();

            _actions = GameObject.FindObjectOfType<ActionDisplayPanel>();

            // Background
            _canvas_group.alpha = 0f;
            _background.SetActive(true);
            _canvas_group.DOFade(1f, 0.5f).SetEase(Ease.OutQuart);

            // Grid
            _grid_root.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            _grid_root.localScale = Vector3.one;
            _grid_root.gameObject.SetActive(true);

            // Cards are drawn from the list in random order, and each one starts 0.01 s after the
            // previous one. With 50 cards, the last one starts at 0.49 s.
            List<PassidexProfile> profiles = new List<PassidexProfile>(_grid_root.GetComponentsInChildren<PassidexProfile>());
            float delay = 0f;
            while (profiles.Count != 0) {
                int rand_index = UnityEngine.Random.Range(0, profiles.Count);

                // Animate
                profiles[rand_index].AppearGrid(delay);
                
                // Iterate
                profiles.RemoveAt(rand_index);
                delay += 0.01f;
            }

            // The title, the detail panel and the borrowed action panel appear 1 s after the cards
            // start animating.
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(1f);
            sequence.AppendCallback(() => {
                _title.SetActive(true);
            });
            sequence.AppendCallback(() => {
                _reveal_detail_ui.gameObject.SetActive(true);
                _reveal_detail_ui.Clear();

                if (_actions != null) {
                    _actions_parent = _actions.transform.parent;
                    // The action panel is moved under this screen with its world position kept,
                    // and its original parent is recorded first so that Hide can restore it.
                    _actions.transform.SetParent(transform, true);
                    _actions.ShowBack();
                }
            });

            _visible = true;
        }

        public void Hide() {
            if (_actions != null) {
                _actions.Hide();
                _actions.transform.SetParent(_actions_parent, true);
                _actions.PlayBackSfx();
            }

            // Deactivation waits for the 1 s fade plus 0.1 s. Disabling the grid root then
            // triggers each card's OnDisable, which destroys its reveal markers.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(
            _canvas_group.DOFade(0, 1f).SetEase(Ease.OutQuart));
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(DeactivateAll);
        }

        void DeactivateAll() {
            _title.SetActive(false);
            _background.SetActive(false);
            _grid_root.gameObject.SetActive(false);
            _reveal_detail_ui.gameObject.SetActive(false);
        }

        public void OnProfileFocused(PassidexProfile profile) {
            // The detail panel opens only for met passengers. Unmet cards neither enlarge nor show
            // details.
            if (!_visible) return;

            if (profile.has_been_met) {
                _reveal_detail_ui.FillAndDisplay(profile);
                profile.Focus();
            }
        }

        public void OnProfileUnfocused(PassidexProfile profile) {
            // Unfocusing always clears the panel, whether or not it was filled.
            _reveal_detail_ui.Clear();
            profile.Unfocus();
        }

        // STATIC ---------------------------------

        public static float GetCompletionPercent(short passenger_id) {
            // The result is the fraction of a passenger's reveals that have been unlocked. For
            // example, 3 saved reveals out of 4 listed gives 0.75. It returns 0 when the passenger
            // has no encounter, has no reveals or is missing from the holder, and -1 when the
            // encounter list is null.
            List<PassidexSaveEncounter> save_encounters = CommonDataManager.passidex_save.encounters;
            if (save_encounters != null) {
                foreach (PassidexSaveEncounter encounter in save_encounters) {
                    if (encounter.passenger_id == passenger_id) {
                        // Get completion level
                        PassengerObjectScript passenger = Configurator.instance.game_props.passengers.GetPassengerById(passenger_id);

                        if (passenger != null) {
                            if (passenger.reveal_ids == null || passenger.reveal_ids.Count == 0) {
                                Debug.LogWarning($"Passidex: Passenger id {passenger_id} has no reveal listed.");
                                return 0f;
                            }
                            return (float)encounter.reveals.Count / (float)passenger.reveal_ids.Count;
                        } else {
                            Debug.LogError($"Passidex: Passenger id {passenger_id} couldn't be found in passenger holder.");
                            // break leaves the loop, so a passenger that cannot be found falls
                            // through to the 0 result below.
                            break;
                        }
                    }
                }
                return 0f;
            } else {
                Debug.LogError("Passidex Completion: common save encounter list not valid.");
                return -1f;
            }
        }
    }

}
