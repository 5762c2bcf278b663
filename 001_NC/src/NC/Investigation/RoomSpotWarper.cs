/*
 * Clickable spot that, once unlocked, lets the cursor focus it and the validate action trigger a
 * move to another room spot. Cursor enter and exit fill or clear the radial outline and raise the
 * focus events with the target spot. Validate while focused plays a click, blinks the actions
 * panel and raises OnSpotTransitionCompleted. Warpers start locked in Awake; while locked, all
 * input is ignored and the cursor type is unclickable.
 */
using NC.Inputs;
using NC.Music;
using NC.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Investigation
{
    public class RoomSpotWarper : MonoBehaviour, ICursorEventHandler
    {
        [SerializeField]
        Room.ERoomSpot _next_spot;

        [SerializeField]
        protected Image _outline;

        public Action<Room.ERoomSpot> OnSpotTransitionFocus;
        public Action<Room.ERoomSpot> OnSpotTransitionLostFocus;
        public Action OnSpotTransitionCompleted;

        bool _locked;
        bool _focused;

        void Awake()
        {
            _outline.fillAmount = 0;
            // _focused is still false here, so locking at startup raises no lost-focus event.
            LockWarper();
        }

        void Update()
        {
            if (_locked)
                return;

            if (_focused)
            {
                if (Inputs.InputManager.instance.Actions.validate.WasPressed)
                {
                    MusicManager.instance.PlayOneShot(Configurator.instance.game_props.sound_props.room_postit_click);
                    Room.RoomFlow.instance.actions_panel.Blink(1);
                    SpotTransition();
                }
            }
        }

        public void OnCursorExit()
        {
            if (_locked)
                return;

            _focused = false;
            UIAnimations.RadialClear(_outline);
            OnSpotTransitionLostFocus?.Invoke(_next_spot);
        }

        public void OnCursorEnter()
        {
            if (_locked)
                return;

            _focused = true;
            UIAnimations.RadialFill(_outline);
            OnSpotTransitionFocus?.Invoke(_next_spot);
        }

        /// <summary>
        /// Focus and the shared cursor are reset before completion is raised, so listeners start
        /// from a regular cursor with no loading shown.
        /// </summary>
        void SpotTransition()
        {
            _focused = false;
            UIAnimations.RadialClear(_outline);

            CursorBehaviour.instance.ClearLoading();
            CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);

            OnSpotTransitionCompleted?.Invoke();
        }

        public ECursorType GetCursorType()
        {
            return _locked ? ECursorType.unclickable : ECursorType.clickable;
        }

        public void LockWarper()
        {
            _locked = true;

            UIAnimations.RadialClear(_outline);
            // Lost focus is raised only if the warper was focused, so each focus event is matched
            // by at most one loss.
            if (_focused)
            {
                _focused = false;
                OnSpotTransitionLostFocus?.Invoke(_next_spot);
            }
        }

        public void UnlockWarper()
        {
            _locked = false;
        }


        public void OnCursorPressed() {}
        public void OnCursorStay() { }
        public void OnCursorDown() { }
        public void OnCursorUp() { }

        public GameObject GetGameObject()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // destroyed warper yields null instead of throwing.
            if (this == null) return null;
            return gameObject;
        }
    }
}
