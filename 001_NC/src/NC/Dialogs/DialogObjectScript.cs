using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using Prompter.Runtime;
using PrompterCompiler.Parser;

namespace NC.Dialogs
{
    /// <summary>
    /// One encounter's dialog: a .prompt file per language, compiled when first asked for. The
    /// asset's name is the encounter id.
    /// </summary>
    [CreateAssetMenu(fileName = "DialogObjectScript", menuName = "Dialogs/Dialog Object")]
    public class DialogObjectScript : ScriptableObject
    {
        public List<DialogTextI18N> dialogs;

        private Dictionary<eLanguage, Dialog> _compiled;
        private DialogLength _dialog_length;

        /// <summary>
        /// Approximate length from the entry, in the current language; worked out once.
        /// </summary>
        public DialogLength dialog_length
        {
            get
            {
                if (_dialog_length == null)
                {
                    DialogTextI18N content = DialogTextI18N.GetLocalizedDialogContent(dialogs);
                    Dialog dialog = content != null ? GetDialog(content.lang) : null;
                    if (dialog != null)
                    {
                        _dialog_length = new PrompterStory(dialog).GetLengthApprox(false, 8);
                    }
                }
                return _dialog_length;
            }
        }

        public List<eLanguage> GetLangs()
        {
            List<eLanguage> langs = new List<eLanguage>();
            if (dialogs != null)
            {
                foreach (DialogTextI18N d in dialogs)
                {
                    langs.Add(d.lang);
                }
            }
            return langs;
        }

        /// <summary>
        /// The dialog in lang (else English, else the first language); null when there is no text.
        /// </summary>
        public Dialog GetDialog(eLanguage lang)
        {
            DialogTextI18N content = DialogTextI18N.GetLocalizedDialogContent(dialogs, lang);
            if (content == null || content.dialog_file == null)
            {
                return null;
            }

            if (_compiled == null)
            {
                _compiled = new Dictionary<eLanguage, Dialog>();
            }

            Dialog dialog;
            if (!_compiled.TryGetValue(content.lang, out dialog))
            {
                dialog = new PrompterParser().Compile(Regex.Split(content.dialog_file.text, "\r\n|\n|\r"), true);
                _compiled[content.lang] = dialog;
            }
            return dialog;
        }
    }
}
