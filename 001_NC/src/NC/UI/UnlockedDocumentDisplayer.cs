/*
 * Plays a one-off document-unlock sequence. It plays a sound, fades the paper in, raises it 100
 * units over 0.8 s and then drops it to 18 below its start. The two folder halves appear from 0.6
 * s, and a pulse spawns at 1.2 s. Start records the paper's resting y, which PlayAnimation's
 * offsets are measured from, and sets both folder appear ratios to zero.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using NC.Music;

namespace NC.UI
{
	public class UnlockedDocumentDisplayer : MonoBehaviour
	{
		[SerializeField] private Image _folder_bottom;
		[SerializeField] private Image _folder_top;
		[SerializeField] private Image _paper;
		[SerializeField] private GameObject _pulse_prefab;
		[SerializeField] private Transform _anchor_pulse;
		[SerializeField] private UIPartAppeareance _folder_top_appear;
		[SerializeField] private UIPartAppeareance _folder_bottom_appear;


		private float _initial_y;

		void Start()
		{
			_folder_bottom_appear.appear_ratio = 0.0f;
			_folder_top_appear.appear_ratio = 0.0f;
			_initial_y = _paper.rectTransform.anchoredPosition.y;
		}

		public void PlayAnimation()
		{
			MusicManager.instance.PlayOneShot("document_unlock");

			_paper.gameObject.SetActive(true);
			_paper.DOFade(1.0f, 0.1f);

			_paper.rectTransform.DOAnchorPosY(_initial_y + 100.0f, 0.8f).SetEase(Ease.OutQuart).OnComplete(() =>
			{
				_paper.rectTransform.DOAnchorPosY(_initial_y - 18.0f, 0.4f).SetEase(Ease.InQuart);
			});
			DOVirtual.DelayedCall(0.6f, ActiveFolder);
			DOVirtual.DelayedCall(1.2f, Pulse);
		}

		void ActiveFolder()
		{
			DOTween.To(() => _folder_bottom_appear.appear_ratio, x => _folder_bottom_appear.appear_ratio = x, 1f, 0.3f).SetEase(Ease.Linear);
			DOTween.To(() => _folder_top_appear.appear_ratio, x => _folder_top_appear.appear_ratio = x, 1f, 0.3f).SetEase(Ease.Linear);

			// The fade-out starts 2 s after the folders begin appearing, which is 2.6 s after
			// PlayAnimation.
			DOVirtual.DelayedCall(2.0f, HideEverything);
		}

		void HideEverything()
		{
			DOTween.To(() => _folder_bottom_appear.appear_ratio, x => _folder_bottom_appear.appear_ratio = x, 0f, 0.3f).SetEase(Ease.Linear);
			DOTween.To(() => _folder_top_appear.appear_ratio, x => _folder_top_appear.appear_ratio = x, 0f, 0.3f).SetEase(Ease.Linear);

			_paper.DOFade(0.0f, 0.5f).SetEase(Ease.InQuart);
		}

		void Pulse()
		{
			// Each pulse instance is parented to the anchor and scaled to 2.5 times the prefab's
			// own scale.
			Instantiate(_pulse_prefab, _anchor_pulse).transform.localScale *= 2.5f;
		}

		void OnDestroy()
		{
		}
	}
}
