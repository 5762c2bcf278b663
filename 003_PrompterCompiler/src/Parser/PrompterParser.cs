/*
 * Turns prompt script lines into a Dialog. Compile resets the parser's fields, then Parse
 * classifies each line as a variable initialisation, user data, a choice, a passage header or body
 * text. Validate then checks that titles are unique and that links resolve. Body text goes to the
 * current section, which is the last passage or choice created, so lines after a choice feed that
 * choice's link rather than the passage. Because all state lives in fields, one instance handles
 * one compile at a time, and validation stops at the first error.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Prompter.Runtime;
using Prompter.Utils;
using PrompterCompiler.Parser.Runtime;
using PrompterCompiler.Exceptions;

namespace PrompterCompiler.Parser
{
    public class PrompterParser
    {
        string _file_path;
        DialogCompiler _dialog_compiler;
        iPrompterSectionCompiler _current_section;
        string[] _content;

        /// <summary>
        /// Returns null when the path is null or the file does not exist, otherwise remembers the
        /// path and compiles its lines.
        /// </summary>
        public Dialog Compile (string file_path, bool validate = true) {
            if (file_path != null && File.Exists(file_path)) {
                _file_path = file_path;
                return Compile(File.ReadAllLines(_file_path), validate);
            }

            return null;
        }

        /// <summary>
        /// A new DialogCompiler is created on every call, so a dialog returned earlier is not
        /// changed by later compiles; null or empty content yields null.
        /// </summary>
        public Dialog Compile (string[] content, bool validate = true) {
            if (content != null && content.Length > 0) {
                _dialog_compiler = new DialogCompiler();
                _current_section = null;
                _content = content;

                Parse();
                if (validate) { Validate(); }
                
                return _dialog_compiler;
            }

            return null;
        }

        void Parse () {
            string line = "";

            for (int i = 0; i < _content.Length; ++i) {
                // Comments and surrounding whitespace are stripped first, so lines holding only a
                // comment count as empty and are skipped.
                line = CleanString(_content[i]);

                if (!string.IsNullOrEmpty(line)) {

                    //  VARIABLE_INIT
                    Match match = Regex.Match(line, PrompterMatches.variable_init);
                    // Neither this block nor the user data block ends with continue, so the same
                    // line still goes on to the choice, passage and body checks; int.Parse throws
                    // if the captured value is not a valid int.
                    if (match.Success && match.Groups.Count == 3) {
                        _dialog_compiler.AddVariable(match.Groups[1].ToString().Trim(), int.Parse(match.Groups[2].ToString().Trim()));
                    }

                    //  USER_DATA
                    match = Regex.Match(line, PrompterMatches.userdata);
                    if (match.Success) {
                        _dialog_compiler.AddUserData(match.Groups[1].ToString().Trim());
                    }

                    //  CHOICE
                    match = Regex.Match(line, PrompterMatches.choice);
                    if (match.Success) {
                        // The choice is attached to the last passage, so a choice appearing before
                        // any passage header fails at last_passage.
                        _current_section = new ChoiceSectionCompiler(match.Groups[1].ToString().Trim(), match.Groups[2].ToString().Trim());
                        _dialog_compiler.last_passage.AddChoice(_current_section as ChoiceSectionCompiler);
                        continue;
                    }

                    //  PASSAGE TITLE
                    if (Regex.IsMatch(line, PrompterMatches.passage)) {
                        // The whole line is passed on, and the passage constructor extracts the
                        // title from it.
                        _current_section = new PassageSectionCompiler(line);
                        _dialog_compiler.AddPassage(_current_section as PassageSectionCompiler);
                        continue;
                    }

                    // Body lines seen before the first passage or choice are dropped.
                    if (_current_section != null) {

                        string link = "";

                        match = Regex.Match(line, PrompterMatches.link);
                        // The link part loses all whitespace, so a captured " Next Room " becomes
                        // "NextRoom", and only the text before the link is kept as the line.
                        if (match.Success && match.Groups.Count >= 2) {
                            link = Regex.Replace(match.Groups[2].ToString(), @"\s", "");
                            line = match.Groups[1].ToString();
                        }

                        // Called even when no link was found; the sections ignore an empty link.
                        _current_section.Parse(line, link);
                    }

                }
            }
        }

        /// <summary>
        /// Runs in two passes: the first builds a title lookup and rejects duplicates, the second
        /// checks every passage link and then each of its choice links.
        /// </summary>
        void Validate () {

            /*
            * check unique passage title
            */
            Dictionary<string, PassageSectionCompiler> passage_dict = new Dictionary<string, PassageSectionCompiler>();
            List<PassageSectionCompiler> passages = _dialog_compiler.passages;
            for (int i = 0; i < passages.Count; ++i) {
                // Duplicate detection is case-sensitive, so "Intro" and "intro" are both accepted,
                // while link lookups below compare case-insensitively and would match either.
                if (passage_dict.ContainsKey(passages[i].title)) {
                    throw new PassageTitleDuplicateException("Passage title \"" + passages[i].title + "\" is not unique.");
                }
                passage_dict.Add(passages[i].title, passages[i]);
            }

            for (int i = 0; i < passages.Count; ++i) {
                /*
                * check valid passage link
                */
                if (!ValidateLink(passages[i], passage_dict)) {
                    throw new SectionLinkNotFoundException("Passage \"" + passages[i].title + "\" tries to link with \"" + passages[i].GetLink()+ "\" that could not be found.");
                }

                /*
                * check valid choice link
                */
                for (int j = 0; j < passages[i].choices.Count; ++j) {
                    if (!ValidateLink(passages[i].choices[j], passage_dict)) {
                        // Choices are reported with 1-based numbers.
                        throw new SectionLinkNotFoundException("Choice " + (j+1).ToString() + " from passage \"" + passages[i].title + "\" tries to link with \"" + passages[i].choices[j].GetLink()+ "\" that could not be found.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for an empty link; otherwise the link is tried as a conditional link, then
        /// a "??" question link, then a plain passage title, in that order.
        /// </summary>
        bool ValidateLink (iPrompterSection section, Dictionary<string, PassageSectionCompiler> passage_dict) {
            string link = section.GetLink();
            if (!string.IsNullOrEmpty(link)) {

                //  conditional link
                if (Regex.IsMatch(link, PrompterMatches.conditional_link)) {
                    // Every separated part must name an existing passage for the link to be valid;
                    // a part that does not match the conditional pattern is treated as a default
                    // destination named by its whole text.
                    string[] conds = Regex.Split(link, PrompterMatches.link_separator);
                    for (int i = 0; i < conds.Length; ++i) {

                        Match c_match = Regex.Match(conds[i], PrompterMatches.conditional_link_value);
                        bool found = false;

                        // default destination
                        if (!c_match.Success) {
                            foreach (KeyValuePair<string, PassageSectionCompiler> kvp in passage_dict) {
                                if (kvp.Key.ToLower() == conds[i].ToLower()) { found = true; }
                            }
                        }

                        //conditional destination
                        else {
                            foreach (KeyValuePair<string, PassageSectionCompiler> kvp in passage_dict) {
                                // For a conditional part, group 4 of the match holds the
                                // destination title.
                                if (kvp.Key.ToLower() == c_match.Groups[4].ToString().ToLower()) { found = true; }
                            }
                        }

                        if (!found) { return false; }
                    }

                    return true;
                }

                // question mark link
                if (Regex.IsMatch(link, @"\?\?(.+)$")) {
                    string[] questions = Regex.Match(link, @"\?\?(.+)$").Groups[1].ToString().Split('|');

                    for (int i = 0; i < questions.Length; ++i) {
                        foreach (KeyValuePair<string, PassageSectionCompiler> kvp in passage_dict) {
                            if (kvp.Key.ToLower() == questions[i].ToLower()) { return true; }
                        }
                    }
                    return false;
                }

                // normal link
                bool is_ending = section.IsEnding();
                if (!string.IsNullOrEmpty(link) && !is_ending) {
                    foreach (KeyValuePair<string, PassageSectionCompiler> kvp in passage_dict) {
                        if (kvp.Key.ToLower() == link.ToLower()) { return true; }
                    }

                    return false;
                }
            }

            return true;
        }

        string CleanString (string str) {
            // "%%" starts a comment that runs to the end of the line, even in the middle of text.
            str = Regex.Replace(str, @"%%.*", ""); // REMOVE ALL COMMENTS
            str = str.Trim();

            return str;
        }
    }

}
