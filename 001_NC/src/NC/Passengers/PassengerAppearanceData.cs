/*
 * Describes a passenger scheduled to appear together with the encounter to play. It is built
 * either directly or from a flow matrix fetch result. The forced variant adds the game time that
 * triggers it, whether it shows on the map, and a game-over flag.
 */
using ELLEDEX.Utils;

namespace NC.Passengers
{
    public class AppearancePassenger
    {
        public AppearancePassenger(PassengerObject passenger, PassengerEncounter encounter)
        {
            this.passenger = passenger;
            this.encounter = encounter;
        }

        public AppearancePassenger(PassengersFlowMatrix.FetchResult matrix_result)
        {
            passenger = matrix_result.passenger;
            // The fetch result gives an index into the passenger's encounter list, so that index
            // must be valid for it.
            encounter = matrix_result.passenger.encounters[matrix_result.encounter_index];
        }

        public PassengerObject passenger { get; protected set; }
        public PassengerEncounter encounter { get; protected set; }
    }

    public class AppearanceForcedPassenger : AppearancePassenger
    {
        public AppearanceForcedPassenger(PassengerObject passenger, PassengerEncounter encounter, bool is_on_map, float delay = -1.0f, bool is_game_over = false) : base(passenger, encounter)
        {
            this.is_on_map = is_on_map;
            this.is_game_over = is_game_over;

            // A non-negative delay is stored as the trigger time as it is. The default of -1
            // schedules from now instead.
            if (delay >= 0.0f)
            {
                time_trigger = delay;
            }
            else
            {
                // Example: at game time 100 with a configured delay of 30, the trigger time
                // becomes 130.
                time_trigger = TimeManager.instance.game_time + Configurator.instance.game_props.forced_passenger_appearance_delay;
            }
        }

        /// <summary>
        /// A forced appearance built from a matrix fetch is always on the map and never flagged as
        /// game over.
        /// </summary>
        public AppearanceForcedPassenger(PassengersFlowMatrix.FetchResult matrix_result) : base(matrix_result)
        {
            is_on_map = true;
            time_trigger = TimeManager.instance.game_time + Configurator.instance.game_props.forced_passenger_appearance_delay;
        }

        public float time_trigger { get; private set; }

        public bool is_on_map { get; private set; }
        
        public bool is_game_over { get; private set; }
    }
}
