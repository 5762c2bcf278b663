using System;
using System.Collections.Generic;
using System.Reflection;
using ELLEDEX.Utils;
using NC.Game.Flow;
using NC.Investigation;
using NC.Passengers;
using NC.Save;
using Prompter.Runtime;
using UnityEngine;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>Forced narratives kept after free roam, a weighted draw from 0, "forced passenger in the last N" reads the latest passengers.</summary>
    [Collection("engine")]
    public class PassengerFlowFaultTests : FaultTestBase
    {
        /// <summary>
        /// Shared by every passenger made here, so no two have the same id; it starts at 100 and
        /// counts up for each one.
        /// </summary>
        static short next_id = 100;

        static PassengerObjectScript Passenger(bool forced = false)
        {
            PassengerObjectScript p = ScriptableObject.CreateInstance<PassengerObjectScript>();
            p.id = next_id++;
            p.name = "passenger_" + p.id;
            p.is_forced_passenger = forced;
            p.time_range = new IntRange(0, 2);
            p.nights_range = new ELLEDEX.Utils.Range(0f, 1f);
            // One encounter, so "encounters[0]" exists for the rule's Evaluate below.
            p.encounters = new List<PassengerEncounter> { new PassengerEncounter() };
            return p;
        }

        [Fact]
        public void ForcedUnseenInLastN_LooksAtTheNewestPassengers()
        {
            Configure();
            NC.Tests.Game.GameHarness.FreshSaves();
            CommonDataManager.Load(null, true);
            PassengersFlowPriority rule = new PassengersFlowPriority(PassengersFlowPriority.eType.forced_unseen_in_last_N_encounters, new IntRange(0, 0), 0) { priority = 1 };
            PassengerObject candidate = new PassengerObject(Passenger());
            // Met passengers, newest first: the forced one was the latest ride, seven older ones follow.
            List<PassengerObject> met = new List<PassengerObject> { new PassengerObject(Passenger(true)) };
            for (int i = 0; i < 7; i++) met.Add(new PassengerObject(Passenger()));

            // The forced passenger is at index 0 of the met list, the latest ride, so it falls
            // inside the last N.
            float latest_forced = rule.Evaluate(1f, candidate, met, new List<PassengerObject>(), null, candidate.encounters[0], null, Vector2.zero, 0);
            // Reversed, the forced passenger sits at the end of the list as the oldest of eight
            // rides.
            met.Reverse();
            float oldest_forced = rule.Evaluate(1f, candidate, met, new List<PassengerObject>(), null, candidate.encounters[0], null, Vector2.zero, 0);

            // The rule changes the weight only when a forced passenger is among the latest rides;
            // the median value means it did nothing.
            Assert.NotEqual(PassengersFlowPriority.priority_median_value, latest_forced);
            Assert.Equal(PassengersFlowPriority.priority_median_value, oldest_forced);
        }

        [Fact]
        public void WeightedDraw_CanPickTheFirstOfTwoEqualPassengers()
        {
            // Fixed seed, so the 40 draws below are the same on every run.
            UnityEngine.Random.InitState(7);
            PassengersFlowData flow = ScriptableObject.CreateInstance<PassengersFlowData>();
            flow.tone_flow.Add(new PassengersFlowData.ToneFrame());
            List<PassengerObject> available = new List<PassengerObject> { new PassengerObject(Passenger()), new PassengerObject(Passenger()) };
            // "DoFetchNext" is private and static, so it is reached by reflection; the argument
            // array must keep its parameter count and order or Invoke throws.
            MethodInfo fetch = typeof(PassengersFlowMatrix).GetMethod("DoFetchNext", BindingFlags.Static | BindingFlags.NonPublic);

            int first_picked = 0;
            for (int i = 0; i < 40; i++)
            {
                var results = (List<PassengersFlowMatrix.FetchResult>)fetch.Invoke(null, new object[] { true, 1, false, false, flow, available,
                    new List<PassengerObject>(), new List<PassengerObject>(), null, ePassengerTime.evening, 0.5f, true, false });
                // Compared by reference to the first of the two available passengers.
                if (results[0].passenger == available[0]) first_picked++;
            }

            // Equal weights: each should come first about half of the time.
            Assert.InRange(first_picked, 8, 32);
        }

        [Fact]
        public void FreeRoam_KeepsTheConfiguredForcedNarratives()
        {
            InvestigationScript freeroam = ScriptableObject.CreateInstance<InvestigationScript>();
            freeroam.id = "freeroam";
            freeroam.dialog_variables = new List<DialogVariable>();
            freeroam.suspects = new[] { new InvestigationSuspect { id = "killer", passenger = Passenger(), is_killer = true } };
            ForcedNarrativePassengerBehaviourScript narrative = ScriptableObject.CreateInstance<ForcedNarrativePassengerBehaviourScript>();
            narrative.passenger = Passenger(true);
            narrative.appearance_config = new List<ForcedNarrativePassengerBehaviourScript.ForcedPassengerAppearance>();
            GameProperties props = Configure(p =>
            {
                p.money_props = ScriptableObject.CreateInstance<MoneyProperties>();
                p.gas_station_props = ScriptableObject.CreateInstance<NC.GasStation.GasStationProperties>();
                p.investigation = ScriptableObject.CreateInstance<InvestigationProperties>();
                p.investigation.freeroam_investigation = freeroam;
                p.passengers = ScriptableObject.CreateInstance<PassengerHolderScript>();
                p.passengers.available_passengers = new List<PassengerObjectScript>();
                p.forced_narrative_passengers = new List<ForcedNarrativePassengerBehaviourScript> { narrative };
            });
            Make<PersistentContent>();
            Make<InvestigationManager>();
            LoadNewSave(SaveManager.FREEROAM_SLOT);
            // One frame lets the new managers and the loaded save start before the flow runs.
            EngineLoop.RunFrame();

            // The private "GetNextPassengers" is called by reflection, as free roam would call it
            // to pick its next riders.
            Call(new GameFlowRoaming(), "GetNextPassengers");

            Assert.True(SaveManager.instance.current_save.is_freeroaming);
            // The configured list still holds the one narrative: free roam leaves the shared
            // properties unchanged.
            Assert.Equal(new[] { narrative }, props.forced_narrative_passengers);
        }
    }
}
