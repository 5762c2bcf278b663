/*
 * Tests PrompterStory, the runtime that walks a compiled Prompter dialog, against the "cab" and
 * "walk" scripts or lines written in the test. Each test compiles through the PrompterScripts
 * helpers, starts a fresh story, then drives it with reads (GetNextLine, GetNextBlock,
 * GetCompleteText), choices, rewinds or skips, and checks the text, raised triggers, current
 * passage and variables. A story keeps its own position and variables, so tests that need several
 * runs start a new story each time, while one compiled Dialog may be shared.
 */
using System.Collections.Generic;
using System.Reflection;
using Prompter.Runtime;
using PrompterCompiler.Parser;
using Xunit;
using static NC.Tests.PrompterScripts;

namespace NC.Tests
{
    public class PrompterStoryTests
    {
        [Fact]
        public void GetNextLine_ShowsTextAndRaisesTriggers()
        {
            List<string> triggers = new List<string>();
            PrompterStory story = StartStory(Load("cab"), null, triggers);
            List<string> lines = new List<string>();
            // Reading stops when can_continue turns false, which here is at the choices rather
            // than at the end, so is_over is still false afterwards.
            while (story.can_continue) { lines.Add(story.GetNextLine()); }

            // "<>" comes out empty; met is unknown (0), so the entry links on to "first".
            Assert.Equal(new[] { "Good evening.", "Where to?", "", "You look tired.", "First time in my cab?" }, lines);
            Assert.Equal(new[] { "camfocus passenger slow" }, triggers);
            Assert.False(story.is_over);
            Assert.Equal(new[] { "Yes.", "Mind your business." }, story.GetChoices().ConvertAll(choice => choice.GetText()));
        }

        [Fact]
        public void TwoActionsOnOneLine_RaiseTheFirstAlone()
        {
            List<string> triggers = new List<string>();
            // GetCompleteText reads the whole passage, so any later action on the line would have
            // been raised by now; only the first one is.
            StartStory(FromLines("=== start", "$$sfx door$$ $$sfx bell$$", "Hello."), null, triggers).GetCompleteText();
            Assert.Equal(new[] { "sfx door" }, triggers);
        }

        [Fact]
        public void GetNextBlock_EndsAtSeparator_GetCompleteTextReadsToTheChoices()
        {
            PrompterStory story = StartStory(Load("cab"));
            // The empty "<>" line that GetNextLine returns acts as the separator, so it appears in
            // neither block.
            Assert.Equal("Good evening.\nWhere to?\n", story.GetNextBlock());
            Assert.Equal("You look tired.\nFirst time in my cab?\n", story.GetNextBlock());
            Assert.False(story.can_continue);

            // Choosing "Yes." moves into its passage, and GetCompleteText then reads it up to the
            // next choices.
            story.ChooseAnswer(0);
            Assert.Equal("Tell me about yourself.\n", story.GetCompleteText());
        }

        [Theory]
        [InlineData("index")]
        [InlineData("object")]
        [InlineData("text")]
        public void ChooseAnswer_FollowsTheChoiceToTheEnd(string by)
        {
            // All three ways of choosing aim at the second choice, so each run must end in the
            // same passage with the same text and variables.
            PrompterStory story = StartStory(Load("cab"));
            story.GetCompleteText();
            if (by == "index") { story.ChooseAnswer(1); }
            else if (by == "object") { story.ChooseAnswer(story.GetChoices()[1]); }
            else { story.ChooseAnswer("Mind your business."); }

            Assert.Equal("rude", story.current_passage.title);
            Assert.Equal(-2, story.FindVariable("trust").value); // 1, +2 on entry, -5 here
            // trust<0 leads to "silent", whose link END ends the story.
            Assert.Equal("Suit yourself.\n...\n", story.GetCompleteText());
            Assert.True(story.is_over);
            // Once the story is over, reading gives null.
            Assert.Null(story.GetNextLine());
        }

        [Theory]
        [InlineData("index")]
        [InlineData("text")]
        public void EndingChoice_EndsTheStory(string by)
        {
            PrompterStory story = StartStory(Load("cab"));
            story.GetCompleteText();
            // The compiler writes no ending choice; a serialized dialog may hold one.
            typeof(ChoiceSection).GetField("_ending", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(story.GetChoices()[1], true);
            if (by == "index") { story.ChooseAnswer(1); }
            else { story.ChooseAnswer("Mind your business."); }

            Assert.False(story.can_continue);
            Assert.True(story.is_over);
        }

        [Theory]
        [InlineData("x>=3?hi;;lo", "hi")]
        [InlineData("[x=1?]hi;;lo", "lo")]
        [InlineData("x<=3?hi;;lo", "hi")]
        [InlineData("x!=3?hi;;lo", "lo")]
        [InlineData("x>2?hi;;lo", "hi")]
        [InlineData("x<3?hi;;lo", "lo")]
        [InlineData("y<1?hi;;lo", "hi")] // an unknown variable counts as 0
        [InlineData("x>3?hi", null)]     // no part holds: the story stops
        public void ConditionalLink_TakesTheFirstPartThatHolds(string link, string expected)
        {
            // With x = 3, "x>2?hi;;lo" holds on its first part and goes to "hi", while
            // "[x=1?]hi;;lo" fails and falls to "lo"; neither target passage has a link, so the
            // story is over after reading it.
            PrompterStory story = StartStory(FromLines("VAR x = 3", "=== start", "Go.", "-> " + link, "=== hi", "Hi.", "=== lo", "Lo."));
            story.GetCompleteText();
            // When no part holds, no passage is current, hence the null-safe read of the title.
            Assert.Equal(expected, story.current_passage?.title);
            Assert.True(story.is_over);
        }

        [Fact]
        public void RandomLink_PicksOneOfItsTargets()
        {
            Dialog dialog = FromLines("=== start", "Go.", "-> ??hi|lo", "=== hi", "Hi.", "=== lo", "Lo.");
            HashSet<string> reached = new HashSet<string>();
            // Forty fresh stories share one compiled dialog; the test passes only when both
            // targets have come up across these runs.
            for (int i = 0; i < 40; ++i) {
                PrompterStory story = StartStory(dialog);
                story.GetCompleteText();
                reached.Add(story.current_passage.title);
            }
            Assert.Equal(new HashSet<string> { "hi", "lo" }, reached);
        }

        [Fact]
        public void Variables_HandedInReadAndSet()
        {
            // Variables handed to StartDialog are in place before the entry passage chooses its
            // link.
            PrompterStory story = StartStory(Load("cab"), new List<DialogVariable> { new DialogVariable("met", 1) });
            story.GetCompleteText();
            Assert.Equal("ask", story.current_passage.title); // met=1 took the entry through "again"
            Assert.Equal(3, story.FindVariable("trust").value);

            // "cash" is not declared in the script, yet SetVariable makes it readable through
            // FindVariable.
            story.SetVariable("trust", 0);
            story.SetVariable("cash", 4);
            Assert.Equal(0, story.FindVariable("trust").value);
            Assert.Equal(4, story.FindVariable("cash").value);
            story.ChooseAnswer(0); // trust>=3?warm no longer holds
            Assert.Equal("bye", story.current_passage.title);
        }

        [Theory]
        [InlineData("{x+=3}", "x", 5)]
        [InlineData("{x -= 5}", "x", -3)]
        [InlineData("{x=-3}", "x", -3)]
        [InlineData("{gold+=4}", "gold", 4)] // undeclared: starts at 0
        public void Modifier_ChangesItsVariableOnEntry(string modifier, string name, int expected)
        {
            // The modifier sits in the start passage and is applied when StartDialog enters it, so
            // no line needs reading first; from x = 2, "+=3" gives 5, "-= 5" gives -3 and "=-3"
            // sets -3.
            PrompterStory story = StartStory(FromLines("VAR x = 2", "=== start", modifier, "Done."));
            Assert.Equal(expected, story.FindVariable(name).value);
        }

        [Fact]
        public void RewindToPreviousPassage_RestoresItsLinesAndVariables()
        {
            PrompterStory story = StartStory(Load("walk"));
            // A second round checks that the rewound story runs exactly as a new one does,
            // reaching "corner" with steps at 2 again.
            for (int round = 0; round < 2; ++round) {
                while (story.can_continue) { story.GetNextLine(); }
                Assert.Equal("corner", story.current_passage.title);
                // Steps is 1 in "start" and 2 once "corner" is entered; the rewind must undo that
                // change as well as the position.
                Assert.Equal(2, story.FindVariable("steps").value);

                story.RewindToPreviousPassage();
                Assert.Equal("start", story.current_passage.title);
                Assert.Equal(1, story.FindVariable("steps").value);
                Assert.Equal("The street is dark.", story.GetNextLine());
            }
        }

        [Fact]
        public void RewindToPreviousLine_ReadsTheLineAgain()
        {
            PrompterStory story = StartStory(Load("walk"));
            story.GetNextLine();
            story.GetNextLine();
            Assert.Equal("You walk on.", story.GetNextLine()); // past the trigger line
            // After the rewind the next reads are "A dog barks far away." and then "You walk on."
            // again, so the trigger line between them never comes out as text.
            story.RewindToPreviousLine();
            Assert.Equal("A dog barks far away.", story.GetNextLine());
            Assert.Equal("You walk on.", story.GetNextLine());
        }

        [Fact]
        public void SkipPassage_GoesToItsLastLine()
        {
            List<string> triggers = new List<string>();
            PrompterStory story = StartStory(Load("walk"), null, triggers);
            story.GetNextLine();
            // After one line, the skip jumps past the trigger line to the last line of "start", so
            // the next read already comes from "corner".
            story.SkipPassage();
            Assert.Equal("The rain starts.", story.GetNextLine());
            Assert.Equal("corner", story.current_passage.title);
            Assert.Empty(triggers); // the skipped trigger line is not raised
        }

        [Fact]
        public void StartDialog_AtNamedPassage_UnknownNameThrows()
        {
            Dialog dialog = Load("cab");
            PrompterStory story = new PrompterStory(dialog);
            // Starting straight at "rude" runs only its own modifier, so trust goes from its
            // declared 1 to 1 - 5 = -4.
            story.StartDialog(null, "rude");
            Assert.Equal(-4, story.FindVariable("trust").value); // the entry's +2 is skipped
            // A new story is needed because the first one has already started.
            Assert.Equal("PassageNotFoundException", ErrorOf(() => new PrompterStory(dialog).StartDialog(null, "nowhere")));
        }

        [Fact]
        public void UnknownComparison_FailsValidationAndStopsTheStory()
        {
            string[] lines = { "VAR x = 3", "=== start", "Go.", "-> x=>3?hi;;lo", "=== hi", "Hi.", "=== lo", "Lo." };
            // "=>" is not a known comparison, so validation rejects the link part as naming no
            // passage.
            Assert.Equal("SectionLinkNotFoundException", ErrorOf(() => new PrompterParser().Compile(lines)));

            // Unvalidated, the part is taken as a plain title that no passage has.
            PrompterStory story = StartStory(new PrompterParser().Compile(lines, false));
            // The story reads only "Go." before the link to a title no passage has ends it with no
            // current passage.
            Assert.Equal("Go.\n", story.GetCompleteText());
            Assert.True(story.is_over);
            Assert.Null(story.current_passage);
        }
    }
}
