/*
 * Batches clue discoveries by category and shows them as one toast at a time. Show counts each
 * discovery under FAKE_POI or FAKE and restarts a 10-frame wait; Update, once no toast is on
 * screen and the wait has run out, starts ShowAndDismiss for the first category with a count and
 * zeroes that count. The coroutine fills in localized singular or plural text, animates the panel
 * in, can hold until DoFade is called, then fades out. While silent, counts keep growing but
 * nothing is shown.
 */
using System.Collections.Generic;
using DG.Tweening;
using NC.Game;
using NC.I18N;
using NC.Investigation;
using NC.Music;
using NC.Room;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI {
    public class NotificationToast : MonoBehaviour {
        [SerializeField] private GameObject _panel;
        [SerializeField] private Animator _animator;
        [SerializeField] private Image _background;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Image _helper_background;
        [SerializeField] private TextMeshProUGUI _helper_text;
        [SerializeField, FMODUnity.EventRef] private string _sound;
        /// <summary>
        /// True for the whole coroutine; it keeps Update from starting a second toast.
        /// </summary>
        private bool _is_displaying;
        private bool _silent;
        private bool _manual_fade;
        private bool _allow_fade;
        /// <summary>
        /// Reset to 10 by every Show, so discoveries in quick succession merge: three Show(CLUE)
        /// calls on consecutive frames produce one toast with count 3.
        /// </summary>
        private int _frame_wait;
        private Dictionary<EClueType, int> _clues_to_display = new Dictionary<EClueType, int>();

        private void Start() {
            _panel.SetActive(false);
        }

        private void Update() {
            if (_silent) {
                return;
            }
            if (!_is_displaying && _clues_to_display.Count > 0) {
                if (_frame_wait > 0) {
                    _frame_wait--;
                    return;
                }
                // Only one category starts per frame; breaking right after writing the entry also
                // stops enumeration after the dictionary has changed.
                foreach (var clue_type in _clues_to_display.Keys) {
                    if (_clues_to_display[clue_type] > 0) {
                        StartCoroutine(ShowAndDismiss(clue_type, _clues_to_display[clue_type]));
                        _clues_to_display[clue_type] = 0;
                        break;
                    }
                }
            }
        }

        public void SetSilent(bool enabled) {
            _silent = enabled;
        }

        public void SetManualFade(bool enabled) {
            _manual_fade = enabled;
        }

        /// <summary>
        /// Releases a toast held by manual fade; if it is called before the hold is reached, the
        /// set flag lets the next toast pass without waiting.
        /// </summary>
        public void DoFade() {
            _manual_fade = false;
            _allow_fade = true;
        }

        public void Show(EClueType type) {
            // Every type is stored as one of the two FAKE keys.
            var real_type = type == EClueType.POI ? EClueType.FAKE_POI : EClueType.FAKE;
            if (!_clues_to_display.ContainsKey(real_type)) {
                _clues_to_display.Add(real_type, 0);
            }
            _clues_to_display[real_type]++;
            _frame_wait = 10;
        }

        private System.Collections.IEnumerator ShowAndDismiss(EClueType type, int count) {
            _is_displaying = true;
            MusicManager.instance.PlayEventRef(_sound);
            _text.GetComponent<LocalizedText>().enabled = false;
            // A count of 1 uses the key "UI.ROOM.CLUE.DISCOVERED", a count of 3 uses
            // "UI.ROOM.CLUES.DISCOVERED", and the count is passed as the format argument.
            var plural = count > 1 ? "S" : string.Empty;
            if (type == EClueType.FAKE_POI) {
                _text.text = string.Format(LocalizationManager.instance.GetLocalizedString("UI.ROOM.POI" + plural + ".DISCOVERED"), count);
            } else {
                _text.text = string.Format(LocalizationManager.instance.GetLocalizedString("UI.ROOM.CLUE" + plural + ".DISCOVERED"), count);
            }
            // Running tweens are killed and alpha set to zero so a previous toast's fades cannot
            // overlap this one.
            _text.DOKill();
            _text.color = new Color(1f, 1f, 1f, 0f);
            _background.DOKill();
            _background.color = new Color(1f, 1f, 1f, 0f);
            _helper_text.DOKill();
            _helper_text.color = new Color(1f, 1f, 1f, 0f);
            _helper_background.DOKill();
            _helper_background.color = new Color(1f, 1f, 1f, 0f);
            _panel.SetActive(true);
            _animator.SetTrigger("show");
            yield return new WaitForSeconds(0.85f);
            _text.DOFade(1f, 0.1f).SetEase(Ease.OutQuart);
            _background.DOFade(1f, 0.1f).SetEase(Ease.OutQuart);
            // DOLocalMoveY takes an absolute target: from y = -56 the text jumps to 0, then slides
            // back down to -56.
            _text.transform.localPosition += new Vector3(0f, 56f);
            _text.transform.DOLocalMoveY(-56f, 0.4f).SetEase(Ease.OutQuart);
            _background.transform.localPosition += new Vector3(0f, 56f);
            _background.transform.DOLocalMoveY(-56f, 0.4f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.4f);
            // The helper line is shown only outside the room, which adds one second to the toast.
            if (RoomFlow.instance == null) {
                _helper_text.DOFade(1f, 0.1f).SetEase(Ease.OutQuart);
                _helper_background.DOFade(1f, 0.1f).SetEase(Ease.OutQuart);
                _helper_text.transform.localPosition += new Vector3(0f, 100.8f);
                _helper_text.transform.DOLocalMoveY(-100.8f, 0.4f).SetEase(Ease.OutQuart);
                _helper_background.transform.localPosition += new Vector3(0f, 100.8f);
                _helper_background.transform.DOLocalMoveY(-100.8f, 0.4f).SetEase(Ease.OutQuart);
                yield return new WaitForSeconds(1f);
            }
            // Waits frame by frame until DoFade sets the flag, then clears it so the next toast
            // holds again.
            if (_manual_fade && _allow_fade == false) {
                while (_allow_fade == false) {
                    yield return new WaitForEndOfFrame();
                }
                _allow_fade = false;
            }
            // Without a manual hold a toast lasts 0.85 + 0.4 + 1.1 + 0.26 ≈ 2.6 s in the room and
            // ≈ 3.6 s elsewhere.
            yield return new WaitForSeconds(1.1f);
            _animator.SetTrigger("hide");
            _text.DOFade(0f, 0.25f).SetEase(Ease.OutQuart);
            _background.DOFade(0f, 0.25f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.26f);
            _panel.SetActive(false);
            // Clearing this lets Update dispatch the next queued category.
            _is_displaying = false;
        }
    }
}
