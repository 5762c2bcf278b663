/*
 * Shows a serialized widget object for a set number of seconds through a static call that reaches
 * the last instance to run Awake; Start hides the widget at first.
 */
using UnityEngine;


namespace NC
{
    public class SaveLoadWidget : MonoBehaviour
    {
        [SerializeField]
        private GameObject _widget;

        static SaveLoadWidget instance;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            _widget.SetActive(false);
        }

        public static void Show(float duration = 3f)
        {
            if (instance != null)
            {
                instance.ShowInternal(duration);
            }
        }

        private void ShowInternal(float duration = 3f)
        {
            // Stopping the running coroutine first makes a second Show restart the full duration,
            // so an earlier timer cannot hide the widget early.
            StopAllCoroutines();
            StartCoroutine(ShowAndDismiss(duration));
        }

        private System.Collections.IEnumerator ShowAndDismiss(float duration)
        {
            _widget.SetActive(true);
            yield return new WaitForSeconds(duration);
            _widget.SetActive(false);
        }
    }
}
