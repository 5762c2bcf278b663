/*
 * Localizes a legacy Text or TextMeshPro label by treating its authored text as the lookup key.
 * Awake captures that key, and Start and OnLangChanged fill in the translation. Update polls the
 * component every frame, so text that other code writes into it is taken as a new key and
 * translated in turn. The last translation is remembered so that the component's own writes are
 * not mistaken for new keys.
 */
using NC.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.I18N
{
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField] private bool _uppercase;
        [SerializeField] private bool _is_active = true;
        public bool is_active
        {
            get
            {
                return _is_active;
            }
            set
            {
                _is_active = value;
            }
        }

        private string _key;
        private string _localized_string;
        private Text _std;
        private TextMeshProUGUI _textmesh;

        private void Awake()
        {
            if (LocalizationManager.instance != null)
            {
                // Subscribes here if the manager already exists at Awake; Start subscribes again
                // once every Awake in the scene has run.
                LocalizationManager.instance.OnLangChanged += OnLangChanged;
            }

            if (GetComponent<Text>() != null)
            {
                _std = GetComponent<Text>();
                // The key is uppercased with trailing whitespace removed, e.g. "Play " becomes
                // "PLAY"; for TextMeshPro an empty text leaves the key null, which
                // UpdateTextContent logs as an error.
                _key = _std.text.ToUpper().TrimEnd();
            }
            else if (GetComponent<TextMeshProUGUI>() != null)
            {
                _textmesh = GetComponent<TextMeshProUGUI>();
                if (!string.IsNullOrEmpty(_textmesh.text))
                {
                    _key = _textmesh.text.ToUpper().TrimEnd();
                }
            }
            else
            {
                if (_is_active)
                {
                    Debug.LogError("Can't find any text component on gameobject: " + gameObject.transform.GetHierarchy());
                }
            }
        }

        private void Start()
        {
            if (LocalizationManager.instance != null)
            {
                // Removing before adding keeps a single subscription even when Awake already
                // subscribed.
                LocalizationManager.instance.OnLangChanged -= OnLangChanged;
                LocalizationManager.instance.OnLangChanged += OnLangChanged;
            }

            if (_is_active)
            {
                if (LocalizationManager.instance != null)
                {
                    OnLangChanged(LocalizationManager.instance.current_language);
                }
            }
        }

        private void Update()
        {
            if (_is_active)
            {
                UpdateKeyAndTextContent();
            }
        }

        private void OnLangChanged(eLanguage new_lang)
        {
            if (_is_active)
            {
                UpdateTextContent();
            }
        }

        public void UpdateKeyAndTextContent()
        {
            if (_is_active)
            {
                string s = _std != null ? _std.text : _textmesh != null ? _textmesh.text : null;

                // Compares against the last translation written: once "PLAY" is shown as "Jouer",
                // the text equals the stored string and nothing happens, but if other code sets
                // "QUIT" it differs and becomes the new key, without the trimming done in Awake.
                if (s != null && s != _localized_string)
                {
                    _key = s.ToUpper();
                    UpdateTextContent();
                }
            }
        }

        public void UpdateTextContent()
        {
            if (LocalizationManager.instance == null)
            {
                return;
            }

            LocalizationData data = LocalizationManager.instance.current_localization;

            if (data == null)
            {
                return;
            }

            if (_key != null)
            {
                _localized_string = data.GetLocalizedString(_key);
            }
            else
            {
                Debug.LogError("Key is null on gameobject: " + gameObject.transform.GetHierarchy());
            }

            // A missing translation is reported to the manager and shown wrapped in underscores,
            // e.g. key "QUIT" displays "__QUIT__".
            if (_localized_string == null)
            {
                LocalizationManager.instance.OnLocalizedKeyNotFound(_key, gameObject);
                _localized_string = "__" + _key + "__";
            }

            // An empty key replaces any looked-up value with a fixed placeholder.
            if (_key == string.Empty)
            {
                _localized_string = "__KEY_NOT_FOUND__";
            }

            // Uppercasing happens before the text is stored and written, so the stored string
            // still matches what the component displays and Update does not treat it as a new key.
            if (_uppercase)
            {
                _localized_string = _localized_string.ToUpper();
            }
            if (_std != null)
            {
                _std.text = _localized_string;
            }

            if (_textmesh != null)
            {
                _textmesh.text = _localized_string;
            }
        }

        private void OnDestroy()
        {
            if (LocalizationManager.instance != null)
            {
                LocalizationManager.instance.OnLangChanged -= OnLangChanged;
            }
        }
    }

}
