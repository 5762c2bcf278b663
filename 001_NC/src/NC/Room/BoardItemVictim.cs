/*
 * Shows a victim as a board item, naming the object after its id and labelling it with its name.
 */
using UnityEngine;
using TMPro;

namespace NC.Room
{
	public class BoardItemVictim : BoardItem
	{
		[SerializeField] private TextMeshProUGUI _text;

		public void SetVictim(NC.Investigation.InvestigationVictim victim)
		{
			Victim = victim;
			name = "Victim #" + Victim.id;
			_text.text = Victim.name;
		}

		public Investigation.InvestigationVictim Victim { get; private set; }
	}
}
