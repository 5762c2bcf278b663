using System;
using System.Collections.Generic;

namespace Prompter.Runtime
{
	/// <summary>
	/// Static occurrence finder. Look for certain expression in
	/// a dialog and how frequently they appear. 
	/// </summary>
	public static class OccurrenceFinder
	{
		/// <summary>
		/// Static state, so Search must not run on two threads at once.
		/// </summary>
		static List<DialogVariable> _variables;
		static List<PassageSection> _passages;
		static Dictionary<PassageSection, int> _visited_sections;
		static string _search;
		static int max_occurrence = 0;

		/// <summary>
		/// Search for specific occurrences within a normal path.
		/// </summary>
		/// <param name="original">Original dialog.</param>
		/// <param name="current_section">Entry passage to begin search.</param>
		/// <param name="search">String to search for.</param>
		public static int Search(Dialog original, PassageSection current_section, string search)
		{
			max_occurrence = 0;
			_variables = new List<DialogVariable>(original.variables);
			_passages = original.passages;
			_visited_sections = new Dictionary<PassageSection, int>();
			_search = search;
			VisitPassage(current_section, 0, 0);

			return max_occurrence;
		}

		/// <summary>
		/// Computes the max occurrence found.
		/// </summary>
		/// <param name="occurrence">Occurrence.</param>
		private static void SetMaxOccurrence(int occurrence)
		{
			if (occurrence > max_occurrence)
				max_occurrence = occurrence;
		}

		/// <summary>
		/// Finds the passage.
		/// </summary>
		/// <returns>The passage.</returns>
		/// <param name="passage_title">Passage title.</param>
		private static PassageSection FindPassage(string passage_title)
		{
			for(int i = 0; i < _passages.Count; i++)
			{
				if(_passages[i].title == passage_title)
					return _passages[i];
			}

			return null;
		}

		/// <summary>
		/// Visits the passage. Add the passage on each visit and checking for
		/// an occurrence in each line.
		/// </summary>
		/// <param name="passage">Passage.</param>
		/// <param name="distance_level">Distance level between each passages.</param>
		/// <param name="occurrence_count">Counter</param>
		private static void VisitPassage(PassageSection passage, int distance_level, int occurrence_count)
		{
			// Modifiers run before the count so links that follow see the new values.
			_variables = RuntimeUtil.ModifyVariables (_variables, passage.variable_modifiers);

			/*check for the type of event */
			occurrence_count += SearchOccurrence (passage);

			SetMaxOccurrence (occurrence_count);

			if(!_visited_sections.ContainsKey(passage))
				_visited_sections.Add (passage, 1);
			else
			{
				_visited_sections [passage] += 1;
				// A passage reached 100 times stops the walk there, which ends cycles.
				if (_visited_sections [passage] >= 100)
					return;
			}

			// Follows plain links until a passage with choices, a dead end, or a missing target.
			while (passage != null && (passage.choices == null || passage.choices.Count == 0) && !String.IsNullOrEmpty(passage.GetLink())) 
			{
				passage = FindPassage (RuntimeUtil.ResolveLink (_variables, passage.GetLink ()));

				if (passage != null) 
				{
					_variables = RuntimeUtil.ModifyVariables (_variables, passage.variable_modifiers);
					/*check for the type of event */
					occurrence_count += SearchOccurrence (passage);
					SetMaxOccurrence (occurrence_count);
					_visited_sections [passage] = _visited_sections.ContainsKey (passage) ? _visited_sections [passage] + 1 : 1;
					if (_visited_sections [passage] >= 100)
						return;
				}
			}

			var variables_copy = new List<DialogVariable>(_variables);
			if (passage != null && passage.choices != null) 
			{
				foreach (ChoiceSection node in passage.choices) 
				{
					if (node != null) {
						// Each branch starts again from the variables saved before the choices.
						_variables = new List<DialogVariable>(variables_copy);
						PassageSection node_passage = FindPassage(RuntimeUtil.ResolveLink (_variables, node.GetLink()));
						
						if (node_passage != null) 
						{
							VisitPassage (node_passage, distance_level + 1, occurrence_count);
						}
					}
				}
			}
		}

		/// <summary>
		/// Searchs the occurrence.
		/// </summary>
		/// <returns>The occurrence.</returns>
		/// <param name="passage">Passage.</param>
		private static int SearchOccurrence(PassageSection passage)
		{
			int occurrence_count = 0;

			foreach (string line in passage.lines) {
				// Counts lines, not hits: a line with the word twice counts once. Matching is
				// case-sensitive.
				if (line.Contains (_search))
					occurrence_count++;
			}

			return occurrence_count;
		}
	}
}
