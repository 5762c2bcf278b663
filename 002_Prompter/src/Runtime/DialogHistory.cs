using System.Collections.Generic;
using UnityEngine;

namespace Prompter.Runtime
{
	/// <summary>
	/// Passage context is a freeze of the dialog variable in the story. Whenever we change
	/// the current passage, we register that state in the PassageContext.
	/// </summary>
	internal class PassageContext
	{
		/// <summary>
		/// The current passage.
		/// </summary>
		public PassageSection passage { get; private set; }

		/// <summary>
		/// The variable registered with this passage.
		/// </summary>
		public List<DialogVariable> variables { get; private set; }

		/// <summary>
		/// The previous context that we were at.
		/// </summary>
		/// <value>The previous context.</value>
		public PassageContext previous_context { get; private set; }

		/// <summary>
		/// The list is kept as given; DialogHistory passes in a fresh copy.
		/// </summary>
		public PassageContext(PassageSection passage, List<DialogVariable> variables, PassageContext previous_context)
		{
			this.passage = passage;
			this.variables = variables;
			this.previous_context = previous_context;
		}
	}

	/// <summary>
	/// Hold in a double linked list the history of the dialog and provide with
	/// methods to track the previous state.
	/// </summary>*
	internal class DialogHistory
	{
		/// <summary>
		/// The stored flag is never read in this class, so history is always recorded.
		/// </summary>
		bool _active;
		PrompterStory _story;

		/// <summary>
		/// The current context with the dialog.
		/// </summary>
		PassageContext _current_context;

		public DialogHistory(PrompterStory story, bool active = false)
		{
			_current_context = null;
			_story = story;
			_active = active;
		}

		/// <summary>
		/// Gets the previous passage in the timeline.
		/// </summary>
		/// <returns>The previous passage.</returns>
		public PassageContext GetPreviousPassage()
		{
			// Throws if Update has never run, because the current context is still null.
			return _current_context.previous_context;
		}

		/// <summary>
		/// Gets the current context.
		/// </summary>
		/// <returns>The current context.</returns>
		public PassageContext GetCurrentContext()
		{
			return _current_context;
		}

		/// <summary>
		/// Returns back to a previous context while modifying the timeline. This
		/// method will create holes in the linked-list.
		/// </summary>
		/// <returns>Back to context.</returns>
		/// <param name="context">Context.</param>
		public PassageContext GetBackToContext(PassageContext context)
		{
			PassageContext _context = _current_context;
			if(_current_context != null)
			{
				do/*try and find where our context was*/
				{
					if(_context == context)
					{
						/*we seem to be going back to a context that we already experienced.*/
						_current_context = _context;
						return _current_context;
					}

					_context = _context.previous_context;
				}while(_context != null);
			}

			return this._current_context;
		}

		/// <summary>
		/// Updates the context based on the current state of the story.
		/// </summary>
		public void Update()
		{
			// A new context is made only when the passage changes, so staying in the same passage
			// adds nothing.
			if(_current_context == null || _story.current_passage != _current_context.passage)
			{
				// The variable list is copied so later changes don't alter this saved state.
				PassageContext new_context = new PassageContext(_story.current_passage, new List<DialogVariable>(_story.variables), _current_context);

				_current_context = new_context;
			}
		}
	}
}
