using System;
using System.Collections.Generic;
using Prompter.Runtime;

namespace Prompter.Runtime
{
	/// <summary>
	/// A Dialog is what is returned from the compiler. It will hold all the content (the dialog).
	/// With a Prompter Story, you create a Story by instantiating the class and using the method
	/// "StartDialog", which will return a Prompter Story instance.
	[System.Serializable]
	public class Dialog
	{
		/// <summary>
		/// The original dialog parsed, sorted by passages
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<PassageSection> _passages = null;

		/// <summary>
		/// Gets the passages.
		/// </summary>
		/// <value>The passages.</value>
		public List<PassageSection> passages { get { return _passages; } }

		/// <summary>
		/// The variables of the dialog.
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<DialogVariable> _variables = null;

		/// <summary>
		/// Gets the variables.
		/// </summary>
		/// <value>The variables.</value>
		public List<DialogVariable> variables { get { return _variables; } }

		/// <summary>
		/// The user data registered with the current dialog.
		/// </summary>
		[UnityEngine.SerializeField]
		protected List<string> _user_datas = null;

		/// <summary>
		/// Gets the user datas set in the dialog.
		/// </summary>
		/// <value>The user datas.</value>
		public List<string> user_datas { get { return _user_datas; } }

		/// <summary>
		/// Create a Dialog
		/// </summary>
		public Dialog ()
		{
			_passages = new List<PassageSection>();
			_variables = new List<DialogVariable> ();
			_user_datas = new List<string>();
		}

		/// <summary>
		/// Finds a passage based on its title.
		/// </summary>
		/// <returns>The passage matching the name, if one is found, null otherwise.</returns>
		/// <param name="passage_title">The name of the passage.</param>
		public PassageSection FindPassage(string passage_title)
		{
			for(int x = 0; x < _passages.Count; x++)
			{
				// Titles are compared exactly, and the first matching passage wins.
				if(_passages[x].title == passage_title)
					return _passages[x];
			}

			return null;
		}


		/// <summary>
		/// Gets the entry passage. This method will first attempt to find a passage named "dialog_entry".
		/// If such a passage can't be found, it will then send back the first passage.
		/// </summary>
		/// <returns>The entry passage.</returns>
		public PassageSection GetEntryPassage()
		{
			PassageSection entry = FindPassage ("dialog_entry");
			if (entry != null) 
			{
				return entry;
			}

			if (_passages.Count >= 1) 
			{
				return _passages [0];
			}

			return null;
		}

		/// <summary>
		/// Returns the total amount of words in the dialog.
		/// </summary>
		/// <returns>The amount of words in the dialog.</returns>
		public int GetWordCount ()
		{
			int total_word_count = 0;

			for(int idx = 0; idx < _passages.Count; idx++)
				total_word_count += _passages [idx].GetTotalWordCount ();

			return total_word_count;
		}


		/// <summary>
		/// Return the total amount of passages in the dialog.
		/// </summary>
		/// <returns>The number of passages.</returns>
		public int GetPassageCount()
		{
			return _passages.Count;
		}

		/// <summary>
		/// Return the total amount of choices found in the story.
		/// </summary>
		/// <returns>The total amount of the choices.</returns>
		public int GetChoiceCount()
		{
			int count = 0;

			for(int i = 0; i < _passages.Count; i++)
				count += _passages[i].choices.Count;

			return count;
		}
	}
}
