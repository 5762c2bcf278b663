using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Utils;
using NC.Dialogs;
using NC.Investigation;
using NC.Map;
using NC.Car;
using NC.Passengers;
using NC.Save;
using UnityEngine;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// The passengers offered by PassengersFlowMatrix.FetchNext, with the game's passengers and flow data.
    /// The roster is Ada (judge-related, serious), Bruno (funny), Chloe (touching), Dimitri (weird) and the cop
    /// (excluded from the matrix).
    /// </summary>
    [Collection("engine")]
    public class RulesFlowMatrixTests : RulesBase
    {
        SaveSlot save;

        /// <summary>The car scene's part the matrix reads: the save, the roster, the map settings and the car.</summary>
        void Night()
        {
            save = LoadSave();
            save.InitInvestigation(props.investigation.investigations[0], NC.Game.EDifficulty.Normal);
            Make<PersistentContent>();
            EngineLoop.RunFrame();
            Make<MapSettings>(m => Set(m, "_settings", AssetStore.Load(typeof(MapSettingsScript), "MapSettingsScript")));
            Make<CarManager>();
        }

        /// <summary>Only the named passengers are left on offer (the others are already shown on the map).</summary>
        static void OnlyOnOffer(params string[] names)
        {
            foreach (PassengerObject p in PersistentContent.instance.GetAllPassengers())
                p.SetShownOnMap(!names.Contains(p.name.Substring("Passenger_".Length)));
        }

        static PassengerObject Roster(string name)
        {
            return PersistentContent.instance.GetPassengerByName("Passenger_" + name);
        }

        /// <summary>Every passenger one fetch offers (the draw goes on until none is left).</summary>
        static List<string> FetchAll(bool allow_already_seen = false)
        {
            List<PassengersFlowMatrix.FetchResult> results = PassengersFlowMatrix.FetchNext(10, allow_already_seen);
            return results == null ? null : results.Select(r => r.passenger.name.Substring("Passenger_".Length)).OrderBy(n => n).ToList();
        }

        /// <summary>How many times each passenger comes first in n single fetches, from a fixed seed.</summary>
        static Dictionary<string, int> FirstPicks(int n)
        {
            Random.InitState(1234);
            Dictionary<string, int> picks = new Dictionary<string, int>();
            for (int i = 0; i < n; i++)
            {
                string name = PassengersFlowMatrix.FetchNext(1)[0].passenger.name.Substring("Passenger_".Length);
                picks[name] = (picks.TryGetValue(name, out int c) ? c : 0) + 1;
            }
            return picks;
        }

        void MetTonight(string name)
        {
            save.current_night.SaveMetEncounter(Roster(name), Vector2.zero);
        }

        [Fact]
        public void EditorEntry_RefusesToRunInPlayMode()
        {
            Night();
            List<PassengerObject> roster = PersistentContent.instance.GetAvailablePassengers();

            List<PassengersFlowMatrix.FetchResult> results = PassengersFlowMatrix.Editor_FetchNext(3, false, PassengersFlowData.Load(), roster,
                new List<PassengerObject>(), new List<PassengerObject>(), null, ePassengerTime.evening, 0.2f, true);

            Assert.Null(results);
        }

        [Theory]
        [InlineData("nobody on offer")]
        [InlineData("everybody filtered out")]
        public void NoPassengerLeft_FetchGivesNull(string how)
        {
            Night();
            if (how == "nobody on offer")
                OnlyOnOffer();
            else
                foreach (PassengerObjectScript p in props.passengers.available_passengers) p.time_range = new IntRange(1, 2);

            Assert.Null(PassengersFlowMatrix.FetchNext(3));
        }

        [Theory]
        [InlineData("time of night")]
        [InlineData("night range")]
        [InlineData("excluded from the matrix")]
        [InlineData("second forced passenger tonight")]
        [InlineData("required passenger not met")]
        [InlineData("climax encounter only")]
        [InlineData("encounter for another killer")]
        public void HardFilter_LeavesThePassengerOut(string filter)
        {
            Night();
            PassengerObjectScript bruno = Passenger("Bruno");
            switch (filter)
            {
                // No timeline: the fetch takes place in the evening.
                case "time of night": bruno.time_range = new IntRange(1, 2); break;
                // Night 1 is 1/7 of the week.
                case "night range": bruno.nights_range = new Range(0.5f, 1f); break;
                case "excluded from the matrix": bruno.exclude_from_flow_matrix = true; break;
                case "second forced passenger tonight":
                    bruno.is_forced_passenger = true;
                    Passenger("Cop").is_forced_passenger = true;
                    MetTonight("Cop");
                    break;
                case "required passenger not met": bruno.required_passenger = Passenger("Chloe"); break;
                case "climax encounter only": bruno.encounters[0].is_climax = true; break;
                // The docks investigation's killer is the judge.
                case "encounter for another killer": bruno.encounters[0].appears_only_for_killer = EKillerName.sandman; break;
            }

            Assert.Equal(new[] { "Ada", "Chloe", "Dimitri" }, FetchAll());
        }

        [Fact]
        public void RequiredPassenger_OfferedOnceTheRequiredOneWasDriven()
        {
            Night();
            Passenger("Bruno").required_passenger = Passenger("Chloe");
            save.current_night.encounters.Insert(0, new EncounterSave(3, eEncounterType.played, Vector2.zero, "003_chloe_01"));

            Assert.Contains("Bruno", FetchAll());
        }

        [Fact]
        public void EncounterAlreadyPlayedInThePassidex_OfferedOnlyWhenAlreadySeenIsAllowed()
        {
            Night();
            CommonDataManager.SaveEncounter(2, "002_bruno_01");

            Assert.DoesNotContain("Bruno", FetchAll());
            Assert.Contains("Bruno", FetchAll(allow_already_seen: true));
        }

        [Theory]
        [InlineData(PassengersFlowData.eSkipMode.soft_skip, new[] { "Ada", "Bruno" })]
        [InlineData(PassengersFlowData.eSkipMode.force_skip, null)]
        public void NightRule_DontRepeat_SkipsPassengersMetTonight(PassengersFlowData.eSkipMode mode, string[] when_all_met)
        {
            Night();
            PassengersFlowData.Load().night_rules.dont_repeat_passenger_mode = mode;
            OnlyOnOffer("Ada", "Bruno");

            MetTonight("Ada");
            Assert.Equal(new[] { "Bruno" }, FetchAll());

            // Soft skips give way when nobody else is left; forced ones don't.
            MetTonight("Bruno");
            Assert.Equal(when_all_met, FetchAll());

            // Nor is a passenger that a hard filter leaves out someone else left.
            Passenger("Bruno").time_range = new IntRange(1, 2);
            Assert.Equal(when_all_met == null ? null : new[] { "Ada" }, FetchAll());
        }

        [Fact]
        public void KillerPriority_DrawsInProportionToTheWeights()
        {
            Night();
            PassengersFlowData flow = PassengersFlowData.Load();
            flow.priorities = new List<PassengersFlowPriority> { new PassengersFlowPriority(PassengersFlowPriority.eType.investigation_required_for_judge, new IntRange(0, 0), 0) { priority = 50 } };
            OnlyOnOffer("Ada", "Bruno");

            // Ada is related to the judge: 1 + 1 (top priority) against Bruno's 1 + 0.25, so 2 / 3.25 = 62 % of the draws.
            Dictionary<string, int> picks = FirstPicks(2000);

            Assert.InRange(picks["Ada"], 1140, 1320);
        }

        [Fact]
        public void ToneFlow_FavoursTheFrameOfThePassengersCount_Wrapping()
        {
            Night();
            PassengersFlowData flow = PassengersFlowData.Load();
            flow.tone_flow = new List<PassengersFlowData.ToneFrame> {
                new PassengersFlowData.ToneFrame { tones = new List<ePassengerTone> { ePassengerTone.funny } },
                new PassengersFlowData.ToneFrame { tones = new List<ePassengerTone> { ePassengerTone.weird } } };
            flow.priority_multiplier = 20f;
            flow.priorities = new List<PassengersFlowPriority> { new PassengersFlowPriority(PassengersFlowPriority.eType.tone_active_in_tone_frame, new IntRange(0, 0), 0) { priority = 50 } };
            OnlyOnOffer("Bruno", "Dimitri");

            // No passenger yet: frame 0 (funny, Bruno).
            Assert.True(FirstPicks(200)["Bruno"] > 160);
            // One passenger met on an earlier night: frame 1 (weird, Dimitri).
            MetTonight("Ada");
            save.InitNextNight();
            Assert.True(FirstPicks(200)["Dimitri"] > 160);
            // Two: back to frame 0.
            MetTonight("Chloe");
            save.InitNextNight();
            Assert.True(FirstPicks(200)["Bruno"] > 160);
        }

        [Fact]
        public void ForcedPassengerRules_LastNLooksAtTheSixNewest_PlaythroughAtAll()
        {
            Night();
            Passenger("Cop").is_forced_passenger = true;
            PassengersFlowPriority last_n = new PassengersFlowPriority(PassengersFlowPriority.eType.forced_unseen_in_last_N_encounters, new IntRange(0, 0), 0) { priority = -100 };
            PassengersFlowPriority playthrough = new PassengersFlowPriority(PassengersFlowPriority.eType.forced_unseen_in_playthrough, new IntRange(0, 0), 0) { priority = -100 };
            PassengerObject candidate = Roster("Ada");
            List<PassengerObject> history = new List<PassengerObject>();
            for (int i = 0; i < 5; i++) history.Add(Roster("Bruno"));
            history.Add(Roster("Cop"));
            float matched = 0.125f;

            // The cop is the sixth newest: both rules match (-100 gives half the median).
            Assert.Equal(matched, last_n.Evaluate(1f, candidate, history, new List<PassengerObject>(), null, candidate.encounters[0], null, Vector2.zero, 0), 3);
            history.Insert(0, Roster("Chloe"));
            // Seventh newest: only the whole-playthrough rule still matches.
            Assert.Equal(PassengersFlowPriority.priority_median_value, last_n.Evaluate(1f, candidate, history, new List<PassengerObject>(), null, candidate.encounters[0], null, Vector2.zero, 0), 3);
            Assert.Equal(matched, playthrough.Evaluate(1f, candidate, history, new List<PassengerObject>(), null, candidate.encounters[0], null, Vector2.zero, 0), 3);
        }
    }
}
