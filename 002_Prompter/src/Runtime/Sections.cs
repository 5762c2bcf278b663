using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

namespace Prompter.Runtime
{
	/// <summary>
	/// Common shape for passages and choices, so a dialog can link, end and count words the same
	/// way.
	/// </summary>
	public interface iPrompterSection
	{
		string GetLink ();

		bool IsEnding ();

		int GetWordCount ();
	}

	/// <summary>
	/// Describe a passage section in a prompter file
	/// </summary>
	[Serializable]
	public class PassageSection : iPrompterSection
	{
		/// <summary>
		/// All lines of text in the passage
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<string> _lines = null;

		/// <summary>
		/// Gets the lines.
		/// </summary>
		/// <value>The lines.</value>
		public List<string> lines { get { return new List<string>(_lines); } }

		/// <summary>
		/// Title (or name) of the passage
		/// </summary>
		[UnityEngine.SerializeField]
		protected string _title = null;

		/// <summary>
		/// The name of the link to follow if there is no choice.
		/// </summary>
		[UnityEngine.SerializeField]
		protected string _link = null;

		/// <summary>
		/// If there is some choice in the passage section.
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<ChoiceSection> _choices = null;

		/// <summary>
		/// Variable modifiers inserted in the passage.
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<string> _variable_modifiers = null;

		/// <summary>
		/// Gets the choices.
		/// </summary>
		/// <value>The choices.</value>
		public List<ChoiceSection> choices { get { return new List<ChoiceSection> (_choices); } }
		/// <summary>
		/// Each property getter returns a new copy of the list, so callers cannot change the stored
		/// passage.
		/// </summary>
		public List<string> variable_modifiers { get { return new List<string>(_variable_modifiers); } }
		public string title { get { return _title; } }

		/// <summary>
		/// Gets the amount of word in the passage.
		/// </summary>
		/// <value>The word count.</value>
		public int word_count { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Prompter.Runtime.PassageSection"/> class.
		/// </summary>
		public PassageSection ()
		{
			// Lists start empty rather than null, so callers can enumerate a passage built by this
			// constructor without null checks.
			_lines = new List<string> ();
			_choices = new List<ChoiceSection>();
			_variable_modifiers = new List<string> ();
			// -1 means the count has not been computed yet; GetWordCount fills it on first call.
			word_count = -1;
		}

		/// <summary>
		/// Returns the destination to move to after here.
		/// </summary>
		/// <returns>The link.</returns>
		public string GetLink()
		{
			return _link;
		}

		/// <summary>
		/// Is this passage an ending passage.
		/// </summary>
		/// <returns><c>true</c>, if ending was ised, <c>false</c> otherwise.</returns>
		public bool IsEnding()
		{
			// A passage ends when its link is END in any case, or when it has neither a link nor
			// any choices.
			return (!String.IsNullOrEmpty(GetLink()) && Regex.IsMatch(GetLink(),  @"^(?i)END$" )) ||
				(String.IsNullOrEmpty(GetLink()) && (_choices == null || _choices.Count == 0));
		}

		/// <summary>
		/// Gets the word count.
		/// </summary>
		/// <returns>The word count.</returns>
		public int GetWordCount()
		{
			// The count is cached after the first call, so lines added later are not counted.
			if(word_count == -1)
			{
				word_count = 0;
				/*for each lines, we count the words*/
				foreach(string line in _lines)
				{
					if(!String.IsNullOrEmpty(line))
						word_count += Regex.Matches(line, @"(\w+)").Count;
				}
			}

			return word_count;
		}

		/// <summary>
		/// Gets the total word count.
		/// </summary>
		/// <returns>The total word count.</returns>
		public int GetTotalWordCount()
		{
			int total_word_count = GetWordCount ();

			/*the choices have their own word count since they are also lines*/
			for (int i = 0; i < choices.Count; i++)
				total_word_count += choices[i].GetWordCount ();

			return total_word_count;
		}

		/// <summary>
		/// Show the passage in a string format
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString ()
		{
			// With choices the choice count is shown instead of the link, e.g. "intro -> 3
			// choices".
			return _title + " -> " + (choices != null && choices.Count > 0 ? choices.Count + " choices" : _link);
		}
	}


	/// <summary>
	/// Hold all information regarding a choice
	/// </summary>
	[Serializable]
	public class ChoiceSection : iPrompterSection
	{
		/// <summary>
		/// Text describing the choice
		/// </summary>
		[UnityEngine.SerializeField]
		protected string _text = null;

		/// <summary>
		/// Goal to achieve if we select this choice. It can be a direct goal (ie: Section 1) or a conditional one (ie: choice_1==3?Section 1)
		/// </summary>
		[UnityEngine.SerializeField]
		protected string _link = null;

		/// <summary>
		/// Indicate if the choice is designed to be the end of on section
		/// </summary>
		[UnityEngine.SerializeField]
		protected bool _ending = false;

		/// <summary>
		/// How many words there is in the text field
		/// </summary>
		/// <value>The word count.</value>
		public int word_count { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Prompter.Runtime.ChoiceSection"/> class.
		/// </summary>
		public ChoiceSection ()
		{
			_ending = false;
			// -1 marks the word count as not yet computed.
			word_count = -1;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <returns>The text.</returns>
		public string GetText ()
		{
			return _text;
		}

		/// <summary>
		/// Gets the link.
		/// </summary>
		/// <returns>The link.</returns>
		public string GetLink ()
		{
			return _link;
		}

		/// <summary>
		/// Is this choice part of an ending passage
		/// </summary>
		/// <returns><c>true</c>, if ending was ised, <c>false</c> otherwise.</returns>
		public bool IsEnding ()
		{
			// Only the stored flag decides this; the link is never checked.
			return _ending;
		}

		/// <summary>
		/// Gets the word count.
		/// </summary>
		/// <returns>The word count.</returns>
		public int GetWordCount ()
		{
			if (word_count == -1) {
				word_count = 0;
				/*for each lines, we count the words*/
				if (!String.IsNullOrEmpty (_text)) {
					// Empty or null text leaves the count at 0.
					word_count = Regex.Matches (_text, @"(\w+)").Count;
				}
			}

			return word_count;
		}

		/// <summary>
		/// Show the choice in a string format.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString ()
		{
			return "-> " + _link;
		}
	}
}
