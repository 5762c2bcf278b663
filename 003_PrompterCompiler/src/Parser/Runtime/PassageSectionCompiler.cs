/*
 * Builds a passage while parsing. The constructor takes the title from the header line. Each body
 * line is then stripped of its variable modifier, stored as text if anything remains, and has its
 * link appended to the passage link.
 */
using System;
using System.Text.RegularExpressions;

using Prompter.Runtime;
using Prompter.Utils;

namespace PrompterCompiler.Parser.Runtime
{
    class PassageSectionCompiler : PassageSection, iPrompterSectionCompiler
    {
        public PassageSectionCompiler (string line) : base() {
            // The title is everything after "===" and any spaces, so "=== Intro" gives "Intro"; if
            // the line does not match, no title is set.
            Match match = Regex.Match(line, @"^===[ ]*(.*)");
            if (match.Success && match.Groups.Count == 2) { SetTitle(match.Groups[1].ToString()); }
        }

        public void Parse (string line, string link = "") {
            Match variable_set = Regex.Match(line, PrompterMatches.variable_set);
            if (variable_set != null && variable_set.Success) {
                // Replace removes every occurrence of the matched text, but only the first match
                // is recorded as a modifier, with its spaces removed.
                line = line.Replace(variable_set.Groups[0].ToString(), "");
                _variable_modifiers.Add(variable_set.Groups[1].ToString().Replace(" ", ""));
            }

            // A line that held only a modifier adds no text.
            if (!string.IsNullOrEmpty(line)) { AddLine(line); }
            ParseLink(link);
        }

        public void AddChoice (ChoiceSectionCompiler new_choice) {
            _choices.Add(new_choice);
        }

        //
        // PRIVATE
        //
        void ParseLink (string link) {
            if (!string.IsNullOrEmpty(link)) { SetLink(link); }
        }

        //
        // SETS
        //
        protected void SetTitle (string title) {
            _title = title;
        }

        protected void AddLine (string new_line) {
            _lines.Add(new_line);
        }

        protected void AddChoice (ChoiceSection new_choice) {
            _choices.Add(new_choice);
        }

        /// <summary>
        /// Joins links in arrival order, so "A" followed by "B" gives "A;;B"; empty links leave the
        /// current value unchanged.
        /// </summary>
        protected void SetLink (string link) {
            if (!string.IsNullOrEmpty(link)) {
                if (string.IsNullOrEmpty(_link)) { _link = link; }
                else { _link = _link + ";;" + link; }
            }
        }
    }
}
