/*
 * Shows a gas tank fill bar. Awake registers the static instance, fills the bar and hides the
 * root. Show reveals the panel only when a save is loaded and not free-roaming, then reads the
 * fill fraction from the save and tweens the bar, recoloring it at or below 20%.
 */
namespace NC.UI {
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using DG.Tweening;

    public class GasTankPanel : MonoBehaviour {

        public static GasTankPanel instance = null;

        [SerializeField] Image _bar = null;
        [SerializeField] GameObject _root = null;
        [SerializeField] Color _bar_low_color = Color.red;

        private void Awake() {

            instance = this;
            _bar.fillAmount = 1f;
            _root.SetActive(false);
        }

        private void OnDestroy() {

            // Only clears the static if it still points here, so a panel registered later is not
            // wiped.
            if (instance == this)
                instance = null;
        }

        public void Hide() {

            UIAnimations.HidePanel(gameObject, _root, null);
        }

        public void Show() {

            if (Save.SaveManager.IsLoaded && !Save.SaveManager.instance.current_save.is_freeroaming) {
                
                UIAnimations.ShowPanel(gameObject, _root);
                UpdateDisplay();
            }
        }

        public void UpdateDisplay() {

            float fill_percent = 1f;

            // With no loaded save, the bar shows full (1).
            if (Save.SaveManager.IsLoaded)
                fill_percent = Save.SaveManager.instance.current_save.GetGasTankFillPercent();
            
            SetData(fill_percent);
        }

        public void SetData(float free_percent) {

            // Clamping keeps a value like 1.3 at 1. A value of 0.15 tweens over 0.25s and switches
            // to the low color.
            free_percent = Mathf.Clamp(free_percent, 0f, 1f);

            _bar.DOFillAmount(free_percent, 0.25f).SetEase(Ease.OutQuart);

            if (free_percent <= 0.2f)
                _bar.color = _bar_low_color;
            else
                _bar.color = Color.white;
        }

        public void Ping() {

        }

    }
}
