using System;
using System.Linq;
using NC.Game;
using NC.Game.Flow;
using NC.Investigation;
using NC.Room;
using NC.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>The last night's accusation: the cop asks for a name, the player points at a suspect card.</summary>
    [Collection("engine")]
    public class RoomAccusationTests : IDisposable
    {
        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>Boots night 6 in the room and plays it up to the board where a suspect is picked.</summary>
        private static void UpToPickSuspect(EDifficulty difficulty = EDifficulty.Normal)
        {
            RoomTests.BootRoom(6, null, difficulty);
            RoomTests.PlayIntro();
            RoomTests.EndNight();
            RoomTests.ValidateUntil(() => RoomTests.State() == EGameFlowState.room_picksuspect, 6, "the pick-suspect board");
            GameHarness.Seconds(1);
        }

        /// <summary>The mouse on the card of the nth killer or innocent suspect, then validate twice: select, confirm.</summary>
        private static BoardItemSuspect Accuse(bool killer, int nth = 0)
        {
            var card = GameHarness.Find<RoomInvestigationBoard>().suspects_items.Where(x => x.gameObject.activeSelf && x.suspect.is_killer == killer).ElementAt(nth);
            RoomTests.PointAt(card.transform.position);
            GameHarness.Press("validate");
            GameHarness.Press("validate");
            return card;
        }

        /// <summary>Reads the reveal call up to its question and picks the given answer (0: the first).</summary>
        private static void Answer(int choice)
        {
            Func<bool> asked = () => UnityEngine.Object.FindObjectsOfType<NC.Dialogs.Display.DialogChoiceButton>().Any(b => b.visible);
            RoomTests.ValidateUntil(asked, 4, "the cop's question");
            for (int d = 0; d <= choice; d++)
                GameHarness.Press("down");
            GameHarness.Press("validate");
        }

        /// <summary>The first answer to the cop's doubt: "Let me think again." (sets _Driver.LastChance).</summary>
        private const int THINK_AGAIN = 0;

        [Fact]
        public void Accusation_TheKiller_IsKeptForTheLastNightInTheTempSlot()
        {
            UpToPickSuspect();
            var card = Accuse(true);
            var save = SaveManager.instance.current_save;
            Assert.Equal(card.suspect.passenger.id, save.investigation.accused_suspect_id);
            Assert.Equal(1, save.GetDialogVariableValue("_Suspect.Selected.Correct"));
            Assert.Equal(1, save.GetDialogVariableValue("_Killer.Found"));
            // The right answer asks nothing more: the cop's line, then bed and the climax night.
            RoomTests.ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 7, 8, "next night");
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-car").isLoaded, 10, "the car scene");
            Assert.Equal(SaveManager.TEMP_SLOT, SaveManager.instance.current_save.slot_index);
            Assert.Equal(SaveManager.instance.current_save.GetGasTankMax(), SaveManager.instance.current_save.gas);
            SaveSlot slot0 = null;
            SaveManager.instance.LoadPreview(0, s => slot0 = s);
            // The last night runs in the temp slot, never written: the player's own slot keeps the
            // night before the accusation.
            Assert.Equal(6, slot0.current_night.night_id);
            Assert.Equal(0, slot0.investigation.accused_suspect_id);
        }

        [Fact]
        public void Accusation_AnInnocent_WithoutLastChance_StandsEvenIfThePlayerHesitates()
        {
            UpToPickSuspect();
            var card = Accuse(false);
            Assert.Equal(0, SaveManager.instance.current_save.GetDialogVariableValue("_Suspect.Selected.Correct"));
            Answer(THINK_AGAIN);
            RoomTests.ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 7, 8, "next night");
            Assert.Equal(card.suspect.passenger.id, SaveManager.instance.current_save.investigation.accused_suspect_id);
            Assert.Equal(0, SaveManager.instance.current_save.GetDialogVariableValue("_Killer.Found"));
        }

        [Fact]
        public void Accusation_LastChance_GivesOneRetryOnly()
        {
            UpToPickSuspect(EDifficulty.Easy);
            var first = Accuse(false);
            Answer(THINK_AGAIN);
            // The retry: the accusation is withdrawn and the board waits for another pick.
            RoomTests.ValidateUntil(() => SaveManager.instance.current_save.investigation.accused_suspect_id == 0, 3, "the retry");
            Assert.Equal(EGameFlowState.room_picksuspect, RoomTests.State());
            Assert.Equal(0, SaveManager.instance.current_save.investigation.accused_suspect_id);

            var second = Accuse(false, 1);
            Answer(THINK_AGAIN);
            // No second retry: the night moves on with the other innocent accused.
            RoomTests.ValidateUntil(() => SaveManager.instance.current_save.current_night.night_id == 7, 8, "next night");
            Assert.NotEqual(first.suspect.id, second.suspect.id);
            Assert.Equal(second.suspect.passenger.id, SaveManager.instance.current_save.investigation.accused_suspect_id);
        }
    }
}
