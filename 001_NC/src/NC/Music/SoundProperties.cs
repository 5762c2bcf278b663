using System.Collections.Generic;

using UnityEngine;
using FMODUnity;
using FMOD.Studio;

#region SOUND_PROP

namespace NC.Music
{
        /// <summary>
    /// Menu open to contain sound properties for both music and SFX.
    /// Contains the event references per scene and a list of SoundEvent objects.
    /// </summary>
    [CreateAssetMenu(fileName = "SoundProperties", menuName = "Night Call/Sound Properties")]
    public class SoundProperties : ScriptableObject
    {
        //Static events
        [Header("Intro Attack")]

        //Intro
        [SerializeField, EventRef]
        public string intro_common_ref;
        [SerializeField, EventRef]
        public string intro_angel_ref;

        //Main Menu
        [Header("Main Menu")]
        [SerializeField, EventRef]
        public string mainmenu_loop_ambiant; //Ambient SFX in the background
        [SerializeField, EventRef]
        public string mainmenu_car_ambiant; //Ambient SFX in the background
        [SerializeField, EventRef]
        public string mainmenu_loop_music; //Menu main loop music
        [SerializeField, EventRef]
        public string mainmenu_car_sfx; //Engine sound on the main menu
        [SerializeField, EventRef]
        public string mainmenu_select_sfx; //Sound played on main menu selection

        //Story Select
        [Header("Story Select")]
        [SerializeField, EventRef]
        public string story_select_ambiant; //Ambient SFX in the background
        [SerializeField, EventRef]
        public string story_select_music; //"Story Select" song
        [SerializeField, EventRef]
        public string story_select_hover_sfx; //(Probably useless)
        [SerializeField, EventRef]
        public string story_select_select_sfx; //SFX played on "days" button press

        //In-Game
        [Header("Car")]
        //Beginning of every nights SFX
        [EventRef]
        public string car_new_night;
        //Main ingame ambient SFX
        [EventRef]
        public string car_interior_ref;
        //Ingame ambient SFX
        [EventRef]
        public string car_interior_dyn_ref;
        //Customer SFX
        [EventRef]
        public string car_passenger;
        [EventRef]
        public string roaming_button_focus_sfx;
        [EventRef]
        public string roaming_newspaper_select_sfx;

        //Room
        [Header("Map")]
        [EventRef]
        public string mapitem_hover_sfx;
        [Header("Room")]
        [EventRef]
        public string room_music; //Main "Room Theme" music
        [EventRef]
        public string room_music_lastnight;
        [EventRef]
        public string room_ambiance; //Main room ambient sound
        [EventRef]
        public string room_zoom_in;
        [EventRef]
        public string room_zoom_out;
        [EventRef]
        public string room_postit_click;
        [EventRef]
        public string room_clue_over_sfx;
        //Cop related
        [EventRef]
        public string room_cop_music_day3;
        [EventRef]
        public string room_cop_music_day6;

        //End of night
        [Header("End Shift")]
        [EventRef]
        public string end_shift_music; //End of night music
        [EventRef]
        public string end_shift_ambiance; //End of night ambient SFX

        //UI
        [Header("SFX")]
        [EventRef]
        public string ui_cancel_sfx;
        [EventRef]
        public string ui_validate_sfx;
        [EventRef]
        public string ui_over_sfx;

        //Game end
        [Header("End Game")]
        [EventRef]
        public string credits;
        [EventRef]
        public string epilog_music;
        [EventRef]
        public string epilog_ambiance;

        // NEWER SYSTEM
        public List<SoundEvent> sound_events;

        /// <summary>
        /// Returns the first entry whose name matches exactly, skipping null entries. It returns
        /// null when the list is missing or nothing matches. With duplicate names, the later
        /// entries are never returned.
        /// </summary>
        public SoundEvent GetSoundEvent(string name)
        {
            if (sound_events == null) return null;
            for (int i = 0; i < sound_events.Count; i++)
            {
                if (sound_events[i] != null
                    && sound_events[i].name == name)
                {
                    return sound_events[i];
                }
            }
            return null;
        }
    }
}

#endregion
