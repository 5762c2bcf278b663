/*
 * Game flow state that shows the clues tutorial panel and loads the room scene once the panel's
 * animation ends. Enter subscribes TutorialOver to the panel's event, TutorialOver unsubscribes
 * and raises _leave, and Update polls that flag. Update never returns a next state, so leaving
 * happens through the scene load.
 */
using UnityEngine;
using NC.UI;
using NC.Save;
using NC.Utils;

namespace NC.Game.Flow
{
    public class GameFlowAfterFirstBusset : IGameFlowState
    {
        bool _leave;
        bool _loading_asked;

        public EGameFlowState GetStateType()
        {
            return EGameFlowState.after_first_busset;
        }

        public void Enter()
        {
            // Configure and show objects
            _leave = false;
            _loading_asked = false;

            TutorialCluesPanel.instance.OnAnimationOver += TutorialOver;
            TutorialCluesPanel.instance.Show ();
        }

        void TutorialOver() {
            TutorialCluesPanel.instance.OnAnimationOver -= TutorialOver;

            _leave = true;
        }

        public void Exit()
        {
            TutorialCluesPanel.EnableNotification();
        }

        public IGameFlowState Update()
        {
            // _loading_asked makes the load request happen only once, even though Update keeps
            // running until the scene changes.
            if (_leave && !_loading_asked)
            {
                LoadingTransition.instance.LoadScene(NCScenes.eScenes.room);
                _loading_asked = true;
            }

            return null;
        }

        public void DrawGizmos()
        {
        }

        public void OnStopAsked()
        {
        }
    }
}
