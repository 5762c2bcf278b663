/*
 * Collects a Dialog while parsing by appending passages, variables and user data to the base class
 * collections, and exposes those passages typed as PassageSectionCompiler.
 */
using System;
using System.Collections.Generic;

using Prompter.Runtime;
using PrompterCompiler.Parser.Runtime;

namespace PrompterCompiler
{
    [Serializable]
    class DialogCompiler : Dialog
    {
        /// <summary>
        /// Takes the most recently added passage; with no passage yet the index becomes -1 and the
        /// lookup fails.
        /// </summary>
        public PassageSectionCompiler last_passage { get { return _passages[_passages.Count-1] as PassageSectionCompiler; } }
        /// <summary>
        /// Builds a fresh list on each access, and any element that is not a PassageSectionCompiler
        /// becomes null through the 'as' cast.
        /// </summary>
        public List<PassageSectionCompiler> passages { get { return new List<PassageSectionCompiler> ( Array.ConvertAll(_passages.ToArray(), element => element as PassageSectionCompiler) ); } }

        public DialogCompiler () : base() { }

        public void AddPassage (PassageSectionCompiler new_passage) {
            _passages.Add(new_passage);
        }

        public void AddVariable (string name, int value) {
            _variables.Add(new DialogVariable(name, value));
        }

        public void AddUserData (string v) {
            _user_datas.Add(v);
        }

        public void Clear () {
            _passages.Clear();
            _variables.Clear();
            _user_datas.Clear();
        }
    }
}
