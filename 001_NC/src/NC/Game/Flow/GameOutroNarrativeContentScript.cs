/*
 * A ScriptableObject asset holding the outro scene text for French, English and German. The
 * current property returns the entry for the active language once a save is loaded, and French
 * before any save exists.
 */
using UnityEngine;
using NC.Save;
using NC.I18N;


namespace NC.Game.Flow
{
    [CreateAssetMenu(fileName = "GameOutroNarrativeContent", menuName = "Night Call/Game/Outro Narrative Content")]
    public class GameOutroNarrativeContentScript : ScriptableObject
    {
        // ==================================================== nested ===============================

        [System.Serializable]
        public class NarrativeContent
        {
            /// <summary>
            /// Not read by current, which selects by field rather than by this value.
            /// </summary>
            public eLanguage lang;
            public TextAsset scene;
        }

        // ==================================================== props ===============================

        public NarrativeContent fra;
        public NarrativeContent eng;
        public NarrativeContent ger;
        public NarrativeContent current
        {
            get
            {
                // With no save loaded the French entry is returned whatever the language setting.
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
                        // An unsupported language logs an error and returns null, so callers must
                        // check for null.
                        default:
                            Debug.LogError("Missing Outro dialogs for lang " + lang);
                            return null;
                    }
                }
                else
                    return fra;
            }
        }
    }
}
