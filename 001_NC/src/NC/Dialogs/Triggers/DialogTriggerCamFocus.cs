/*
 * Handles the "camfocus" trigger. The first parameter selects the passenger, driver or default
 * camera focus. An optional second parameter sets the camera blend time to the slow, normal or
 * fast value from the game properties. Unknown words are ignored, and the trigger still counts as
 * handled. The constructor reads the Configurator and CameraHolder singletons and copies the three
 * blend times, so both singletons must exist first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NC.Cameras;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerCamFocus : IDialogTriggerParser
    {
        CameraHolder _cam_holder;
        GameProperties _game_props;

        Dictionary<string, Action> _camera_actions;
        Dictionary<string, float> _camera_blends;

        public DialogTriggerCamFocus()
        {
            _game_props = Configurator.instance.game_props;
            _cam_holder = CameraHolder.instance;

            _camera_actions = new Dictionary<string, Action>();
            _camera_blends = new Dictionary<string, float>();

            // Keys are compared exactly with the parameters, so the case must match.
            _camera_actions.Add("passenger", PassengerCam);
            _camera_actions.Add("driver", DriverCam);
            _camera_actions.Add("default", DefaultCam);

            _camera_blends.Add("slow", _game_props.slow);
            _camera_blends.Add("normal", _game_props.normal);
            _camera_blends.Add("fast", _game_props.fast);
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "camfocus")
            {
                return false;
            }

            // Without parameters the trigger is consumed and has no effect.
            if (trigger.parameters != null
                && trigger.parameters.Length > 0)
            {
                foreach (var a in _camera_actions)
                {
                    if (a.Key == trigger.parameters[0])
                    {
                        a.Value();
                        break;
                    }
                }

                if (trigger.parameters.Length > 1)
                {
                    foreach (var c in _camera_blends)
                    {
                        if (c.Key == trigger.parameters[1])
                        {
                            if (_cam_holder != null)
                            {
                                // Only the time of the first custom blend is changed, and it stays
                                // that way for later camera moves.
                                _cam_holder.blend.m_CustomBlends[0].m_Blend.m_Time = c.Value;
                            }

                            break;
                        }
                    }
                }
            }

            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }

        void DefaultCam()
        {
            // With no CameraHolder instance, each focus call does nothing.
            if (_cam_holder != null)
            {
                _cam_holder.FocusDefault();
            }
        }

        void DriverCam()
        {
            if (_cam_holder != null)
            {
                _cam_holder.FocusDriver();
            }
        }

        void PassengerCam()
        {
            if (_cam_holder != null)
            {
                _cam_holder.FocusPassenger();
            }
        }
    }
}
