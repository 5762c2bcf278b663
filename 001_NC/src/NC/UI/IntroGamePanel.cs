/*
 * Builds a credits sequence from the panel's child pages. After _appearance_delay, each page's
 * texts fade in together over 1 s, stay for 5 s, fade out over 1 s, and 1 s passes before the next
 * page, so each page takes 8 s. StartCreditSequence must run before AppendPageFade, which adds to
 * the sequence it creates.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

namespace NC.UI
{
    public class IntroGamePanel : MonoBehaviour
    {
        public static IntroGamePanel instance { get; private set; }

        [SerializeField]
        private float _appearance_delay;

        private Sequence _intro_sequence = null;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// The first text is appended and the rest are joined to it, so all of a page's texts fade
        /// together; a page with no texts adds nothing.
        /// </summary>
        public void AppendPageFade(Transform page, float fade_value, float duration)
        {
            int counter = 0;

            TextMeshProUGUI[] texts = page.GetComponentsInChildren<TextMeshProUGUI>();

            foreach (TextMeshProUGUI text in texts)
            {
                if (counter == 0)
                {
                    _intro_sequence.Append(text.DOFade(fade_value, duration));
                }
                else
                {
                    _intro_sequence.Join(text.DOFade(fade_value, duration));
                }

                counter++;
            }
        }

        public void StartCreditSequence()
        {
            _intro_sequence = DOTween.Sequence();

            _intro_sequence.AppendInterval(_appearance_delay);

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform page = transform.GetChild(i);

                AppendPageFade(page, 1f, 1f);

                _intro_sequence.AppendInterval(5f);

                AppendPageFade(page, 0f, 1f);

                _intro_sequence.AppendInterval(1f);
            }
        }

        /// <summary>
        /// Complete jumps the sequence to its end state, leaving every page faded out, then drops
        /// the reference so a second call does nothing.
        /// </summary>
        public void StopImmediate()
        {
            if (_intro_sequence != null)
            {
                _intro_sequence.Complete();
                _intro_sequence = null;
            }
        }
    }
}
