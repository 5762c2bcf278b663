using System.Collections.Generic;
using System.Linq;
using NC.Accessibility;
using NC.Dialogs;
using NC.Game.Flow;
using NC.Investigation;
using NC.I18N;
using NC.Map.UI;
using NC.Music;
using NC.Passengers;
using NC.Save;
using NC.Timeline;
using NC.Utils;
using Prompter.Runtime;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// Passengers pointed on the map, driven to, offered, and ridden through
    /// the dialog box; the triggers their dialogs hold reaching their effects.
    /// </summary>
    [Collection("engine")]
    public class NightRideTests
    {
        private static SaveSlot Save { get { return SaveManager.instance.current_save; } }

        /// <summary>Drives to the passenger (the first one the pointer can single out when name is null) and answers the offer.</summary>
        private static void Meet(string name, bool accept)
        {
            NightPlay.DriveTo(NightPlay.Passenger(name));
            Assert.Equal(EGameFlowState.passenger_selection, NightPlay.State());
            NightPlay.Answer(accept);
        }

        [Fact]
        public void A_passenger_pointed_on_the_map_is_driven_to_then_the_accepted_ride_pays_fare_and_tip()
        {
            NightPlay.StartNight();
            float money = Save.money, gas = Save.gas, time = TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi);

            NightPlay.DriveTo(NightPlay.Passenger(null));
            Assert.Equal(EGameFlowState.passenger_selection, NightPlay.State());
            Assert.True(Save.gas < gas);
            Assert.True(TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi) < time);
            NightPlay.Answer(true);
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.dialog, 10, "the ride");
            // The passenger's music plays during the ride.
            Assert.True(MusicManager.instance.IsSoundPlaying("passenger_music"));
            NightPlay.Ride(0);

            NightSave night = Save.current_night;
            Assert.Equal(1, night.encounter_played_count);
            Assert.True(night.fares > 0 && night.tips > 0);
            Assert.Equal(money + night.fares + night.tips + night.extra_profits, Save.money, 2);
            Assert.False(MusicManager.instance.IsSoundPlaying("passenger_music"));
        }

        /// <summary>At a first meeting the passenger's intro plays before the dialog: the ride's length counts both.</summary>
        [Fact]
        public void A_first_meeting_plays_the_intro_and_the_ride_length_adds_the_dialog_to_it()
        {
            NightPlay.StartNight();
            DialogObjectScript intro = (DialogObjectScript)UnityEngine.AssetStore.Load(typeof(DialogObjectScript), "005_cop_lastnight");
            foreach (PassengerObjectScript p in Configurator.instance.game_props.passengers.available_passengers)
                p.intros = new List<DialogObjectScript> { intro };
            DialogEncounter ride = null;
            CarPassenger.instance.OnPassengerAttached += (e, p) => ride = e;

            Meet(null, true);
            GameHarness.Until(() => ride != null, 10, "the ride");

            eLanguage lang = LocalizationManager.instance.current_language;
            int lines = new PrompterStory(intro.GetDialog(lang)).GetLengthApprox(false, 8).lines + new PrompterStory(ride.dialog.GetDialog(lang)).GetLengthApprox(false, 8).lines;
            Assert.True(CarPassenger.instance.is_dialog_intro);
            Assert.Equal(lines, CarPassenger.instance.GetDialogLength(false).lines);
        }

        [Fact]
        public void A_refused_passenger_is_met_but_not_driven_and_the_map_comes_back()
        {
            NightPlay.StartNight();
            float money = Save.money;
            Meet(null, false);
            NightPlay.WaitRoaming();

            Assert.Equal(1, Save.current_night.encounter_met_count);
            Assert.Equal(0, Save.current_night.encounter_played_count);
            Assert.Equal(money, Save.money);
        }

        [Fact]
        public void On_the_first_night_the_cop_cuts_in_after_two_passengers_and_the_room_follows()
        {
            NightPlay.StartNight();
            for (int i = 0; i < 2; i++)
            {
                Meet(null, true);
                NightPlay.Ride(1);
            }
            // No icon is pointed: the cop's appearance comes by itself.
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.dialog, 60, "the cop's ride");
            for (int i = 0; i < 20 && !SceneManager.GetSceneByName(NCScenes.GetSceneName(NCScenes.eScenes.room)).isLoaded; i++)
                GameHarness.Press("validate");

            GameHarness.Until(() => SceneManager.GetSceneByName(NCScenes.GetSceneName(NCScenes.eScenes.room)).isLoaded, 30, "the room");
            Assert.Contains(Save.current_night.encounters, e => e.dialog_name == "005_cop_01" && e.type == eEncounterType.played);
        }

        /// <summary>
        /// Dimitri's talk: the fare trigger replaces the fare per km, the newspaper one hands the
        /// passenger's newspaper, the reveal one fills the passidex, the tip and money ones pay.
        /// </summary>
        [Fact]
        public void The_talk_triggers_set_the_fare_the_newspaper_the_reveal_the_tip_and_the_money()
        {
            NightPlay.StartNight();
            Meet("Dimitri", true);
            NightPlay.Ride(0);

            NightSave night = Save.current_night;
            Assert.Equal(ENewspaperState.Acquired, night.passenger_newspaper);
            Assert.True(CommonDataManager.passidex_save.HasReveal(4, 1));
            Assert.Equal(5, night.extra_profits);
            // fare = km × 2.5 (the trigger's, in place of the 2 per km); tip = 5 % (Dimitri's) × fare × high.
            Assert.Equal(night.kms * 2.5f, night.fares, 2);
            Assert.Equal(0.05f * night.fares * Configurator.instance.game_props.money_props.tip_high, night.tips, 2);
        }

        /// <summary>
        /// Dimitri's silence: time, sound, music, font size, text speed, car stop and start,
        /// progression, a movie, a suspect dismissed by the cop, an animation, the passenger
        /// hidden and shown, a new destination, a low tip.
        /// </summary>
        [Fact]
        public void The_silence_triggers_spend_time_dismiss_a_suspect_change_the_text_size_and_play_a_movie()
        {
            NightPlay.StartNight();
            Meet("Dimitri", true);
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.dialog, 10, "the ride");
            float blocks = Save.current_night.taxi_block_count;
            // Up to the line after the triggers (they fire as it is fetched): the car has been sent
            // to the other destination and moved on to 60 % of its way; the movie plays.
            for (int i = 0; i < 30 && !UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Any(t => t.text == "Thanks. Keep the change."); i++)
            {
                if (UnityEngine.Object.FindObjectsOfType<NC.Dialogs.Display.DialogChoiceButton>().Any(b => b.visible))
                    for (int d = 0; d < 2; d++)
                        GameHarness.Press("down");
                GameHarness.Press("validate");
            }
            Assert.True(NC.Car.CarManager.instance.traveled_ratio >= 0.6f);
            Assert.NotNull(NC.Cutscenes.CutscenePlayer.instance.current_cutscene);
            NightPlay.Ride(1);

            NightSave night = Save.current_night;
            Assert.True(night.taxi_block_count >= blocks + 1);
            Assert.Equal(0.05f * night.fares * Configurator.instance.game_props.money_props.tip_low, night.tips, 2);
            Assert.Equal(ETextSize.Two, CommonDataManager.config.text_size);
            Assert.Single(Save.investigation.suspects, s => s.state == EBoardItemState.DismissedByCop);
            Assert.NotEqual(InvestigationManager.instance.GetKiller().id, Save.investigation.suspects.First(s => s.state == EBoardItemState.DismissedByCop).id);
            // The ride went on to Dimitri's other destination.
            var dimitri = Configurator.instance.game_props.passengers.available_passengers.First(p => p.display_name == "Dimitri");
            Assert.Single(dimitri.encounters[0].used_destinations);
        }

        [Fact]
        public void The_clue_trigger_unlocks_the_clue_and_the_place_it_names()
        {
            NightPlay.StartNight();
            Meet("Chloe", true);
            NightPlay.Ride(0);

            Assert.Contains(Save.investigation.clues, c => c.key == "c_name");
            Assert.Contains(Save.investigation.pois, p => p.key == "poi_docks");
            Assert.NotNull(NightPlay.Icon<InvestigationIcon>());
        }
    }
}
