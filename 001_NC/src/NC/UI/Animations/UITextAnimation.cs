/*
 * MonoBehaviour holding an inspector-assigned UI Text and two fonts, italic and regular, each
 * paired with a color, and exposing two public parameterless methods named after them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NC.UI.Animations
{
	public class UITextAnimation : MonoBehaviour
	{
		[SerializeField] private Font _italic;
		[SerializeField] private Color _italic_color;
		[SerializeField] private Font _regular;
		[SerializeField] private Color _regular_color;
		[SerializeField] private Text _text;

		public void ChangeFontToItalic()
		{
		}
		public void ChangeFontToRegular()
		{
		}

	}
}
