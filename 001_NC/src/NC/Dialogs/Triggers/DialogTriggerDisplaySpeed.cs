/*
 * Handles the "dialogspeed" trigger by mapping slow, normal or fast to the matching dialog speed
 * in the game properties and applying it to the text and choice animators.
 */
using System.Collections.Generic;
using UnityEngine;

using NC.Dialogs.Display;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerDisplaySpeed : IDialogTriggerParser
    {
        DialogTextAnimator _dialog_animator;
        DialogChoiceAnimator _choice_animator;

        GameProperties _game_props;

        public DialogTriggerDisplaySpeed(DialogTextAnimator dialog_animator,
                                         DialogChoiceAnimator choice_animator)
        {
            _dialog_animator = dialog_animator;
            _choice_animator = choice_animator;
            // Game properties are read once, at construction, so the Configurator must exist by
            // then.
            _game_props = Configurator.instance.game_props;
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "dialogspeed")
            {
                return false;
            }

            // With no parameter, the speeds are left unchanged but the trigger still returns true.
            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                float speed = 0.0f;

                switch (trigger.parameters[0])
                {
                    case "slow":
                        speed = _game_props.slow_dialog;
                        break;
                    case "normal":
                        speed = _game_props.normal_dialog;
                        break;
                    case "fast":
                        speed = _game_props.fast_dialog;
                        break;
                    // An unknown word returns false before either animator is changed.
                    default:
                        speed = _game_props.normal_dialog;
                         return false;
                }

                // The text animator also passes the speed on to its arrow animator.
                _dialog_animator.SetSpeed(speed);
                _choice_animator.SetSpeed(speed);
            }

            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
