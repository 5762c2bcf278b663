/*
 * Exposes the pause menu's five buttons as parameterless events. Start subscribes to each button's
 * OnSelection after base.Start, and OnDestroy removes the same handlers. Each handler raises its
 * event, if anything has subscribed, and returns true to the button.
 */
using System;
using NC.Save;
using NC.UI.Menu;
using TMPro;
using UnityEngine;

namespace NC.UI {

    public class PauseChoices : ChoiceButtonNavigableMenu {
        [SerializeField] private ChoiceButton _continue_button;
        [SerializeField] private ChoiceButton _options_button;
        [SerializeField] private ChoiceButton _passidex_button;
        [SerializeField] private ChoiceButton _back_to_menu_button;
        [SerializeField] private ChoiceButton _exit_button;

        /// <summary>
        /// base.Start runs first so the navigable menu sets itself up before the handlers are
        /// attached.
        /// </summary>
        protected override void Start() {
            base.Start();
            _continue_button.OnSelection += OnContinueSelected;
            _options_button.OnSelection += OnOptionSelected;
            _exit_button.OnSelection += OnExitSelected;
            _passidex_button.OnSelection += OnPassidexSelected;
            _back_to_menu_button.OnSelection += OnBackToMenuSelected;
        }

        private void OnDestroy() {
            _continue_button.OnSelection -= OnContinueSelected;
            _options_button.OnSelection -= OnOptionSelected;
            _exit_button.OnSelection -= OnExitSelected;
            _passidex_button.OnSelection -= OnPassidexSelected;
            _back_to_menu_button.OnSelection -= OnBackToMenuSelected;
        }

        private bool OnContinueSelected(ChoiceButton button) {
            OnContinue?.Invoke();
            return true;
        }

        private bool OnOptionSelected(ChoiceButton button) {
            OnOptions?.Invoke();
            return true;
        }

        private bool OnExitSelected(ChoiceButton button) {
            OnExit?.Invoke();
            return true;
        }

        private bool OnPassidexSelected(ChoiceButton button) {
            OnPassidex?.Invoke();
            return true;
        }

        private bool OnBackToMenuSelected(ChoiceButton button) {
            OnBackToMenu?.Invoke();
            return true;
        }

        /// <summary>
        /// PausePanel subscribes to all five of these events in its own Start.
        /// </summary>
        public event Action OnContinue;
        public event Action OnOptions;
        public event Action OnPassidex;
        public event Action OnBackToMenu;
        public event Action OnExit;
    }
}
