using System;
using NC.Save;
using NC.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>The ending scene: the credits roll, the epilogue, then the menu.</summary>
    [Collection("engine")]
    public class EndingTests : IDisposable
    {
        public void Dispose()
        {
            // The engine loop is reset after each test, so scenes and state from one test do not
            // reach the next.
            EngineLoop.Reset();
        }

        [Fact]
        public void Ending_CreditsRollThenEpilogueThenMenu()
        {
            GameHarness.Boot("ingame-ending");
            CreditsThenEpilogueThenMenu();
        }

        [Fact]
        public void Ending_LoadedOverTheLastNight_ShowsTheEpilogueInItsOwnDialogBox()
        {
            // As the climax's outro loads it, while the car scene (with its dialog box) is still there.
            NightPlay.BootCar(7, s => s.investigation.accused_suspect_id = 1);
            // Started while the car scene and its dialog box are still loaded.
            NC.Utils.LoadingTransition.instance.LoadScene(NC.Utils.NCScenes.eScenes.ending_scene);
            // Waits up to 20 s for the ending to replace the car.
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-ending").isLoaded && !SceneManager.GetSceneByName("ingame-car").isLoaded, 20, "the ending in place of the car");
            CreditsThenEpilogueThenMenu();
        }

        private static void CreditsThenEpilogueThenMenu()
        {
            var roller = GameHarness.Find<CreditRoller>();
            // Five seconds in, the credits are still rolling without input.
            GameHarness.Seconds(5);
            Assert.False(roller.is_over);
            // Holding validate rolls the credits ten times faster (120 s → 12 s).
            Input.HoldAction("Validate", 13 * GameHarness.FPS);
            GameHarness.Until(() => roller.is_over, 14, "credits over");
            GameHarness.Seconds(2);
            Assert.Contains("The case is closed", LastDialogText());
            // The epilogue text must sit inside the ending's own DialogDisplay, not in a text left
            // over from another scene.
            Assert.Contains(GameHarness.Find<NC.Dialogs.Display.DialogDisplay>().GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text.Contains("The case is closed"));
            // At most ten presses, and no more once the menu has loaded, so no press reaches the
            // menu itself.
            for (int i = 0; i < 10 && !SceneManager.GetSceneByName("ingame-main-menu").isLoaded; i++)
                GameHarness.Press("validate");
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-main-menu").isLoaded, 10, "the menu");
            Assert.False(SceneManager.GetSceneByName("ingame-ending").isLoaded);
        }

        private static string LastDialogText()
        {
            // Every TMP text in the loaded scenes, joined into one string.
            return string.Join("\n", Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.text));
        }
    }
}
