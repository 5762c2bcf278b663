/*
 * A paging indicator. The prev and next arrow images tint on focus and give a scale punch on
 * click. A row of spots is cloned from a hidden prefab, and a contiguous window of those spots
 * shows the enabled sprite.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Room
{
    public class DeskUI : MonoBehaviour
    {
        [SerializeField] private Image _spot_prefab;
        [SerializeField] private Transform _spots_root;

        [SerializeField] private Sprite _spot_disabled_sprite;
        [SerializeField] private Sprite _spot_enabled_sprite;

        [SerializeField] private Image _prev;
        [SerializeField] private Image _next;

        [SerializeField] private Color _select_color;

        private List<Image> _spots = new List<Image>();

        // Use this for initialization
        private void Start()
        {
            // The prefab stays in the scene as the clone source, so it is hidden itself; clones
            // are re-enabled in SetSpotData.
            _spot_prefab.gameObject.SetActive(false);
        }

        public void Focus(Image arrow)
        {
            // DOKill stops a half-finished tint so the new colour tween starts from the current
            // colour.
            arrow.DOKill();
            arrow.DOColor(_select_color, 0.5f).SetEase(Ease.OutQuart);
        }

        public void LostFocus(Image arrow)
        {
            arrow.DOKill();
            arrow.DOColor(Color.white, 0.5f).SetEase(Ease.OutQuart);
        }

        public void ClickPrevious()
        {
            Click(_prev, 1);
        }

        public void ClickNext()
        {
            Click(_next, -1);
        }

        /// <summary>
        /// x sets the horizontal sign of the scale: prev uses 1 and next uses -1, mirroring that
        /// arrow. The punch adds half the scale and springs back, with vibrato 1 and elasticity 0.
        /// </summary>
        private void Click(Image arrow, int x)
        {
            arrow.transform.DOKill();
            Vector3 scale = new Vector3(x, 1);
            arrow.transform.localScale = scale;
            arrow.transform.DOPunchScale(scale * 0.5f, 0.5f, 1, 0f).SetEase(Ease.OutQuart);
        }

        public void EnableArrows(bool prev, bool next)
        {
            _prev.gameObject.SetActive(prev);
            _next.gameObject.SetActive(next);
        }

        /// <summary>
        /// Rebuilds every spot; a count of 0 leaves none. All spots start disabled until
        /// SetSpotSelection runs.
        /// </summary>
        public void SetSpotData(int count)
        {
            foreach (Image image in _spots) {
                Destroy(image.gameObject);
            }

            _spots.Clear();

            for (int i = 0; i < count; i++)
            {
                GameObject go = Instantiate(_spot_prefab.gameObject);
                go.gameObject.SetActive(true);
                go.transform.SetParent(_spots_root, false);

                Image spot = go.GetComponent<Image>();
                spot.sprite = _spot_disabled_sprite;
                _spots.Add(spot);
            }
        }

        /// <summary>
        /// Lights indices selected to selected + range - 1 and skips any outside the list. Example:
        /// 5 spots, selected 3, range 3 lights 3 and 4; selected -1, range 2 lights only 0.
        /// </summary>
        public void SetSpotSelection(int selected, int range)
        {
            foreach (Image spot in _spots)
            {
                spot.sprite = _spot_disabled_sprite;
            }

            for (int i = selected; i < selected + range; i++)
            {
                if (i >= 0 && i < _spots.Count)
                {
                    _spots[i].sprite = _spot_enabled_sprite;
                }
            }
        }
    }
}
