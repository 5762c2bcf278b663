/*
 * Popup that follows the cursor and fades and slides a child panel away from it, in a direction
 * chosen from where the cursor sits on the canvas. Each LateUpdate picks that direction, sets the
 * pivot so the popup extends that way, and offsets the root panel by 30 units along it. Show and
 * Hide run DOTween fade and move tweens. The stored show and hide tweens tell LateUpdate whether
 * to hold the last direction or snap the offset. The fade acts on a CanvasGroup required on the
 * same object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace NC.UI
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIPopUp : MonoBehaviour
	{
		private const int OFFSET = 30;
		private const float ANIMATION_DURATION = 0.25f;


		[SerializeField] private GameObject _root_panel;
		[SerializeField] protected Image _action_prompt;


		protected Vector2 _last_dir;

		[SerializeField] protected bool _link_to_cursor = true;


		protected Tweener _show_anim;
		protected Tweener _hide_anim;


		protected RectTransform rectTransform => (RectTransform)transform;


		/// <summary>
		/// Hides the popup at startup unless Show already ran and created a show tween.
		/// </summary>
		protected virtual void Start()
		{
			if(_show_anim == null)
				gameObject.SetActive(false);
		}

		private void LateUpdate()
		{
			var dir = GetPopupDirection(rectTransform);
			// While the hide tween plays, the previous direction is kept so the retracting panel
			// does not flip sides.
			if(_hide_anim != null && _hide_anim.IsPlaying())
				dir = _last_dir;

			if(_link_to_cursor)
			{
				// A dir of (-1, 1) gives pivot (1, 1), so the popup's top-right corner sits on the
				// cursor and the popup extends left and down.
				rectTransform.pivot = new Vector2(dir.x < 0 ? 1 : 0, dir.y < 0 ? 0 : 1);
				transform.position = CursorBehaviour.instance.transform.position;

				// Auto-hides once the cursor is invisible; a non-null hide tween means hiding has
				// already started.
				if(_hide_anim == null && !CursorBehaviour.instance.IsVisible)
					Hide();
			}

			if(_show_anim != null && _show_anim.IsPlaying())
			{
				// A direction change mid-show cancels the tween, so the next frame snaps the panel
				// to the new offset instead of sliding toward a stale one.
				if(_last_dir != dir)
				{
					_show_anim.Kill();
					_show_anim = null;
				}
			}
			else
			{
				((RectTransform)_root_panel.transform).pivot = rectTransform.pivot;
				_root_panel.transform.localPosition = GetOffset(dir);
			}

			_last_dir = dir;
		}


		public virtual void Hide()
		{
			HideWithAnimation(() => { gameObject.SetActive(false); });
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
			ShowWithAnimation();
		}

		public void BlinkAction(Image prompt, System.Action mid_callback=null, System.Action callback=null)
		{
			UIAnimations.BlinkAction(prompt, mid_callback, callback);
		}
		public void BlinkAction(System.Action mid_callback=null, System.Action callback=null)
		{
			BlinkAction(_action_prompt, mid_callback, callback);
		}
		public void HighlightAction()
		{
			UIAnimations.HighlightAction(_action_prompt);
		}
		public void StopHighlightAction()
		{
			UIAnimations.StopHighlightAction(_action_prompt);
		}


		public static Vector2 GetPopupDirection(RectTransform popup)
		{
			var dir = new Vector2(1, 1);

			if(popup == null)
				return dir;

			var canvas = popup.GetComponentInParent<Canvas>().transform as RectTransform;
			var canvas_size = canvas.sizeDelta;
			var cursor_pos = ((RectTransform)CursorBehaviour.instance.transform).anchoredPosition;

			// Example: a cursor x of 1500 on a 1920-wide canvas gives 0.78, which is at least 0.7,
			// so dir.x becomes -1.
			float x_dist = cursor_pos.x / canvas_size.x;
			float y_dist = Mathf.Abs(cursor_pos.y / canvas_size.y);


			if(x_dist < 0.7f)
				dir.x = 1;
			else
				dir.x = -1;

			if(y_dist < 0.3f)
				dir.y = -1;
			else
				dir.y = 1;


			return dir;
		}

		public static Vector2 GetOffset(Vector2 dir)
		{
			// A dir of (1, 1) yields (30, -30), placing the panel 30 units right of and 30 below
			// the pivot point.
			return new Vector2(OFFSET * dir.x, -OFFSET * dir.y);
		}


		protected void ShowWithAnimation(TweenCallback on_complete = null)
		{
			var canvas_group = GetComponent<CanvasGroup>();

			canvas_group.alpha = 0.0f;
			canvas_group.DOKill();
			canvas_group.DOFade(1.0f, ANIMATION_DURATION).SetEase(Ease.OutQuart);

			_root_panel.transform.localPosition = Vector3.zero;
			_root_panel.transform.DOKill();
			// Clearing the hide tween lets LateUpdate track direction and auto-hide again.
			_hide_anim = null;
			var dir = GetPopupDirection(rectTransform);
			_show_anim = _root_panel.transform.DOLocalMove(GetOffset(dir), ANIMATION_DURATION)
							.SetEase(Ease.OutQuart);
			_show_anim.OnComplete(on_complete);
		}

		protected void HideWithAnimation(TweenCallback on_complete = null)
		{
			var canvas_group = GetComponent<CanvasGroup>();

			canvas_group.DOKill();
			canvas_group.DOFade(0.0f, ANIMATION_DURATION).SetEase(Ease.OutQuart);

			_root_panel.transform.DOKill();
			// The hide tween stays set after it completes, which blocks further auto-hides until
			// the next Show clears it.
			_hide_anim = _root_panel.transform.DOLocalMove(Vector3.zero, ANIMATION_DURATION)
							.SetEase(Ease.OutQuart);
			_hide_anim.OnComplete(on_complete);
		}



		public Image action_prompt {get {return _action_prompt;}}
	}	// UIPopUp
}
