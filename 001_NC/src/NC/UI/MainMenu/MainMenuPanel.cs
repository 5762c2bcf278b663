/*
 * Runs the main menu scene, from the title screen through the menu panels to the hand-off into a
 * game scene. Start builds two background video players from prefabs, starts the looping video and
 * the menu music, and shows the title screen once common data has loaded. The first key press on
 * the title screen plays a short tween and reveals the menu, filling the Continue preview from the
 * last used slot when one exists. The menu animator's events lead to handlers for continue, new or
 * loaded games, free roam, passidex, settings, credits and quit. Choosing a game calls LaunchTaxi,
 * which sets _loading; at the next loop point the loop video gives way to the loading video, and
 * as an ILoadingLocker the panel reports ready only after that video ends.
 */
using NC.I18N;
using UnityEngine;
using NC.Save;
using NC.UI.Menu;
using FMODUnity;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using NC.Utils;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using NC.Inputs;
using NC.Music;

namespace NC.UI.MainMenu
{
    /// <summary>
    /// In edit mode Awake and OnEnable also run, but Start returns at once when not playing, so the
    /// videos, event hookups and tweens are only set up at runtime.
    /// </summary>
    [ExecuteInEditMode]
    public class MainMenuPanel : MonoBehaviour, ILoadingLocker
    {
        [Header("Video")]

        [SerializeField, HideInInspector]
        private string _loop_video_path = "Assets/Art/Main Menu/videos/LoopMenu.mp4";

        [SerializeField, HideInInspector]
        private string _loading_video_path = "Assets/Art/Main Menu/videos/MenuCar.mp4";

        [SerializeField, HideInInspector]
        private string _raw_image_prefab_path = "Assets/Prefabs/UI/Cutscenes/RawImage.prefab";

        [SerializeField, HideInInspector]
        private string _video_player_prefab_path = "Assets/Prefabs/UI/Cutscenes/VideoPlayer.prefab";

        /// <summary>
        /// Assigned to the loop player created in BackgroundCutsceneSetup.
        /// </summary>
        [SerializeField]
        private VideoClip _loop_video_clip;

        /// <summary>
        /// Assigned to the loading player created in BackgroundCutsceneSetup.
        /// </summary>
        [SerializeField]
        private VideoClip _loading_video_clip;

        /// <summary>
        /// Created at runtime and loops until the first loop point after _loading is set.
        /// </summary>
        private VideoPlayer _loop_video;

        /// <summary>
        /// Prepared ahead of time and not looping; reaching its end sets _ready_for_loading.
        /// </summary>
        private VideoPlayer _loading_video;

        /// <summary>
        /// Instance of _raw_image_prefab, moved to first sibling so it draws behind the other
        /// children of this panel.
        /// </summary>
        private RawImage _raw_image;

        [SerializeField]
        private RawImage _raw_image_prefab;


        [SerializeField]
        private VideoPlayer _video_player_prefab;

        [Header("Panels")]

        [SerializeField]
        private GameObject _root_menu;

        [SerializeField]
        private Image _logo;

        [SerializeField]
        private GameObject _title_screen;

        [SerializeField]
        private GameObject _main_menu;

        [SerializeField]
        private SlotSelectionPanel _slot_selection;

        [SerializeField]
        private ActionDisplayPanel _actions_display;

        [Header("Title screen")]

        [SerializeField]
        private Image _press_start_background;

        [SerializeField]
        private Image _press_start_button;

        [SerializeField]
        private TextMeshProUGUI _press_start_text;

        [Header("Main menu")]

        [SerializeField]
        private GameObject _buttons_panel;

        [SerializeField]
        private SlotSelection _continue_preview;

        [SerializeField]
        private Text _version_text;

        [SerializeField]
        private MainMenuButtonAnimator _menu_animator;

        [SerializeField]
        private MainMenuPassidexAnimator _passidex_animator;

        [SerializeField]
        private MainMenuCreditsAnimator _credits_animator;

        [SerializeField]
        private OptionsMenu _options_panel_prefab;

        /// <summary>
        /// Holds the last button passed to SelectButton.
        /// </summary>
        private Button _selected_button;

        /// <summary>
        /// Latches on the first accepted key press on the title screen so the transition sequence
        /// starts only once; it is set only in Update and never cleared here.
        /// </summary>
        private bool _initial_loading;

        /// <summary>
        /// Set by LaunchTaxi or OnLoadingAsked; checked at each loop point to decide whether to
        /// switch to the loading video.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Set when the loading video reaches its end; one of the three conditions in
        /// IsReadyForLoading.
        /// </summary>
        private bool _ready_for_loading;

        private SoundProperties _sound_props;

        public GameObject menu { get { return _root_menu; } }

        private void Awake()
        {
            EnsureCorrectCutscenePlatformPrefabs();

            // Stops any music still playing when this object wakes, before Start adds the menu
            // loop and ambiance.
            if (MusicManager.instance != null) MusicManager.instance.StopAll();

            // The handlers all take the chosen ChoiceButton and return true.
            if (_menu_animator != null)
            {
                _menu_animator.OnContinueSelected += Continue;
                _menu_animator.OnQuitSelected += Exit;
                _menu_animator.OnNewGameSelected += NewGame;
                _menu_animator.OnLoadSelected += LoadGame;
                _menu_animator.OnFreeRoamSelected += FreeRoam;
                _menu_animator.OnCreditsSelected += ShowCredits;
                _menu_animator.OnSettingsSelected += ShowSettings;
                _menu_animator.OnPassidexSelected += ShowPassidex;
            }
        }

        private void Start()
        {
            if (!Application.isPlaying) return;

            // The videos are built before the data load so the background loop is already playing
            // while the title screen waits.
            BackgroundCutsceneSetup();
            _loading = false;
            _ready_for_loading = false;
            // Registering as a locker lets LoadingTransition ask IsReadyForLoading; OnLoadingAsked
            // registers again when a load is requested.
            if (LoadingTransition.instance != null)
            {
                LoadingTransition.instance.OnLoadingAsked += OnLoadingAsked;
                LoadingTransition.instance.OnLoadingStarted += OnLoadingStarted;
                LoadingTransition.instance.RegisterLocker(this);
            }

            // The press-start background is made transparent almost at once so the Update sequence
            // can fade it in; the logo, through From(), fades up from alpha 0 over 2 s after a
            // 0.15 s delay.
            _press_start_background.DOFade(0f, 0.01f);
            _logo.DOFade(0f, 2f).From().SetDelay(0.15f).SetEase(Ease.OutCubic);

            // Every panel starts hidden; the title screen appears only in the
            // CommonDataManager.Load callback, whatever its success value.
            _title_screen.SetActive(false);
            _main_menu.SetActive(false);
            _slot_selection.gameObject.SetActive(false);

            _slot_selection.OnSlotSelectionCanceled += OnSlotSelectionCanceled;

            _passidex_animator.gameObject.SetActive(false);
            _credits_animator.gameObject.SetActive(false);

            CommonDataManager.Load((success) =>
            {
                _title_screen.SetActive(true);
            }, false);
            _version_text.text = BuildVersion.version;

            // Subscribing and then calling the handler with the current action set makes the
            // cursor match the active device from the first frame.
            InputManager.instance.OnInputHandlerChanged += OnInputHandlerChanged;
            OnInputHandlerChanged(InputManager.instance.Actions);
            // Cached here because StartSounds and Update read it, so it must be set before
            // StartSounds runs.
            _sound_props = Configurator.instance.game_props.sound_props;

            StartSounds();
        }

        private void OnInputHandlerChanged(InputActionSet action_set)
        {
            // A null action set leaves the cursor as it was.
            if (action_set == null) return;

            if (action_set.IsMouseKeyboard())
            {
                CursorBehaviour.instance.ShowCursor();
            }
            else
            {
                CursorBehaviour.instance.HideCursor();
            }
        }

        /// <summary>
        /// With a last used slot, the slot is loaded to fill the Continue preview and the menu is
        /// shown only in the load callback; otherwise the menu is shown at once.
        /// </summary>
        public void ReadyMenu()
        {
            if (SaveManager.instance.HasLastUsedSlot())
            {
                SaveManager.instance.LoadLastUsedSlot((slot) =>
                {
                    _continue_preview.SetData(slot.slot_index, slot);
                    ShowMenu();
                });
            }
            else
            {
                ShowMenu();
            }
        }

        private void Update()
        {
            VideoPlayerUpdate();

            // Fires only while the title screen is shown, the main menu is hidden and no
            // transition has started, on any held key or button, but not while cancel is pressed.
            if (!_initial_loading && !_main_menu.activeInHierarchy && _title_screen.activeInHierarchy
                && Input.anyKey && !(InputManager.instance.Actions.cancel.IsPressed))
            {
                _initial_loading = true;
                MusicManager.instance.PlayEventRef(_sound_props.mainmenu_select_sfx);
                // The steps run in sequence: the background fades in (0.25 s), the button shrinks
                // from 1.5x to 1x (0.25 s), then the button, text and background fade out together
                // (0.25 s), about 0.75 s in all.
                Sequence seq = DOTween.Sequence();
                _press_start_button.rectTransform.localScale = Vector3.one * 1.5f;
                seq.Append(_press_start_background.DOFade(1f, 0.25f).SetEase(Ease.InOutCubic));
                seq.Append(_press_start_button.rectTransform.DOScale(1f, 0.25f));
                seq.Append(_press_start_button.DOFade(0, 0.25f));
                seq.Join(_press_start_text.DOFade(0, 0.25f));
                seq.Join(_press_start_background.DOFade(0, 0.25f));
                // The title screen is deactivated and the menu readied only after the whole
                // sequence ends, so the menu cannot appear mid-animation.
                seq.OnComplete(() =>
                {
                    _title_screen.SetActive(false);
                    ReadyMenu();
                });
            }
        }

        /// <summary>
        /// A null button is stored but nothing is selected.
        /// </summary>
        public void SelectButton(Button button)
        {
            _selected_button = button;
            if (_selected_button != null) _selected_button.Select();
        }

        private void EnsureCorrectCutscenePlatformPrefabs()
        {
            if (!Application.isPlaying)
            {
            }
        }

        private void OnEnable()
        {
            EnsureCorrectCutscenePlatformPrefabs();
        }

        /// <summary>
        /// Sounds are registered under string keys; StopSounds and LaunchTaxi stop them by the same
        /// keys. Nothing plays if the music manager is missing or the configurator is not ready.
        /// </summary>
        private void StartSounds()
        {
            if (MusicManager.instance!= null && Configurator.is_ready)
            {
                MusicManager.instance.AddSound("mainmenu_loop_music", _sound_props.mainmenu_loop_music);
                MusicManager.instance.PlaySound("mainmenu_loop_music");
                MusicManager.instance.AddSound("mainmenu_ambiance", _sound_props.mainmenu_loop_ambiant);
                MusicManager.instance.PlaySound("mainmenu_ambiance");
            }
        }

        /// <summary>
        /// One-shot events started together with the loading video in OnLoopPointReached.
        /// </summary>
        private void StartSoundsLoading()
        {
            MusicManager.instance.PlayEventRef(_sound_props.mainmenu_car_ambiant);
            MusicManager.instance.PlayEventRef(_sound_props.mainmenu_car_sfx);
        }

        /// <summary>
        /// Only the ambiance is stopped here; the loop music was already faded out in LaunchTaxi.
        /// </summary>
        private void StopSounds()
        {
            if (MusicManager.instance != null && Configurator.is_ready)
            {
                MusicManager.instance.StopSound("mainmenu_ambiance", STOP_MODE.ALLOWFADEOUT);
            }
        }

        /// <summary>
        /// Shared by every return path to the menu: title dismissal, slot cancel, and closing
        /// passidex, settings and credits.
        /// </summary>
        private void ShowMenu()
        {
            _main_menu.SetActive(true);
            _actions_display.ShowSelect();
        }

        private void VideoPlayerUpdate()
        {
        }

        private void EditorEnsureCorrectPlatformAssets()
        {
            if (!Application.isPlaying)
            {
            }
        }

        /// <summary>
        /// Both players come from the same prefab and are parented to this panel. The loop plays at
        /// once, while the loading video is only prepared so it can start without delay at the loop
        /// point.
        /// </summary>
        private void BackgroundCutsceneSetup()
        {
            _raw_image = Instantiate(_raw_image_prefab, transform, false);
            _raw_image.name = "RawImage";
            _raw_image.transform.SetAsFirstSibling();
            _raw_image.transform.localPosition = new Vector3(0, 0, 0);

            _loop_video = Instantiate(_video_player_prefab, transform, false);
            _loop_video.name = "LoopVideo";
            _loop_video.playOnAwake = true;
            _loop_video.clip = _loop_video_clip;

            _loading_video = Instantiate(_video_player_prefab, transform, false);
            _loading_video.name = "LoadingVideo";
            _loading_video.clip = _loading_video_clip;

            _loop_video.isLooping = true;
            _loop_video.gameObject.SetActive(true);

            // loopPointReached fires at each end of the looping clip, so the switch to the loading
            // video always waits for the current pass to finish.
            _loop_video.loopPointReached += OnLoopPointReached;
            _loop_video.Play();

            _loading_video.isLooping = false;
            _loading_video.Prepare();
            _loading_video.loopPointReached += OnLoadingLoopPointReached;
        }

        /// <summary>
        /// Example: Continue is chosen halfway through the loop, so LaunchTaxi sets _loading; the
        /// clip plays to its end, then this stops and hides the loop and starts the loading video
        /// and the car sounds. While _loading is false the loop simply continues.
        /// </summary>
        private void OnLoopPointReached(VideoPlayer source)
        {
            if (_loading)
            {
                _loop_video.Stop();
                _loop_video.gameObject.SetActive(false);
                _loading_video.Play();
                StartSoundsLoading();
            }
        }

        /// <summary>
        /// The loading video does not loop, so this fires once, when it ends.
        /// </summary>
        private void OnLoadingLoopPointReached(VideoPlayer source)
        {
            _ready_for_loading = true;
        }

        /// <summary>
        /// Removes itself so the sounds are stopped only once.
        /// </summary>
        private void OnLoadingStarted()
        {
            LoadingTransition.instance.OnLoadingStarted -= OnLoadingStarted;
            StopSounds();
        }

        /// <summary>
        /// A load requested through LoadingTransition also sets _loading, so the video switch
        /// happens even when LaunchTaxi was not called.
        /// </summary>
        private void OnLoadingAsked()
        {
            LoadingTransition.instance.RegisterLocker(this);
            LoadingTransition.instance.OnLoadingAsked -= OnLoadingAsked;
            _loading = true;
        }

        /// <summary>
        /// True only once loading has been requested, the loading video has played to its end, and
        /// its object is active and enabled; before that it returns false.
        /// </summary>
        public bool IsReadyForLoading()
        {
            return _loading && _ready_for_loading && _loading_video.isActiveAndEnabled;
        }

        private void OnDestroy()
        {
            _slot_selection.OnSlotSelectionCanceled -= OnSlotSelectionCanceled;

            if (LoadingTransition.instance != null)
            {
                LoadingTransition.instance.OnLoadingAsked -= OnLoadingAsked;
            }

            if (InputManager.instance != null)
            {
                InputManager.instance.OnInputHandlerChanged -= OnInputHandlerChanged;
            }
        }

        /// <summary>
        /// LaunchTaxi runs first so the menu hides and input is disabled while the last used slot
        /// loads; the game scene is chosen in the load callback.
        /// </summary>
        public bool Continue(ChoiceButton button)
        {
            LaunchTaxi();

            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
            SaveManager.instance.LoadLastUsedSlot((slot) =>
            {
                LaunchGame();
            });
            return true;
        }

        /// <summary>
        /// The slot panel is shown with true and LoadGame uses false; the OnSlotSelected
        /// subscription is removed in OnSlotSelected or OnSlotSelectionCanceled.
        /// </summary>
        public bool NewGame(ChoiceButton button)
        {
            _buttons_panel.SetActive(false);
            _slot_selection.OnSlotSelected += OnSlotSelected;
            _slot_selection.Show(true, _actions_display);
            return true;
        }

        public bool LoadGame(ChoiceButton button)
        {
            _buttons_panel.SetActive(false);
            _slot_selection.OnSlotSelected += OnSlotSelected;
            _slot_selection.Show(false, _actions_display);
            return true;
        }

        /// <summary>
        /// Skips the slot panel and goes straight through the existing-slot path with the fixed
        /// slot index 142. Removing the handler not yet added in OnSlotSelected has no effect in
        /// C#.
        /// </summary>
        public bool FreeRoam(ChoiceButton button)
        {
            OnSlotSelected(142, false);
            return true;
        }
        
        /// <summary>
        /// While the passidex is open, input-device changes no longer update the cursor;
        /// HidePassidex resubscribes and refreshes at once.
        /// </summary>
        public bool ShowPassidex(ChoiceButton button)
        {
            _menu_animator.Close();
            _passidex_animator.Open();
            _passidex_animator.OnCloseRequested += HidePassidex;
            if (InputManager.instance != null)
            {
                InputManager.instance.OnInputHandlerChanged -= OnInputHandlerChanged;
            }
            return true;
        }

        private void HidePassidex()
        {
            _actions_display.PlayBackSfx();
            _menu_animator.Open();
            _passidex_animator.Close();
            _passidex_animator.OnCloseRequested -= HidePassidex;
            if (InputManager.instance != null)
            {
                InputManager.instance.OnInputHandlerChanged += OnInputHandlerChanged;
                OnInputHandlerChanged(InputManager.instance.Actions);
            }
            ShowMenu();
        }
        
        /// <summary>
        /// A new OptionsMenu is instantiated on each visit and parented under the root menu without
        /// keeping its world position; HideSettings destroys it.
        /// </summary>
        public bool ShowSettings(ChoiceButton button)
        {
            _menu_animator.Close();
            var go = Instantiate(_options_panel_prefab.gameObject);
            go.transform.SetParent(_root_menu.transform, false);
            var opts = go.GetComponent<OptionsMenu>();
            opts.OnBack += HideSettings;
            opts.Show(_actions_display);
            return true;
        }

        /// <summary>
        /// Common data is saved before the menu comes back, and the menu reopens only in the save
        /// callback, whatever its success value.
        /// </summary>
        private void HideSettings(OptionsMenu options)
        {
            options.OnBack -= HideSettings;
            Destroy(options.gameObject);
            _actions_display.PlayBackSfx();
            _actions_display.Hide();
            CommonDataManager.Save((success) =>
            {
                ShowMenu();
                _menu_animator.Open();
            });
        }

        /// <summary>
        /// HideCredits removes the OnCloseRequested subscription, so each visit adds one.
        /// </summary>
        public bool ShowCredits(ChoiceButton button)
        {
            _menu_animator.Close();
            _credits_animator.Open();
            _credits_animator.OnCloseRequested += HideCredits;
            return true;
        }

        private void HideCredits()
        {
            _actions_display.PlayBackSfx();
            ShowMenu();
            _menu_animator.Open();
            _credits_animator.Close();
            _credits_animator.OnCloseRequested -= HideCredits;
        }

        /// <summary>
        /// Unsubscribes first so a later slot selection does not run this again. A new slot leads
        /// to story selection; an existing slot runs its sanity checks and then LaunchGame. A null
        /// slot only logs an error.
        /// </summary>
        private void OnSlotSelected(int index, bool is_new)
        {
            _slot_selection.OnSlotSelected -= OnSlotSelected;
            LaunchTaxi();
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
            SaveManager.instance.Load(index, (slot) =>
            {
                if (slot != null)
                {
                    if (is_new)
                    {
                        NewGame();
                    }
                    else
                    {
                        slot.SanityChecks();
                        LaunchGame();
                    }
                }
                else
                {
                    Debug.LogError("Saved wasn't load. Game cannot start.");
                }
            });
        }

        /// <summary>
        /// Restores the state before NewGame or LoadGame: the button layout is recomputed, the
        /// buttons panel is re-shown and the slot handler removed.
        /// </summary>
        private void OnSlotSelectionCanceled()
        {
            _actions_display.PlayBackSfx();
            _menu_animator.ComputeButtonPositions(false);
            ShowMenu();
            _slot_selection.OnSlotSelected -= OnSlotSelected;
            _buttons_panel.SetActive(true);
        }

        public bool Exit(ChoiceButton button)
        {
            Application.Quit();
            return true;
        }

        /// <summary>
        /// Setting _loading here is what makes the next loop point switch videos. Disabling input
        /// also blocks any further menu choice during the hand-off.
        /// </summary>
        internal void LaunchTaxi()
        {
            _loading = true;
            _main_menu.SetActive(false);
            MusicManager.instance.StopSound("mainmenu_loop_music", STOP_MODE.ALLOWFADEOUT);
            _actions_display.Hide();
            InputManager.instance.DisableInput();
            CursorBehaviour.instance.HideCursor();
        }

        /// <summary>
        /// Used only for freshly selected slots in OnSlotSelected.
        /// </summary>
        private void NewGame()
        {
            LoadingTransition.instance.LoadScene(NCScenes.GetSceneName(NCScenes.eScenes.story_select));
        }

        /// <summary>
        /// Goes to the room scene only when a save is loaded and its current night's scene is Room;
        /// with no save or no current night it goes to the car scene.
        /// </summary>
        internal void LaunchGame()
        {
            if (SaveManager.IsLoaded && SaveManager.instance.current_save.current_night != null && SaveManager.instance.current_save.current_night.scene == ENightScene.Room)
            {
                LoadingTransition.instance.LoadScene(NCScenes.GetSceneName(NCScenes.eScenes.room));
            }
            else
            {
                LoadingTransition.instance.LoadScene(NCScenes.GetSceneName(NCScenes.eScenes.car));
            }
        }
    }
}
