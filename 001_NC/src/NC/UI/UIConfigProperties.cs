/*
 * Holds UI sprite settings in a ScriptableObject asset: one button sprite set per input family
 * (Switch, PS4, Xbox and keyboard) and a list of emoticon sprites. UIEmoticons looks up a sprite
 * by a trigger name without regard to case. UIButtons maps an InControl control type to the sprite
 * that represents it. Both log when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NC.UI
{
    [CreateAssetMenu(fileName = "UIConfigProperties", menuName = "Night Call/UI/Properties")]
    public class UIConfigProperties : ScriptableObject
    {
        public UIButtons switch_buttons;
        public UIButtons ps4_buttons;
        public UIButtons xbox_buttons;
        public UIButtons keyboard_buttons;

        public UIEmoticons emoticons;
    }

    [System.Serializable]
    public class UIEmoticons
    {
        [System.Serializable]
        public class Emoticon
        {
            public string trigger_name;
            public Sprite sprite;
        }

        public List<Emoticon> emoticons;

        /// <summary>
        /// Returns null without logging for a null or empty trigger or an empty list; otherwise the
        /// first entry whose name matches regardless of case wins, so any later duplicates are
        /// never reached.
        /// </summary>
        public Sprite GetEmoticon(string trigger)
        {
            if(string.IsNullOrEmpty(trigger) || emoticons == null || emoticons.Count == 0)
            {
                return null;
            }

            // Both sides are lowered, so "Smile" matches an entry named "smile"; the warning below
            // prints this lowered form.
            trigger = trigger.ToLower();

            for(int i = 0; i < emoticons.Count; i++)
            {
                if(trigger == emoticons[i].trigger_name.ToLower())
                {
                    return emoticons[i].sprite;
                }
            }

            Debug.LogWarning("Requested emoticon (" + trigger + ") couldn't be found.");
            return null;
        }
    }


    [System.Serializable]
    public class UIButtons
    {
        /// <summary>
        /// UIDynamicButton prints this name in its error when a sprite is missing from the set.
        /// </summary>
        public string name;
        public Sprite action1;
        public Sprite action2;
        public Sprite action3;
        public Sprite action4;
        public Sprite start;
        public Sprite back;
        public Sprite share;
        public Sprite lb;
        public Sprite rb;
        public Sprite lt;
        public Sprite rt;
        public Sprite left_stick;
        public Sprite left_stick_button;
        public Sprite right_stick;
        public Sprite right_stick_button;
        public Sprite dpad;

        /// <summary>
        /// Several control types share one sprite: Command, Start and Home all give start, both
        /// axes of a stick give that stick's sprite, LeftSingle gives lb, and both D-pad axes give
        /// dpad.
        /// </summary>
        public Sprite GetSprite(InControl.InputControlType button)
        {
            switch (button)
            {
                case InControl.InputControlType.Action1: return action1;
                case InControl.InputControlType.Action2: return action2;
                case InControl.InputControlType.Action3: return action3;
                case InControl.InputControlType.Action4: return action4;

                case InControl.InputControlType.Command:
                case InControl.InputControlType.Start:
                case InControl.InputControlType.Home: return start;

                case InControl.InputControlType.Back: return back;
                case InControl.InputControlType.Share: return share;

                case InControl.InputControlType.LeftStickX:
                case InControl.InputControlType.LeftStickY: return left_stick;
                case InControl.InputControlType.LeftStickButton: return left_stick_button;

                case InControl.InputControlType.RightStickX:
                case InControl.InputControlType.RightStickY: return right_stick;
                case InControl.InputControlType.RightStickButton: return right_stick_button;

                case InControl.InputControlType.LeftBumper:
                case InControl.InputControlType.LeftSingle: return lb;
                case InControl.InputControlType.LeftTrigger: return lt;

                case InControl.InputControlType.RightBumper: return rb;
                case InControl.InputControlType.RightTrigger: return rt;

                case InControl.InputControlType.DPadX:
                case InControl.InputControlType.DPadY: return dpad;
            }

            // Only control types without a case reach this line; a listed type whose field is
            // unassigned returns null without this log.
            Debug.LogError("Button " + button + ": no asset found in UIConfigProperties");
            return null;
        }
    }
}
