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
            EngineLoop.Reset();
        }

        [Fact]
        public void Ending_CreditsRollThenEpilogueThenMenu()
        {
            GameHarness.Boot("ingame-ending");
            var roller = GameHarness.Find<CreditRoller>();
            GameHarness.Seconds(5);
            Assert.False(roller.is_over);
            // Holding validate rolls the credits ten times faster (120 s → 12 s).
            Input.HoldAction("Validate", 13 * GameHarness.FPS);
            GameHarness.Until(() => roller.is_over, 14, "credits over");
            GameHarness.Seconds(2);
            Assert.Contains("The case is closed", LastDialogText());
            for (int i = 0; i < 10 && !SceneManager.GetSceneByName("ingame-main-menu").isLoaded; i++)
                GameHarness.Press("validate");
            GameHarness.Until(() => SceneManager.GetSceneByName("ingame-main-menu").isLoaded, 10, "the menu");
            Assert.False(SceneManager.GetSceneByName("ingame-ending").isLoaded);
        }

        private static string LastDialogText()
        {
            return string.Join("\n", Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.text));
        }
    }
}
