/*
 * Runs the game's top-level state machine from a single scene component that also registers itself
 * as the static instance. On the first frame it asks the save for a starting state: the game intro
 * on night 1 when the intro flag is unset, and the day intro otherwise. On each later frame it
 * calls the current state's Update, unless the pause panel is active. A non-null result means exit
 * the old state and enter the returned one. Kill exits the running state and stops the loop for
 * good, and it also runs on application quit. A delayed panel reveal and a fade-to-black helper
 * are exposed to other code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace NC.Game.Flow
{
    public class GameFlow : MonoBehaviour
    {
        /// <summary>
        /// Null until the first Update picks a starting state, and null again after Kill.
        /// </summary>
        private IGameFlowState _current_state = null;

        [SerializeField]
        private Dialogs.Display.DialogDisplay _dialog_display = null;

        [SerializeField]
        private UI.ActionDisplayPanel _action_display_panel = null;

        [SerializeField]
        private Image _fader = null;

        /// <summary>
        /// Set by Kill. Once it is true, Update returns at once, so this component never starts a
        /// state again.
        /// </summary>
        private bool _has_been_killed;

        public IGameFlowState current_state
        {
            get { return _current_state; }
        }


        /// <summary>
        /// Assigned in Awake, so if more than one GameFlow wakes, the last one wins.
        /// </summary>
        public static GameFlow instance { get; private set; }

        private void Awake()
        {
            instance = this;

            _has_been_killed = false;
        }

        private void Update()
        {
            if (_has_been_killed)
                return;

            // The starting state is chosen on the first frame rather than in Awake, so the save
            // manager is read only once the frame loop runs.
            if (_current_state == null)
            {
                _current_state = GetCurrentState();
                _current_state.Enter();
            }

            // While paused, the state stays current but its Update is skipped, so no transition
            // can happen.
            if (UI.PausePanel.is_active)
                return;

            // A state asks for a transition by returning the next state, and null means stay. The
            // old state's Exit always runs before the new state's Enter.
            IGameFlowState new_state = _current_state.Update();

            if (new_state != null)
            {
                _current_state.Exit();
                _current_state = new_state;
                _current_state.Enter();
            }
        }

        private IGameFlowState GetCurrentState()
        {
            if (Save.SaveManager.IsLoaded == false)
            {
                Debug.LogError("Unable to find Save Manager.");
                return null;
            }

            // The intro flag is set before returning, so any later call here on night 1 returns
            // the day intro instead.
            if (Save.SaveManager.instance.current_save.current_night.night_id == 1 && Save.SaveManager.instance.current_save.intro_watched == false)
            {
                Save.SaveManager.instance.current_save.intro_watched = true;
                return new GameFlowGameIntro(_dialog_display, _action_display_panel);
            }

            return new GameFlowDayIntro();
        }

        private void OnApplicationQuit()
        {
            Kill();
        }

        public void Kill()
        {
            // Acts only when a state is running and Kill has not yet run. Calling it twice, or a
            // manual Kill followed by OnApplicationQuit, exits the state once.
            if (_has_been_killed == false && _current_state != null)
            {
                _current_state.Exit();
                _current_state = null;
                _has_been_killed = true;
            }
        }

        public void ShowTimelines(float delay)
        {
            StartCoroutine(ShowTimelinesRoutine(delay));
        }

        private IEnumerator ShowTimelinesRoutine(float delay)
        {
            // WaitForSeconds counts scaled game time, so a zero time scale holds both panels back.
            yield return new WaitForSeconds(delay);
            UI.GasTankPanel.instance.Show();
            Timeline.TimelineManager.instance.Show();
        }

        public void FadeInOut(System.Action callback)
        {
            // Resetting alpha to 0 and killing earlier fader tweens makes a second call restart
            // from clear instead of stacking tweens. Trace: 1 s ease-in to black, the callback
            // runs while the screen is fully black, then 0.5 s ease-out back to clear.
            _fader.color = new Color(0f, 0f, 0f, 0f);
            _fader.DOKill();
            _fader.DOFade(1f, 1f)
                .SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    if (callback != null)
                        callback();

                    _fader.DOFade(0f, 0.5f)
                      .SetEase(Ease.OutCubic);
                });
        }
    }
}
