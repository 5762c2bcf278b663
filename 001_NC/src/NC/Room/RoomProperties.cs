/*
 * Editor-created asset holding room settings: the warper transition duration, localized text lists
 * for board, phone and sleep prompts, the night counts that trigger calls, and which mess
 * variation applies on each night.
 */
using NC.Dialogs;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Room
{
    [CreateAssetMenu(fileName = "RoomPropertiesData", menuName = "Night Call/Room Properties")]
    public class RoomProperties : ScriptableObject
    {
        public float warper_transition_duration;

        public List<DialogTextI18N> investigation_board;
        public List<DialogTextI18N> call_phone_suspect;
        public List<DialogTextI18N> call_pick_one;
        public List<DialogTextI18N> call_phone_reveal;
        public List<DialogTextI18N> goto_sleep;

        public int night_count_calltrigger_suspect;
        public int night_count_calltrigger_pickone;

        public List<MessVariation> mess_variation;

        [System.Serializable]
        public class MessVariation
        {
            public int night_id;
            public int mess_variation_id;
        }
    }
}
