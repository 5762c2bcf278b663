/*
 * Records one localization key that was asked for and not found. LocalizationErrors keeps one
 * record per key and language, and writes each record as a row of its CSV file.
 */
using System;

namespace NC.I18N
{
    /// <summary>
    /// A localization key that was asked for and not found.
    /// </summary>
    [Serializable]
    public class MissingKey
    {
        public string key;
        public string lang;
        public string hierarchy;
        public string scene;

        public MissingKey(string key, string lang, string hierarchy, string scene)
        {
            this.key = key;
            this.lang = lang;
            this.hierarchy = hierarchy;
            this.scene = scene;
        }

        public override string ToString()
        {
            // Fields are joined in the same order as the header "key;lang;hierarchy;scene" that
            // LocalizationErrors writes above these rows.
            return key + ";" + lang + ";" + hierarchy + ";" + scene;
        }
    }
}
