/*
 * A ScriptableObject asset holding the intro dialog text for French, English and German plus two
 * FMOD event paths for ambient and gameplay music. The current property returns the entry for the
 * active language once a save is loaded, and French before that.
 */
using UnityEngine;
using NC.Dialogs;
using NC.Save;
using NC.I18N;

namespace NC.Game.Flow
{
    [CreateAssetMenu(fileName = "GameIntroNarrativeContent", menuName = "Night Call/Game/Intro Narrative Content")]
    public class GameIntroNarrativeContentScript : ScriptableObject
    {
        // ==================================================== nested ===============================

        [System.Serializable]
        public class NarrativeContent
        {
            /// <summary>
            /// The selection in current goes by which field holds the entry, not by this value.
            /// </summary>
            public eLanguage lang;
            public TextAsset intro;
        }

        // ==================================================== props ===============================

        public NarrativeContent fra;
        public NarrativeContent eng;
        public NarrativeContent ger;

        /// <summary>
        /// EventRef lets the inspector pick an FMOD event, stored here as its path string.
        /// </summary>
        [FMODUnity.EventRef] public string music_ambiant;
        [FMODUnity.EventRef] public string music_gameplay;

        public NarrativeContent current
        {
            get
            {
                // Before a save is loaded the language setting is not consulted at all.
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
                        // Any language other than the three logs an error and yields null, so
                        // callers must handle a null content.
                        default:
                            Debug.LogError("Missing Intro dialogs for lang " + lang);
                            return null;
                    }
                }
                else
                    return fra;
            }
        }
    }
}
