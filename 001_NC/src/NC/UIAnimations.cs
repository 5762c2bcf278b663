/*
 * Collects DOTween helpers that fade prompt images and panel canvas groups, fill or clear radial
 * images, and scale transforms around a base scale. Most helpers kill the target's running tweens
 * first, so a new animation replaces an old one; StopHighlightAction does not. A panel is shown by
 * activating its root object and hidden by deactivating it after the fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NC
{
    public static class UIAnimations
    {
        /// <summary>
        /// This serves both as the prompt fade time and as a 15% scale change, so a base scale of 1
        /// becomes 1.15 in ScaleUp and 0.85 in ScaleDown.
        /// </summary>
        private const float BONUS_SCALE = 0.15f;

        /// <summary>
        /// Fades the prompt in, calls mid_callback, waits 0.1 seconds, fades it out and then calls
        /// callback; killing the prompt's tweens first also drops the callbacks of any blink still
        /// running.
        /// </summary>
        public static void BlinkAction(Image prompt, System.Action mid_callback = null, System.Action callback = null)
        {
            prompt.DOKill();
            prompt.DOFade(1, BONUS_SCALE).SetEase(Ease.InOutCubic).OnComplete(
                () =>
                {
                    if (mid_callback != null)
                    {
                        mid_callback();
                    }
                    ;
                    prompt.DOFade(0, BONUS_SCALE).SetDelay(0.1f).SetEase(Ease.Linear).OnComplete(
                        () =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                            ;
                        }
                    );
                }
            );
        }

        public static void HighlightAction(Image prompt)
        {
            prompt.DOKill();
            prompt.DOFade(1, BONUS_SCALE).SetEase(Ease.InOutCubic);
        }

        public static void StopHighlightAction(Image prompt)
        {
            prompt.DOFade(0, BONUS_SCALE).SetDelay(BONUS_SCALE).SetEase(Ease.Linear);
        }

        /// <summary>
        /// The root is activated in any case, but the panel fades in only when it has a
        /// CanvasGroup.
        /// </summary>
        public static void ShowPanel(GameObject panel, GameObject root)
        {
            if (root != null)
            {
                root.SetActive(true);
            }

            var canvas_group = panel.GetComponent<CanvasGroup>();
            if (canvas_group != null)
            {
                canvas_group.DOKill();
                canvas_group.DOFade(1f, 0.25f).SetEase(Ease.OutQuart);
            }
        }

        public static void HidePanel(GameObject panel, GameObject root, System.Action callback = null)
        {
            var canvas_group = panel.GetComponent<CanvasGroup>();
            if (canvas_group != null)
            {
                canvas_group.DOKill();
                // The root is deactivated only after the fade ends; without a CanvasGroup the
                // callback runs at once and the root stays active.
                canvas_group.DOFade(0f, 0.25f).SetEase(Ease.OutQuart).OnComplete(() =>
                {
                    if (root != null)
                    {
                        root.SetActive(false);
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        public static void RadialFill(Image target)
        {
            if(target == null)
            {
                return;
            }

            target.DOKill();
            target.DOFillAmount(1f, 0.5f);
        }

        public static void RadialClear(Image target)
        {
            if (target == null)
            {
                return;
            }

            target.DOKill();
            target.DOFillAmount(0f, 0.25f);
        }

        public static void ScaleUp(Transform transform, Vector3 base_scale)
        {
            transform.DOKill();
            transform.DOScale(base_scale * (1f + BONUS_SCALE), 0.25f).SetEase(Ease.OutQuart);
        }

        public static void ScaleDown(Transform transform, Vector3 base_scale)
        {
            transform.DOKill();
            transform.DOScale(base_scale * (1f - BONUS_SCALE), 0.25f).SetEase(Ease.OutQuart);
        }
    }
}
