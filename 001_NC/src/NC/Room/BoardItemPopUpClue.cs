/*
 * Fills a popup for a clue item. The title and first line get localization keys built from the
 * clue id. The second line lists the sources of the clue and its stacked clues, with counts. A
 * panel shows an icon that depends on the item state, and Refresh rebuilds everything from the
 * last clue shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NC.I18N;
using System.Collections.Generic;

namespace NC.Room
{
	public class BoardItemPopUpClue : BoardItemPopUp
	{
		[SerializeField] protected GameObject _hidden_panel;
		[SerializeField] protected Image _hidden_icon;

		private BoardItemClue _clue;

		public override void SetContent(BoardItem item)
		{
			// Items that are not clues leave the popup unchanged.
			if(item is BoardItemClue)
			{
				_clue = item as BoardItemClue;
				
				_title.text = _clue.Clue.id + ".source";
				_title.GetComponent<LocalizedText>().UpdateKeyAndTextContent();

				_content1.text = _clue.Clue.id + ".title";
				_content1.GetComponent<LocalizedText>().UpdateKeyAndTextContent();

				_content2.text = "clue.source." + _clue.Clue.source.ToString().ToLower();
				
				// Counts sources by key, starting the clue's own source at 1. For example, own
				// source A plus stacked clues A and B gives "A x2, B".
				Dictionary<string, int> clue_sources = new Dictionary<string, int>();
				clue_sources.Add("clue.source." + _clue.Clue.source.ToString().ToLower(), 1);
				foreach(var clue in _clue.stacked_clues)
				{
					string key = "clue.source." + clue.source.ToString().ToLower();

					if(!clue_sources.ContainsKey(key))
						clue_sources.Add(key, 0);

					clue_sources[key] += 1;
				}

				_content2.text = string.Empty;
				// LocalizedText is disabled because the text is now built from strings localized
				// here, not from a single key.
				_content2.GetComponent<LocalizedText>().enabled = false;
				bool first_loop = true;
				foreach(var kv in clue_sources)
				{
					if(!first_loop)
						_content2.text += ", ";

					first_loop = false;

					_content2.text += LocalizationManager.instance.GetLocalizedString(kv.Key);

					if(kv.Value > 1)
						_content2.text += " x" + kv.Value;
				}

				_action_prompt.gameObject.SetActive(true);

				if(_clue.state == Investigation.EBoardItemState.Normal)
				{
					_hidden_panel.SetActive(true);
					_hidden_icon.sprite = RoomFlow.instance.hidden_icons[1];
				}
				else if(_clue.state == Investigation.EBoardItemState.DismissedByPlayer)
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

		public void Refresh()
		{
			if(_clue == null)
				return;

			SetContent(_clue);
		}
	}
}
