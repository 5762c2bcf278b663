/*
 * A choice button that hides itself through the base Hide at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NC.Dialogs.Display
{
	public class DialogChoiceButton : NC.UI.Menu.ChoiceButton
	{
		protected void Start()
		{
			base.Hide();
		}
	}
}
