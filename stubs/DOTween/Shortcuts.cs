// Small replacement for DOTween (DG.Tweening), outside code: the DO… shortcuts the game calls on Unity components; each tween targets the component it was called on.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener V3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
        {
            return DOTween.To(getter, setter, end, duration, DOTween.Lerp, target);
        }

        static Tweener Alpha(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            return DOTween.To(getter, setter, end, duration, (a, b, t) => a + (b - a) * t, target);
        }

        static Color WithAlpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        // Transform

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here and in every other shortcut that takes it; in
            // DOTween, snapping set to true rounds the tweened values to whole numbers.
            return V3(t, () => t.position, v => t.position = v, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.position, v => t.position = new Vector3(t.position.x, v.y, t.position.z), new Vector3(0f, endValue, 0f), duration);
        }

        public static Tweener DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.position, v => t.position = new Vector3(t.position.x, t.position.y, v.z), new Vector3(0f, 0f, endValue), duration);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.localPosition, v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(endValue, 0f, 0f), duration);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.localPosition, v => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z), new Vector3(0f, endValue, 0f), duration);
        }

        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return V3(t, () => t.localPosition, v => t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v.z), new Vector3(0f, 0f, endValue), duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return V3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            return DOTween.To(() => t.localRotation, v => t.localRotation = v, endValue, duration, DOTween.Slerp, t);
        }

        /// <summary>Shakes away from the start by <paramref name="punch"/> and settles back: vibrato half-swings that fade out; swings back past the start are scaled by elasticity.</summary>
        static Tweener Punch(Transform t, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // The offset follows a continuous sine that fades over the tween, so values in
            // mid-tween differ from DOTween's punch, which moves through a computed list of
            // keyframes.
            return DOTween.To(getter, setter, punch, duration, (start, p, e) =>
            {
                float s = (float)Math.Sin(e * Math.PI * Math.Max(1, vibrato));
                if (s < 0) s *= elasticity;
                s *= 1f - e;
                return new Vector3(start.x + p.x * s, start.y + p.y * s, start.z + p.z * s);
            }, t);
        }

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Punch(t, () => t.localPosition, v => t.localPosition = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato, elasticity);
        }

        // RectTransform

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, DOTween.Lerp, t);
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => t.anchoredPosition, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v.y), new Vector2(0f, endValue), duration, DOTween.Lerp, t);
        }

        // Colours and fades

        public static Tweener DOColor(this Graphic g, Color endValue, float duration)
        {
            return DOTween.To(() => g.color, v => g.color = v, endValue, duration, DOTween.Lerp, g);
        }

        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return Alpha(g, () => g.color.a, a => g.color = WithAlpha(g.color, a), endValue, duration);
        }

        public static Tweener DOFillAmount(this Image image, float endValue, float duration)
        {
            return Alpha(image, () => image.fillAmount, v => image.fillAmount = v, Math.Max(0f, Math.Min(1f, endValue)), duration);
        }

        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration)
        {
            return Alpha(group, () => group.alpha, a => group.alpha = a, endValue, duration);
        }

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
        {
            return DOTween.To(() => r.color, v => r.color = v, endValue, duration, DOTween.Lerp, r);
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return Alpha(r, () => r.color.a, a => r.color = WithAlpha(r.color, a), endValue, duration);
        }

        // Killing by target

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
