/*
 * One selectable shop item bound to an EGasStationShopChoice. The shop area sets whether it is
 * available and affordable. The item shows this by dimming its image, scaling up when selected and
 * showing or hiding its buy popup.
 */
using DG.Tweening;
using NC.Save;
using UnityEngine;
using UnityEngine.UI;

namespace NC.GasStation.UI
{
    [RequireComponent(typeof(Image))]
    public class GasStationShopChoice : MonoBehaviour
    {
        [SerializeField] public EGasStationShopChoice choice = default;
        [SerializeField] public GasStationPopUp buy_action = default;

        protected Image _image = default;

        protected bool _buyable=false;
        protected bool _enough_money=false;
        /// <summary>
        /// True only when the item is both available and affordable; the shop checks this before
        /// accepting validate.
        /// </summary>
        public bool buyable => _buyable && _enough_money;


        protected virtual void Awake()
        {
            _image = GetComponent<Image>();
        }

        protected virtual void OnEnable()
        {            
            // Resets the highlight and hides the popup each time the shop re-enables the item.
            Unselect();
        }

        public virtual void SetState(bool buyable, bool enough_money)
        {
            _buyable = buyable;
            _enough_money = enough_money;

            if (_buyable && _enough_money)
            {
                _image.color = Color.white;
            }
            else
            {
                // Mixing 42% toward black marks an item that cannot be bought.
                _image.color = Color.Lerp(Color.white, Color.black, 0.42f);
            }
        }

        public virtual void Select()
        {
            if (_buyable && _enough_money)
            {
                _image.color = Color.white;
                transform.DOKill();
                transform.DOScale(1.125f, 0.25f).SetEase(Ease.InOutSine);
            }

            // The popup also opens for items that cannot be bought, with both flags passed so it
            // can show why.
            buy_action.SetBuyable(_buyable, _enough_money);
            buy_action.Show();
        }

        public virtual void Unselect()
        {
            if (_buyable && _enough_money)
            {
                // Buyable items rest at 95% white and scale 1, and brighten to white at 1.125
                // scale when selected.
                _image.color = Color.white*0.95f;
                transform.DOKill();
                transform.DOScale(1f, 0.15f).SetEase(Ease.InOutSine);
            }

            buy_action.Hide();
        }
    }
}
