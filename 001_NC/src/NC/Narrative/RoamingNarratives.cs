/*
 * Asset grouping localized dialog files by situation: roaming, newspaper, radio and running out of
 * gas. Each getter hands its list to DialogTextI18N.GetLocalizedDialogContent and returns the
 * dialog file of the selected entry.
 */
using System.Collections.Generic;

using UnityEngine;

using NC.Dialogs;

namespace NC.Narrative
{
	[CreateAssetMenu( fileName = "Narrative Texts Roaming", menuName = "Night Call/Narrative/Texts Roaming" )]
	public class RoamingNarratives : ScriptableObject
	{
		public List<DialogTextI18N> roaming;
		public List<DialogTextI18N> newspaper;
		public List<DialogTextI18N> radio;
		public List<DialogTextI18N> out_of_gas;
		public List<DialogTextI18N> out_of_gas_game_over;

		public TextAsset GetRandomRoamingNarrative ( )
		{
			// Only this getter checks its list: a null or empty roaming list returns null instead
			// of calling the selector.
			if ( roaming != null && roaming.Count != 0 )
			{
				var content = DialogTextI18N.GetLocalizedDialogContent( roaming );
				return content.dialog_file;
			}
			
			return null;
		}

		public TextAsset GetNewspaperNarrative ( )
		{
			var content = DialogTextI18N.GetLocalizedDialogContent( newspaper );
			return content.dialog_file;
		}

		public TextAsset GetRadioNarrative ( )
		{
			var content = DialogTextI18N.GetLocalizedDialogContent( radio );
			return content.dialog_file;
		}

		public TextAsset GetOutOfGasNarrative ( bool game_over )
		{
			var content = DialogTextI18N.GetLocalizedDialogContent( game_over ? out_of_gas_game_over : out_of_gas );
			return content.dialog_file;
		}
	}
}
