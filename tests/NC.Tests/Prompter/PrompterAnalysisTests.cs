using Prompter.Runtime;
using Xunit;
using static NC.Tests.PrompterScripts;

namespace NC.Tests
{
    public class PrompterAnalysisTests
    {
        [Fact]
        public void GetLength_CountsThePathOfFirstChoices()
        {
            // start (5 lines with the trigger line, 17 words) -> corner (1, 5) -> first choice "left" (1, 6)
            // -> "home" or "lost" (1, 5 each).
            PrompterStory story = StartStory(Load("walk"));
            DialogLength whole = story.GetLength(false);
            Assert.Equal((4, 8, 33), (whole.depth, whole.lines, whole.words));

            story.GetNextLine();
            DialogLength rest = story.GetLengthApprox();
            Assert.Equal((4, 7, 29), (rest.depth, rest.lines, rest.words));
        }

        [Fact]
        public void GetLengthApprox_FollowsAConditionalLink()
        {
            DialogLength length = StartStory(FromLines("=== start", "Go.", "-> [x=1?]next", "=== next", "Stop here.", "-> END")).GetLengthApprox(false);
            Assert.Equal((2, 2, 3), (length.depth, length.lines, length.words));
        }

        [Fact]
        public void GetLengthApprox_StopsAtItsDepthOnPassagesThatLinkToEachOther()
        {
            DialogLength length = StartStory(FromLines("=== start", "Go.", "-> back", "=== back", "Again.", "-> start")).GetLengthApprox(false, 8);
            Assert.Equal((8, 8), (length.depth, length.lines));
        }

        [Fact]
        public void CountOccurrence_TakesThePathWithMostHits()
        {
            // "left" brings steps to 3, so its link reaches "home": 3 lines with "rain"; the "right" path has 2.
            Assert.Equal(3, StartStory(Load("walk")).CountOccurrence("rain"));
        }
    }
}
