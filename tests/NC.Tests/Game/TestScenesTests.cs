using MM.Animation;
using NC.Car;
using NC.Passengers;
using NC.Start;
using NC.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>P: the character test scene, driven with the arrows and validate (which opens a drop-down and picks its option).</summary>
    [Collection("engine")]
    public class TestScenesTests
    {
        static string Selected()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            return selected != null ? selected.name : string.Empty;
        }

        /// <summary>Moves the selection down until it is on a button of that list.</summary>
        static void SelectDown(string prefab)
        {
            for (int i = 0; i < 20 && !Selected().StartsWith(prefab); i++)
                GameHarness.Press("down");
            Assert.StartsWith(prefab, Selected());
        }

        /// <summary>Validates the selected button and returns the queue of that character one frame later.</summary>
        static int Click(AnimationLogic logic)
        {
            GameStart.Play("validate");
            EngineLoop.RunFrames(2);
            return logic.EnqueuedCount();
        }

        /// <summary>
        /// From the Play button, selected first: up to the passengers' drop-down, open, the second
        /// (Bruno) picked; down to the encounters' drop-down, open, the first encounter picked; down
        /// past the camera focus to Play.
        /// </summary>
        [Fact]
        public void Playing_a_passenger_then_an_animation_button_plays_its_clip()
        {
            GameHarness.Boot(NCScenes.GetSceneName(NCScenes.eScenes.utils_character_integration));
            GameHarness.Seconds(1);

            foreach (string line in "up up up validate down validate down validate down validate down down validate".Split(' '))
                GameHarness.Press(line);
            PassengerInstance passenger = CarPassenger.instance.passenger_instance;
            Assert.Equal("Bruno", CarPassenger.instance.current_passenger.display_name);
            Assert.True(GameHarness.Find<NC.Dialogs.Display.DialogDisplay>().has_dialog);

            SelectDown("character_anim_button_prefab");
            Assert.Equal(1, Click(passenger.GetMainGameObject().GetComponent<AnimationLogic>()));
        }

        [Fact]
        public void The_driver_buttons_play_the_driver_clips()
        {
            GameHarness.Boot(NCScenes.GetSceneName(NCScenes.eScenes.utils_character_integration));
            GameHarness.Seconds(1);

            SelectDown("driver_anim_button_prefab");
            Animator driver = CarManager.instance.driver_anim_manager.GetMainAnimator();
            Assert.Equal(1, Click(driver.GetComponent<AnimationLogic>()));
        }
    }
}
