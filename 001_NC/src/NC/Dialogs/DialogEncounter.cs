using NC.I18N;
using NC.Map.Navigation;
using NC.Passengers;

namespace NC.Dialogs
{
    /// <summary>
    /// One passenger's ride: who, which encounter and dialog (with an intro at a first meeting),
    /// the route and its money, and whether the driver took the fare.
    /// </summary>
    public class DialogEncounter
    {
        public PassengerObject passenger { get; private set; }
        public PassengerEncounter encounter { get; private set; }
        public DialogObjectScript dialog { get; private set; }
        public DialogObjectScript intro { get; private set; }
        public NavigationPath path { get; private set; }
        public TravelData travel_data { get; private set; }
        public eEncounterState state { get; private set; }

        /// <summary>
        /// The cop's first encounter: after it the night ends on the clue tutorial in the room.
        /// </summary>
        public bool is_first_from_busset { get; private set; }

        public bool has_dialog { get { return dialog != null || intro != null; } }

        /// <summary>
        /// dropoff is where the route was searched to; the route itself is path.
        /// </summary>
        public DialogEncounter(PassengerObject passenger, PassengerEncounter encounter, bool first_meeting, NavigationPath path = null, PassengerLocationData dropoff = default(PassengerLocationData))
        {
            this.passenger = passenger;
            this.encounter = encounter;
            this.path = path;
            state = eEncounterState.waiting;

            dialog = encounter != null ? encounter.dialog_container : null;
            intro = first_meeting ? passenger.GetRandomIntro() : null;

            travel_data = new TravelData(path);
            if (encounter != null)
            {
                travel_data.SetTipPercentage(encounter.tip_percentage);

                PassengerObjectScript cop = Configurator.instance.game_props.cop_object;
                is_first_from_busset = cop != null && passenger.passenger_script == cop
                                       && cop.encounters.Count > 0 && cop.encounters[0] == encounter;
            }
        }

        public void AcceptEncounter()
        {
            state = eEncounterState.accepted;
        }

        public void RefuseEncounter()
        {
            state = eEncounterState.refused;
        }

        public void MarkAsFinished()
        {
            state = eEncounterState.finished;
        }

        /// <summary>
        /// The passenger's call shown on the offer: the localized text "&lt;encounter id&gt;.call".
        /// </summary>
        public string GetPassengerDestinationCall()
        {
            if (encounter == null || encounter.dialog_container == null || LocalizationManager.instance == null)
            {
                return string.Empty;
            }
            string call = LocalizationManager.instance.GetLocalizedString(encounter.id + ".call");
            return call != null ? call : string.Empty;
        }
    }
}
