/*
 * Pop-up describing a desk item's clue. SetContent writes localization keys built from the clue id
 * into the title and content texts and has their LocalizedText components resolve them.
 * SetAnalyzable switches between the subline and the out-of-time notice. Start makes the pop-up
 * non-analyzable.
 */
using NC.I18N;
using NC.UI;
using TMPro;
using UnityEngine;

namespace NC.Room
{
    public class DeskItemPopUp : UIPopUp
    {
        [SerializeField] private TextMeshProUGUI _text_title;
        [SerializeField] private TextMeshProUGUI _text_content;
        [SerializeField] private GameObject _subline;
        [SerializeField] private GameObject _out_of_time;

        public bool is_analyzable { get; private set; }

        protected override void Start()
        {
            base.Start();
            SetAnalyzable(false);
        }

        public void SetContent(DeskItem item)
        {
            // Key is the clue id followed by ".title"; the content uses ".source".
            _text_title.text = item.clue.id + ".title";
            _text_title.GetComponent<LocalizedText>().UpdateKeyAndTextContent();
            _text_content.text = item.clue.id + ".source";
            _text_content.GetComponent<LocalizedText>().UpdateKeyAndTextContent();
        }

        public override void Show()
        {
            // Re-activates the subline without touching _out_of_time or is_analyzable.
            base.Show();
            if (_subline != null)
            {
                _subline.SetActive(true);
            }
        }

        public void SetAnalyzable(bool enable)
        {
            _subline.gameObject.SetActive(enable);
            _out_of_time.gameObject.SetActive(!enable);
            is_analyzable = enable;
        }
    }
}
