using NC.Game;
using NC.Game.Flow;
using NC.Save;
using NC.Timeline;
using NC.Utils;
using UnityEngine.SceneManagement;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>D: the first night in the car scene, from a new game picked on the story board.</summary>
    [Collection("engine")]
    public class NightTests
    {
        /// <summary>A new game (docks, normal) up to the car scene's flow running.</summary>
        private static GameFlow StartNight()
        {
            StorySelectTests.BootNewSlot();
            StorySelectTests.PickStory(EDifficulty.Normal);
            string car = NCScenes.GetSceneName(NCScenes.eScenes.car);
            GameHarness.Until(() => SceneManager.GetSceneByName(car).isLoaded && GameHarness.Find<GameFlow>() != null, 20, "car scene loaded");
            return GameHarness.Find<GameFlow>();
        }

        private static EGameFlowState State(GameFlow flow)
        {
            return flow.current_state != null ? flow.current_state.GetStateType() : EGameFlowState.none;
        }

        /// <summary>The intro's cutscene and narrative, read on with validate, then the day's intro.</summary>
        private static void PlayIntro(GameFlow flow)
        {
            GameHarness.Until(() => State(flow) == EGameFlowState.game_intro, 10, "game intro");
            for (int i = 0; i < 20 && State(flow) == EGameFlowState.game_intro; i++)
                GameHarness.Press("validate");
            Assert.Equal(EGameFlowState.day_intro, State(flow));
            GameHarness.Until(() => State(flow) == EGameFlowState.roaming, 30, "roaming");
        }

        [Fact]
        public void The_first_night_plays_the_game_intro_then_the_day_intro_then_roams()
        {
            GameFlow flow = StartNight();
            PlayIntro(flow);
            Assert.True(IntroWatched());
        }

        [Fact]
        public void Roaming_with_the_car_parked_drains_the_shift_time()
        {
            GameFlow flow = StartNight();
            PlayIntro(flow);
            float time = TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi);
            float gas = SaveManager.instance.current_save.gas;
            // Parked, the clock runs at 1 %: one tick (1 s of driving) takes 100 s.
            GameHarness.Seconds(90);
            Assert.Equal(time, TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi));
            GameHarness.Seconds(15);
            Assert.Equal(EGameFlowState.roaming, State(flow));
            Assert.True(TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi) < time);
            Assert.True(SaveManager.instance.current_save.gas < gas);
        }

        private static bool IntroWatched()
        {
            return SaveManager.instance.current_save.intro_watched;
        }
    }
}
