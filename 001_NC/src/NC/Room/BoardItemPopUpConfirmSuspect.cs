/*
 * Confirm blinks the action prompt and then hides the popup; Cancel hides it at once; SetContent
 * does nothing.
 */
using UnityEngine;

namespace NC.Room
{
	public class BoardItemPopUpConfirmSuspect : BoardItemPopUp
	{
		public override void SetContent(BoardItem item)
		{
		}

		public void Confirm()
		{
			BlinkAction(_action_prompt, null, () => { Hide(); });
		}

		public void Cancel()
		{
			Hide();
		}
	}
}
