using System;
using System.Collections.Generic;
using UnityEngine;

using NC.I18N;

namespace NC.Dialogs
{
    /// <summary>
    /// A narrative's .prompt text in one language.
    /// </summary>
    [Serializable]
    public class DialogTextI18N
    {
        public eLanguage lang;
        public TextAsset dialog_file;

        /// <summary>
        /// The entry in the language the game is played in.
        /// </summary>
        public static DialogTextI18N GetLocalizedDialogContent(List<DialogTextI18N> contents)
        {
            return GetLocalizedDialogContent(contents, LocalizationManager.instance != null ? LocalizationManager.instance.current_language : eLanguage.eng);
        }

        /// <summary>
        /// The entry in lang, else the English one, else the first; null for a null or empty list.
        /// </summary>
        public static DialogTextI18N GetLocalizedDialogContent(List<DialogTextI18N> contents, eLanguage lang)
        {
            if (contents == null || contents.Count == 0)
            {
                return null;
            }

            DialogTextI18N content = contents.Find(c => c != null && c.lang == lang);
            if (content == null)
            {
                content = contents.Find(c => c != null && c.lang == eLanguage.eng);
            }
            return content != null ? content : contents[0];
        }
    }
}
