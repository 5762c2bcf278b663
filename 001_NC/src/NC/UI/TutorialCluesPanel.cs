/*
 * Plays a tutorial panel that fades in, waits twice for the player's validate input, then fades
 * out, coordinating with a NotificationToast. Show starts the Animate coroutine, which steps
 * through timed DOTween fades. WaitForValidate opens an input window, and Update turns a validate
 * press during that window into the _next_requested flag the coroutine polls. The toast is held in
 * manual fade at the start and released by EnableNotification between the two confirmations.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace NC.UI
{
    public class TutorialCluesPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _panel = null;
        [SerializeField] private Image _background = null;
        [SerializeField] private TextMeshProUGUI _text = null;
        [SerializeField] private Image _client_icon = null;
        [SerializeField] private GameObject _action_next = null;
        [SerializeField] private Image _action_next_background = null;

        public System.Action OnAnimationOver;

        /// <summary>
        /// Set by the first instance to wake; a later one destroys only its own component, not its
        /// GameObject.
        /// </summary>
        public static TutorialCluesPanel instance { get; private set; }

        NotificationToast _toast;

        bool _can_request = false;
        bool _next_requested = false;

        void Awake()
        {
            if(instance == null) instance = this;
            else if(instance != this)
            {
                Destroy(this);
            }

            _panel.SetActive(false);

            // Everything starts fully transparent so the DOFade calls in Animate fade up from
            // alpha 0.
            _background.color = new Color(0, 0, 0, 0);
            _client_icon.color = new Color(1, 1, 1, 0);
            _text.color = new Color(1, 1, 1, 0);
            _action_next_background.color = new Color(1, 1, 1, 0);

            // Cached once and used in Animate without a null check, so a NotificationToast must
            // exist in the scene when Awake runs.
            _toast = FindObjectOfType<NotificationToast>();
        }

        public void Show()
        {
            StartCoroutine(Animate());
        }

        IEnumerator Animate()
        {
            _panel.SetActive(true);
            _action_next.SetActive(false);
            _can_request = false;
            // Stops the toast from fading on its own until EnableNotification releases it after
            // the first confirmation.
            _toast.SetManualFade(true);

            _background.DOFade(1, 0.5f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.5f);
            _client_icon.DOFade(1, 0.25f).SetEase(Ease.OutQuart);
            // Waits are timed separately from the tweens: the icon's 0.25s fade is followed by a
            // 0.5s wait before the text starts.
            yield return new WaitForSeconds(0.5f);
            _text.DOFade(1, 0.5f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(1f);

            yield return WaitForValidate();

            _text.DOFade(0, 0.5f).SetEase(Ease.OutQuart);
            _client_icon.DOFade(0, 0.25f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.3f);
            EnableNotification();
            yield return new WaitForSeconds(2.5f);

            yield return WaitForValidate();

            _toast.DoFade();
            yield return new WaitForSeconds(1.5f);
            _background.DOFade(0, 0.5f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.5f);

            // The callback fires before the panel is hidden.
            OnAnimationOver?.Invoke();
            Hide();
        }

        IEnumerator WaitForValidate()
        {
            _can_request = true;
            _action_next.SetActive(true);

            while(!_next_requested) yield return new WaitForEndOfFrame();

            UIAnimations.BlinkAction(_action_next_background, null, () => _action_next.SetActive(false));
            // Closing the window lets the next Update clear _next_requested, so the second
            // WaitForValidate needs a fresh press.
            _can_request = false;
        }

        void Update()
        {
            if(_can_request && NC.Inputs.InputManager.instance.Actions.validate.WasPressed)
            {
                _next_requested = true;
            }

            // Runs after the press check, so a press made outside a validate window is never kept
            // for later.
            if(!_can_request) _next_requested = false;
        }

        public void Hide()
        {
            _panel.SetActive(false);
        }

        /// <summary>
        /// Static and looks the toast up again, so it works without the panel's cached reference;
        /// it does nothing if no toast is found.
        /// </summary>
        public static void EnableNotification()
        {
            NotificationToast _toast = FindObjectOfType<NotificationToast>();
            if(_toast != null)
            {
                _toast.SetManualFade(false);
                _toast.SetSilent(false);
            }
        }
    }
}
