/*
 * Shows the not-enough-money and not-buyable panels together when money is short; otherwise hides
 * the money panel and shows the other when not buyable.
 */
using UnityEngine;
using NC.UI;
using NC.Save;

namespace NC.GasStation.UI
{
	public class GasStationPopUp : UIPopUp
	{
		[SerializeField]
		public GameObject _not_buyable_panel;

		[SerializeField]
		public GameObject _not_enough_money;

		public void SetBuyable(bool buyable, bool enough_money)
		{
			if(!enough_money)
            {
				_not_enough_money.SetActive(true);
				_not_buyable_panel.SetActive(true);
			}
			else
            {
				_not_enough_money.SetActive(false);
				_not_buyable_panel.SetActive(!buyable);
			}
		}
	}
}
