/*
 * Drives a test scene for passenger characters: pick a passenger, one of its encounter dialogs in
 * a given language and a camera focus, then trigger single animations. Start fills the passenger
 * and camera dropdowns. Choosing a passenger rebuilds the encounter list, whose option text
 * encodes the encounter index and the language that PlayEncounter parses back. After each play,
 * UpdateAnimationList rebuilds one button per clip of the loaded passenger instance, and each
 * button routes its clicks to OnAnimationTriggered. Camera focus is switched by changing the
 * Priority of three cameras taken from CameraHolder.
 */
using NC.Car;
using NC.Dialogs;
using NC.I18N;
using NC.Passengers;
using NC.Cameras;
using NC.Inputs;
using NC.Music;
using NC.UI;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Prompter.Runtime;
using System.Collections.Generic;
using NC.Dialogs.Display;
using NC.Test.CharacterAnimTester;

namespace NC.Test
{
    public class CharacterTester : MonoBehaviour
    {
        [SerializeField] private Dropdown _passenger_drop_down = null;
        [SerializeField] private Dropdown _encounter_drop_down = null;
        [SerializeField] private Dropdown _camera_focus_drop_down = null;
        [SerializeField] private DialogDisplay _dialog_display = null;
        [SerializeField] private Transform _animbuttons_parent = null;
        [SerializeField] private GameObject _character_anim_button_prefab = null;

        [Header("Main Music")]
        [SerializeField, FMODUnity.EventRef]
        private string _loop_ambiant_ref = null;

        /// <summary>
        /// The full list from PersistentContent, which also holds passengers kept out of the
        /// dropdown because they have no skeleton.
        /// </summary>
        private List<PassengerObject> _passengers = null;
        private PassengerObject _selected_passenger = null;
        /// <summary>
        /// One clip array per animator of the passenger instance; the outer index matches
        /// GetAnimator(i).
        /// </summary>
        private AnimationClip[][] _animations = null;
        private bool _first_meeting = false;
        private CameraHolder _cam_holder = null;

        /// <summary>
        /// Stops the main menu music and ambience before this scene's own setup. The passenger
        /// dropdown is filled, and a first selection applied directly, before its onValueChanged
        /// listener is added. StartCarStateMachine runs last.
        /// </summary>
        private void Start()
        {
            // Stop main menu music
            MusicManager.instance.StopSound("mainmenu_loop_music");
            MusicManager.instance.StopSound("mainmenu_loop_ambiant");
            MusicManager.instance.StopEventRef(_loop_ambiant_ref);

            // Subscribe to InputManager change
            InputManager.instance.OnInputHandlerChanged += OnInputHandlerChanged;

            UpdatePassengerDD();

            DefineDropdownOptionsCameraFocus();
            // Camera holder for dev
            _cam_holder = CameraHolder.instance;
            // A missing holder is only logged, yet the camera focus methods read _cam_holder and
            // expect it to be set.
            if (_cam_holder == null)
            {
                Debug.LogError("Camera Holder instance couldn't be found.");
            }
            _passenger_drop_down.onValueChanged.AddListener((int a) => { OnPassengerSelectionUpdate(); });
            
            CarManager.instance.StartCarStateMachine();
        }

        /// <summary>
        /// Shows the cursor for mouse and keyboard input and hides it for any other action set.
        /// </summary>
        private void OnInputHandlerChanged(InputActionSet new_action_set)
        {
            if (new_action_set.IsMouseKeyboard())
            {
                CursorBehaviour.instance.ShowCursor();
            }
            else
            {
                CursorBehaviour.instance.HideCursor();
            }
        }

        /// <summary>
        /// Option 0 is the [NO ENCOUNTER] entry, so the id is shifted by one. With three options,
        /// id 1 selects option 2, and an id of 2 or more is ignored.
        /// </summary>
        private void SelectEncounterByID(int id)
        {
            if (id < _encounter_drop_down.options.Count - 1)
            {
                _encounter_drop_down.value = id + 1;
                _encounter_drop_down.RefreshShownValue();
            }
        }

        /// <summary>
        /// Finds the passenger by id, then selects the dropdown option whose text equals its
        /// display name. Nothing changes when either lookup fails.
        /// </summary>
        private void SelectPassengerByID(int id)
        {
            foreach (var passenger in _passengers)
            {
                if (passenger.id == id)
                {
                    foreach (var option in _passenger_drop_down.options)
                    {
                        if (option.text == passenger.display_name)
                        {
                            _passenger_drop_down.value = _passenger_drop_down.options.IndexOf(option);
                            _passenger_drop_down.RefreshShownValue();
                            return;
                        }
                    }
                }
            }
        }

        public void UpdatePassengerDD()
        {
            _passengers = PersistentContent.instance.GetAllPassengers();
            List<string> drop_down_options = new List<string>();
            // Only passengers with at least one non-empty skeleton name are offered; a null
            // skeleton array or names that are all empty leave the passenger out.
            foreach (PassengerObject passenger in _passengers)
            {
                if (passenger.skeletons != null)
                {
                    bool has_skeleton = false;
                    foreach (string skel in passenger.skeletons)
                    {
                        has_skeleton |= !string.IsNullOrEmpty(skel);
                    }

                    if (has_skeleton)
                    {
                        drop_down_options.Add(passenger.display_name);
                    }
                }
            }

            _passenger_drop_down.ClearOptions();
            _passenger_drop_down.AddOptions(drop_down_options);
            // Applies the selection directly after refilling, so the selected passenger and the
            // encounter list match the new options.
            OnPassengerSelectionUpdate();
        }

        public void OnPassengerSelectionUpdate()
        {
            _selected_passenger = null;
            // The selection is resolved by matching option text to display_name, because dropdown
            // positions no longer line up with _passengers once some passengers are filtered out.
            // With no options, nothing is selected and the encounter list stays as it was.
            if (_passenger_drop_down.value < _passengers.Count && _passenger_drop_down.options.Count != 0)
            {
                foreach (PassengerObject passenger in _passengers)
                {
                    if (passenger != null && passenger.display_name == _passenger_drop_down.options[_passenger_drop_down.value].text)
                    {
                        _selected_passenger = passenger;
                        break;
                    }
                }
                UpdateEncounterDD();
            }
        }

        private void DefineDropdownOptionsCameraFocus()
        {
            List<string> drop_down_options = new List<string> {
                "Default focus",
                "Focus Driver",
                "Focus Passenger",
            };
            _camera_focus_drop_down.AddOptions(drop_down_options);
            // Wired here so that later changes to the focus dropdown apply one of the three camera
            // setups.
            _camera_focus_drop_down.onValueChanged.AddListener((int a) => { OnCameraFocusSelectionUpdate(); });
        }

        public void UpdateFirstEncounter(Toggle toggle)
        {
            _first_meeting = toggle.isOn;
        }

        public void OnCameraFocusSelectionUpdate()
        {
            // Indices follow the option order built just above; any other value falls back to the
            // default camera.
            switch (_camera_focus_drop_down.value)
            {
                case 0:
                    DefaultCam();
                    break;
                case 1:
                    DriverCam();
                    break;
                case 2:
                    PassengerCam();
                    break;
                default:
                    DefaultCam();
                    break;
            }
        }

        /// <summary>
        /// Detaches the current car passenger only when the passenger list is non-empty.
        /// </summary>
        public void OnLoadPassenger()
        {
            if (_passengers != null && _passengers.Count != 0)
            {
                CarPassenger.instance.DetachPassenger();
            }
        }

        //Encounter selection management

        private void UpdateEncounterDD()
        {
            if (_selected_passenger != null)
            {
                // The first option is always "[NO ENCOUNTER]", so encounter entries start at index
                // 1; PlayEncounter and SelectEncounterByID both rely on that offset.
                List<string> tmp_drop_down_options = new List<string>();
                //Add option [No encounter]
                tmp_drop_down_options.Add("[NO ENCOUNTER]");

                for (int i = 0; i<_selected_passenger.encounters.Count;i++)
                {
                    // Null encounters and encounters without a dialog container add no options,
                    // but the later ones keep their own index i in their text.
                    if (_selected_passenger.encounters[i] != null && _selected_passenger.encounters[i].dialog_container != null)
                    {
                        for (int j = 0; j < _selected_passenger.encounters[i].dialog_container.GetLangs().Count; j++)
                        {
                            eLanguage currentLang = _selected_passenger.encounters[i].dialog_container.dialogs[j].lang;

                            // For example, encounter 3 gives "Encounter_03_" followed by the
                            // language name. PlayEncounter's pattern accepts only a two-digit
                            // index and a language name of exactly three characters.
                            string optionText = "Encounter_" + i.ToString("00") + "_" + currentLang.ToString();
                            tmp_drop_down_options.Add(optionText);
                        }
                    }
                }

                _encounter_drop_down.ClearOptions();
                _encounter_drop_down.AddOptions(tmp_drop_down_options);
                _encounter_drop_down.value = 0;
            }
        }

        /// <summary>
        /// Stops any running dialog and cuts the passenger music at once before starting, then
        /// rebuilds the animation buttons for the passenger instance. A passenger must be selected,
        /// since its encounters are read first.
        /// </summary>
        public void PlayEncounter()
        { 
            _dialog_display.ForceStop();
            MusicManager.instance.StopSound("passenger_music", FMOD.Studio.STOP_MODE.IMMEDIATE);
            // Any option other than 0 plays that encounter, with OnDialogOver as the end callback.
            // Option 0 plays the passenger with no encounter, in the configured default language
            // and with no callback.
            if (_selected_passenger.encounters != null && _encounter_drop_down.value != 0 && _encounter_drop_down.value - 1< _encounter_drop_down.options.Count)
            {
                string optionSelected = _encounter_drop_down.options[_encounter_drop_down.value].text;
                Regex rx_encounter = new Regex("^Encounter_([0-9]{2})_(.{3})$");
                Match regex_match = rx_encounter.Match(optionSelected);
                // Option text that does not match the pattern plays nothing, but the animation
                // list is still rebuilt.
                if(regex_match.Success)
                {
                    // The captured index points back into encounters, because the option text was
                    // built from that position. The three-character group is parsed by name into
                    // eLanguage.
                    int encounter_index = int.Parse(regex_match.Groups[1].ToString());
                    string langString = regex_match.Groups[2].ToString();
                    eLanguage dialog_lang = (eLanguage)eLanguage.Parse(typeof(eLanguage), langString);
                    CarPassenger.instance.Play(new DialogEncounter(_selected_passenger, _selected_passenger.encounters[encounter_index], _first_meeting), dialog_lang, OnDialogOver);
                }
                UpdateAnimationList();
            }
            else
            {
                CarPassenger.instance.Play(new DialogEncounter(_selected_passenger, null, _first_meeting), Configurator.instance.game_props.default_language);
                UpdateAnimationList();
            }
        }

        /// <summary>
        /// Lets the passenger music fade out once the encounter dialog ends.
        /// </summary>
        private void OnDialogOver()
        {
            MusicManager.instance.StopSound("passenger_music", FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Each top-level child is either a button or a header that wraps buttons, so handlers are
        /// removed from every anim button under it before it is destroyed. Destroy is deferred
        /// until the end of the frame, so childCount stays the same and GetChild(i) still reaches
        /// every child during the loop.
        /// </summary>
        private void ClearAnimButtons()
        {
            GameObject animbutton_list_content = null;
            for (int i = 0; i < _animbuttons_parent.childCount; i++)
            {
                animbutton_list_content = _animbuttons_parent.GetChild(i).gameObject;
                CharacterAnimButton[] animbuttons = animbutton_list_content.GetComponentsInChildren<CharacterAnimButton>();
                foreach(CharacterAnimButton animbutton in animbuttons)
                {
                    animbutton.OnAnimationTriggered -= OnAnimationTriggered;
                }
                // If input root is an anim button, remove callback
                var input_root_animbutton = animbutton_list_content.GetComponent<CharacterAnimButton>();
                if (input_root_animbutton != null)
                {
                    input_root_animbutton.OnAnimationTriggered -= OnAnimationTriggered;
                }
                // Destroy generated button
                Destroy(animbutton_list_content);
            }
        }

        /// <summary>
        /// Clears the old buttons, then builds one per clip for each animator of the current
        /// passenger instance. Nothing is built when the passenger has no skeletons or no instance
        /// is loaded.
        /// </summary>
        private void UpdateAnimationList()
        {
            ClearAnimButtons();

            if (_selected_passenger.skeletons == null)
                return;

            PassengerInstance instance = CarPassenger.instance.passenger_instance;
            if (instance == null)
            {
                return;
            }

            // Regular buttons are tinted from this table by animator index.
            Color[] debug_colors = new Color[] { Color.white, Color.yellow, Color.cyan, Color.green, Color.magenta };
            _animations = instance.GetAnimationClips();
            for (int i = 0; i < _animations.Length; i++)
            {
                Regex rx_reverse_animation = new Regex(".+_rev$");
                foreach (var anim in _animations[i])
                {
                    GameObject anim_button_gb = Instantiate(_character_anim_button_prefab, _animbuttons_parent);
                    CharacterAnimButton anim_button = anim_button_gb.GetComponent<CharacterAnimButton>();
                    // A clip whose name ends in "_rev", with at least one character before it,
                    // becomes a small red "R" button attached to the element created just before
                    // it, instead of a row of its own.
                    if (rx_reverse_animation.IsMatch(anim.name))
                    {
                        // The new button is the last child, so childCount - 2 is the element built
                        // for the previous clip, and a "_rev" clip needs some child created before
                        // it. Example: after clip A, instantiating for A_rev makes A's button the
                        // element at childCount - 2.
                        Transform verticalGroup = _animbuttons_parent.GetChild(_animbuttons_parent.childCount - 2);
                        GameObject header = new GameObject();
                        header.transform.SetParent(_animbuttons_parent);
                        RectTransform header_rt = header.AddComponent<RectTransform>();
                        // The previous element moves into a new empty header, which ends up last
                        // in the list, and is stretched to fill that header.
                        verticalGroup.SetParent(header.transform);
                        verticalGroup.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
                        verticalGroup.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
                        verticalGroup.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                        verticalGroup.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        // The reverse button sits against the right edge of the previous button
                        // and extends 30 units past it.
                        anim_button_gb.transform.SetParent(verticalGroup.transform);
                        anim_button_gb.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
                        anim_button_gb.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
                        anim_button_gb.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        anim_button_gb.GetComponent<RectTransform>().offsetMax = new Vector2(30f, 0f);
                        header_rt.offsetMin = Vector2.zero;
                        header_rt.offsetMax = Vector2.zero;

                        anim_button.SetAnimationContent(anim.name, "R", instance.GetAnimator(i));
                        anim_button.GetComponent<Image>().color = Color.red;
                    }
                    else
                    {
                        anim_button.SetAnimationContent(anim.name, anim.name, instance.GetAnimator(i));
                        anim_button.GetComponent<Image>().color = debug_colors[i];
                    }
                    anim_button.OnAnimationTriggered += OnAnimationTriggered;
                }
            }
        }

        /// <summary>
        /// Plays by name on whatever passenger instance is loaded at click time, and does nothing
        /// when none is.
        /// </summary>
        private void OnAnimationTriggered(string animation_name)
        {
            PassengerInstance instance = CarPassenger.instance.passenger_instance;
            if (instance == null)
            {
                return;
            }
            instance.PlayAnimation(animation_name);
        }

        // to Test Camera Settings
        private void DefaultCam()
        {
            // Each focus raises one camera's Priority to 11 and keeps the other two at 10; the
            // three methods differ only in which camera is raised.
            _cam_holder.camera_default.Priority = 11;
            _cam_holder.camera_driver.Priority = 10;
            _cam_holder.camera_passenger.Priority = 10;
        }

        private void DriverCam()
        {
            _cam_holder.camera_default.Priority = 10;
            _cam_holder.camera_driver.Priority = 11;
            _cam_holder.camera_passenger.Priority = 10;
        }

        private void PassengerCam()
        {
            _cam_holder.camera_default.Priority = 10;
            _cam_holder.camera_driver.Priority = 10;
            _cam_holder.camera_passenger.Priority = 11;
        }
    }
}
