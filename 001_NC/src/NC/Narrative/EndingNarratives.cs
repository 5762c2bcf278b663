/*
 * Holds dialog files for the normal and ruined endings and returns the entry that
 * DialogTextI18N.GetLocalizedDialogContent picks from the matching list. Each getter returns null
 * when its list is unset or empty.
 */
using System.Collections.Generic;
using UnityEngine;
using NC.Dialogs;

namespace NC.Narrative
{
    [CreateAssetMenu(fileName = "Narrative Texts Ending", menuName = "Night Call/Narrative/Texts Ending")]
    public class EndingNarratives : ScriptableObject
    {
        public List<DialogTextI18N> endings;
        public List<DialogTextI18N> ruined_endings;

        public TextAsset GetEndingNarrative()
        {
            // Checking for an empty list first means an empty list never reaches the localized
            // lookup.
            if(endings != null && endings.Count != 0)
            {
                DialogTextI18N dt = DialogTextI18N.GetLocalizedDialogContent(endings);
                return dt.dialog_file;
            }
            return null;
        }
        public TextAsset GetRuinedNarrative()
        {
            if (ruined_endings != null && ruined_endings.Count != 0)
            {
                DialogTextI18N dt = DialogTextI18N.GetLocalizedDialogContent(ruined_endings);
                return dt.dialog_file;
            }
            return null;
        }
    }
}
