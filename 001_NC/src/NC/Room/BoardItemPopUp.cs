/*
 * Base for board item popups, giving subclasses a title and two text fields to fill in SetContent.
 */
using NC.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NC.Room
{
	public abstract class BoardItemPopUp : UIPopUp
	{
		[SerializeField] protected TextMeshProUGUI _title;
		[SerializeField] protected TextMeshProUGUI _content1;
		[SerializeField] protected TextMeshProUGUI _content2;

		public abstract void SetContent(BoardItem item);
	}
}
