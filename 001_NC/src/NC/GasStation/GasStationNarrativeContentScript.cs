/*
 * A ScriptableObject asset holding gas station dialog text for French, English and German, one
 * text asset per stage: the intro, the shop entrance and exit, the ticket purchase, the clue
 * introduction and conclusion, and the outro. GasStationProperties links to it through its
 * narrative field. The current property returns the entry for the active language once a save is
 * loaded, and French before that.
 */
using UnityEngine;
using NC.Dialogs;
using NC.Save;
using NC.I18N;

namespace NC.GasStation
{
    [CreateAssetMenu(fileName = "GasStationNarrativeContent", menuName = "Night Call/Gas Station/Narrative Content")]
    public class GasStationNarrativeContentScript : ScriptableObject
    {
        // ==================================================== nested ===============================

        [System.Serializable]
        public class NarrativeContent
        {
            /// <summary>
            /// Not read by current, which picks the entry by field rather than by this value.
            /// </summary>
            public eLanguage lang;
            public TextAsset intro;
            public TextAsset shop_entrance;
            public TextAsset shop_exit;
            public TextAsset shop_ticket;
            public TextAsset shop_clues_intro;
            public TextAsset shop_clues_outro;
            public TextAsset outro;
        }

        // ==================================================== props ===============================

        public NarrativeContent fra;
        public NarrativeContent eng;
        public NarrativeContent ger;
        public NarrativeContent current
        {
            get
            {
                // Until a save is loaded the French entry is returned regardless of the language
                // setting.
                if (SaveManager.IsLoaded)
                {
                    var lang = LocalizationManager.instance.current_language;
                    switch (lang)
                    {
                        case eLanguage.fra:
                            return fra;
                        case eLanguage.eng:
                            return eng;
                        case eLanguage.ger:
                            return ger;
                        // An unsupported language logs an error and returns null, so every caller
                        // reading a stage must check for null.
                        default:
                            Debug.LogError("Missing Gas Station dialogs for lang " + lang);
                            return null;
                    }
                }
                else
                    return fra;
            }
        }
    }
}
