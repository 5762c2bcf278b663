/*
 * Base class for one options section, which sits on a navigable choice menu. A subclass adds its
 * rows in CreateComponents and sets up the action display in ConfigureAction. Start builds the
 * rows before the base Start runs. Each CreateComponent call instantiates the option prefab under
 * _panel and adds it to _menu_choices. While the section is active, Update hides it and raises
 * OnBack on cancel. With a controller, left steps the selected row back and right or validate
 * steps it forward.
 */
using DG.Tweening;
using InControl;
using NC.I18N;
using NC.Inputs;
using NC.UI.Menu;
using NC.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NC.UI.MainMenu {
	public abstract class OptionsSubMenu : ChoiceButtonNavigableMenu {
		[SerializeField]
		private OptionComponent	_option_prefab = null;
		[SerializeField]
		protected Text				_title = null;
		[SerializeField]
		protected GameObject		_panel = null;

		protected string _title_key = null;

		/// <summary>
		/// The explicit cast assumes every selectable choice is an OptionComponent, which holds for
		/// rows added through CreateComponent.
		/// </summary>
		public OptionComponent Option {
			//return selected option component if there is one
			get { ChoiceButton c = base.Selection; if (c != null) return (OptionComponent)c; return null; }
		}

		//==============================================================================================
		//		Monobehaviour
		//==============================================================================================

		protected OptionsSubMenu() { }
		public event System.Action OnBack = null;


        private void OnEnable() {
			// On the first enable the title's text is cached as the localization key. Later
			// enables reuse that key, because the text itself is overwritten below.
			if (string.IsNullOrEmpty(_title_key)) {
				_title_key = _title.text;
			}
			// For a key K, the title becomes the translation of "UI.MENU.OPTIONS", a space, and
			// the translation of K, all upper-cased on the next line.
			_title.text = LocalizationManager.instance.GetLocalizedString("UI.MENU.OPTIONS") + " " + LocalizationManager.instance.GetLocalizedString(_title_key);
			_title.text = _title.text.ToUpper();
        }

        /// <summary>
        /// The rows are created first so they are already in _menu_choices when base.Start runs.
        /// </summary>
        protected override void Start() {
			CreateComponents();
			base.Start();
		}

		protected override void Update() {
			base.Update();
			
			// Hide runs before OnBack, so the section is inactive by the time the listener shows
			// the top level again.
			if (InputManager.instance.Actions.cancel.WasPressed) {
				Hide();
				if (OnBack != null) {
					OnBack.Invoke();
				}
			}
			if (InputManager.instance.Actions.IsController()) {
				if (InputManager.instance.Actions.move.Left.WasPressed) {
					if (Option != null) {
						Option.Previous();
					}
				}
				// On a controller, validate advances the selected row just as right does.
				if (InputManager.instance.Actions.move.Right.WasPressed || InputManager.instance.Actions.validate.WasPressed) {
					if (Option != null) {
						Option.Next();
					}
				}
			}
		}

		protected abstract void CreateComponents();

		//create a new option component with the given data
		public OptionComponent CreateComponent(string key, string[] values, int selected_index, System.Action<int> on_selected, bool localize_value = true, bool can_cycle = true) {
			// Each call appends one row to _panel, so the order of calls sets the order of rows on
			// screen.
			GameObject option_go = GameObject.Instantiate(_option_prefab.gameObject) as GameObject;
			option_go.transform.SetParent(_panel.transform);
			option_go.SetActive(true);
			// Reparenting keeps world scale by default, so the local scale is reset to keep rows
			// at prefab size.
			option_go.transform.localScale = Vector3.one;

			OptionComponent opt = option_go.GetComponent<OptionComponent>();
			opt.SetData(key, values, selected_index, on_selected, localize_value, can_cycle);
			_menu_choices.Add(opt);

			return opt;
		}

		//==============================================================================================
		//		Public methods
		//==============================================================================================

		public void Show(ActionDisplayPanel actions_display) {
			this.gameObject.SetActive(true);
			ConfigureAction(actions_display);
		}

		public virtual void Hide() {
			this.gameObject.SetActive(false);
		}

		protected abstract void ConfigureAction(ActionDisplayPanel action_display);
	}
}
