using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Prompter.Exceptions;

namespace Prompter.Runtime
{
	/// <summary>
	/// A PrompterStory is what is returned from the compiler. It will hold all the content (the dialog).
	/// With a PrompterStory, you create a Story by instantiating the class and using the method
	/// "StartDialog", which will return a PrompterStory.
	public class PrompterStory
	{
		#region Public properties

		/// <summary>
		/// Current passage where the cursor is.
		/// </summary>
		/// <value>The current passage.</value>
		public PassageSection current_passage { get; private set; }

		/// <summary>
		/// Is the story over
		/// </summary>
		/// <value><c>true</c> if this instance is over; otherwise, <c>false</c>.</value>
		public bool is_over { get { return (started && !can_continue && (_ending_chosen || current_passage == null || current_passage.choices == null || current_passage.choices.Count == 0)); } }

		/// <summary>
		/// Can we continue in the story.
		/// </summary>
		/// <value><c>true</c> if can continue; otherwise, <c>false</c>.</value>
		public bool can_continue { get; private set; }

		/// <summary>
		/// Gets the max amount of passage to end value.
		/// </summary>
		/// <value>The max passage to end.</value>
		public int max_passage_to_end {get; private set;}

		/// <summary>
		/// Gets the max amount of line to end value.
		/// </summary>
		/// <value>The max line to end.</value>
		public int max_line_to_end { get; private set;}

		/// <summary>
		/// Dialog variables as set in the definition file + set in error
		/// </summary>
		/// <value>The variables.</value>
		public List<DialogVariable> variables { get; private set; }


		/// <summary>
		/// How many lines left we have in the current passage.
		/// </summary>
		/// <value>The remaining passage lines.</value>
		public int _remaining_passage_lines { get; private set; }
		
		/// <summary>
		/// Total lines in the current passage.
		/// </summary>
		/// <value>The total passage lines.</value>
		public int _total_passage_lines { get; private set; }

		/// <summary>
		/// Determine if the dialog has been started
		/// </summary>
		/// <value><c>true</c> if started; otherwise, <c>false</c>.</value>
		public bool started { get; private set; }

		#endregion

		#region Protected properties
		/// <summary>
		/// This story dialog
		/// </summary>
		private Dialog _dialog = null;

		/// <summary>
		/// The lines in the current passage
		/// </summary>
		private List<string> _passage_lines = null;

		/// <summary>
		/// Enumerator to move along the lines in the story.
		/// </summary>
		private List<string>.Enumerator _enumerator;

		/// <summary>
		/// Dialog history.
		/// </summary>
		private DialogHistory _history = null;

		/// <summary>
		/// An ending choice was taken: the story is over although its passage has choices.
		/// </summary>
		private bool _ending_chosen = false;

		#endregion

		#region Events
		/// <summary>
		/// Raised for each line that contains an action; that line is never returned as text.
		/// </summary>
		public delegate void EventOnActionTriggered(ActionTrigger trigger);
		public EventOnActionTriggered OnActionTriggered;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Prompter.Runtime.PrompterStory"/> class.
		/// </summary>
		/// <param name="dialog">Dialog.</param>
		/// <param name="activate_history">If set to <c>true</c> activate history.</param>
		public PrompterStory(Dialog dialog, bool activate_history = false)
		{
			_dialog = dialog;

			/*start the dialog*/
			started = false;

			/*set the dialog history*/
			_history = new DialogHistory (this, activate_history);

		}

		/// <summary>
		/// Start the narrative.
		/// </summary>
		/// <param name="existing_variables">Existing variables.</param>
		/// <param name="entry_name">Entry name for the dialog (empty will start at the top).</param>
		public void StartDialog (List<DialogVariable> existing_variables = null, string entry_name = "")
		{
			/*set the variables to what is explained in the dialog*/
			variables = new List<DialogVariable> (_dialog.variables);

			/*add the variables, if they are there.*/
			if (existing_variables != null)
				variables.AddRange (existing_variables);

			/*if we do not want to start at the beginning of the story, find the proper entry passage.*/
			if (string.IsNullOrEmpty (entry_name)) 
			{
				/*find the entry passage [the first one being read by default]*/
				PassageSection entry = _dialog.GetEntryPassage ();

				/*load that passage*/
				LoadPassage (entry);
			} 
			else 
			{
				/*attempt to find the section name asked*/
				PassageSection entry = _dialog.FindPassage(entry_name);
				// An unknown entry name throws; an empty name falls back to the entry passage.
				if(entry == null)
					throw new PassageNotFoundException("Passage '" + entry_name + "' can't be found.");

				LoadPassage(entry);
			}
				

			started = true;
		}

		/// <summary>
		/// Finds the variable based on its name.
		/// </summary>
		/// <returns>The variable.</returns>
		/// <param name="variable_name">Variable name.</param>
		public DialogVariable FindVariable(string variable_name)
		{
			for(int i = 0; i < variables.Count; i++)
			{
				if(variables[i].name == variable_name)
					return variables[i];
			}

			return null;
		}

		/// <summary>
		/// Updates an existing variable.
		/// </summary>
		/// <param name="variable_name">Variable name.</param>
		/// <param name="value">New value.</param>
		public void SetVariable(string variable_name, int value)
		{
			if (_dialog != null) 
			{
				DialogVariable var_update = new DialogVariable (variable_name, value);
				SetVariable (var_update);
			}
		}

		public void SetVariable(DialogVariable variable_update)
		{
			var existing = FindVariable (variable_update.name);
			// Unknown names are added rather than rejected.
			if(existing == null) {
				variables.Add(variable_update);
				return;
			}
			int idx = variables.IndexOf(existing);

			variables [idx] = variable_update;
		}

		/// <summary>
		/// Rewind back to the previous passage in the sequence of dialog.
		/// </summary>
		public void RewindToPreviousPassage()
		{
			// Throws when there is no earlier passage or StartDialog has not been called.
			PassageContext prev_context = _history.GetPreviousPassage ();
			PassageContext current_context = _history.GetBackToContext (prev_context);
			LoadPassage (current_context.passage);
			// Loading the passage runs its modifiers again; this line puts back a copy of the
			// variables saved for that passage, so later play leaves the saved state as it was.
			variables = new List<DialogVariable>(current_context.variables);
		}

		/// <summary>
		/// Rewind back to the previous line in the sequence of dialog.
		/// </summary>
		public void RewindToPreviousLine()
		{
			var context = _history.GetCurrentContext ();
			var line_enumerator = _passage_lines.GetEnumerator ();

			// List enumerators are structs, so this is a separate copy that moves on its own.
			List<string>.Enumerator previous = line_enumerator;

			int counter = 0;
			while(line_enumerator.MoveNext())
			{
				if(counter >= 2)
				{
					previous.MoveNext();

					while (RegexHolder.trigger_regex.IsMatch(previous.Current) && previous.MoveNext () == true) ;
				}

				while(RegexHolder.trigger_regex.IsMatch(line_enumerator.Current) && line_enumerator.MoveNext() == true);
	
				if (line_enumerator.Current == _enumerator.Current) 
				{
					_enumerator = previous;
					return;
				}

				counter++;
			}
		}

		/// <summary>
		/// Skips the current passage.
		/// </summary>
		public void SkipPassage()
		{
			var current = _enumerator;
			List<string>.Enumerator skipped = current;

			int counter = 0;
			while(current.MoveNext())
			{
				if(counter >= 1)
				{
					skipped.MoveNext();

					while (RegexHolder.trigger_regex.IsMatch(skipped.Current) && skipped.MoveNext() == true) ;
				}

				while(RegexHolder.trigger_regex.IsMatch(current.Current) && current.MoveNext() == true);
								
				counter++;
			}

			_enumerator = skipped;
		}

		/// <summary>
		/// Switch to another passage.
		/// </summary>
		/// <param name="passage_section">Passage section.</param>
		private void LoadPassage(PassageSection passage_section)
		{
			/*store all the content in the current passage before moving on*/
			if(passage_section == null)
				return;

			can_continue = true;
			_ending_chosen = false;

			current_passage = passage_section;
			
			_passage_lines = current_passage.lines;

			/*before we continue, let us check for the variables in the section and modify the value.*/
			variables = RuntimeUtil.ModifyVariables(variables, current_passage.variable_modifiers);

			_enumerator = _passage_lines.GetEnumerator();
			_total_passage_lines = _passage_lines.Count;

			// Resets to the full line count, so GetLength skips nothing in a new passage.
			_remaining_passage_lines = _total_passage_lines;

			/*update the dialog history based on current state.*/
			_history.Update();
		}

		/// <summary>
		/// Return the length of the dialog path.
		/// </summary>
		/// <returns><c>true</c>, if length was gotten, <c>false</c> otherwise.</returns>
		/// <param name="from_current">If set to <c>true</c> from current passage.</param>
		public DialogLength GetLength(bool from_current = true)
		{
			if (from_current)
				return LengthFinder.GetLength (_dialog, current_passage, Math.Max (0, _total_passage_lines - _remaining_passage_lines));

			return LengthFinder.GetLength (_dialog, _dialog.GetEntryPassage (), 0);
		}

		/// <summary>
		/// Gets the length of a dialog path, approximativement.
		/// </summary>
		/// <returns>The length of a desired dialog path, approxymationally.</returns>
		/// <param name="from_current">If set to <c>true</c> from current passage.</param>
		public DialogLength GetLengthApprox(bool from_current = true, int max_depth = 8)
		{
			if (from_current)
				return LengthFinder.GetLengthApprox (_dialog, current_passage, Math.Max (0, _total_passage_lines - _remaining_passage_lines), max_depth);

			return LengthFinder.GetLengthApprox (_dialog, _dialog.GetEntryPassage (), 0, max_depth);
		}

		/// <summary>
		/// Counts the occurrence of certain words in a specific dialog path.
		/// </summary>
		/// <returns>The occurrence.</returns>
		/// <param name="search">What to search for.</param>
		public int CountOccurrence(string search)
		{
			return OccurrenceFinder.Search (_dialog, current_passage, search);
		}


		/// <summary>
		/// Return the next line in the dialog.
		/// </summary>
		/// <returns>The next line.</returns>
		public string GetNextLine()
		{
			string passage_line = null;

			if(_enumerator.MoveNext())
			{
				_remaining_passage_lines--;
				/*clamp remaining lines to the amount of line in the current passage*/
				_remaining_passage_lines = UnityEngine.Mathf.Max(0, _remaining_passage_lines);
				passage_line = _enumerator.Current;

				if(string.IsNullOrEmpty(passage_line))
					passage_line = GetNextLine();
			}

			// A copy is used to look ahead, so the real position does not move.
			var peek = _enumerator;
			can_continue = peek.MoveNext();
			if(TriggerActions(passage_line))
			{
				/*keep looking for the next line*/
				return GetNextLine();
			}

			/*we hit the end of the passage, we keep moving to the next one*/
			if(!can_continue && current_passage != null)
			{
				do
				{
					var passage_target = current_passage.GetLink();

					/*no more passage to follow, the current passage is our next one*/
					if(string.IsNullOrEmpty(passage_target) || passage_target == "" || passage_target == "END")
					{
						break;
					}
	
					/*if there is a conditional link, we need to factor into it, select the proper next passage.*/
					current_passage = _dialog.FindPassage(RuntimeUtil.ResolveLink(variables, passage_target));

					LoadPassage(current_passage);
				}while(current_passage != null && current_passage.lines.Count == 0 && can_continue == true);
			}

			return CleanLine(passage_line);
		}

		/// <summary>
		/// Return the current text block up to a <> or a blank line. Asks the story can continue after this call either.
		/// </summary>
		/// <returns>The next block.</returns>
		public string GetNextBlock()
		{
			string output = "";
			while(can_continue)
			{
				string line = GetNextLine();
				// A "<>" line reaches here empty (CleanLine strips it); it ends a block that has text.
				if(line == "" && output != "")
					return output;

				if(!String.IsNullOrEmpty(line))
				{
					output += line + "\n";
				}
			}

			if(output != "")
				return output;
			
			return null;
		}

		/// <summary>
		/// Return the entire text left to be read. Asks the story can continue after this call either.
		/// </summary>
		/// <returns>The complete text.</returns>
		public string GetCompleteText()
		{
			string output = "";
			while(can_continue)
			{
				output+=GetNextBlock();
			}

			return output;
		}

		/// <summary>
		/// If the next line is a <> we remove it. Returns line.
		/// </summary>
		/// <returns>The line.</returns>
		/// <param name="line">Line.</param>
		private string CleanLine(string line)
		{
			if(line != null && line != "")
			{
				// Strips a leading "<>" and spaces at both ends.
				return Regex.Replace(line, @"^<>", "").Trim();
			}

			return line;
		}

		/// <summary>
		/// Gets the available choices at this point of the dialog.
		/// </summary>
		/// <returns>The choices.</returns>
		public List<ChoiceSection> GetChoices()
		{
			if(current_passage != null)
			{
				// Returns a copy, so changing it doesn't change the passage.
				return new List<ChoiceSection>(current_passage.choices);
			}

			return null;
		}

		/// <summary>
		/// Choose the answer at a certain index.
		/// </summary>
		/// <param name="answer_idx">Answer index.</param>
		public void ChooseAnswer(int answer_idx)
		{
			var choices = current_passage.choices;

			if(choices != null && answer_idx >= 0 && choices.Count > answer_idx)
			{
				// An ending choice stops the story instead of following its link.
				if(!choices[answer_idx].IsEnding())
				{
					var target = choices[answer_idx].GetLink();

					if(target != null && target != "")
					{
						LoadPassage(_dialog.FindPassage(RuntimeUtil.ResolveLink(variables, target)));
					}
				}
				else
				{
					can_continue = false;
					_ending_chosen = true;
				}
			}
		}

		/// <summary>
		/// Choose the answer from a specific choice object.
		/// </summary>
		/// <param name="choice">Choice.</param>
		public void ChooseAnswer(ChoiceSection choice)
		{
			// A choice not in the passage gives -1, which does nothing.
			ChooseAnswer(current_passage.choices.IndexOf(choice));
		}

		/// <summary>
		/// Choose the answer from a specific string.
		/// </summary>
		/// <param name="choice">Choice.</param>
		public void ChooseAnswer(string choice)
		{
			var choices = current_passage.choices;

			if(choices != null && choices.Count != 0)
			{
				for(int idx = 0; idx < choices.Count; idx++)
				{
					// Only the first choice with this exact text is taken.
					if(choices[idx].GetText() == choice)
					{
						if(choices[idx].IsEnding()){
							can_continue = false;
							_ending_chosen = true;
							return;
						}

						var target = choices[idx].GetLink();

						if(target != null && target != "")
						{
							LoadPassage(_dialog.FindPassage(RuntimeUtil.ResolveLink(variables, target)));
						}

						return;
					}
				}
			}
		}

		/// <summary>
		/// Triggers an action based on the one being passed as argument
		/// </summary>
		/// <returns>If an action was triggered – ie: has the passage_line be turned into an <c>ActionTrigger</c>.</returns>
		/// <param name="passage_line">Passage line.</param>
		private bool TriggerActions(string passage_line)
		{
			if(string.IsNullOrEmpty(passage_line) == false)
			{
				ActionTrigger trigger = null;
				var match = RegexHolder.trigger_regex.Match (passage_line);
				if (match != null && match.Success == true) 
				{
					// Only the first "$$...$$" in a line fires, and the rest of the line is
					// dropped.
					trigger = new ActionTrigger(match.Groups [1].ToString().Trim());
				}

				if (trigger != null) 
				{
					if (OnActionTriggered != null)
						OnActionTriggered.Invoke (trigger);

					return true;
				}
			}

			return false;
		}
	}
}
