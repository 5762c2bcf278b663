/*
 * Singleton that picks the active language table from the lang holder's list and serves lookups
 * from it. Start applies the language from the loaded save config, or the configured default if
 * the save is not loaded yet. ChangeLang then builds that table, writes the choice back to the
 * config and raises OnLangChanged so that listeners such as LocalizedText refresh. Failed lookups
 * are reported back here, recorded with language, object path and scene, and written out when the
 * manager is destroyed.
 */
using ELLEDEX.Utils;
using NC.Extensions;
using NC.Save;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.I18N
{
    public class LocalizationManager : MonoBehaviour
    {
        public LocalizationData current_localization { get; private set; }

        [SerializeField] private LangHolder _lang_holder;
        [SerializeField] private LocalizationErrors _localization_error;

        public static LocalizationManager instance { get; private set; }

        public Action<eLanguage> OnLangChanged;

        /// <summary>
        /// Prefers the saved choice; before the save data is loaded it falls back to the default
        /// from the game configuration.
        /// </summary>
        public eLanguage current_language
        {
            get
            {
                if (CommonDataManager.IsLoaded)
                {
                    return CommonDataManager.config.lang;
                }
                else
                {
                    return Configurator.instance.game_props.default_language;
                }
            }
        }

        /// <summary>
        /// Maps the OS language to a supported one; any other system language logs an error and
        /// uses the configured default.
        /// </summary>
        public static eLanguage default_language
        {
            get
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        return eLanguage.eng;
                    case SystemLanguage.French:
                        return eLanguage.fra;
                    case SystemLanguage.German:
                        return eLanguage.ger;
                    default:
                        Debug.LogError("Default language data reference couldn't be found.");
                        return Configurator.instance.game_props.default_language;
                }
            }
        }

        private void Awake()
        {
            // singleton code

            if (instance != null && instance != this)
            {
                // Destroy(this) removes only this component, leaving the duplicate's GameObject in
                // place.
                Destroy(this);
            }
            else
            {
                instance = this;
            }
        }

        private void Start()
        {
            ChangeLang(current_language);
        }

        public void ChangeLang(eLanguage new_lang)
        {
            // Asking for the language that is already loaded returns early, so the dictionary is
            // not rebuilt and listeners are not notified again.
            if (current_localization != null)
            {
                if (current_localization.lang == new_lang)
                {
                    return;
                }
            }
            Debug.Log("Language: " + new_lang);

            // The first entry with a matching language wins; if none matches, a warning is logged
            // and the previous table stays active.
            foreach (LocalizationData data in _lang_holder.localization_datas)
            {
                if (data.lang == new_lang)
                {
                    current_localization = data;

                    current_localization.BuildDictionnary(); // force build dictionnary to load lang datas

                    if (CommonDataManager.IsLoaded)
                    {
                        CommonDataManager.config.lang = current_localization.lang;
                    }

                    if (OnLangChanged != null)
                    {
                        OnLangChanged(current_localization.lang);
                    }

                    return;
                }
            }
            Debug.LogWarning("Localized data not found: " + new_lang);
        }

        public string GetLocalizedString(string key)
        {
            if (current_localization != null)
            {
                // Keys are uppercased before lookup; with no table loaded yet the result is null.
                return current_localization.GetLocalizedString(key.ToUpper());
            }

            return null;
        }

        public void OnLocalizedKeyNotFound(string key, GameObject go)
        {
            if (string.IsNullOrEmpty(key))
            {
                // An empty or null key is recorded under a placeholder so the error entry still
                // names something.
                key = "Empty key";
            }

            _localization_error.AddMisingKey(new MissingKey(key, current_language.ToString(), go.transform.GetHierarchy(), SceneManager.GetActiveScene().name));

            Debug.LogWarning("Localization missing key detected: " + key + " on gameobject: " + go.transform.GetHierarchy());
        }

        public List<eLanguage> GetAllLangs()
        {
            return _lang_holder.localization_datas.Select(l => l.lang).ToList();
        }

        private void OnDestroy()
        {
            _localization_error.WriteAllErrors();
        }
    }
}
