using System;
using System.Collections.Generic;
using System.IO;
using Prompter.Runtime;
using PrompterCompiler.Parser;
using Xunit;

namespace NC.Tests
{
    /// <summary>
    /// Compiles the test scripts of Data/Prompter (or lines given in a test) and starts stories on them.
    /// </summary>
    static class PrompterScripts
    {
        public static string PathOf(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", "Prompter", name + ".prompt");
        }

        public static Dialog Load(string name)
        {
            return new PrompterParser().Compile(PathOf(name));
        }

        public static Dialog FromLines(params string[] lines)
        {
            return new PrompterParser().Compile(lines);
        }

        /// <summary>Starts a story; each action trigger it raises is added to <paramref name="triggers"/>.</summary>
        public static PrompterStory StartStory(Dialog dialog, List<DialogVariable> variables = null, List<string> triggers = null)
        {
            PrompterStory story = new PrompterStory(dialog);
            if (triggers != null) { story.OnActionTriggered += trigger => triggers.Add(trigger.action); }
            story.StartDialog(variables);
            return story;
        }

        /// <summary>The library's exception classes are internal, so tests compare the type name.</summary>
        public static string ErrorOf(Action action)
        {
            return Assert.ThrowsAny<Exception>(action).GetType().Name;
        }
    }
}
