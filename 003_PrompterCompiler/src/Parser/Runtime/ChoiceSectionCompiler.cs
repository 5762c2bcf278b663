/*
 * Builds a choice while parsing. The constructor takes the choice text and its first link, and
 * later body lines contribute only their link, while their text is discarded. Links are joined
 * with ";;" so a choice can gather several fragments.
 */
using Prompter.Runtime;
using Prompter.Utils;

namespace PrompterCompiler.Parser.Runtime
{
    class ChoiceSectionCompiler : ChoiceSection, iPrompterSectionCompiler
    {
        public ChoiceSectionCompiler (string line, string link = "") : base() {
            SetText(line);
            SetLink(link);
        }

        public void Parse (string line, string link = "") {
            SetLink(link);
        }

        //
        // SETS
        //
        protected void SetText (string text) {
            _text = text;
        }

        protected void SetLink (string link) {
            if (!string.IsNullOrEmpty(link)) {
                if (string.IsNullOrEmpty(_link)) { _link = link; }
                else { _link = _link + ";;" + link; }
            }
        }
    }
}
