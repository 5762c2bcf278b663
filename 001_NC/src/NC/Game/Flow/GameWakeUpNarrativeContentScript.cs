/*
 * A ScriptableObject asset holding the localized wake-up dialogs; GetWakupContent lets
 * DialogTextI18N pick the entry for the current language and returns that entry's dialog file.
 */
using UnityEngine;
using System.Collections.Generic;
using NC.Dialogs;

namespace NC.Game.Flow
{
    [CreateAssetMenu(fileName = "GameWakeupNarrativeContentScript", menuName = "Night Call/Game/Wake Up Narrative Content")]
    public class GameWakeUpNarrativeContentScript : ScriptableObject
    {
        // ==================================================== methods ===============================

        public TextAsset GetWakupContent()
        {
            // A null or empty list returns null without asking DialogTextI18N for a localized
            // entry.
            if (wakeup != null && wakeup.Count > 0)
            {
                var wakeup_content = DialogTextI18N.GetLocalizedDialogContent(wakeup);
                return wakeup_content.dialog_file;
            }
            else
                return null;
        }

        // ==================================================== props ===============================

        public List<DialogTextI18N> wakeup;
    }
}
