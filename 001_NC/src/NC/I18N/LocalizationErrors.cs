using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace NC.I18N
{
    /// <summary>
    /// Collects the missing localization keys (once per key and language) and writes them to
    /// "localization_errors.csv" in the persistent data folder.
    /// </summary>
    public class LocalizationErrors : ScriptableObject
    {
        public const string file_name = "localization_errors.csv";

        public List<MissingKey> missing_keys = new List<MissingKey>();

        public void AddMisingKey(MissingKey missing_key)
        {
            if (!missing_keys.Any(m => m.key == missing_key.key && m.lang == missing_key.lang))
            {
                missing_keys.Add(missing_key);
            }
        }

        /// <summary>
        /// Writes nothing when no key is missing.
        /// </summary>
        public void WriteAllErrors()
        {
            if (missing_keys.Count == 0)
            {
                return;
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, file_name),
                new[] { "key;lang;hierarchy;scene" }.Concat(missing_keys.Select(m => m.ToString())));
        }
    }
}
