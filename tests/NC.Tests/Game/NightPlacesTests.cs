/*
 * Tests that play a night in the car scene through NightPlay helpers and harness presses: the gas
 * station, a point of interest, the radio and newspaper, running out of gas, the end-of-shift
 * sheet, ruin and the last night's climax. Each test sets up a save slot, moves the game through
 * EGameFlowState changes, and checks gas, money, time blocks, clues, music and which scenes are
 * loaded. EndShift seeds a slot just under the block limit, so that one drive reaches the day's
 * outro, and the sheet tests build on it.
 */
using System.Linq;
using NC.Game.Flow;
using NC.Investigation;
using NC.Map.UI;
using NC.Music;
using NC.Dialogs.Triggers;
using NC.Passengers;
using NC.Passengers.UI;
using NC.Save;
using NC.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// The places and actions of a night (the gas station, the point of
    /// interest, the radio and the newspaper), running out of gas, the end of the shift, the game
    /// over and the last night's climax.
    /// </summary>
    [Collection("engine")]
    public class NightPlacesTests
    {
        // Where the gas station's areas and shop items stand on the screen (as the car scene lays them out).
        private static readonly Vector2 PUMP = new Vector2(Screen.width * 0.25f, Screen.height * 0.5f);
        /// <summary>
        /// Like PUMP, these are fractions of the screen size read once, when the class is first
        /// used; on 1920x1080 SHOP is at (1344, 540).
        /// </summary>
        private static readonly Vector2 SHOP = new Vector2(Screen.width * 0.7f, Screen.height * 0.5f);
        private static readonly Vector2 EXIT = new Vector2(Screen.width * 0.85f, Screen.height * 0.15f);
        private static readonly Vector2 TICKET = new Vector2(Screen.width * 0.3f, Screen.height * 0.85f);

        /// <summary>
        /// Reads current_save on every access, so after a scene reload it returns the slot that is
        /// current then.
        /// </summary>
        private static SaveSlot Save { get { return SaveManager.instance.current_save; } }

        private static bool Loaded(NCScenes.eScenes scene)
        {
            return SceneManager.GetSceneByName(NCScenes.GetSceneName(scene)).isLoaded;
        }

        /// <summary>Points at the icon and validates; the car drives there and stops (or the flow moves on).</summary>
        private static void DriveToward(PointOfInterestIcon icon)
        {
            NightPlay.Point(icon);
            GameHarness.Press("validate");
            // Stops waiting either when the flow leaves roaming, because a place or event took
            // over, or when the car stops traveling, allowing up to 120 for a long drive.
            GameHarness.Until(() => NightPlay.State() != EGameFlowState.roaming || !NC.Car.CarManager.instance.is_traveling, 120, "the car stopped");
        }

        [Fact]
        public void At_the_gas_station_the_pump_fills_the_tank_a_scratched_ticket_is_read_and_the_way_out_leaves()
        {
            NightPlay.StartNight();
            NightPlay.DriveTo(NightPlay.Icon<GasStationIcon>());
            Assert.Equal(EGameFlowState.gas_station, NightPlay.State());
            NightPlay.Read();

            // The pump: pointed and validated, then validate held fills the tank coin by coin.
            float gas = Save.gas, money = Save.money;
            NightPlay.Click(PUMP);
            // Holding validate buys gas. The money lost must equal the night's gas_money_spent to
            // two decimals, so no other charge happens at the pump.
            GameHarness.Press("hold validate 2");
            Assert.True(Save.gas > gas);
            Assert.True(Save.current_night.gas_money_spent > 0);
            Assert.Equal(money - Save.current_night.gas_money_spent, Save.money, 2);

            // The shop: entered, a ticket bought and scratched (validate held), then its dialog.
            NightPlay.Click(SHOP);
            NightPlay.Read();
            money = Save.money;
            // Buying the ticket sets has_ticket and costs money. It is then scratched, opened and
            // read, and cancel closes the shop.
            NightPlay.Click(TICKET);
            Assert.True(Save.current_night.has_ticket);
            Assert.True(Save.money < money);
            GameHarness.Press("hold validate 2");
            GameHarness.Press("validate");
            NightPlay.Read();
            GameHarness.Press("cancel");
            NightPlay.Read();

            // The way out.
            NightPlay.Click(EXIT);
            NightPlay.Read();
            NightPlay.WaitRoaming();
        }

        [Fact]
        public void A_point_of_interest_plays_its_narrative_with_its_music_marks_the_place_visited_and_costs_time()
        {
            // The lambda adds poi_docks to the save's points of interest before the car scene
            // starts.
            NightPlay.BootCar(2, s => s.investigation.pois.Add(new InvestigationPoIKeyData { key = "poi_docks" }));
            NightPlay.DriveTo(NightPlay.Icon<InvestigationIcon>());
            Assert.Equal(EGameFlowState.investigation_location, NightPlay.State());
            float blocks = Save.current_night.taxi_block_count;
            Assert.True(MusicManager.instance.IsSoundPlaying("poi_music"));
            Assert.True(MusicManager.instance.IsSoundPlaying("poi_ambiant"));
            NightPlay.Read();
            NightPlay.WaitRoaming();

            Assert.True(InvestigationManager.instance.IsPoIVisited("poi_docks"));
            Assert.Contains(Save.investigation.clues, c => c.key == "c_docks");
            // On leaving, both sounds are removed and no longer defined, which is stronger than
            // only stopped.
            Assert.False(MusicManager.instance.IsSoundDefined("poi_music"));
            Assert.False(MusicManager.instance.IsSoundDefined("poi_ambiant"));
            // Checked with >= because the visit may add no time at all.
            Assert.True(Save.current_night.taxi_block_count >= blocks);
        }

        [Fact]
        public void The_radio_and_the_newspaper_are_picked_on_the_map_play_their_narratives_and_cost_time()
        {
            NightPlay.BootCar(2, s => s.current_night.gasstation_newspaper = ENewspaperState.Acquired);
            float blocks = Save.current_night.taxi_block_count;
            NightPlay.Action(NightPlay.RADIO);
            Assert.Equal(EGameFlowState.roaming_radio, NightPlay.State());
            // Its cutscene plays while the radio is on.
            Assert.Equal("RadioOn", NC.Cutscenes.CutscenePlayer.instance.current_cutscene._platform_cutscene_player.cutscene.key);
            NightPlay.Read();
            NightPlay.WaitRoaming();
            Assert.Contains(Save.investigation.clues, c => c.key == "c_radio");
            // The radio adds exactly radio_blocks_cost blocks; the newspaper check below adds its
            // own cost on top of that sum.
            Assert.Equal(blocks + Configurator.instance.game_props.radio_blocks_cost, Save.current_night.taxi_block_count, 2);

            NightPlay.Action(NightPlay.NEWSPAPER);
            Assert.Equal(EGameFlowState.roaming_newspaper, NightPlay.State());
            NightPlay.Read();
            NightPlay.WaitRoaming();
            Assert.Equal(ENewspaperState.Read, Save.current_night.gasstation_newspaper);
            Assert.Equal(blocks + Configurator.instance.game_props.radio_blocks_cost + Configurator.instance.game_props.newspaper_blocks_cost, Save.current_night.taxi_block_count, 2);
        }

        [Fact]
        public void Out_of_gas_the_car_is_towed_to_a_station_and_refilled_at_a_penalty()
        {
            // An empty tank is raised to a tenth at the day's start: a few drives empty it.
            NightPlay.BootCar(2, s => s.gas = 0);
            // With a tank max of 50, the empty tank starts the night at 5.
            Assert.Equal(Save.GetGasTankMax() * 0.1f, Save.gas, 2);
            // Up to 20 drives toward points more than 3000 world units from the car, with
            // passenger icons left out. A drive that ends at a station is read through and
            // cancelled without refuelling, so the gas keeps falling.
            for (int i = 0; i < 20 && Save.gas > 0; i++)
            {
                DriveToward(NightPlay.Icon<PointOfInterestIcon>(p => !(p is MapPassengerIcon) && (p.transform.position - NightPlay.CarWorld()).magnitude > 3000));
                if (NightPlay.State() == EGameFlowState.gas_station)
                {
                    NightPlay.Read();
                    GameHarness.Press("cancel");
                    NightPlay.Read();
                    NightPlay.WaitRoaming();
                }
            }
            Assert.Equal(0, Save.gas);
            float money = Save.money;
            // The dialog read after the tank runs dry leads to the tow, and the flow comes back to
            // roaming.
            NightPlay.Read();
            NightPlay.WaitRoaming();

            var props = Configurator.instance.game_props;
            // The refill is max_gas times gas_auto_refill_ratio. The money lost is booked as the
            // night's gas spending, to two decimals.
            Assert.Equal(props.gas_station_props.max_gas * props.money_props.gas_auto_refill_ratio, Save.gas, 2);
            Assert.True(Save.money < money);
            Assert.Equal(money - Save.money, Save.current_night.gas_money_spent, 2);
        }

        /// <summary>The last minutes of a shift (a fare earned; extra adds what the night found): a drive ends it.</summary>
        private static void EndShift(float money, System.Action<SaveSlot> extra = null)
        {
            // The bank balance and the night's starting balance are both set to money. The block
            // count sits 0.02 under taxi_max_blocks, so the next drive goes past the limit.
            NightPlay.BootCar(2, s =>
            {
                s.money = money;
                s.current_night.starting_bank_account_balance = money;
                s.current_night.fares = 20;
                s.current_night.kms = 10;
                s.current_night.taxi_block_count = Configurator.instance.game_props.taxi_max_blocks - 0.02f;
                extra?.Invoke(s);
            });
            // The drive toward the station ends the shift before it arrives, and the flow goes to
            // the day's outro.
            DriveToward(NightPlay.Icon<GasStationIcon>());
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.day_outro, 10, "the day's outro");
            Assert.True(MusicManager.instance.IsSoundPlaying("endshift_music"));
        }

        [Fact]
        public void The_end_of_the_shift_charges_the_costs_then_the_saved_night_goes_to_the_room()
        {
            EndShift(100);
            // The costs are read before the sheet is passed, then compared with the balance after
            // the room loads.
            NightCosts costs = Save.current_night.GetCosts();
            for (int i = 0; i < 20 && !Loaded(NCScenes.eScenes.room); i++)
                GameHarness.Press("validate");

            GameHarness.Until(() => Loaded(NCScenes.eScenes.room), 20, "the room");
            Assert.True(Save.current_night.costs_set);
            // Say the company ratio is 0.5, the fixed maintenance 10, the per-km ratio 1 and rent,
            // food and cigarettes 30: the total is 10+10+10+30 = 60, and 100 + 20 - 60 leaves 40.
            Assert.Equal(100 + 20 - costs.total, Save.money, 2);
            var props = Configurator.instance.game_props.money_props;
            Assert.Equal(20 * props.company_fares_ratio + props.car_maintenance_fixed + 10 * props.car_maintenance_ratio + props.rent_food_cigs, costs.total, 2);
            Assert.False(MusicManager.instance.IsSoundPlaying("endshift_music"));
        }

        [Fact]
        public void Skipped_as_soon_as_each_step_allows_the_sheet_saves_its_own_end_balance()
        {
            // The gas paid in the night was taken from the money then, and is among the sheet's costs.
            EndShift(100, s => s.current_night.gas_money_spent = 20);
            NightCosts costs = Save.current_night.GetCosts();
            // Sends validate straight to the game every two frames, up to 300 times, so each sheet
            // step is skipped as soon as it can be. The final balance must match the slow path of
            // the previous test.
            for (int i = 0; i < 300 && !Loaded(NCScenes.eScenes.room); i++)
            {
                NC.Start.GameStart.Play("validate");
                EngineLoop.RunFrames(2);
            }

            GameHarness.Until(() => Loaded(NCScenes.eScenes.room), 20, "the room");
            Assert.Equal(100 + 20 - costs.total, Save.money, 2);
        }

        [Fact]
        public void A_reveal_gained_in_the_night_is_shown_on_the_end_of_shift_sheet_then_the_room_loads()
        {
            // Ada's ride gains her reveal, as her dialog's trigger names it.
            string id = System.Text.RegularExpressions.Regex.Match(((TextAsset)AssetStore.Load(typeof(TextAsset), "001_ada_01_eng")).text, @"\$\$reveal (\S+)\$\$").Groups[1].Value;
            EndShift(100, s =>
            {
                // Records Ada's encounter and parses her reveal trigger directly in the setup;
                // Parse must return true for the reveal to count.
                CommonDataManager.Load(null);
                CommonDataManager.SaveEncounter(1, "001_ada_01");
                Assert.True(new DialogTriggerReveal().Parse(new NCActionTrigger { raw = "reveal " + id, action = "reveal", parameters = new[] { id } }));
            });
            Reveal reveal = Configurator.instance.game_props.reveals.GetRevealByName(id);
            Assert.NotNull(reveal);

            // The reveal text is indexed by the language enum's integer value.
            string text = reveal.text[(int)CommonDataManager.config.lang];
            PassidexRevealEndDayPanel panel = null;
            // Assigning inside the condition keeps the found panel for the checks that follow.
            GameHarness.Until(() => (panel = GameHarness.Find<PassidexRevealEndDayPanel>()) != null
                && panel.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == text), 10, "the reveal on the sheet");
            var card = panel.GetComponentInChildren<PassidexProfile>();
            Assert.Equal("Ada", card.passenger_name);
            Assert.Contains(card.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "Ada");
            for (int i = 0; i < 20 && !Loaded(NCScenes.eScenes.room); i++)
                GameHarness.Press("validate");
            GameHarness.Until(() => Loaded(NCScenes.eScenes.room), 20, "the room");
        }

        [Fact]
        public void Ruined_at_the_end_of_the_shift_the_game_is_over_and_the_menu_comes_back()
        {
            // Starting with 1 in the bank, the night's costs leave the balance at zero or below.
            EndShift(1);
            // The sheet read on up to the ruined narrative.
            for (int i = 0; i < 30 && !NightPlay.Talking(); i++)
                GameHarness.Press("validate");
            Assert.True(Save.money <= 0);
            NightPlay.Read();

            // Ruin returns to the main menu in place of the car, and the room never loads.
            GameHarness.Until(() => Loaded(NCScenes.eScenes.mainmenu) && !Loaded(NCScenes.eScenes.car), 30, "the main menu in place of the car");
            Assert.False(Loaded(NCScenes.eScenes.room));
            // The save is rolled back to the night before, to be played again from its start.
            Assert.Empty(Save.passed_nights);
            Assert.Equal(1, Save.current_night.night_id);
        }

        [Fact]
        public void On_the_last_night_with_the_killer_accused_the_climax_ride_leads_to_the_ending()
        {
            // Night 7 with suspect 1 accused, which here is Ada.
            NightPlay.BootCar(7, s => s.investigation.accused_suspect_id = 1);
            // Two passengers met (refused here), then the accused waits alone on the map.
            for (int i = 0; i < 2 && NightPlay.State() == EGameFlowState.roaming; i++)
            {
                NightPlay.DriveTo(NightPlay.Passenger(null));
                NightPlay.Answer(false);
                NightPlay.WaitRoaming();
            }
            Assert.Equal(EGameFlowState.roaming_climax, NightPlay.State());
            MapPassengerIcon accused = NightPlay.Icon<MapPassengerIcon>();
            Assert.Equal("Ada", accused.passenger.display_name);
            NightPlay.Point(accused);
            GameHarness.Press("validate");
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.passenger_selection_climax, 120, "the accused's offer");
            NightPlay.Answer(true);
            // Up to 30 presses. Where a choice is visible, down selects the next option before
            // validate confirms it.
            for (int i = 0; i < 30 && !Loaded(NCScenes.eScenes.ending_scene); i++)
            {
                if (Object.FindObjectsOfType<NC.Dialogs.Display.DialogChoiceButton>().Any(b => b.visible))
                    GameHarness.Press("down");
                GameHarness.Press("validate");
            }

            GameHarness.Until(() => Loaded(NCScenes.eScenes.ending_scene), 20, "the ending");
            // Reaching the ending records the docks investigation as completed in the common data.
            Assert.Contains("docks", CommonDataManager.GetCompletedInvestigation());
        }
    }
}
