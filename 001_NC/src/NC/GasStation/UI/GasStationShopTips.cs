/*
 * Shop choice that always counts as buyable, is shown only while available, and uses a highlight
 * animation on _selected instead of scaling or a buy popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NC.GasStation.UI
{
    public class GasStationShopTips : GasStationShopChoice
    {
        [SerializeField] private Image _selected = default;

        public override void SetState(bool buyable, bool enough_money)
        {
            _enough_money = true;
            _buyable = true;
            gameObject.SetActive(buyable);
        }

        public override void Select()
        {
            UIAnimations.HighlightAction(_selected);
        }

        public override void Unselect()
        {
            UIAnimations.StopHighlightAction(_selected);
        }
    }
}
