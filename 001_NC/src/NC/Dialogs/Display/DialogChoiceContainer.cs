using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using NC.Music;
using NC.Inputs;

namespace NC.Dialogs.Display
{
    [System.Obsolete("Not used anymore", true)]
    [RequireComponent(typeof(Animator))]
    public class DialogChoiceContainer : MonoBehaviour
	{
		[SerializeField]
		private List<DialogChoice> _choices;

		[SerializeField]
		private List<Sprite> _choice_backgrounds;

		public System.Action<int> OnAnswerSelection { get; internal set;}

		// Animator anim
		private Animator _animator;


        private DialogChoice _highlighted_choice;

        private bool _active, _is_closing;

		// Use this for initialization
		void Start ()
		{
			_animator = GetComponent<Animator>();
			_active = false;
			_is_closing = false;
			_highlighted_choice = null;
		}

		// Update is called once per frame
		void Update ()
		{
			if(_active)
			{
				InputActionSet actions = NC.Inputs.InputManager.instance.Actions;

				bool move_up 	= actions.move.Up.WasPressed;
				bool move_down 	= actions.move.Down.WasPressed;

				if(move_up || move_down)
				{
					if(_highlighted_choice == null)
					{	
						// Highlight first choice
						_choices[0].HighlightChoice();
					}
					else
					{
						int i = _choices.IndexOf(_highlighted_choice);

						int j = i;
						do
						{
							j = move_up ? j-1 : j+1;

							// The index wraps around, for example going up from 0 reaches Count-1.
							j = j < 0 ? _choices.Count-1 : (j >= _choices.Count ? 0 : j);

							// Is it a valid choice? Highlight only if valid choice
							if( _choices[j].is_set)
							{
								if(_highlighted_choice != null)
								{
									_highlighted_choice.ExitChoice();
								}

								_choices[j].HighlightChoice();
								
								break;
							}
						} while (i != j);
					}
				}


				// Keyboard validation
				if(_highlighted_choice != null && actions.validate.WasPressed)
				{
					_highlighted_choice.OnButtonClick();
				}
			}
		}

		/// <summary>
		/// Synchronizes the visibility state of this containter
		/// </summary>
		/// <param name="choices">Choices.</param>
		public void ActiveChoices(List<string> choices)
		{
			// do not allow if choices are already active.
			if(!_active && !_is_closing)
			{
				// Secure
				for(int i=0; i<_choices.Count; i++)
				{
					if(i < choices.Count)
					{
						// Slots that are already filled keep their text, so they must be cleared
						// with DisableChoice before they can be reused.
						if(!_choices[i].is_set)
						{
							// Each filled choice gets a random background from the list.
							_choices[i].SetChoice(choices[i], _choice_backgrounds[Random.Range(0, _choice_backgrounds.Count)]);
							_choices[i].OnSelection = this.OnSelection;
							_choices[i].OnHighlighted = this.OnHighlighted;
						}
					}
					else
					{
						_choices[i].DisableChoice();
					}
				}
				
				_animator.SetTrigger("Appear");
				
				_active = true;
			}
		}

		void OnHighlighted(DialogChoice highlighted_choice)
		{
			if(_active)
			{
				_highlighted_choice = highlighted_choice;
			}

			if( MusicManager.instance != null)
			{
				MusicManager.instance.PlayOneShot("mouse_over_choice");
			}
			else
			{
				Debug.LogError("Music Manager is null");
			}
		}

		/// <summary>
		/// Disappear all choices
		/// </summary>
		public void Disappear()
		{
			if( !_is_closing && _active)
			{
				_highlighted_choice = null;
				
				_active = false;
				_is_closing = true;
				
				_animator.SetTrigger("Disappear");
			}
		}

		void OnSelection(DialogChoice dialog_choice)
		{
			// Disappear runs before the event fires, so a handler that reopens the choices is not
			// blocked by _active.
			this.Disappear();

			// Fire external selection event
			if( OnAnswerSelection != null)
			{
				OnAnswerSelection(_choices.IndexOf(dialog_choice));
			}
		}

		/// <summary>
		/// Synchronized callback attached to Animator State
		/// </summary>
		public void SyncAppeareance(int choice_id)
		{
			if(choice_id >= 0 && choice_id < _choices.Count)
			{
				DialogChoice choice = _choices[choice_id];
				if( choice.is_set)
				{
					choice.Appear();
				}
			}
		}

		/// <summary>
		/// Synchronized callback attached to Animator State
		/// Whe the triggered is the last choice has disappeared.
		/// invoked by the state  Disappear
		/// </summary>
		public void SyncDisappeareance(int choice_id)
		{
			if(choice_id >= 0 && choice_id < _choices.Count)
			{
				DialogChoice choice = _choices[choice_id];
				if( choice.is_set)
				{
					choice.Disappear();
				}
			}

			// Check whether choice_id is last choice. If so, allow for active flag to be true
			_is_closing = !(choice_id == (_choices.Count-1));
		}
	}
}
