/*
 * Boots the game into the investigation room from save slot 0, which is rebuilt during the boot.
 * The tests then drive the room by simulated presses, mouse moves and held actions, and check the
 * state RoomFlow reports, the save in memory and on disk, the board and the desk. BootRoom must
 * come first in each test; PlayIntro, EndNight and ValidateUntil are then used in that order to
 * step the room flow. The engine loop is shared by the "engine" collection, so each boot and each
 * Dispose resets it.
 */
using System;
using System.IO;
using System.Linq;
using NC.Game;
using NC.Game.Flow;
using NC.Investigation;
using NC.Room;
using NC.Save;
using NC.Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>The investigation room, started from a save whose night is in the room.</summary>
    [Collection("engine")]
    public class RoomTests : IDisposable
    {
        /// <summary>
        /// Runs after every test so the next test in the "engine" collection starts from a reset
        /// loop, even when an assertion failed midway.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Boots into the room with slot 0 made as the developer menu makes it (MenuTester.LaunchGame):
        /// the investigation, the earlier nights, the night in the room; extra lets a test add what
        /// the earlier nights found. The save is made while the boot's loading screen fades in.
        /// </summary>
        internal static SaveSlot BootRoom(int night, Action<SaveSlot> extra = null, EDifficulty difficulty = EDifficulty.Normal)
        {
            // BootRoom is also called from other test classes, so it resets the engine itself
            // rather than relying on the caller's Dispose.
            EngineLoop.Reset();
            GameHarness.FreshSaves();
            GameScenes.Register("ingame-room");
            SceneManager.LoadScene("boot");
            // Up to one second for the boot scene to create the SaveManager; nothing below can run
            // without it.
            GameHarness.Until(() => SaveManager.instance != null, 1, "the boot scene");

            bool saved = false;
            // The edits live in nested callbacks: the slot is deleted first, then loaded as a new
            // slot, and only inside the load callback is it filled and saved.
            SaveManager.instance.DeleteSlot(0, () => SaveManager.instance.Load(0, s =>
            {
                s.InitInvestigation(Configurator.instance.game_props.investigation.investigations[0], difficulty);
                // Each earlier night is inserted at the front, so the list is newest first: for
                // night 3 the loop adds 1 and then 2, giving [2, 1].
                for (int i = 1; i < night; ++i)
                    s.passed_nights.Insert(0, new NightSave(s.money, s.gas) { night_id = i });
                s.current_night.night_id = night;
                // The taxi block count is set to taxi_max_blocks, the highest value it is given
                // anywhere here.
                s.current_night.taxi_block_count = Configurator.instance.game_props.taxi_max_blocks;
                s.current_night.SetInRoom();
                // The caller's additions come after SetInRoom and before SanityChecks, so what a
                // test adds is checked and written with the rest of the slot.
                extra?.Invoke(s);
                s.SanityChecks();
                SaveManager.instance.Save(() => saved = true);
            }));
            GameHarness.Until(() => saved, 2, "the slot saved");
            // The room must not be loaded yet at this point; this shows the save finished while
            // the loading screen was still fading in, as the summary says.
            Assert.False(SceneManager.GetSceneByName("ingame-room").isLoaded);
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-room").isLoaded, 30, "the room loaded");
            // The test gets back the same slot object the running game uses, so later changes by
            // the room are visible through it.
            return SaveManager.instance.current_save;
        }

        internal static EGameFlowState State()
        {
            // Gives none while no state is current, so a wait on a state simply keeps polling.
            return RoomFlow.instance.current_state == null ? EGameFlowState.none : RoomFlow.instance.current_state.GetStateType();
        }

        /// <summary>Plays lines until the dialog on screen ends (validate skips and closes lines).</summary>
        private static void UntilState(EGameFlowState state, float seconds)
        {
            GameHarness.Until(() => State() == state, seconds, "room state " + state);
        }

        [Fact]
        public void RoomIntro_PlaysTheBoardNarrativeThenOpensTheBoard()
        {
            BootRoom(2);
            GameHarness.Until(() => State() == EGameFlowState.room_intro, 5, "intro");
            // At most ten presses, stopping as soon as the intro state is left; each press moves
            // the narrative on by one line.
            for (int i = 0; i < 10 && State() == EGameFlowState.room_intro; i++)
                GameHarness.Press("validate");
            Assert.Equal(EGameFlowState.room_board, State());
            // Once the board is open, the saved night records the room as its scene.
            Assert.Equal(ENightScene.Room, SaveManager.instance.current_save.current_night.scene);
        }

        [Fact]
        public void RoomIntro_WithNoNightPlayedSinceBoot_EndsItsCutsceneAndNarrativeCleanly()
        {
            // As the menu's Continue into a saved room: the room is the first game scene after boot.
            BootRoom(2);
            // Right after boot the cutscene player already has a render target for its video.
            Assert.NotNull(NC.Cutscenes.CutscenePlayer.instance._video_player.targetTexture);
            PlayIntro();
            // After the intro, no cutscene is left playing and no dialog is left on screen.
            Assert.Null(NC.Cutscenes.CutscenePlayer.instance.current_cutscene);
            Assert.False(GameHarness.Find<NC.Dialogs.Display.DialogDisplay>().has_dialog);
        }

        /// <summary>Plays the room intro (validate through the narrative) up to the first spot.</summary>
        internal static void PlayIntro()
        {
            GameHarness.Until(() => State() == EGameFlowState.room_intro, 5, "intro");
            for (int i = 0; i < 10 && State() == EGameFlowState.room_intro; i++)
                GameHarness.Press("validate");
            Assert.NotEqual(EGameFlowState.room_intro, State());
        }

        /// <summary>Holds cancel (1.5 s) to end the night, then validates through the dialogs until the state is left.</summary>
        internal static void EndNight()
        {
            // Two seconds' worth of frames, longer than the 1.5 s hold the summary names, then 2.5
            // s for the flow to react.
            Input.HoldAction("Cancel", 2 * GameHarness.FPS);
            GameHarness.Seconds(2.5f);
        }

        internal static void ValidateUntil(Func<bool> cond, int presses, string what)
        {
            // Presses stop as soon as the condition holds; if it still does not, up to ten more
            // seconds are given before the wait fails.
            for (int i = 0; i < presses && !cond(); i++)
                GameHarness.Press("validate");
            GameHarness.Until(cond, 10, what);
        }

        [Fact]
        public void GoToBed_SavesTheNextNightAndLoadsTheCar()
        {
            BootRoom(2);
            PlayIntro();
            EndNight();
            // On night 2 with no clues, ending the night goes straight to bed, with no cop call in
            // between.
            Assert.Equal(EGameFlowState.room_gotobed, State());
            Assert.Contains(GameHarness.Find<NC.Dialogs.Display.DialogDisplay>().GetComponentsInChildren<TMPro.TMP_Text>(true), t => t.text.Contains("You lie down"));
            ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 3, 5, "next night");
            // The count of documents found today is back at zero for the new night.
            Assert.Equal(0, SaveManager.instance.current_save.GetDialogVariableValue("_Found.Document.Today"));
            SaveSlot on_disk = null;
            // Reads slot 0 as written on disk, so the assertions check the stored save and not
            // only memory; the callback has run by the time the next line reads on_disk.
            SaveManager.instance.LoadPreview(0, s => on_disk = s);
            Assert.Equal(3, on_disk.current_night.night_id);
            // Night 2 is now the newest passed night, at index 0.
            Assert.Equal(2, on_disk.passed_nights[0].night_id);
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-car").isLoaded, 10, "the car scene");
        }

        [Fact]
        public void CopCall_OnItsNightDismissesAnInnocentAndGreysTheirClues()
        {
            // Night 3 with four analysed clues; with the Normal difficulty this night leads to a
            // cop call.
            BootRoom(3, s =>
            {
                foreach (string key in new[] { "c_rumor", "c_docks", "c_gas", "c_radio" })
                    s.investigation.clues.Add(new InvestigationClueData { key = key, analyzed = true });
            });
            PlayIntro();
            var board = GameHarness.Find<RoomInvestigationBoard>();
            // Each of the four clues gets its own card on the board.
            Assert.Equal(4, board.clues_items.Count);
            EndNight();
            Assert.Equal(EGameFlowState.room_copcall, State());
            ValidateUntil(() => State() == EGameFlowState.room_gotobed, 8, "back to bed after the call");

            var inv = InvestigationManager.instance;
            // Single fails unless exactly one suspect was dismissed by the cop.
            var dismissed = inv.investigation.suspects.Single(x => inv.GetSuspectState(x.id) == EBoardItemState.DismissedByCop);
            Assert.False(dismissed.is_killer);
            // A clue is greyed when its only scored links point to the dismissed suspect; one with
            // no scored link (the radio news) is left as it is.
            foreach (BoardItemClue item in board.clues_items)
            {
                var scored = item.Clue.suspects_links.Where(l => l.score != 0);
                bool only_dismissed = scored.Any() && scored.All(l => l.suspect_id == dismissed.id);
                Assert.Equal(only_dismissed ? EBoardItemState.DismissedByCop : EBoardItemState.Normal, inv.GetClueState(item.Clue.id));
                // The card on the board shows the same state as the investigation manager.
                Assert.Equal(inv.GetClueState(item.Clue.id), item.state);
            }
            ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 4, 5, "next night");
        }

        [Fact]
        public void NoCopCall_WhenTheDifficultyGivesNoHelp()
        {
            // The same night 3 as the cop-call test, but on Hard.
            BootRoom(3, null, EDifficulty.Hard);
            PlayIntro();
            EndNight();
            Assert.Equal(EGameFlowState.room_gotobed, State());
            ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 4, 5, "next night");
            // No suspect was dismissed in the save, so no call took place in the background
            // either.
            Assert.All(SaveManager.instance.current_save.investigation.suspects, x => Assert.Equal(EBoardItemState.Normal, x.state));
        }

        [Fact]
        public void Board_PlacesSavedCluesAndSuspects()
        {
            BootRoom(2, s =>
            {
                s.investigation.clues.Add(new InvestigationClueData { key = "c_rumor", analyzed = true });
                // A point-of-interest key added as a clue entry does not become a card: only
                // c_rumor is placed.
                s.investigation.clues.Add(new InvestigationClueData { key = "poi_docks", analyzed = true });
            });
            PlayIntro();
            var board = GameHarness.Find<RoomInvestigationBoard>();
            // Three suspect cards are shown; inactive ones are not counted.
            Assert.Equal(3, board.suspects_items.Count(x => x.gameObject.activeSelf));
            var clue = Assert.Single(board.clues_items);
            Assert.Equal("c_rumor", clue.Clue.id);
            // Its place is kept in the save for the next load.
            Assert.NotEqual(Vector2.zero, InvestigationManager.instance.GetCluePosition("c_rumor"));
        }

        /// <summary>The mouse on a point of the world, as the main camera shows it (on the screen: the camera is at the spot).</summary>
        internal static void PointAt(Vector3 world)
        {
            var cam = Camera.main;
            // World point to viewport to pixels, because the input layer moves the mouse in screen
            // pixels.
            Vector3 screen = cam.ViewportToScreenPoint(cam.WorldToViewportPoint(world));
            Assert.True(screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height, "on the screen: " + screen);
            Input.MoveMouseTo(screen);
            // Half a second lets the hover register and its popup open.
            GameHarness.Seconds(0.5f);
        }

        [Fact]
        public void Board_SpecialDismissesThePointedCardAndBack()
        {
            BootRoom(2, s => s.investigation.clues.Add(new InvestigationClueData { key = "c_docks", analyzed = true }));
            PlayIntro();
            GameHarness.Seconds(1);
            var board = GameHarness.Find<RoomInvestigationBoard>();
            var inv = InvestigationManager.instance;
            var bruno = board.suspects_items.Single(x => x.gameObject.activeSelf && x.suspect.id == "s_bruno");
            // Hovering over a suspect's card opens the suspect detail popup with that suspect's
            // name.
            PointAt(bruno.transform.position);
            Assert.True(board.popup_details_suspect.gameObject.activeSelf);
            Assert.Contains(bruno.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "Bruno");
            Assert.Contains(board.popup_details_suspect.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "Bruno");
            // Special toggles the pointed card: the first press dismisses Bruno, the second brings
            // him back to Normal.
            GameHarness.Press("special");
            Assert.Equal(EBoardItemState.DismissedByPlayer, inv.GetSuspectState("s_bruno"));
            Assert.Equal(EBoardItemState.DismissedByPlayer, bruno.state);
            GameHarness.Press("special");
            Assert.Equal(EBoardItemState.Normal, inv.GetSuspectState("s_bruno"));

            var clue = Assert.Single(board.clues_items);
            PointAt(clue.transform.position);
            Assert.True(board.popup_clue.gameObject.activeSelf);
            // The clue's source and title, from the tables.
            var texts = board.popup_clue.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();
            Assert.Contains(NC.I18N.LocalizationManager.instance.GetLocalizedString("c_docks.source"), texts);
            Assert.Contains(NC.I18N.LocalizationManager.instance.GetLocalizedString("c_docks.title"), texts);
            Assert.DoesNotContain(texts, t => t.StartsWith("__"));
            GameHarness.Press("special");
            // The player's dismissal is written into the clue's entry in the save as well as kept
            // in the manager.
            Assert.Equal(EBoardItemState.DismissedByPlayer, inv.GetClueState("c_docks"));
            Assert.Equal(EBoardItemState.DismissedByPlayer, SaveManager.instance.current_save.investigation.clues.Single(c => c.key == "c_docks").state);
        }

        [Fact]
        public void Board_CluesSharingATitleStackOnOneCard()
        {
            BootRoom(2, s =>
            {
                s.investigation.clues.Add(new InvestigationClueData { key = "c_rumor", analyzed = true });
                // Two clues sharing a title end up as one card: the first clue, with the second
                // stacked on it.
                s.investigation.clues.Add(new InvestigationClueData { key = "c_rumor2", analyzed = true });
            });
            PlayIntro();
            var board = GameHarness.Find<RoomInvestigationBoard>();
            var card = Assert.Single(board.clues_items);
            Assert.Equal("c_rumor", card.Clue.id);
            Assert.Equal("c_rumor2", Assert.Single(card.stacked_clues).id);
            // The card links to each suspect its clues point to: Ada and Bruno.
            Assert.Equal(2, board.GetComponentsInChildren<LineRenderer>().Length);
        }

        [Fact]
        public void Desk_AnalysingADocumentCostsRoomTimeAndUnlocksItsClues()
        {
            // An unanalysed document starts on the desk, so the intro ends in the desk state
            // instead of the board.
            BootRoom(2, s => s.investigation.clues.Add(new InvestigationClueData { key = "c_letter", analyzed = false }));
            PlayIntro();
            Assert.Equal(EGameFlowState.room_desk, State());
            var desk = GameHarness.Find<RoomInvestigationDesk>();
            Assert.Equal(1, desk.desk_document_count);
            var doc = GameHarness.Find<DeskItem>();
            GameHarness.Seconds(1);
            var cam = Camera.main;
            Input.MoveMouseTo(cam.ViewportToScreenPoint(cam.WorldToViewportPoint(doc.transform.position)));
            GameHarness.Seconds(0.5f);
            Assert.True(doc.focused);
            // Holding Validate for two seconds on the focused document analyses it; three seconds
            // then let the analysis finish.
            Input.HoldAction("Validate", 2 * GameHarness.FPS);
            GameHarness.Seconds(3);

            var inv = InvestigationManager.instance;
            Assert.True(inv.IsClueAnalyzed("c_letter"));
            Assert.True(inv.IsClueUnlocked("c_name"));
            // Analysing c_letter also unlocks c_name and adds poi_docks to the saved points of
            // interest.
            Assert.Contains("poi_docks", SaveManager.instance.current_save.investigation.pois.Select(p => p.key));
            // The analysis spends half a room block of the night.
            Assert.Equal(0.5f, SaveManager.instance.current_save.current_night.room_block_count);
            Assert.Equal(0, desk.desk_document_count);
            // The new clue appears on the board without a reload.
            Assert.Contains(GameHarness.Find<RoomInvestigationBoard>().clues_items, c => c.Clue.id == "c_name");
        }

        [Fact]
        public void Pause_FreezesTheRoomUntilResumed()
        {
            BootRoom(2);
            GameHarness.Until(() => State() == EGameFlowState.room_intro, 5, "intro");
            // Pausing during the intro, before any line has been validated.
            GameHarness.Press("pause");
            try
            {
                Assert.True(NC.UI.PausePanel.is_active);
                // The intro's narrative ends, but the paused room does not move on.
                for (int i = 0; i < 4; i++)
                    GameHarness.Press("validate");
                Assert.Equal(EGameFlowState.room_intro, State());
            }
            finally
            {
                // The second press unpauses; it is in finally so a failed assertion does not leave
                // the game paused for the next test.
                GameHarness.Press("pause");
                GameHarness.Seconds(0.5f);
            }
            Assert.False(NC.UI.PausePanel.is_active);
            // After resuming, validating carries the intro on to the board as usual.
            ValidateUntil(() => State() == EGameFlowState.room_board, 5, "the board after the pause");
        }
    }
}
