using UnityEngine;
using UnityEngine.UI;

namespace NC.Dialogs.Display
{
	[RequireComponent(typeof(Animator))]
	public class DialogChoice : MonoBehaviour
	{

		// The Text representing the choice
		[SerializeField]
		private Text _text;

		[SerializeField]
		private Image _bg_renderer;

		[SerializeField]
		private UnityEngine.UI.UIPartAppeareanceChoices _appeareance_choice;

		// Animator
		private Animator _animator;

		// Content of the choice
		private string _choice_string;

		private GameProperties _game_props;

		/// <summary>
		/// Callback to trigger when this DialogChoice has been selected.
		/// </summary>
		public System.Action<DialogChoice> OnSelection;

		/// <summary>
		/// Callback to trigger when this DialogChoice is highlighted.
		/// </summary>
		public System.Action<DialogChoice> OnHighlighted;

		private bool _clickable;

		/// <summary>
		/// Is this choice set? Or empty
		/// </summary>
		/// <value><c>true</c> if this instance is set; otherwise, <c>false</c>.</value>
		public bool is_set
		{
			get
			{
				return !string.IsNullOrEmpty(_choice_string);
			}
		}

		/// <summary>
		/// Awake
		/// </summary>
		private void Awake()
		{
			_animator = GetComponent<Animator>();

			// Getting game properties from game's configurator
			_game_props = Configurator.instance.game_props;
		}


        /// <summary>
        /// Sets the choice
        /// </summary>
        /// <param name="v">Choice string</param>
        /// <param name="bg">Optional - Background sprite</param>
		public void SetChoice(string v, Sprite bg=null)
		{
			// stock choice_string and display
			_choice_string = v;
			_text.text = _choice_string;

			// Set up background
			_bg_renderer.sprite = bg;
		}

		/// <summary>
		/// Disable the choice
		/// </summary>
		public void DisableChoice()
		{
			// A null string makes is_set false, which is how the container skips this slot.
			SetChoice(null, null);
		}

		/// <summary>
		/// Callback OnPointer click
		/// </summary>
		public void OnButtonClick()
		{
			// A click counts only when the choice was marked ready, and afterwards it is always
			// disarmed, so a double click selects once.
			if( OnSelection != null && _clickable)
			{
				OnSelection(this);
			}

			_clickable = false;
		}

		/// <summary>
		/// Switch the color to normal
		/// </summary>
		public void SwitchColorsToNormal()
		{
			_appeareance_choice.SetColors(_game_props.choice_appear_left, _game_props.choice_appear_right);
		}


		/// <summary>
		/// Switch the color to hightlight
		/// </summary>
		public void SwitchColorsToHighlight()
		{
			_appeareance_choice.SetColors(_game_props.choice_highlight_left, _game_props.choice_highlight_right);
		}

		/// <summary>
		/// Trigger appear animation
		/// </summary>
		public void Appear(bool highlight=false)
		{
			// Every animation trigger disarms clicking; SetReadyForClick must be called again, for
			// example from an animation event.
			SetNotReadyForClick();
			_animator.SetTrigger("Appear");

			if( highlight)
			{
				HighlightChoice();
			}
		}

		/// <summary>
		/// Trigger disappear animation
		/// </summary>
		public void Disappear()
		{
			SetNotReadyForClick();
			_animator.SetTrigger("Disappear");
		}

		/// <summary>
		/// Trigger highlight animation
		/// </summary>
		public void HighlightChoice()
		{
			SetNotReadyForClick();
			_animator.SetTrigger("Highlight");

			if( OnHighlighted != null)
			{
				OnHighlighted(this);
			}
		}

		/// <summary>
		/// Trigger highlight exit animation
		/// </summary>
		public void ExitChoice()
		{
			SetNotReadyForClick();
			_animator.SetTrigger("HighlightExit");
		}

		/// <summary>
		/// When the choice is not ready to be clicked but visible
		/// ie with a color changing animation
		/// </summary>
		public void SetReadyForClick()
		{
			_clickable = true;
		}

		/// <summary>
		/// When the choice cannot be clicked
		/// </summary>
		public void SetNotReadyForClick()
		{
			_clickable = false;
		}
	}
}
