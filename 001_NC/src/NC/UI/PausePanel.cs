/*
 * Opens and closes the pause overlay and routes its choices. Update toggles pause on the pause
 * input, or on cancel while the panel is open, but only if CanPause accepts the current flow
 * state. Pause stops time, saves the cursor's lock and visibility state, and fades the root in;
 * Resume restores that state, fades out and clears the static is_active 0.15 s later. The passidex
 * and options screens set _locked, which blocks toggling and both Pause and Resume until they
 * return.
 */
using ELLEDEX.Utils;
using NC.Game.Flow;
using NC.Inputs;
using NC.Room;
using NC.StorySelect;
using NC.UI.MainMenu;
using NC.Utils;
using UnityEngine;
using DG.Tweening;
using NC.Save;

namespace NC.UI {
    public class PausePanel : MonoBehaviour {
        [SerializeField] private GameObject _root;
        [SerializeField] private CanvasGroup _canvas_group;
        [SerializeField] private PauseChoices _choices;
        [SerializeField] private OptionsMenu _options_panel_prefab;
        [SerializeField] private MainMenuPassidexAnimator _passidex;
        /// <summary>
        /// Looked up by OnEnable or Pause; BackToMenu, Passidex, ClosePassidex, Options,
        /// BackFromOptions and Exit use it without a null check, so they need it in the scene.
        /// </summary>
        private ActionDisplayPanel _actions_display;
        private bool _locked;
        /// <summary>
        /// Static, so shared by every instance; it stays true for about 1.15 s after Resume starts.
        /// </summary>
        public static bool is_active;
        private bool _cursor_locked_before;
        private bool _cursor_visible_before;

        private void Start() {
            _choices.OnContinue += Resume;
            _choices.OnBackToMenu += BackToMenu;
            _choices.OnPassidex += Passidex;
            _choices.OnOptions += Options;
            _choices.OnExit += Exit;
            _passidex.gameObject.SetActive(false);
        }

        private void OnDestroy() {
            _choices.OnContinue -= Resume;
            _choices.OnBackToMenu -= BackToMenu;
            _choices.OnPassidex -= Passidex;
            _choices.OnOptions -= Options;
            _choices.OnExit -= Exit;
        }

        private void OnEnable() {
            _actions_display = FindObjectOfType<ActionDisplayPanel>();
        }

        private void Update() {
            if (!_locked) {
                // Cancel is counted only while paused, so it can close the pause menu but not open
                // it.
                if (InputManager.instance.Actions.pause.WasPressed || (InputManager.instance.Actions.cancel.WasPressed && is_active))
                {
                    if (CanPause()) {
                        if (!is_active)
                        {
                            Pause();
                        }
                        else
                        {
                            Resume();
                        }
                    }
                }
            }
        }

        public void Pause() {
            if (_locked) {
                return;
            }
            Debug.Log(">> PAUSE <<");
            is_active = true;
            TimeManager.instance.SetPause(true);
            if (_actions_display == null) {
                _actions_display = FindObjectOfType<ActionDisplayPanel>();
            }
            if (_actions_display != null) {
                _actions_display.ShowSelectBack();
            }
            // Saved so Resume undoes only what Pause changed: a cursor that was already locked is
            // not unlocked on Resume.
            _cursor_locked_before = CursorBehaviour.instance.is_locked;
            _cursor_visible_before = CursorBehaviour.instance.is_visible;
            if (!_cursor_locked_before) {
                CursorBehaviour.instance.LockCursor();
            }
            if (InputManager.instance.Actions.IsController()) {
                CursorBehaviour.instance.HideCursor();
            }
            // Resume removes this handler, so the cursor follows controller or mouse input only
            // while paused.
            InputManager.instance.OnInputHandlerChanged += InputhandlerChanged;
            _root.SetActive(true);
            _canvas_group.alpha = 0f;
            _canvas_group.DOKill();
            _canvas_group.DOFade(1f, 1f).SetEase(Ease.OutQuart);
        }

        public void Resume() {
            if (_locked) {
                return;
            }
            Debug.Log(">> RESUME <<");
            // _actions_display is found by OnEnable or Pause and may be absent from the scene.
            if (_actions_display != null) {
                _actions_display.Hide();
            }
            TimeManager.instance.SetPause(false);
            if (!_cursor_locked_before) {
                CursorBehaviour.instance.UnlockCursor();
            }
            if (_cursor_visible_before) {
                CursorBehaviour.instance.ShowCursor();
            }
            InputManager.instance.OnInputHandlerChanged -= InputhandlerChanged;
            _canvas_group.DOKill();
            // The 1 s fade, root deactivation and 0.15 s interval all run before is_active is
            // cleared.
            var seq = DOTween.Sequence();
            seq.Append(_canvas_group.DOFade(0f, 1f).SetEase(Ease.OutQuart).OnComplete(() => {
                _root.SetActive(false);
            }));
            seq.AppendInterval(0.15f);
            seq.AppendCallback(() => {
                is_active = false;
            });
        }

        private void InputhandlerChanged(InputActionSet actions) {
            if (InputManager.instance.Actions.IsController()) {
                CursorBehaviour.instance.HideCursor();
            } else {
                CursorBehaviour.instance.ShowCursor();
            }
        }

        /// <summary>
        /// The GameFlow state takes priority over the RoomFlow state; with neither present the
        /// state is none, which allows pausing only when a StorySelect object exists.
        /// </summary>
        private bool CanPause() {
            var state = EGameFlowState.none;
            if (GameFlow.instance != null && GameFlow.instance.current_state != null) {
                state = GameFlow.instance.current_state.GetStateType();
            } else if (RoomFlow.instance != null && RoomFlow.instance.current_state != null) {
                state = RoomFlow.instance.current_state.GetStateType();
            }
            switch (state) {
                case EGameFlowState.roaming:
                case EGameFlowState.dialog:
                case EGameFlowState.passenger_selection:
                case EGameFlowState.gas_station:
                case EGameFlowState.investigation_location:
                case EGameFlowState.roaming_radio:
                case EGameFlowState.roaming_newspaper:
                case EGameFlowState.roaming_cigarette:
                case EGameFlowState.roaming_climax:
                case EGameFlowState.game_over:
                case EGameFlowState.room_board:
                case EGameFlowState.room_desk:
                case EGameFlowState.room_intro:
                case EGameFlowState.room_gotobed:
                case EGameFlowState.room_copcall:
                case EGameFlowState.room_picksuspect:
                case EGameFlowState.room_ending:
                case EGameFlowState.game_outro:
                    return true;
                case EGameFlowState.none:
                    if (FindObjectOfType<NC.StorySelect.StorySelect>() != null) {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        public void BackToMenu() {
            _actions_display.BlinkAndHide(1);
            // Resume must run before _locked is set, since it returns early when locked; the lock
            // then blocks toggling while the scene loads.
            Resume();
            _locked = true;
            if (GameFlow.instance != null) {
                GameFlow.instance.Kill();
            }
            LoadingTransition.instance.LoadScene(NCScenes.GetSceneName(NCScenes.eScenes.mainmenu));
        }

        public void Passidex() {
            _choices.gameObject.SetActive(false);
            // The lock holds until ClosePassidex, which also removes the close handler added
            // below.
            _locked = true;
            _actions_display.BlinkAndHide(1);
            _passidex.Open();
            _passidex.OnCloseRequested += ClosePassidex;
        }

        public void ClosePassidex() {
            _choices.gameObject.SetActive(true);
            _locked = false;
            _passidex.Close();
            _passidex.OnCloseRequested -= ClosePassidex;
            _actions_display.ShowSelectBack();
        }

        public void Options() {
            _choices.gameObject.SetActive(false);
            _locked = true;
            _actions_display.Blink(1);
            var go = Instantiate(_options_panel_prefab.gameObject);
            // worldPositionStays false keeps the prefab's local layout under the choices' parent.
            go.transform.SetParent(_choices.transform.parent, false);
            var menu = go.GetComponent<OptionsMenu>();
            menu.OnBack += BackFromOptions;
            menu.Show(_actions_display);
        }

        public void BackFromOptions(OptionsMenu menu) {
            _locked = false;
            _actions_display.Blink(2);
            menu.Hide();
            menu.OnBack -= BackFromOptions;
            // The menu is destroyed here, so each Options call creates a fresh instance.
            Destroy(menu.gameObject);
            _choices.gameObject.SetActive(true);
        }

        public void Exit() {
            _actions_display.Blink(1);
            Application.Quit();
        }
    }
}
