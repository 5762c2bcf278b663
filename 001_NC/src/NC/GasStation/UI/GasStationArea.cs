using System;
using UnityEngine;
using NC.UI;

namespace NC.GasStation.UI
{
	/// <summary>
	/// A part of the gas station the player can point at. The station panel shows it while it is
	/// selected and activates it on validate (after a hold when hold_to_activate is set). This base
	/// area is the way out: activating it asks the station to end the visit. Shown, it shows its
	/// action pop-up; hidden, it hides it.
	/// </summary>
	public class GasStationArea : MonoBehaviour
	{
		[SerializeField]
		public bool hold_to_activate;

		[SerializeField]
		protected UIPopUp _action_panel;

		protected GasStationPanel _station;

		public bool OverridesStationInputs { get; protected set; }

		public bool ShouldLeaveGasStation { get; private set; }

		public virtual bool Interactable { get { return true; } }

		protected virtual void Start()
		{
			_station = GetComponentInParent<GasStationPanel>();
		}

		public virtual void Show()
		{
			ShouldLeaveGasStation = false;
			ShowPopup(_action_panel);
		}

		public virtual void Hide()
		{
			ShouldLeaveGasStation = false;
			HidePopup();
		}

		public virtual void Activate()
		{
			ShouldLeaveGasStation = true;
		}

		protected void ShowPopup(UIPopUp popup)
		{
			_action_panel = popup;
			if(_action_panel != null)
				_action_panel.Show();
		}

		protected void HidePopup()
		{
			if(_action_panel != null)
				_action_panel.Hide();
		}

		/// <summary>
		/// Blinks the pop-up's prompt; mid_callback runs in the middle of the blink, callback at its end.
		/// </summary>
		protected void BlinkPrompt(Action mid_callback, Action callback)
		{
			_action_panel.BlinkAction(mid_callback, callback);
		}
	}
}
