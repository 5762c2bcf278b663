/*
 * Shows and hides the Passidex from the main menu: Open and Close toggle this object and the
 * Passidex singleton, and while it is active, cancel input each frame raises OnCloseRequested for
 * the menu panel.
 */
using System;
using NC.Inputs;
using UnityEngine;
using NC.Passengers;
using NC.Utils;

namespace NC.UI.MainMenu
{
    public class MainMenuPassidexAnimator : MonoBehaviour
    {
        public Action OnCloseRequested;

        public void Update()
        {
            InputActionSet input = InputManager.instance.Actions;
            if (input.cancel && OnCloseRequested != null)
            {
                OnCloseRequested();
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
            Passidex.instance.Hide();
        }

        public void Open()
        {
            gameObject.SetActive(true);
            Passidex.instance.Appear();
        }
    }
}
