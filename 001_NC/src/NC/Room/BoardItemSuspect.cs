/*
 * Draws a suspect as a polaroid on the board. SetSuspect fills in the picture and name, SetState
 * tints and pins it by state, and the selection methods toggle a background image. Overrides point
 * pin placement and scaling at the pin and the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using NC.Investigation;
using TMPro;

namespace NC.Room
{
	public class BoardItemSuspect : BoardItem
	{
		[SerializeField] private Image _frame;
		[SerializeField] private Image _polaroid;
		[SerializeField] private Image _profile_picture;
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Image _pin;
		[SerializeField] private Image _selection_background;

		public void SetSuspect(InvestigationSuspect suspect)
		{
			this.suspect = suspect;
			name = "Suspect #" + suspect.passenger.name;

			// Uses the first thumbnail, so the passenger needs at least one.
			_profile_picture.sprite = suspect.passenger.thumbnails[0];
            _text.text = suspect.name;
		}

		public void SetState(EBoardItemState s)
		{
			state = s;

			// Dismissed by cop is darkened to 15% grey and unpinned; dismissed by player is 50%
			// grey and keeps its pin.
			switch(state)
			{
				case EBoardItemState.Normal:
					_polaroid.color = Color.white;
					_pin.gameObject.SetActive(true);
					break;

				case EBoardItemState.DismissedByCop:
					_polaroid.color = Color.Lerp(Color.black, Color.white, 0.15f);
					_pin.gameObject.SetActive(false);
					break;

				case EBoardItemState.DismissedByPlayer:
					_polaroid.color = Color.Lerp(Color.black, Color.white, 0.5f);
					_pin.gameObject.SetActive(true);
					break;
			}

			// The photo takes the same tint as the polaroid, including a tint kept from an earlier
			// call when the state matches no case.
			_profile_picture.color = _polaroid.color;
		}

		public void ShowSelectionBackground()
		{
			_selection_background.enabled = true;
		}

		public void HideSelectionBackground()
		{
			_selection_background.enabled = false;
		}

		public InvestigationSuspect suspect { get; private set; }
		public Image pin { get { return _pin; } }
		public override Vector3 pin_position { get { return _pin.transform.position + new Vector3(-0.025f, 0.005f); } }
		public override Transform transform_to_scale { get { return _frame.transform; } }
	}
}
