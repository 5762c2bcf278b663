/*
 * Shows dialog choice buttons with a staggered appearance, moves a highlight through the visible
 * ones with the move axis, confirms with validate, and reports the chosen index through
 * OnChoiceSelected. Show fills the buttons in order and subscribes OnSelection to each one.
 * OnSelection reports the index and calls Hide, which completes the tween, hides every button and
 * unsubscribes. Update handles input only while the panel is visible and at least one button is
 * visible. It also shifts the panel left when its rightmost button passes the screen edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using NC;
using NC.Inputs;


namespace NC.Dialogs.Display
{
	public class DialogChoiceAnimator : MonoBehaviour
	{
		[SerializeField]
		private List<DialogChoiceButton> _dialog_choices;

		[SerializeField]
		private RectTransform _choice_arrow_mask;

		[SerializeField]
		private UnityEngine.UI.Image _choice_arrow;

		private Vector3 _choice_arrow_mask_origin_pos, _choice_arrow_mask_origin_size;

		private Sequence _choices_sequence;

		public Action<int> OnChoiceSelected;

		private float _speed;

		private Configurator _configurator;

		private bool _visible;

		private int _selection_id;
		/// <summary>
		/// Makes one stick push move the highlight by one step; it is set again only when the stick
		/// returns within 0.25 of centre.
		/// </summary>
		private bool _can_move = true;

		/// <summary>
		/// Panel x saved in Start; Show restores it, which undoes any leftward shift from
		/// CheckInputs.
		/// </summary>
		private float _x_offset;

		void OnRectTransformDimensionsChange()
		{
			if(_configurator != null)
			{
				float speed = _speed * _configurator.game_props.dialog_choice_appear_factor;
				if(gameObject.activeInHierarchy && _choices_sequence != null)
				{
					// Goto moves the appear sequence to half of one button's duration and keeps it
					// playing.
					_choices_sequence.Goto(speed/2, true);
				}
			}
		}


		Camera cam;

		// Use this for initialization
		void Start()
		{
			_configurator = Configurator.instance;
			if( _configurator == null || _configurator.game_props == null)
            {
                Debug.LogError("Configurator is not valid");
            }
			_speed = _configurator.game_props.normal_dialog;

			_x_offset = GetComponent<RectTransform>().position.x;

			Hide();
		}

		public void Update()
		{
			if( !_visible)
			{
				return;
			}

			bool skip_checks = true;
			foreach(DialogChoiceButton dlg in _dialog_choices)
			{
				if( dlg.visible)
				{
					skip_checks = false;
					break;
				}
			}

			if( skip_checks)
			{
				return;
			}

			// hack for when we are too much to the right, and we need to drag go back
			CheckInputs();
		}

		void  CheckInputs()
		{
			Vector3 max_x  = new Vector3();
			foreach(DialogChoiceButton dlg in _dialog_choices)
			{
				Vector3[] points = new Vector3[4];
				dlg.GetComponent<RectTransform>().GetWorldCorners(points);

				// Keeps the top-right corner (index 2) with the largest x; the zero check seeds it
				// with the first button.
				max_x = max_x == Vector3.zero || max_x.x < points[2].x ? points[2] : max_x;
			}


			// The camera is cached; if there is no main camera, an object named CameraUI is used
			// instead.
			if( cam == null)
			{
				cam = Camera.main;
				if( cam == null)
				{

					GameObject c = GameObject.Find("CameraUI");
					if(c != null)
					{
						cam = c.GetComponent<Camera>();
					}
				}
			}
			float max_screen = cam.ViewportToScreenPoint(Vector2.one).x;
			// Example: a rightmost corner at 2000 with a camera edge at 1920 moves the panel 80
			// units left.
			if(max_x.x > max_screen)
			{
				Vector3 pos = GetComponent<RectTransform>().position;
				pos.x -= max_x.x - max_screen;
				GetComponent<RectTransform>().position = pos;
			}

			InputActionSet actions = NC.Inputs.InputManager.instance.Actions;

			if(!_can_move)
			{
				_can_move = Mathf.Abs(actions.move.Y) < 0.25f;
			}

			bool move_up = actions.move.Y > 0.25f && _can_move;
			bool move_down = actions.move.Y < -0.25f && _can_move;
			bool press = actions.validate.WasPressed;

			// With a controller and no highlight yet, a down move is forced, so the first visible
			// choice is highlighted at once (-1 becomes 0).
			if( actions.IsController() && _selection_id == -1)
			{
				move_down = true;
			}

			if( move_down || move_up)
			{
				_can_move = false;

				int move_dir = move_up ? -1 : 1;

				// Exit currently highlighted choice
				if(_selection_id >= 0 && _selection_id < _dialog_choices.Count)
				{
					_dialog_choices[_selection_id].PointerExit();
				}

				// Steps with wrap-around until a visible button is found, and Update calls this
				// only when one exists. Example: three buttons and selection 0, moving up gives
				// -1, which wraps to 2.
				do
				{
					_selection_id += move_dir;

					if( _selection_id < 0)
					{
						_selection_id = _dialog_choices.Count-1;
					}

					if( _selection_id >= _dialog_choices.Count)
					{
						_selection_id = 0;
					}
				}
				while( !_dialog_choices[_selection_id].visible);

				_dialog_choices[_selection_id].PointerEnter();
			}

			// Validate clicks only a selection that is in range and visible.
			if( press && (_selection_id>=0 && _selection_id < _dialog_choices.Count) && _dialog_choices[_selection_id].visible)
			{
				_dialog_choices[_selection_id].Click();
			}
		}

		/// <summary>
		/// Hide choice animation
		/// </summary>
		public void Hide()
		{
			_visible = false;

			if (_choices_sequence != null)
			{
				_choices_sequence.Complete();
			}

			// Initialize sequence
			_choices_sequence = DOTween.Sequence();

			foreach(var choice in _dialog_choices)
			{
				choice.Hide();

				// Pairs with the += in Show so a reused button does not report twice; at Start
				// there is nothing to remove.
				choice.OnSelection -= OnSelection;
			}

			_selection_id = -1;
		}

		/// <summary>
		/// Triggered to display a choice list
		/// </summary>
		/// <param name="choice_list">Actualise the containing choices and show</param>
		public void Show(List<string> choice_list)
		{
			// Ignored while already visible, so a second Show before Hide neither subscribes again
			// nor replays the animation.
			if( !_visible)
			{
				if(_dialog_choices == null)
				{
					Debug.LogError("Unable to find dialog choices.");
				}

				Vector3 pos = GetComponent<RectTransform>().position;
				pos.x = _x_offset;
				GetComponent<RectTransform>().position = pos;

				_visible = true;
				_choices_sequence = DOTween.Sequence();

				float speed = _speed * _configurator.game_props.dialog_choice_appear_factor;

				// An empty or null list still marks the panel visible; Update then finds no
				// visible button and does nothing until Hide.
				if( choice_list == null || choice_list.Count == 0)
				{
					return;
				}

				int delay_index = 1;
				for(int i=0; i<choice_list.Count; i++)
				{
					if( i < _dialog_choices.Count && _dialog_choices[i] != null )
					{
						var dialog_choice = _dialog_choices[i];
						
						// set choice
						dialog_choice.SetContent(choice_list[i]);

						dialog_choice.OnSelection += OnSelection;

						// Joined tweens all start with the sequence, so delays of 0.03 s times
						// delay_index stagger the buttons (0.03, 0.06, 0.09 s for three), and
						// OnStart calls Appear on each button when its delay ends.
						_choices_sequence.Join(dialog_choice.transform.DOMoveY(dialog_choice.transform.position.y, speed).ChangeStartValue(dialog_choice.transform.position).SetDelay(0.03f * delay_index).OnStart(dialog_choice.Appear).SetEase(Ease.OutExpo));

						delay_index++;
					}
					else
					{
						// Entries beyond the number of buttons are logged and dropped.
						Debug.LogError("No dialog button with id #"+i+" could be found.");
					}
				}

				_selection_id = -1;
			}
		}

		private bool OnSelection(NC.UI.Menu.ChoiceButton selected_button)
		{
			if( selected_button != null)
			{
				if(OnChoiceSelected != null)
				{
					// The cast and IndexOf give -1 for a button outside the list; nothing is
					// reported, but the panel still hides.
					int idx = _dialog_choices.IndexOf(selected_button as DialogChoiceButton);
					if(idx != -1)
					{
						OnChoiceSelected(idx);
					}
				}
			}

			Hide();
			return true;
		}

		public void SetSpeed(float new_speed)
		{
			_speed = new_speed;
		}
	}
}
