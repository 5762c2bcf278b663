/*
 * Runs the top level of the options screen and moves the player into and out of its general, video
 * and audio sub-menus. Start subscribes to each sub-menu's OnBack and to each button's
 * OnSelection, so a button opens its sub-menu and backing out returns here. _current_section is
 * set while a sub-menu is open, and Update does nothing during that time. Every transition stores
 * the current frame in _last_action_frame, and input_blocked ignores input for 20 frames after it.
 * ShowTopMenu writes to _actions_display, so Show has to supply the panel before Start runs.
 */
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using InControl;
using NC.I18N;
using NC.Inputs;
using NC.Music;
using NC.Utils;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NC.UI.MainMenu {
	public class OptionsMenu : NC.UI.Menu.ChoiceButtonNavigableMenu {
		[SerializeField]
		private GameObject	_top_level;
		[SerializeField]
		private OptionsSubMenu	_general;
		[SerializeField]
		private NC.UI.Menu.ChoiceButton	_general_button;
		[SerializeField]
		private OptionsSubMenu	_video;
		[SerializeField]
		private NC.UI.Menu.ChoiceButton	_video_button;
		[SerializeField]
		private OptionsSubMenu	_audio;
		[SerializeField]
		private NC.UI.Menu.ChoiceButton	_audio_button;

		protected ActionDisplayPanel	_actions_display;

		protected int		_index;
		/// <summary>
		/// True for 20 frames after the last transition: if the top level was shown on frame 100,
		/// input is ignored through frame 119 and accepted again on frame 120 (120 - 100 is not
		/// below 20).
		/// </summary>
		public bool		input_blocked { get { return Time.frameCount - _last_action_frame < 20; } }
		protected int		_last_action_frame;
		private OptionsSubMenu	_current_section = null;

		#region Events
		public event Action<OptionsMenu> OnBack;
		#endregion

		//==============================================================================================
		//		Monobehaviour
		//==============================================================================================

		protected override void Start() {
			base.Start();
			_general.OnBack += BackFromSubmenu;
			// input_blocked is read after ShowSubmenu, and a successful open has just restamped
			// _last_action_frame, so at that point it is already true.
			_general_button.OnSelection += (NC.UI.Menu.ChoiceButton b) => { ShowSubmenu(_general); return !input_blocked; };
			// The video sub-menu exists only while the main-menu scene is loaded; in any other
			// scene its panel and button are destroyed, which is why ShowTopMenu null-checks
			// _video.
			if (SceneManager.GetSceneByName(NCScenes.GetSceneName(NCScenes.eScenes.mainmenu)).IsValid()) {
				_video.OnBack += BackFromSubmenu;
				_video_button.OnSelection += (NC.UI.Menu.ChoiceButton b) => { ShowSubmenu(_video); return !input_blocked; };
			} else {
				Destroy(_video.gameObject);
				Destroy(_video_button.gameObject);
			}
			_audio.OnBack += BackFromSubmenu;
			_audio_button.OnSelection += (NC.UI.Menu.ChoiceButton b) => { ShowSubmenu(_audio); return !input_blocked; };
			ShowTopMenu();
		}

		protected override void Update() {
			// Top-level navigation and cancel run only when no sub-menu is open and the 20-frame
			// block has expired, so a press that closed a sub-menu cannot also fire OnBack here.
			if (_current_section == null && !input_blocked) {
				base.Update();
				if (InputManager.instance.Actions.cancel.WasPressed) {
					if (OnBack != null) {
						OnBack.Invoke(this);
					}
				}
			}
		}

		//==============================================================================================
		//		Public methods
		//==============================================================================================

		public void Show(ActionDisplayPanel actions_display) {
			_actions_display = actions_display;
			this.gameObject.SetActive(true);
			ShowTopMenu();
		}

		//==============================================================================================
		//		Private methods
		//==============================================================================================

		private void ShowTopMenu() {
			_general.gameObject.SetActive(false);
			if (_video != null) {
				_video.gameObject.SetActive(false);
			}
			_audio.gameObject.SetActive(false);

			_top_level.SetActive(true);
			_current_section = null;
			// Stamps the return to the top level, which starts a fresh 20-frame input block.
			_last_action_frame = Time.frameCount;
			_actions_display.ShowSelectBack();
		}

		public void Hide() {
			this.gameObject.SetActive(false);
		}

		public void ShowSubmenu(OptionsSubMenu section) {
			// Ignored during the 20-frame block, so one press cannot open a section and then act
			// inside it straight away.
			if (section != null && !input_blocked) {
				_top_level.SetActive(false);

				_current_section = section;
				_current_section.Show(_actions_display);
				_last_action_frame = Time.frameCount;

				MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
			}
		}

		/// <summary>
		/// Reached through a sub-menu's OnBack, which OptionsSubMenu.Update raises after it has
		/// already hidden itself.
		/// </summary>
		public void BackFromSubmenu() {
			_actions_display.PlayBackSfx();
			ShowTopMenu();
		}
	}
}
