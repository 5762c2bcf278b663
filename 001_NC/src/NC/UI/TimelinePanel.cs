/*
 * A panel that shows a clock and a fill bar, plus a preview overlay. SetData sets the real clock
 * and bar and records that clock. SetPreview tweens the clock and overlay to a previewed value,
 * and CancelPreview resets the colours and tweens back to the recorded clock. SetNotEnoughTime
 * only tints both clock texts. Every clock text change goes through SetClock, which first kills
 * any running clock tween.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace NC.UI
{
	public class TimelinePanel : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _clock_white;

		[SerializeField]
		private TextMeshProUGUI _clock_black;

		[SerializeField]
		private Color _clock_red_color;

		[SerializeField]
		private Image _bar;

		[SerializeField]
		private Image _preview;

		[SerializeField]
		private GameObject _root;

		string _saved_clock;

		private Tweener _tweener;

		private void Awake()
		{
			_root.SetActive(false);
		}
		private void OnEnable()
		{
			_preview.enabled = false;
		}
		public void Show()
		{
			UIAnimations.ShowPanel(gameObject, _root);
		}

		public void Hide()
		{
			UIAnimations.HidePanel(gameObject, _root, null);
		}

		public void SetData(string clock, float free_percent, bool tween_to_new_amount = false)
		{
			// Out-of-range input is clamped, so 1.3 fills the bar fully.
			free_percent = Mathf.Clamp(free_percent, 0.0f, 1.0f);
			SetClock(clock, tween_to_new_amount);

			_saved_clock = clock;

			if(tween_to_new_amount)
			{
				_bar.DOFillAmount(free_percent, 0.25f).SetEase(Ease.OutQuart);
			}
			else
			{
				_bar.fillAmount = free_percent;
			}
		}

		public void SetPreview(string clock, float percent_preview)
		{
			// Remembers the clock currently shown, unless SetData already recorded the real one,
			// so CancelPreview can restore it after the preview tween replaces the text.
			if(_saved_clock == null)
				_saved_clock = _clock_white.text;
			SetClock(clock, true);
			_preview.enabled = true;
			_preview.fillAmount = 0.0f;
			// The overlay covers what remains after the preview, so a preview of 0.3 tweens it to
			// 0.7.
			float new_fill = 1.0f - percent_preview;
			// Killing the old tween first stops an earlier fill tween from fighting the new one.
			_preview.DOKill();
			_preview.DOFillAmount(new_fill, 0.2f).SetEase(Ease.OutQuad);
		}

		public void CancelPreview()
		{
			if(_preview.enabled)
			{
				_preview.DOKill();
				_preview.DOFillAmount(0.0f, 0.2f).SetEase(Ease.OutQuad).OnComplete(()=>{_preview.enabled = false;});
			}

			_clock_black.color = new Color(23.0f/255.0f, 23.0f/255.0f, 23.0f/255.0f);
			_clock_white.color = Color.white;

			SetClock(_saved_clock, true);
		}

		public void SetNotEnoughTime()
		{
			_clock_black.color = _clock_red_color;
			_clock_white.color = _clock_red_color;
		}

		private void SetClock(string clock, bool animate)
		{
			if(_tweener != null)
			{
				_tweener.Kill();
				_tweener = null;
			}

			if(!animate)
			{
				_clock_black.text = clock;
				_clock_white.text = clock;
			}
			else
			{
				try
				{
					// A clock such as "09:30" becomes 930 and is tweened as an integer, and the
					// "00:00" format turns 945 back into "09:45". Text that is not numeric throws
					// FormatException, and the clock is then set at once instead.
					int from = int.Parse(_clock_white.text.Replace(":", string.Empty));
					int to = int.Parse(clock.Replace(":", string.Empty));

					int temp_hour = from;

					_tweener = DOTween.To(()=>temp_hour, x=>temp_hour = x, to, 0.2f)
					.SetEase(Ease.OutQuart)
					.OnUpdate(()=>{
						string str_clock = temp_hour.ToString("00:00");
						_clock_black.text = str_clock;
						_clock_white.text = str_clock;
					});
				}
				catch(System.FormatException)
				{
					SetClock(clock, false);
				}
			}

		}
	}
}
