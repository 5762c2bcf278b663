/*
 * Shows a guessed clue as a board note whose title text is a localization key, resolved right away
 * through LocalizedText.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NC.Room
{
	public class BoardItemGuess : BoardItem
	{
		[SerializeField] private TextMeshProUGUI _clue_text;
		[SerializeField] private Image _stroke;
		[SerializeField] private Sprite[] _strokes;

		public void SetGuess(RoomInvestigationBoard board, NC.Investigation.InvestigationClue guess)
		{
			// Only a new clue rerolls the stroke and adds a tilt of -5 to 5 degrees, so repeated
			// calls don't keep rotating the note.
			bool should_rotate = (Guess != guess);
			Guess = guess;
			name = "Guess #" + guess.id;

			_clue_text.text = guess.id + ".title";
			_clue_text.GetComponent<NC.I18N.LocalizedText>().UpdateKeyAndTextContent();

			if (should_rotate)
			{
				if (_strokes.Length > 0)
					_stroke.sprite = _strokes[Random.Range(0, _strokes.Length)];

				transform.Rotate(0f, 0f, Random.Range(-5f, 5f));
			}
		}

		public NC.Investigation.InvestigationClue Guess { get; private set; }

		public override bool show_popup_on_focus { get { return false; } }
	}
}
