using System.Linq;
using NC.Dialogs.Display;
using NC.Stories.Dialog.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>The Stories episode, volume 1.</summary>
    [Collection("engine")]
    public class StoriesTests
    {
        static GameObject Named(string name)
        {
            return SceneManager.GetSceneByName("stories_volume1").GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(true))
                .Select(t => t.gameObject).First(g => g.name == name);
        }

        static VideoPlayer Screen(string name)
        {
            return Named(name).GetComponent<VideoPlayer>();
        }

        /// <summary>
        /// Opens the episode as its own build does: the disclaimer scene alone (OutroLogic loads it
        /// the same way), with saves in a fresh folder.
        /// </summary>
        static void Open()
        {
            EngineLoop.Reset();
            GameHarness.FreshSaves();
            NC.Start.GameScenes.Register("stories_volume1_intro");
            SceneManager.LoadScene("stories_volume1_intro");
            GameHarness.Seconds(1);
        }

        /// <summary>
        /// From the disclaimer to the dialog: validate on the disclaimer (the same key also ends
        /// the waiting loop: the episode's scene is active by then), then the intro plays out.
        /// </summary>
        static void PlayIntro()
        {
            Open();
            GameHarness.Press("validate");
            GameHarness.Until(() => Named("Outside").activeSelf, 5, "intro over");
        }

        [Fact]
        public void The_disclaimer_then_the_intro_lead_to_the_dialog()
        {
            PlayIntro();
            Assert.Equal("stories_volume1", SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName("stories_volume1_intro").isLoaded);
            Assert.False(Named("Intro screens").activeSelf);
            Assert.False(Screen("stories_loop").isPlaying);
        }

        /// <summary>The Escape key during the intro video stops it and goes straight to the dialog.</summary>
        [Fact]
        public void Escape_during_the_intro_skips_it()
        {
            Open();
            NC.Start.GameStart.Play("validate");
            EngineLoop.RunFrames(2);
            Assert.True(Screen("stories_intro").isPlaying);

            NC.Start.GameStart.Play("Escape");
            EngineLoop.RunFrames(3);
            Assert.False(Screen("stories_intro").isPlaying);
            Assert.True(Named("Outside").activeSelf);
        }

        /// <summary>Validates until cond holds (at most ten presses).</summary>
        static void ValidateUntil(System.Func<bool> cond, string what)
        {
            for (int i = 0; i < 10 && !cond(); i++)
                GameHarness.Press("validate");
            Assert.True(cond(), what);
        }

        static bool Shows(StoriesDialogDisplay dialog, string text)
        {
            return dialog.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text.Contains(text));
        }

        /// <summary>
        /// $$ncs choice$$ shows the two characters instead of the choice list; the one the player
        /// points at and clicks picks the branch; the dialog's end plays the outro, shows the thanks
        /// message, whose OutroLogic plays the closing video and opens the disclaimer again.
        /// </summary>
        [Fact]
        public void The_character_picked_leads_its_branch_and_the_end_goes_back_to_the_disclaimer()
        {
            PlayIntro();
            var dialog = GameHarness.Find<StoriesDialogDisplay>();
            var characters = GameHarness.Find<CharacterChoiceDisplay>();

            ValidateUntil(() => characters.char_choice_b.has_choice, "characters shown");
            Assert.True(characters.char_choice_a.has_choice);
            Assert.All(dialog.GetComponentsInChildren<DialogChoiceButton>(), b => Assert.False(b.gameObject.activeInHierarchy && b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Contains("suitcase")));

            Input.MoveMouseTo(characters.char_choice_b.transform.position);
            GameHarness.Seconds(0.5f);
            GameHarness.Press("validate");
            Input.MoveMouseTo(new Vector2(960, 100));
            ValidateUntil(() => Shows(dialog, "Airport"), "the man's branch");
            Assert.False(Shows(dialog, "station"));

            ValidateUntil(() => !dialog.has_dialog, "dialog over");
            GameHarness.Until(() => Named("Thanks").activeSelf, 5, "outro played, thanks shown");
            GameHarness.Until(() => SceneManager.GetActiveScene().name == "stories_volume1_intro" && !SceneManager.GetSceneByName("stories_volume1").isLoaded, 10, "back to the disclaimer");
        }
    }
}
