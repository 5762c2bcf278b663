/*
 * Relays page-turn and static-page-swap notifications from this component to any subscribers. Each
 * public method invokes its matching action only when a handler is attached, so a call with no
 * subscribers does nothing.
 */
using UnityEngine;
using ELLEDEX.Utils;

namespace NC.Notebook
{
	public class NotebookTurningPage : MonoBehaviour 
	{

        public System.Action OnPageTurnStarted;
        public System.Action OnPageTurnStopped;

        public System.Action OnSwapRightStatic;
        public System.Action OnSwapLeftStatic;

        private void Start()
        {

        }

        /// <summary>
        /// Callers drive the events: nothing in this component raises them on its own, and Start
        /// does no setup.
        /// </summary>
        public void SwapLeftStatic()
        {
            if (OnSwapLeftStatic != null)
            {
                OnSwapLeftStatic();
            }
        }

        public void SwapRightStatic()
        {
            if (OnSwapRightStatic != null)
            {
                OnSwapRightStatic();
            }
        }

        public void PageTurnStarted()
        {
            if(OnPageTurnStarted != null)
            {
                OnPageTurnStarted();
            }
        }

        public void PageTurnStopped()
        {
            if(OnPageTurnStopped != null)
            {
                OnPageTurnStopped();
            }
        }
    }
}
