/*
 * Fills one row of the reveal detail list. A null save reveal shows the locked localisation key in
 * italics with an unchecked icon. Otherwise the row shows the reveal text in the configured
 * language, its unlock date and a checked icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using NC.I18N;
using NC.Save;

namespace NC.Passengers.UI {
    public class PassidexRevealDetail : MonoBehaviour {
        
        // SERIALIZED -------------------------------

        [SerializeField]    private TextMeshProUGUI _reveal_text = default;
        [SerializeField]    private TextMeshProUGUI _unlock_date = default;
        [SerializeField]    private Image _check_image = default;
        [SerializeField]    private Sprite _checked_img = default;
        [SerializeField]    private Sprite _unckecked_img = default;

        // ---------------------------------------

        public void Init(Reveal reveal, PassidexSaveReveal save_reveal) {
            if (save_reveal == null) {
                _reveal_text.text = "UI.REVEALS.LOCKED";
                _reveal_text.fontStyle = FontStyles.Italic;
                // The LocalizedText component is activated and asked to update, so the key set
                // above is turned into displayed text.
                _reveal_text.GetComponent<LocalizedText>().is_active = true;
                _reveal_text.GetComponent<LocalizedText>().UpdateKeyAndTextContent();
                _unlock_date.text = string.Empty;
                _check_image.sprite = _unckecked_img;
            } else {
                // The configured language enum is cast to an index into the reveal's per-language
                // text array. The date is formatted as day/month/year.
                _reveal_text.text = reveal.text[(int) CommonDataManager.config.lang];
                _unlock_date.text = save_reveal.unlock_datetime.ToString("dd/MM/yyyy");
                _check_image.sprite = _checked_img;
            }
        }

    }

}
