using System.Collections.Generic;
using UnityEngine;

namespace NC.I18N
{
    /// <summary>
    /// One language's table: a text of "KEY=text" lines. Keys are stored upper-cased; "\n" in a
    /// text is a line break; empty lines and lines starting with '#' are skipped.
    /// </summary>
    public class LocalizationData : ScriptableObject
    {
        public eLanguage lang;
        public TextAsset table;

        private Dictionary<string, string> _dictionnary;

        public void BuildDictionnary()
        {
            _dictionnary = new Dictionary<string, string>();
            if (table == null)
            {
                return;
            }
            foreach (string line in table.text.Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator <= 0 || line.StartsWith("#"))
                {
                    continue;
                }
                _dictionnary[line.Substring(0, separator).Trim().ToUpper()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// Returns null when the key is not in the table.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            if (_dictionnary == null)
            {
                BuildDictionnary();
            }
            string text;
            return key != null && _dictionnary.TryGetValue(key, out text) ? text : null;
        }
    }
}
