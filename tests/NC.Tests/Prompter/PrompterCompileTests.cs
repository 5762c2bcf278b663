/*
 * Compiles Prompter scripts with PrompterParser and checks the resulting Dialog: passage titles,
 * choices, variables, user data, lines and links. The same script is compiled from its path and
 * from its lines with one parser, and both results must pass the same assertions. A missing file
 * or empty input gives null, while a duplicate passage title or a link to an unknown passage fails
 * with the exception named in the theory.
 */
using System.Collections.Generic;
using System.IO;
using Prompter.Runtime;
using PrompterCompiler.Parser;
using Xunit;

namespace NC.Tests
{
    public class PrompterCompileTests
    {
        [Fact]
        public void Compile_FromFileAndFromLines_ReadsTheScript()
        {
            // One parser for both: the second compile must leave the first dialog as it was.
            PrompterParser parser = new PrompterParser();
            // Both dialogs come from the same "cab" script, so every assertion in the loop below
            // must hold for each of them.
            Dialog from_file = parser.Compile(PrompterScripts.PathOf("cab"));
            Dialog from_lines = parser.Compile(File.ReadAllLines(PrompterScripts.PathOf("cab")));

            foreach (Dialog dialog in new[] { from_file, from_lines }) {
                Assert.Equal(new[] { "dialog_entry", "first", "again", "rude", "ask", "warm", "silent", "bye" },
                    dialog.passages.ConvertAll(passage => passage.title));
                Assert.Equal(4, dialog.GetChoiceCount());
                Assert.Equal("trust=1", Assert.Single(dialog.variables).ToString());
                Assert.Equal("anim-link: nervous -> fidget, look_away", Assert.Single(dialog.user_datas));

                // Comments and modifier lines leave no text; the two link lines are joined by ";;".
                PassageSection entry = dialog.GetEntryPassage();
                Assert.Equal(new[] { "$$camfocus passenger slow$$", "Good evening.", "Where to?", "<>", "You look tired." }, entry.lines);
                Assert.Equal(new[] { "trust+=2" }, entry.variable_modifiers);
                // The conditional link and the plain link become one string, joined in order:
                // "[met=1?]again;;first".
                Assert.Equal("[met=1?]again;;first", entry.GetLink());

                List<ChoiceSection> choices = dialog.FindPassage("ask").choices;
                Assert.Equal("I'm a driver.", choices[0].GetText());
                Assert.Equal("trust>=3?warm;;bye", choices[0].GetLink());
                Assert.Equal("??silent|bye", choices[1].GetLink());

                PassageSection last = dialog.FindPassage("bye");
                Assert.Equal(new[] { "See you around." }, last.lines);
                Assert.Equal("END", last.GetLink());
            }
        }

        [Fact]
        public void Compile_WithoutContent_ReturnsNull()
        {
            PrompterParser parser = new PrompterParser();
            Assert.Null(parser.Compile(PrompterScripts.PathOf("missing")));
            // An empty array of lines also gives null rather than an empty dialog.
            Assert.Null(parser.Compile(new string[0]));
        }

        [Theory]
        [InlineData("=== a\n-> b\n=== b\n=== a", "PassageTitleDuplicateException")]
        [InlineData("=== a\n-> nowhere", "SectionLinkNotFoundException")]
        [InlineData("=== a\n* Go. -> x>=1?nowhere;;a", "SectionLinkNotFoundException")]
        [InlineData("=== a\n-> ??nowhere|gone", "SectionLinkNotFoundException")]
        public void Compile_RejectsDuplicateTitleOrMissingTarget(string script, string error)
        {
            // ErrorOf gives the type name of the exception thrown, which is compared with the
            // expected name. Unknown targets are caught in plain links, in choice conditions and
            // in the ?? form.
            Assert.Equal(error, PrompterScripts.ErrorOf(() => PrompterScripts.FromLines(script.Split('\n'))));
        }
    }
}
