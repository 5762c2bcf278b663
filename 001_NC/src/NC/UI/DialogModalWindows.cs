using UnityEngine;

using NC.Passengers.UI;

namespace NC.UI
{
    /// <summary>
    /// The car scene's windows around a ride: the offer to accept or refuse, and the receipt.
    /// </summary>
    public class DialogModalWindows : MonoBehaviour
    {
        [SerializeField] private PassengerSelection _passenger_selection;
        [SerializeField] private EndDialog _end_dialog;

        public static DialogModalWindows instance { get; private set; }

        public PassengerSelection passenger_selection { get { return _passenger_selection; } }
        public EndDialog end_dialog { get { return _end_dialog; } }

        void Awake()
        {
            instance = this;
        }
    }
}
