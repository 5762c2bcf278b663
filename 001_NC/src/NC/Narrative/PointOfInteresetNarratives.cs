/*
 * Asset holding localized variants of a point-of-interest text; GetNarrative returns the dialog
 * file of the entry DialogTextI18N.GetLocalizedDialogContent selects.
 */
using System.Collections.Generic;

using UnityEngine;

using NC.Dialogs;

namespace NC.Narrative
{
	[CreateAssetMenu( fileName = "PoI TextsRoaming", menuName = "Night Call/Narrative/Texts PoIs" )]
	public class PointOfInteresetNarratives : ScriptableObject
	{
		public List<DialogTextI18N> texts;

		public TextAsset GetNarrative ( )
		{
			var content = DialogTextI18N.GetLocalizedDialogContent( texts );
			return content.dialog_file;
		}
	}
}
