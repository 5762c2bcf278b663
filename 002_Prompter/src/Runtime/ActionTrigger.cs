/*
 * Serializable, read-only action name that the story builds from a trimmed $$...$$ line before
 * raising OnActionTriggered.
 */
using System;
using UnityEngine;

namespace Prompter.Runtime
{
	[Serializable]
	public class ActionTrigger
	{
		[UnityEngine.SerializeField]
		private string _action;

		public string action
		{
			get
			{
				return _action;
			}
		}

		public ActionTrigger(string action)
		{
			_action = action;
		}
	}
}
