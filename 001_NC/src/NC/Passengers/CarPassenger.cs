/*
 * Attaches one passenger to the car for an encounter: it builds the passenger's visual instance,
 * starts dialog playback through the dialog display, picks and plays the encounter music, and
 * later tears all of that down in DetachPassenger. Play must run first, because DetachPassenger,
 * DisplayPassenger, HidePassenger and GetDialogLength work on the passenger instance and dialog
 * stories it sets up. While dialog runs, handlers subscribed to the display in Start keep the
 * approximate remaining length of the intro and main dialog current. GetDialogLength reads that
 * state, and the singleton instance gives other systems access to it.
 */
using ELLEDEX.SkeletalSystem;
using ELLEDEX.Utils;
using MM.SkeletalSystem;
using NC.Car;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Investigation;
using NC.Music;
using UnityEngine;
using Prompter;
using Prompter.Runtime;
using System;

namespace NC.Passengers
{
	public class CarPassenger : MonoBehaviour 
	{
        //------------------------------------
        // Members
        //------------------------------------

        [SerializeField] private Transform _passenger_anchor;
        [SerializeField] private PassengerObject _driver_passenger_object;
        [SerializeField] public CarLightsController _passenger_lightManager;
        [SerializeField] private DialogDisplay _dialog_display;
        [SerializeField] private SkeletonAnchor _cam_track_anchor;

        private Dialog _intro_dialog;
        private Dialog _current_dialog;
        private PrompterStory _intro_story;

        private bool _intro_story_completed = false;
        private PrompterStory _dialog_story;

        private DialogLength _intro_length_start;
        private DialogLength _dialog_length_start;
        private DialogLength _intro_length_current;
        private DialogLength _dialog_length_current;

        private System.Action _story_end_callback;

        private PassengerObjectScript _other_driver_script;

        /// <summary>
        /// Set by Play when the encounter passenger is replaced by the driver object, and passed to
        /// the display so it can lay out the dialog the other way round.
        /// </summary>
        bool _swapped_ui = false;

        public System.Action<DialogEncounter, PassengerObject> OnPassengerAttached;
        public System.Action<PassengerObject> OnPassengerDetached;


        //------------------------------------
        // Public API
        //------------------------------------

        public static CarPassenger instance { get; private set; }
        public PassengerObject current_passenger { get; private set; }
        public PassengerInstance passenger_instance { get; private set; }
        /// <summary>
        /// Falls back to the world origin when no camera anchor is assigned.
        /// </summary>
        public Vector3 cam_track_pos
        {
            get
            {
                return (_cam_track_anchor != null) ? _cam_track_anchor.transform.position : Vector3.zero;
            }
        }
        /// <summary>
        /// True only while an intro is playing, because OnIntroDialogCompleted clears the intro
        /// story.
        /// </summary>
        public bool is_dialog_intro { get { return _intro_story != null; } }




        //------------------------------------
        // Messages
        //------------------------------------

        void Awake ()
		{
            // The most recently awakened component becomes the shared instance.
            instance = this;
		}

        void Start()
        {
            _dialog_display.OnIntroDialogCompleted += OnIntroDialogCompleted;
            _dialog_display.OnNextLine += OnNextDialogLine;
        }

        /// <summary>
        /// Removes the two display handlers added in Start.
        /// </summary>
        void Destroy()
        {
            _dialog_display.OnIntroDialogCompleted -= OnIntroDialogCompleted;
            _dialog_display.OnNextLine -= OnNextDialogLine;
        }



        //------------------------------------
        // Methods
        //------------------------------------

        public PrompterStory Play(DialogEncounter encounter, eLanguage lang, System.Action story_end_callback = null, bool auto_show = false)
		{
            // Resets per-encounter state so nothing carries over from the previous encounter.
            _intro_story = null;
            _dialog_story = null;
            _intro_story_completed = false;

            // A passenger left from an earlier encounter is detached first, which stops its music
            // and destroys its instance.
            if (current_passenger != null)
            {
                DetachPassenger();
            }

            current_passenger = encounter.passenger;
            _other_driver_script = null;
            _swapped_ui = false;

            // For this passenger id, the car's own driver object is shown in the passenger seat,
            // and the encounter passenger's script is kept so DisplayPassenger can swap it in as
            // driver.
            if (encounter.passenger.id == 219)
            {
                current_passenger = _driver_passenger_object;
                _other_driver_script = encounter.passenger.passenger_script;
                _swapped_ui = true;
            }


            passenger_instance = new PassengerInstance(current_passenger, _passenger_anchor, _passenger_lightManager);

            // Binds the camera anchor to the "camtrack" bone of the first spawned object's
            // skeleton, so cam_track_pos follows the passenger.
            if (_cam_track_anchor != null && passenger_instance != null && passenger_instance.game_objects != null)
            {
                _cam_track_anchor.SetBone(passenger_instance.game_objects[0].GetComponent<UnitySkeleton>(), "camtrack");
            }

            // Detaching is chained onto the end-of-story callback only when the caller supplies
            // one. With a null callback, the passenger stays attached after the story ends.
            if (story_end_callback != null)
            {
                story_end_callback += DetachPassenger;
            }

            // With dialog and no auto_show, the passenger stays hidden. The dialog flow is
            // expected to call DisplayPassenger later.
            if (auto_show || !encounter.has_dialog)
                DisplayPassenger();
            else
                HidePassenger(-1);

            if (OnPassengerAttached != null)
            {
                OnPassengerAttached(encounter, current_passenger);
            }

            // If we have any dialog
            if (encounter.has_dialog)
            {
                PrompterStory story = _dialog_display.PlayEncounter(passenger_instance, encounter, lang, story_end_callback, _swapped_ui);

                // If we have an intro
                if (encounter.intro != null)
                {
                    // The played story is the intro. A separate story is built from the main
                    // dialog only to estimate length until OnIntroDialogCompleted replaces it.
                    _intro_story = story;
                    // The start length of the intro is taken before any line has played. The main
                    // dialog is parsed into a separate story only so its length can be estimated
                    // in advance.
                    _intro_length_start = _intro_story.GetLengthApprox(false, 8);
                    _dialog_story = encounter.dialog != null ? new PrompterStory(encounter.dialog.GetDialog(lang), false) : null;
                }

                // If we have a dialog
                else
                {
                    // Without an intro, the played story is the main dialog and the intro counts
                    // as already finished.
                    _intro_story_completed = true;
                    _intro_story = null;
                    _dialog_story = story;
                }

                // No main dialog gives a zero length, so GetDialogLength still has values to add
                // up.
                _dialog_length_start = _dialog_story != null ? _dialog_story.GetLengthApprox(false, 8) : new DialogLength(0, 0, 0);

                _intro_length_current = _intro_length_start;
                _dialog_length_current = _dialog_length_start;



                //play passenger  music
                if (Configurator.is_sound_props_ready)
                {
                    // Clears music from points of interest and from earlier passengers before a
                    // new track is registered.
                    MusicManager.instance.RemoveSound("poi_music");
                    MusicManager.instance.RemoveSound("poi_ambiant");

                    MusicManager.instance.RemoveSound("killer_music");
                    MusicManager.instance.RemoveSound("passenger_music");

                    // Track priority runs from the encounter track to the passenger track to the
                    // configured default. The sound id only says whether this is a climax
                    // encounter.
                    string soundID = encounter.encounter.is_climax ? "killer_music" : "passenger_music";
                    if (!string.IsNullOrEmpty(encounter.encounter.encounter_track))
                    {
                        MusicManager.instance.AddSound(soundID, encounter.encounter.encounter_track);
                    }
                    else if (!string.IsNullOrEmpty(encounter.passenger.passenger_track))
                    {
                        MusicManager.instance.AddSound(soundID, encounter.passenger.passenger_track);
                    }
                    else
                    {
                        MusicManager.instance.AddSound(soundID, Configurator.instance.game_props.sound_props.car_passenger);
                    }

                    MusicManager.instance.PlaySound(soundID);
                }


                // The caller gets the story that is actually playing. Encounters with no dialog
                // return null.
                return story;
            }

            return null;
		}

        /// <summary>
        /// Clears the current travel without the flag option and stops the display at once. The
        /// passenger is not detached here.
        /// </summary>
        public void KillEncounter()
        {
            CarManager.instance.ClearTravel(false);
            _dialog_display.ForceStop();
        }


        /// <summary>
        /// From here on the display's current story is the main dialog, so its length is measured
        /// again from the start.
        /// </summary>
        void OnIntroDialogCompleted()
        {
            _intro_story_completed = true;
            _intro_story = null;

            _dialog_story = _dialog_display.story;
            _dialog_length_start = _dialog_story.GetLengthApprox(false, 8);
            _dialog_length_current = _dialog_length_start;
        }


        /// <summary>
        /// On each new line, the remaining length is taken again, but only for the story now in
        /// progress.
        /// </summary>
        void OnNextDialogLine()
        {
            if (_dialog_story == null && _intro_story == null)
                return;

            if (_intro_story != null && !_intro_story_completed)
            {
                _intro_length_current = _intro_story.GetLengthApprox(true, 8);
            }
            else if (_dialog_story != null)
            {
                _dialog_length_current = _dialog_story.GetLengthApprox(true, 8);
            }
        }


        public void DisplayPassenger()
        {
            if (passenger_instance != null)
            {
                passenger_instance.Show();

                // The replacement driver appears only while the passenger is visible and is
                // reverted in HidePassenger.
                if (_other_driver_script != null)
                {
                    CarManager.instance.SwapDriver(_other_driver_script, true);
                }
            }
        }

        public void HidePassenger(int passenger_id = -1)
        {
            if (passenger_instance != null)
            {                
                passenger_instance.Hide(passenger_id);

                if (_other_driver_script != null)
                {
                    CarManager.instance.RevertDriver();
                }
            }
        }

        public void DetachPassenger()
        {
            // For this passenger id, the driver is reverted on detach whether or not a driver swap
            // was recorded.
            if (current_passenger != null && current_passenger.id == 290)
            {
                CarManager.instance.RevertDriver();
            }

            if (OnPassengerDetached != null)
            {
                OnPassengerDetached(current_passenger);
            }

            // Stop passenger music
            MusicManager musicManager = MusicManager.instance;
            // The climax track is stopped and removed. The regular passenger track is only
            // stopped, so it stays registered until the next Play removes it.
            if (musicManager.IsSoundDefined("killer_music"))
            {
                musicManager.StopSound("killer_music");
                musicManager.RemoveSound("killer_music");
            }
            else
            {
                musicManager.StopSound("passenger_music");
            }


            // The main dialog story is left in place, so GetDialogLength can still report its last
            // known values.
            current_passenger = null;
            _current_dialog = null;
            _intro_story = null;
            _intro_dialog = null;
            if (passenger_instance != null)
            {
                passenger_instance.Destroy();
                passenger_instance = null;
            }
        }

        /// <summary>
        /// Returns zeros when the display has no story. Before the intro ends, the intro length
        /// (current or start) is added to the full main dialog length. Example: intro 4 lines left
        /// plus dialog 10 lines gives 14 lines.
        /// </summary>
        public DialogLength GetDialogLength(bool from_current)
        {
            DialogLength length = new DialogLength(0, 0, 0);
            if(_dialog_display.story == null)
            {
                return length;
            }
            
            if (!_intro_story_completed)
            {
                if (from_current)
                    AddLength(ref length, _intro_length_current);
                else
                    AddLength(ref length, _intro_length_start);

                AddLength(ref length, _dialog_length_start);
            }
            else if (from_current)
            {
                AddLength(ref length, _dialog_length_current);
            }
            else
            {
                AddLength(ref length, _dialog_length_start);
            }

            return length;
        }

        /// <summary>
        /// Lines and words add up, while depth keeps the larger of the two. Example: (3 lines, 20
        /// words, depth 2) plus (5, 40, 1) gives (8, 60, 2). If either value is null, l1 is left
        /// unchanged.
        /// </summary>
        static void AddLength(ref DialogLength l1, DialogLength l2)
        {
            if (l1 != null && l2 != null)
            {
                l1.lines += l2.lines;
                l1.words += l2.words;
                l1.depth = Mathf.Max(l1.depth, l2.depth);
            }
        }
	}

}
