/*
 * Tests that boot the game into its main menu, splash or developer menu and play it from queued
 * pad controls and harness presses. They check the loaded scenes, the save manager's current slot,
 * player prefs and the common data file. Boot first clears the static common data so each test
 * reads it again from disk. Choose runs the shared path from the title screen to one menu entry.
 * SaveSlotOne writes a slot-1 save that a following Choose(…, false) keeps. The "engine"
 * collection keeps these tests from running in parallel with each other, which matters because
 * they share statics, scenes and screen settings.
 */
using System.IO;
using System.Linq;
using NC.Accessibility;
using NC.I18N;
using NC.Music;
using NC.Save;
using NC.UI;
using NC.UI.MainMenu;
using NC.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// The boot, the splash screen and the main menu, played from the
    /// player's input. The menus are driven with a gamepad's controls (fed by their names), the
    /// device whose input walks every menu without a pointer.
    /// </summary>
    [Collection("engine")]
    public class MenuTests
    {
        /// <summary>
        /// Resolved once from the enum, so the tests and Boot use the same scene name.
        /// </summary>
        private static readonly string MENU = NCScenes.GetSceneName(NCScenes.eScenes.mainmenu);

        /// <summary>A gamepad control pressed, then a second of play.</summary>
        private static void Pad(string control, float seconds = 1f)
        {
            // The control is only queued here, and the time that follows lets the menu read it;
            // without that time, two Pad calls could land in the same frame.
            Input.QueueAction(control);
            GameHarness.Seconds(seconds);
        }

        private static bool Shown(string text, bool part = false)
        {
            // Looks through both TextMeshPro and legacy UI texts; FindObjectsOfType returns only
            // active objects, so a hidden label counts as not shown. With part true a substring is
            // enough, so "The development team" matches inside a longer credits block.
            return Object.FindObjectsOfType<TMP_Text>().Select(t => t.text).Concat(Object.FindObjectsOfType<UnityEngine.UI.Text>().Select(t => t.text))
                .Any(t => part ? t.Contains(text) : t == text);
        }

        /// <summary>Boots as a new run of the program would: the common data (static) is read again from the save folder.</summary>
        private static void Boot(string scene, bool fresh_saves = true)
        {
            // Sets the private static cache to null by reflection; otherwise a language, volume or
            // encounter written by an earlier test in the same process would still be in memory.
            typeof(CommonDataManager).GetField("_data", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            GameHarness.Boot(scene, fresh_saves);
        }

        private static bool Loaded(NCScenes.eScenes scene)
        {
            // GetSceneByName gives an invalid scene for a name that isn't loaded, and its isLoaded
            // is then false, so an absent scene needs no special case.
            return SceneManager.GetSceneByName(NCScenes.GetSceneName(scene)).isLoaded;
        }

        /// <summary>Boots into the main menu, passes the title screen and moves down to the index-th choice shown.</summary>
        private static void Choose(int index, bool fresh_saves = true)
        {
            Boot(MENU, fresh_saves);
            // The number is the wait limit given to the harness, and the string names what was
            // awaited.
            GameHarness.Until(() => Shown("Press any button"), 10, "title screen");
            GameHarness.Press("validate");
            GameHarness.Until(() => GameHarness.Find<MainMenuButtonAnimator>() != null, 5, "main menu");
            // One move down comes before the loop, so index 0 presses down once and index 5
            // presses down six times before Action1 confirms.
            Pad("DPadDown");
            for (int i = 0; i < index; i++)
            {
                Pad("DPadDown");
            }
            Pad("Action1");
        }

        /// <summary>A save made beforehand in slot 1, through the save manager, in the car or the room.</summary>
        private static void SaveSlotOne(bool in_room)
        {
            Boot(MENU);
            // Fills slot 1 in the callback with the first configured investigation at Normal
            // difficulty, and moves the night into the room when asked, before saving. Callers
            // then pass fresh_saves false so the next Boot keeps this file.
            SaveManager.instance.Load(1, slot =>
            {
                slot.InitInvestigation(Configurator.instance.game_props.investigation.investigations[0], NC.Game.EDifficulty.Normal);
                if (in_room) slot.current_night.SetInRoom();
                SaveManager.instance.Save();
            });
        }

        [Fact]
        public void Boot_shows_the_splash_then_the_main_menu_title()
        {
            // Starts from the splash scene, so the main menu must not be loaded yet.
            Boot(GameScenes_SPLASH);
            Assert.False(Loaded(NCScenes.eScenes.mainmenu));
            GameHarness.Until(() => Shown("Press any button") && !SceneManager.GetSceneByName(GameScenes_SPLASH).isLoaded, 15, "main menu title, splash unloaded");
            // The boot scene stays loaded after the splash unloads and the menu appears.
            Assert.True(SceneManager.GetSceneByName("boot").isLoaded);
        }

        private const string GameScenes_SPLASH = NC.Start.GameScenes.SPLASH;

        [Fact]
        public void Without_saves_the_menu_hides_continue_and_load_and_new_game_goes_to_story_select()
        {
            // With no saves the first entry is New game, because Continue is not offered.
            Choose(0);
            Assert.False(Shown("Continue"));
            // Slot selection in new mode: the pad's first move lands on the second slot; up to the first, then validate.
            GameHarness.Until(() => Shown("New game") && GameHarness.Find<SlotSelectionPanel>() != null, 3, "slot selection");
            Pad("DPadUp");
            Pad("Action1");
            // Slot 0 becomes current and is recorded under LastSlotIndex. The default of -1 makes
            // a missing key fail the check.
            Assert.Equal(0, SaveManager.instance.current_save.slot_index);
            Assert.Equal(0, PlayerPrefs.GetInt("LastSlotIndex", -1));
            // The menu holds the load until its car video has played, then story select loads.
            Assert.False(Loaded(NCScenes.eScenes.story_select));
            GameHarness.Until(() => Loaded(NCScenes.eScenes.story_select) && !Loaded(NCScenes.eScenes.mainmenu), 15, "story select in place of the menu");
        }

        [Theory]
        [InlineData(false, NCScenes.eScenes.car)]
        [InlineData(true, NCScenes.eScenes.room)]
        public void Continue_loads_the_last_slot_into_its_scene(bool in_room, NCScenes.eScenes scene)
        {
            SaveSlotOne(in_room);
            // Since a save exists, the first entry is now Continue, and it picks the slot that was
            // saved last, which is slot 1.
            Choose(0, false);
            Assert.Equal(1, SaveManager.instance.current_save.slot_index);
            GameHarness.Until(() => Loaded(scene), 20, scene.ToString());
        }

        [Fact]
        public void Load_game_offers_only_saved_slots()
        {
            SaveSlotOne(false);
            // Index 1 depends on the saves. With slot 1 saved it is Load game, while on fresh
            // saves (the free roam test) the same index is Free roam.
            Choose(1, false);
            GameHarness.Until(() => GameHarness.Find<SlotSelectionPanel>() != null && Shown("Load game"), 3, "slot selection to load");
            // The first move lands on the only saved slot: in load mode the empty ones are skipped.
            Pad("Action1");
            Assert.Equal(1, SaveManager.instance.current_save.slot_index);
            GameHarness.Until(() => Loaded(NCScenes.eScenes.car), 20, "car");
        }

        [Fact]
        public void Holding_special_on_a_saved_slot_deletes_it()
        {
            SaveSlotOne(false);
            Choose(1, false);
            GameHarness.Until(() => GameHarness.Find<SlotSelectionPanel>() != null && Shown("Load game"), 3, "slot selection to load");
            // Held for 1 the slot survives; held for 3 the slot is deleted, and no used slot is
            // left.
            GameHarness.Press("hold special 1");
            Assert.True(SaveSlot.Exists(1));
            GameHarness.Press("hold special 3");
            Assert.False(SaveSlot.Exists(1));
            Assert.False(SaveManager.instance.HasUsedSlots());
        }

        [Fact]
        public void Slot_selection_cancel_returns_to_the_menu()
        {
            Choose(0);
            GameHarness.Until(() => GameHarness.Find<SlotSelectionPanel>() != null, 3, "slot selection");
            // Cancelling goes back to the menu, and no slot is left loaded.
            Pad("Action2");
            Assert.Null(GameHarness.Find<SlotSelectionPanel>());
            Assert.True(Shown("New game"));
            Assert.False(SaveManager.IsLoaded);
        }

        [Fact]
        public void Free_roam_plays_the_unsaved_slot_142()
        {
            Choose(1);
            // Free roam sets is_freeroaming but writes no LastSlotIndex and never creates a file
            // for slot 142, even once the car scene has loaded.
            Assert.True(SaveManager.instance.current_save.is_freeroaming);
            Assert.False(PlayerPrefs.HasKey("LastSlotIndex"));
            GameHarness.Until(() => Loaded(NCScenes.eScenes.car), 20, "car");
            Assert.False(SaveSlot.Exists(142));
        }

        [Fact]
        public void Exit_quits()
        {
            // Index 5 is Exit on fresh saves; it only sets the engine's quit flag.
            Choose(5);
            Assert.True(EngineLoop.quitRequested);
        }

        [Fact]
        public void Passidex_shows_every_passenger_card_with_the_met_ones_named_and_closes_on_cancel()
        {
            Boot(MENU);
            // The Boot inside Choose clears the cached common data, so this encounter and reveal
            // survive only through the save folder, which fresh_saves false leaves in place.
            CommonDataManager.Load(null);
            CommonDataManager.SaveEncounter(1, "001_ada_01");
            CommonDataManager.SaveReveal(1, 1);
            Choose(2, false);
            GameHarness.Seconds(2);
            var cards = Object.FindObjectsOfType<NC.Passengers.PassidexProfile>();
            // All five cards are shown, and exactly one of them is marked as met.
            Assert.Equal(5, cards.Length);
            var ada = Assert.Single(cards, c => c.has_been_met);
            Assert.Equal("Ada", ada.passenger_name);
            Assert.True(ada.passidex_save.ContainsReveal(1));
            // One mark per reveal the passenger has: a check for the one found.
            Assert.Contains(ada.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("reveal_check_prefab"));
            // Three seconds of play let the close finish before checking that no card remains.
            Pad("Action2", 3);
            Assert.Empty(Object.FindObjectsOfType<NC.Passengers.PassidexProfile>());
            Assert.True(Shown("Passidex"));
        }

        [Fact]
        public void Credits_roll_the_credits_asset_to_the_end_then_the_menu_returns()
        {
            Choose(4);
            // Opening the credits removes the menu buttons until the roll ends.
            Assert.True(Shown("The development team", true));
            Assert.Null(GameHarness.Find<MainMenuButtonAnimator>());
            var roller = GameHarness.Find<CreditRoller>();
            Assert.False(roller.is_over);
            // After 119 seconds the roll is still going, and it must end within the next 3; the
            // panel then closes and the buttons come back.
            GameHarness.Seconds(119);
            Assert.False(roller.is_over);
            GameHarness.Until(() => roller.is_over, 3, "credits over");
            GameHarness.Until(() => GameHarness.Find<CreditRoller>() == null, 3, "credits closed");
            Assert.NotNull(GameHarness.Find<MainMenuButtonAnimator>());
            Assert.True(Shown("Credits"));
        }

        [Fact]
        public void Settings_change_language_and_text_size_apply_and_are_kept_in_the_common_data()
        {
            Choose(3);
            Pad("Action1"); // general
            Pad("Action1"); // language: eng -> fra
            Assert.Equal(eLanguage.fra, LocalizationManager.instance.current_language);
            Assert.True(Shown("Français"));
            Pad("DPadDown");
            Pad("DPadRight"); // text size 100% -> 115%
            // ETextSize.One is the 115% step, so a base size of 36 becomes 41.4, compared to three
            // decimals.
            Assert.Equal(ETextSize.One, CommonDataManager.config.text_size);
            var sized = Object.FindObjectsOfType<UIAccessibility>().Select(a => a.GetComponent<TextMeshProUGUI>()).First();
            Assert.Equal(36f * 1.15f, sized.fontSize, 3);
            // Two cancels leave the settings and return to the menu, whose title now reads in
            // French. The JSON file read next shows that the choices were written to disk and not
            // only applied.
            Pad("Action2");
            Pad("Action2");
            Assert.True(Shown("Réglages"));
            string file = File.ReadAllText(CommonDataManager.GetFilepath());
            var saved = JsonUtility.FromJson<CommonData>(file);
            Assert.Equal(eLanguage.fra, saved.config.lang);
            Assert.Equal(ETextSize.One, saved.config.text_size);
        }

        [Fact]
        public void Settings_audio_sets_the_volumes()
        {
            Choose(3);
            Pad("DPadDown");
            Pad("DPadDown");
            Pad("Action1"); // audio
            Pad("DPadLeft"); // master 100% -> 90%
            // One press left lowers master volume by 0.1 both in the music manager and in the
            // stored config.
            Assert.Equal(0.9f, MusicManager.instance.volume_master, 3);
            Assert.Equal(0.9f, CommonDataManager.config.master_volume, 3);
        }

        [Fact]
        public void Credits_skip_to_the_end_on_the_pad_start_button()
        {
            Choose(4);
            var roller = GameHarness.Find<CreditRoller>();
            // The start button ends the roll at once, with no time waited.
            Pad("Command");
            Assert.True(roller.is_over);
        }

        [Fact]
        public void Settings_video_applies_a_new_resolution_by_reloading_the_menu()
        {
            // The finally block puts the screen back to 1920x1080 fullscreen, so later tests see
            // the width that this test asserts before its change.
            try
            {
                Choose(3);
                Pad("DPadDown");
                Pad("Action1"); // video
                Pad("DPadDown");
                Pad("DPadLeft"); // resolution 1920x1080 -> 1280x720
                Assert.True(Shown("1280x720"));
                Assert.Equal(1920, Screen.width);
                // Keeps the current panel so that a reload can be told apart by a different
                // instance appearing.
                var menu = GameHarness.Find<MainMenuPanel>();
                // The new resolution is only applied on leaving the video page, since the width is
                // still 1920 while 1280x720 is merely shown.
                Pad("Action2");
                Assert.Equal(1280, Screen.width);
                GameHarness.Until(() => GameHarness.Find<MainMenuPanel>() != menu && Shown("Press any button"), 5, "the menu reloaded");
            }
            finally
            {
                Screen.SetResolution(1920, 1080, true);
            }
        }

        /// <summary>
        /// Scene name of the developer menu.
        /// </summary>
        private const string DEV = "dev-main-menu";

        /// <summary>
        /// From the launch button, selected first: up to the nights slider, two nights more; down to
        /// the scenes' drop-down, open, its second option (Room) picked; back up to the launch button.
        /// </summary>
        [Fact]
        public void Developer_menu_builds_a_save_from_its_values_and_launches_the_room()
        {
            Boot(DEV);
            GameHarness.Seconds(1);
            // Each word is one harness press, in the order that the summary above describes.
            foreach (string line in "up up up up right right down down down down down down down down down validate down validate up up up up up up validate".Split(' '))
                GameHarness.Press(line);
            // Launching writes slot 0 from the menu's values, and the checks below compare it with
            // the configured defaults.
            Assert.True(SaveSlot.Exists(0));
            SaveSlot slot = SaveManager.instance.current_save;
            Assert.Equal(Configurator.instance.game_props.investigation.investigations[0].id, slot.investigation.investigation_id);
            Assert.Equal(Configurator.instance.game_props.investigation.difficulties[0].value, slot.investigation.difficulty);
            // The two presses to the right on the slider end at night 3.
            Assert.Equal(3, slot.current_night.night_id);
            Assert.Equal(NC.Save.ENightScene.Room, slot.current_night.scene);
            Assert.Equal(Configurator.instance.game_props.money_props.starting_money_bank, slot.money);
            Assert.Equal(Configurator.instance.game_props.gas_station_props.starting_gas, slot.gas);
            GameHarness.Until(() => Loaded(NCScenes.eScenes.room), 20, "room");
        }

        [Fact]
        public void Developer_menu_loads_the_character_test_scene()
        {
            Boot(DEV);
            GameHarness.Seconds(1);
            GameHarness.Press("down");
            GameHarness.Press("validate");
            GameHarness.Until(() => Loaded(NCScenes.eScenes.utils_character_integration), 10, "character-integration");
            // The character test scene opens without loading any save.
            Assert.False(SaveManager.IsLoaded);
        }

        [Fact]
        public void Developer_menu_back_shows_the_main_menu()
        {
            Boot(DEV);
            // The developer menu has no title screen; cancel brings up the main menu title and
            // removes the developer menu's tester.
            Assert.False(Shown("Press any button"));
            GameHarness.Press("cancel");
            GameHarness.Until(() => Shown("Press any button"), 3, "title screen");
            Assert.Null(GameHarness.Find<MenuTester>());
        }
    }
}
