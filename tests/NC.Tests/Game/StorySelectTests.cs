/*
 * Drives the story select board the way a player would: the pointer moved onto a card, half a
 * second of waiting, then validate. BootNewSlot loads the common data and slot 0 itself and waits
 * until both callbacks have fired before any card is picked. Pick waits for an unlocked card that
 * passes its test and is fully shown (alpha 1) before pointing at it. The tests then check what
 * the current save's investigation holds and whether the car scene loads.
 */
using System.Linq;
using NC.Game;
using NC.Investigation;
using NC.Save;
using NC.StorySelect;
using NC.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>A new game's investigation and difficulty, picked on the board with the pointer.</summary>
    [Collection("engine")]
    public class StorySelectTests
    {
        /// <summary>
        /// Boots into the story select scene with a new slot loaded, as the main menu's slot
        /// selection leaves it (the common data read, the slot loaded).
        /// </summary>
        internal static void BootNewSlot()
        {
            GameHarness.Boot(NCScenes.GetSceneName(NCScenes.eScenes.story_select));
            bool common = false, loaded = false;
            // common only records that the callback ran, whatever its result; loaded also needs
            // the slot to be non-null.
            CommonDataManager.Load(ok => common = true);
            SaveManager.instance.Load(0, slot => loaded = slot != null);
            GameHarness.Until(() => common && loaded, 5, "slot loaded");
        }

        /// <summary>The player points at the card that matches and validates it.</summary>
        internal static void Pick(System.Func<StoryItem, bool> which, string what)
        {
            StoryItem card = null;
            // The assignment inside the condition keeps the card found on the last poll, so it can
            // be pointed at once the wait ends.
            GameHarness.Until(() => (card = Object.FindObjectsOfType<StoryItem>().FirstOrDefault(c => !c.locked && which(c))) != null
                && card.GetComponent<CanvasGroup>().alpha >= 1f, 10, what + " card shown");
            PointAndValidate(card);
        }

        private static void PointAndValidate(StoryItem card)
        {
            Input.MoveMouseTo(card.transform.position);
            // Leaves the pointer on the card for half a second before validate is pressed.
            GameHarness.Seconds(0.5f);
            GameHarness.Press("validate");
        }

        /// <summary>The investigation picked, up to the three difficulty cards shown.</summary>
        private static void PickInvestigation()
        {
            Pick(c => c.data is InvestigationScript, "investigation");
            // Waits until all three difficulty cards are fully shown, so the difficulty step is
            // ready.
            GameHarness.Until(() => Object.FindObjectsOfType<StoryItem>().Count(c => c.data is EDifficulty && c.GetComponent<CanvasGroup>().alpha >= 1f) == 3,
                10, "the three difficulty cards shown");
        }

        internal static void PickStory(EDifficulty difficulty)
        {
            Pick(c => c.data is InvestigationScript, "investigation");
            Pick(c => c.data is EDifficulty && (EDifficulty)c.data == difficulty, "difficulty");
        }

        [Fact]
        public void Picking_an_investigation_and_a_difficulty_starts_it_and_loads_the_car()
        {
            BootNewSlot();
            PickStory(EDifficulty.Hard);

            string car = NCScenes.GetSceneName(NCScenes.eScenes.car);
            GameHarness.Until(() => SceneManager.GetSceneByName(car).isLoaded, 20, "car scene loaded");
            InvestigationSave inv = SaveManager.instance.current_save.investigation;
            Assert.Equal("docks", inv.investigation_id);
            Assert.Equal(EDifficulty.Hard, inv.difficulty);
            Assert.NotEmpty(inv.suspects);
        }

        [Fact]
        public void Validating_the_chosen_investigation_again_leaves_the_difficulty_to_pick()
        {
            BootNewSlot();
            PickInvestigation();
            // After the pick, the locked card is taken as the chosen investigation; validating it
            // again must leave the difficulty step open.
            PointAndValidate(Object.FindObjectsOfType<StoryItem>().First(c => c.locked));
            GameHarness.Seconds(2);
            Pick(c => c.data is EDifficulty && (EDifficulty)c.data == EDifficulty.Easy, "difficulty");

            string car = NCScenes.GetSceneName(NCScenes.eScenes.car);
            GameHarness.Until(() => SceneManager.GetSceneByName(car).isLoaded, 20, "car scene loaded");
            Assert.Equal(EDifficulty.Easy, SaveManager.instance.current_save.investigation.difficulty);
        }

        [Fact]
        public void Cancel_on_the_difficulty_step_goes_back_to_the_investigations()
        {
            BootNewSlot();
            PickInvestigation();
            GameHarness.Press("cancel");
            // Back on the first step means exactly one investigation card and no difficulty card,
            // and the save still holds no investigation id.
            GameHarness.Until(() => Object.FindObjectsOfType<StoryItem>().Count(c => c.data is InvestigationScript) == 1
                && !Object.FindObjectsOfType<StoryItem>().Any(c => c.data is EDifficulty), 10, "investigation cards back");
            Assert.Null(SaveManager.instance.current_save.investigation.investigation_id);
        }
    }
}
