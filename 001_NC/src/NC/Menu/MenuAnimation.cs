/*
 * Fires the Animator's "OnLoading" trigger on the first loading request the loading transition
 * reports after Start, then unsubscribes so later requests are ignored.
 */
using UnityEngine;
using NC.Utils;

namespace NC.Menu
{
    [RequireComponent(typeof(Animator))]
    public class MenuAnimation : MonoBehaviour
    {
        private Animator _animator;

        private void Start()
        {
            _animator = GetComponent<Animator>();
            LoadingTransition.instance.OnLoadingAsked += OnLoadingAsked;
        }

        private void OnLoadingAsked()
        {
            _animator.SetTrigger("OnLoading");
            LoadingTransition.instance.OnLoadingAsked -= OnLoadingAsked;
        }
    }
}
