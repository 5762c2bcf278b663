using NC.Cutscenes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>The teleport's 5 s auto-stop leaves a cutscene that took over alone.</summary>
    [Collection("engine")]
    public class CutsceneFaultTests : FaultTestBase
    {
        /// <summary>
        /// Looping, so neither cutscene ends by itself and only the auto-stop timer could end
        /// playback.
        /// </summary>
        static CutsceneScript Still(string name)
        {
            CutsceneScript cutscene = ScriptableObject.CreateInstance<CutsceneScript>();
            cutscene.name = name;
            cutscene.loop = true;
            cutscene.media_static = Resources.Load<Sprite>(name);
            return cutscene;
        }

        [Fact]
        public void AutoStop_DoesNotCutACutsceneThatTookOver()
        {
            CutscenePlayer player = Make<CutscenePlayer>(p => Set(p, "_static_renderer", new GameObject("still").AddComponent<Image>()));
            CutsceneScript teleport = Still("teleport"), movie = Still("movie");
            EngineLoop.RunFrame();

            player.PlayCutscene(teleport, null, true);
            player.StartAutoStop(teleport);
            // Thirty frames make the one second before the movie starts.
            EngineLoop.RunFrames(30);
            Assert.Same(teleport, player.current_cutscene._platform_cutscene_player.cutscene);

            // A dialog starts a movie one second in; the teleport's timer ends four seconds later.
            player.PlayCutscene(movie);
            // 30 + 150 frames put the clock at six seconds, one past the teleport's five-second
            // timer, so a stop that wrongly cut the movie would already have happened.
            EngineLoop.RunFrames(150);

            Assert.True(player.is_playing);
            Assert.Same(movie, player.current_cutscene._platform_cutscene_player.cutscene);
        }
    }
}
