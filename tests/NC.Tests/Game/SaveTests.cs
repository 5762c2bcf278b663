/*
 * Runs the game through GameHarness from the main menu and checks save slots, the common data file
 * and its settings, and the localized UI strings. Boot clears CommonDataManager's static _data by
 * reflection before booting, so each boot reads the common data again as a fresh program would.
 * Passing false keeps the saves on disk, so a second boot can read back what the first one wrote.
 * SaveManager hands a loaded slot to a callback, which Load turns into a return value.
 */
using System;
using System.IO;
using NC.Game;
using NC.I18N;
using NC.Music;
using NC.Save;
using NC.Utils;
using TMPro;
using UnityEngine;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// Save slots, the common data and its settings, the UI strings and the
    /// text size, through the managers the boot scene holds.
    /// </summary>
    [Collection("engine")]
    public class SaveTests
    {
        /// <summary>A fresh run of the program at the main menu: the common data (static) is read again.</summary>
        private static void Boot(bool fresh_saves = true)
        {
            // Static fields outlive a scene load; without clearing this one, the next boot would
            // keep the previous common data instead of reading the file.
            typeof(CommonDataManager).GetField("_data", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            GameHarness.Boot(NCScenes.GetSceneName(NCScenes.eScenes.mainmenu), fresh_saves);
        }

        private static SaveSlot Load(int index)
        {
            SaveSlot loaded = null;
            // The slot is read as soon as Load returns, so Load gives null unless the callback has
            // already run by then.
            SaveManager.instance.Load(index, s => loaded = s);
            return loaded;
        }

        [Fact]
        public void A_slot_is_saved_loaded_again_and_deleted()
        {
            Boot();
            Assert.False(SaveManager.instance.HasUsedSlots());
            SaveSlot slot = Load(3);
            // A slot that was never saved comes back with the starting money, 300.
            Assert.Equal(300f, slot.money);
            slot.InitInvestigation(Configurator.instance.game_props.investigation.investigations[0], EDifficulty.Hard);
            slot.money = 123f;
            // Money, investigation, difficulty and night scene are all changed before Save, so the
            // reload can show that each of them reaches the file.
            slot.current_night.SetInRoom();
            SaveManager.instance.Save();
            Assert.True(SaveSlot.Exists(3));
            Assert.True(SaveManager.instance.HasLastUsedSlot());

            // false keeps the saves folder, so the slot written above is still there to load.
            Boot(false);
            SaveSlot again = null;
            SaveManager.instance.LoadLastUsedSlot(s => again = s);
            Assert.Equal(3, again.slot_index);
            Assert.Equal(123f, again.money);
            Assert.Equal("docks", again.investigation.investigation_id);
            Assert.Equal(EDifficulty.Hard, again.investigation.difficulty);
            Assert.Equal(ENightScene.Room, again.current_night.scene);
            Assert.NotEmpty(again.investigation.suspects);

            bool deleted = false;
            SaveManager.instance.DeleteSlot(3, () => deleted = true);
            Assert.True(deleted);
            // Deleting the only used slot also clears the last used slot.
            Assert.False(SaveSlot.Exists(3));
            Assert.False(SaveManager.instance.HasUsedSlots());
            Assert.False(SaveManager.instance.HasLastUsedSlot());
        }

        [Fact]
        public void Free_roam_and_temp_slots_are_never_read_from_disk()
        {
            Boot();
            // The free roam slot is built from the free roam investigation with the intro marked
            // as watched, and loading it records no last slot.
            SaveSlot roam = Load(SaveManager.FREEROAM_SLOT);
            Assert.True(roam.is_freeroaming);
            Assert.True(roam.intro_watched);
            Assert.Equal(Configurator.instance.game_props.investigation.freeroam_investigation.id, roam.investigation.investigation_id);
            Assert.False(PlayerPrefs.HasKey("LastSlotIndex"));
            // 99 is not an index the loader accepts.
            Assert.Throws<ArgumentException>(() => SaveSlot.Load(99, true, null));
        }

        [Fact]
        public void Common_data_starts_with_default_settings_applied_and_reads_back_what_was_saved()
        {
            Boot();
            GameConfig config = CommonDataManager.config;
            Assert.Equal(1f, config.master_volume);
            Assert.True(config.vsync);
            // The config's vsync = true shows up as QualitySettings.vSyncCount 1, so the defaults
            // were applied and not only read.
            Assert.Equal(1, QualitySettings.vSyncCount);
            // A fresh boot has no common data file yet.
            Assert.False(File.Exists(CommonDataManager.GetFilepath()));

            config.music_volume = 0.3f;
            config.vsync = false;
            config.lang = eLanguage.fra;
            CommonDataManager.Save();

            Boot(false);
            // Each setting is checked where it takes effect: the music volume on MusicManager,
            // vsync on QualitySettings and the language on LocalizationManager.
            Assert.Equal(0.3f, MusicManager.instance.volume_music, 3);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(eLanguage.fra, LocalizationManager.instance.current_localization.lang);
        }

        [Fact]
        public void Unreadable_common_data_fails_the_load_and_keeps_what_was_loaded()
        {
            Boot();
            CommonDataManager.config.master_volume = 0.5f;
            // Overwrites the file with text that is not valid JSON.
            File.WriteAllText(CommonDataManager.GetFilepath(), "{ not json");
            bool? success = null;
            CommonDataManager.Load(ok => success = ok, true);
            Assert.False(success);
            // The failed load leaves the in-memory config as it was, still holding the 0.5 that
            // was set above but never saved.
            Assert.Equal(0.5f, CommonDataManager.config.master_volume);
        }

        [Fact]
        public void Ui_strings_follow_the_language_and_a_missing_key_is_shown_and_written_out()
        {
            Boot();
            LocalizationManager.instance.ChangeLang(eLanguage.fra);
            Assert.Equal("Retour", LocalizationManager.instance.GetLocalizedString("ui.back"));
            // Changing the language also stores it in the common data config.
            Assert.Equal(eLanguage.fra, CommonDataManager.config.lang);

            // A text the game writes a key into that no table has.
            var text = Array.Find(UnityEngine.Object.FindObjectsOfType<LocalizedText>(), t => t.GetComponent<TextMeshProUGUI>() != null).GetComponent<TextMeshProUGUI>();
            text.text = "UI.NOT.THERE";
            GameHarness.Seconds(0.1f);
            // A key that no table has is shown wrapped in double underscores.
            Assert.Equal("__UI.NOT.THERE__", text.text);
            string errors = Path.Combine(Application.persistentDataPath, LocalizationErrors.file_name);
            Assert.False(File.Exists(errors));
            // The errors file exists only after EngineLoop.Reset, and then lists the key together
            // with the language.
            EngineLoop.Reset();
            Assert.Contains("UI.NOT.THERE;fra", File.ReadAllText(errors));
        }
    }
}
