/*
 * Fills a suspect popup with the suspect's name and bio, hides the action prompt and shows a state
 * icon panel. SetContent keeps the item so that Refresh can redraw it later.
 */
using NC.I18N;
using NC.Investigation;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Room
{
	public class BoardItemPopUpSuspect : BoardItemPopUp
	{
		[SerializeField] protected GameObject _hidden_panel;
		[SerializeField] protected Image _hidden_icon;

		private BoardItemSuspect _suspect;

		public override void SetContent(BoardItem item)
		{
			// Other item types are ignored.
			if(item is BoardItemSuspect)
			{
				_suspect = item as BoardItemSuspect;

				Refresh();
			}
		}

		public void Refresh()
		{
			if(_suspect == null)
				return;

			_title.text = _suspect.suspect.name;
			_content1.text = _suspect.suspect.bio;
			_content1.GetComponent<LocalizedText>().UpdateKeyAndTextContent();

			_action_prompt.gameObject.SetActive(false);

			// Normal uses icon 1 and DismissedByPlayer uses icon 0; any other state hides the
			// panel.
			if(_suspect.state == EBoardItemState.Normal)
			{
				_hidden_panel.SetActive(true);
				_hidden_icon.sprite = RoomFlow.instance.hidden_icons[1];
			}
			else if(_suspect.state == EBoardItemState.DismissedByPlayer)
			{
				_hidden_panel.SetActive(true);
				_hidden_icon.sprite = RoomFlow.instance.hidden_icons[0];
			}
			else
			{
				_hidden_panel.SetActive(false);
			}
		}
	}
}
