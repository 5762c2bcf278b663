using System;
using UnityEngine;
using NC.UI;
using NC.Inputs;

namespace NC.GasStation.UI
{
	/// <summary>
	/// The bought scratch ticket, full view: the ticket panel of the bought type shows the price and
	/// the result under its scratch layer. Holding validate scratches under the cursor; once the
	/// player has scratched for SCRATCH_DURATION seconds, the next validate press hands the result
	/// back through OnCompleted. Each ticket's scratch zone is expected at the ticket's origin.
	/// </summary>
	public class ScratchTicketViewPanel : MonoBehaviour
	{
		private const float SCRATCH_DURATION = 1f;
		private const int SCRATCH_RADIUS = 24;

		[SerializeField]
		private ScratchTicketPanel[] _tickets;

		private ScratchTicketPanel _ticket;
		private ScratchTicketObject _data;
		private float _scratch_time;

		public event Action<ScratchTicketObject> OnCompleted;

		private void Start()
		{
			// The view starts hidden unless Show ran before Start.
			if(_ticket == null)
				gameObject.SetActive(false);
		}

		private void Update()
		{
			if(_ticket == null)
				return;

			if(_scratch_time >= SCRATCH_DURATION)
			{
				if(InputManager.instance.Actions.validate.WasPressed)
				{
					_ticket = null;
					if(OnCompleted != null)
						OnCompleted(_data);
				}
			}
			else if(InputManager.instance.Actions.validate.IsPressed)
			{
				_scratch_time += Time.deltaTime;
				Vector2 local = _ticket.transform.InverseTransformPoint(CursorBehaviour.instance.transform.position);
				_ticket.Scratch(local - _ticket.Scratch_Zone.min, SCRATCH_RADIUS);
			}
		}

		public void Show(ScratchTicketObject data)
		{
			_data = data;
			_scratch_time = 0f;
			_ticket = null;
			gameObject.SetActive(true);

			foreach(ScratchTicketPanel ticket in _tickets)
			{
				ticket.gameObject.SetActive(ticket._ticket_type == data.type);
				if(ticket._ticket_type == data.type)
					_ticket = ticket;
			}

			_ticket.SetData(data.stats.GetUsablePrice(), data.money);
		}

		public void Hide()
		{
			_ticket = null;
			gameObject.SetActive(false);
		}
	}
}
