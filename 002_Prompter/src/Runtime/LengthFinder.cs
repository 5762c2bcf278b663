using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Prompter.Utils;

namespace Prompter.Runtime
{
	/// <summary>
	/// Static length finder used to compute the amount of lines 
	/// and words found along a dialog path.
	/// </summary>
	public static class LengthFinder
	{
		/// <summary>
		/// Gets the length of a specific dialog path, given an entry passage.
		/// </summary>
		/// <returns>The length.</returns>
		/// <param name="entry_passage">In-depth dialog path.</param>
		/// <param name="lines_to_skip">Lines to skip before counting.</param>
		public static DialogLength GetLength(Dialog dialog, PassageSection entry_passage, int lines_to_skip)
		{
			Dictionary<string, int> hitcount = new Dictionary<string, int>();
			/*compute the length of the dialog to the next last passage.*/
			return ComputeLength(dialog, entry_passage, lines_to_skip, 0, 10, hitcount);
		}


		/// <summary>
		/// Returns an approximation of the lenght of a particular dialog path.
		/// </summary>
		/// <returns>The length approx.</returns>
		/// <param name="entry_passage">Entry passage.</param>
		/// <param name="lines_to_skip">Lines to skip.</param>
		/// <param name="max_depth">Max depth.</param>
		public static DialogLength GetLengthApprox(Dialog dialog, PassageSection entry_passage, int lines_to_skip, int max_depth)
		{
			Dictionary<string, int> hitcount = new Dictionary<string, int>();
			return ComputeLength(dialog, entry_passage, lines_to_skip, 0, max_depth, hitcount);
		}

		/// <summary>
		/// Internal method to return the length of a dialog path.
		/// </summary>
		/// <returns>The length.</returns>
		/// <param name="passage">Passage.</param>
		/// <param name="lines_to_skip">Lines to skip.</param>
		/// <param name="depth">Depth.</param>
		/// <param name="max_depth">Max depth.</param>
		private static DialogLength ComputeLength(Dialog dialog, PassageSection passage, int lines_to_skip, int depth, int max_depth, Dictionary<string, int> hitcount)
		{
			/*The amount of time we visit the same passage gives us cycle depth*/
			if (!hitcount.ContainsKey (passage.title))
				hitcount.Add (passage.title, 1);
			else
				hitcount [passage.title] = hitcount [passage.title] + 1;

			// e.g. on the third visit hitcount is 3, so choice index 2 is followed.
			int cycle_count = hitcount[passage.title] - 1;

			/*add the length of each passage*/
			int current_passage_depth = depth + 1;
			DialogLength total = new DialogLength (current_passage_depth, 0, 0);

			int local_lines = lines_to_skip;
			foreach (string line in passage.lines) 
			{
				// Skips the lines already read, counting down from lines_to_skip.
				if(local_lines <= 0)
				{
					total.lines += 1;
					// Splits on whitespace, so this count can differ from the regex word count in
					// PassageSection.
					total.words += line.ToString ().Split().Length;
				}

				local_lines--;
			}

			/*if we have choices, follow the one matching the cycle count*/
			if (passage.choices != null && passage.choices.Count > 0) 
			{
				/*longest path depth*/
				DialogLength longest = new DialogLength(0, 0, 0);

				/*compute the path of the choice matching the cycle count*/
				if (passage.choices.Count > cycle_count) {
					ChoiceSection node = passage.choices [cycle_count];
					PassageSection node_passage = FindPassage (dialog, node.GetLink ());
					// A choice that links back to its own passage is not followed.
					if (node_passage != null && node_passage != passage) 
					{
						DialogLength result = ComputeLength (dialog, node_passage, 0, current_passage_depth, max_depth, hitcount);
						if (result.words > longest.words) 
						{
							longest = result;
						}
					}
				}

				/*add the total length of the options tallied*/
				total.lines += longest.lines;
				total.words += longest.words;

				// With choices the depth comes only from the branch; if no branch was followed, it
				// becomes 0.
				total.depth = longest.depth;
			}
			else
			{
				/*compute the length of the next passage*/
				PassageSection next  = FindPassage(dialog, passage.GetLink());
				if(next != null && current_passage_depth < max_depth)
				{
					/*recursive step*/
					DialogLength result = ComputeLength (dialog, next, local_lines, current_passage_depth, max_depth, hitcount);
					total.lines += result.lines;
					total.words += result.words;
					total.depth = Math.Max (result.depth, total.depth);
				}
			}

			return total;
		}

		/// <summary>
		/// Finds the passage based on a string representing a link. Although the link always represent the
		/// next passage to go when taking a choice, we need to provide with a couple methods to resolve
		/// conditionals in the dialog.
		/// </summary>
		/// <returns>The passage.</returns>
		private static PassageSection FindPassage(Dialog dialog, string passage_title)
		{
			if(String.IsNullOrEmpty(passage_title))
				return null;

			if(passage_title.StartsWith ("??"))
				passage_title = passage_title.Remove(0,2);

			/*choose randomly*/
			if(passage_title.Contains("|"))
			{
				System.Random rand = new System.Random ();
				var choices = passage_title.Split ('|');
				passage_title = choices [rand.Next (choices.Length)];
			}

			/*select from variable*/
			if(passage_title.Contains("?"))
			{
				System.Random rand = new System.Random ();
				// From "x=1?A;;[y=2?]B;;C" this picks one part at random and keeps its target: A, B or C.
				var choices = Regex.Split (passage_title, PrompterMatches.link_separator);
				passage_title = choices [rand.Next (choices.Length)];
				Match conditional = Regex.Match (passage_title, PrompterMatches.conditional_link_value);
				if(conditional.Success)
					passage_title = conditional.Groups[4].ToString();
			}

			/*find the passage we're interested in*/
			for(int i = 0; i < dialog.passages.Count; i++)
			{
				if(dialog.passages[i].title == passage_title)
					return dialog.passages[i];
			}

			return null;
		}
	}
}
