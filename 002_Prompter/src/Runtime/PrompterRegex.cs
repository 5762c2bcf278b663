using System;
using System.Collections.Generic;
using UnityEngine;
using Prompter.Utils;
using System.Text.RegularExpressions;
using Prompter.Exceptions;

namespace Prompter.Runtime
{
	/// <summary>
	/// Holds all regex match for the passage
	/// </summary>
	internal static class RegexHolder
	{
		/// <summary>
		/// Matches an action written between double dollar signs; group 1 is the text inside.
		/// </summary>
		public static Regex trigger_regex = new Regex (@"\$\$(.+?)\$\$");
	}

	/// <summary>
	/// Static core class to use for various computation regarding the Runtime.
	/// </summary>
	internal static class RuntimeUtil
	{
		/// <summary>
		/// In an array of all variable modifiers, 
		/// we go through them one by one to modify its value
		/// </summary>
		/// <returns>The variables.</returns>
		/// <param name="variable_modifiers">Variable modifiers.</param>
		internal static List<DialogVariable> ModifyVariables(List<DialogVariable> _variables, List<string> variable_modifiers)
		{
			/*for each variable modifiers*/
			if(_variables != null && variable_modifiers != null)
			{
				for(int idx = 0; idx < variable_modifiers.Count; idx++)
				{
					string passage_var = variable_modifiers[idx];

					Match regex_modifier = Regex.Match (passage_var, PrompterMatches.variable_modifier);
					if(regex_modifier != null && regex_modifier.Success == true)
					{
						/*we have a valid expression to update the variable*/
						/*search if this variable exists in the set of variables*/
						DialogVariable existing_var = null;
						foreach(var dialog_variable in _variables)
						{
							// Only the first variable with this name is updated; later duplicates
							// keep their values.
							if(dialog_variable.name == regex_modifier.Groups[1].ToString())
							{
								existing_var = dialog_variable;
								break;
							}
						}

						/*modified variable*/
						DialogVariable modified_var = null;

						/*if the existing var is null, we assume using the value zero to add or subtract a new amount*/
						if(existing_var == null) {
							// Adding the zero variable first lets "+=" and "-=" work on a name
							// that was never declared, e.g. "gold+=5" gives gold=5.
							existing_var = new DialogVariable(regex_modifier.Groups[1].ToString(), 0);
							_variables.Add(existing_var);
						}

						/*based on the expression, we add or remove from the value*/
						switch(regex_modifier.Groups[2].ToString())
						{
							case "=":
							modified_var = new DialogVariable(existing_var.name, int.Parse(regex_modifier.Groups[3].ToString()));
							break;

							case "+=":
							modified_var = new DialogVariable(existing_var.name, existing_var.value + int.Parse(regex_modifier.Groups[3].ToString()));
							break;

							case "-=":
							modified_var = new DialogVariable(existing_var.name, existing_var.value - int.Parse(regex_modifier.Groups[3].ToString()));
							break;
						}

						/*update variable*/
						if(modified_var != null)
						{
							int idx_update = _variables.IndexOf(existing_var);
							// The entry is replaced with a new object rather than changed in
							// place, so earlier copies of the list keep the old value.
							_variables[idx_update] = modified_var;
						}
						else
						{
							// Reached only when the operator group is none of "=", "+=", "-=".
							throw new VariableModidificationException("Unable to apply variable modifier: " + passage_var);
						}
					}
				}
			}

			return _variables;
		}


		/// <summary>
		/// Resolves the link.
		/// </summary>
		/// <returns>The link.</returns>
		/// <param name="link">Link.</param>
		internal static string ResolveLink(List<DialogVariable> _variables, string link)
		{
			if(String.IsNullOrEmpty(link) == false)
			{
				/*parse links, split removing potential gaps*/
				String[] links = Regex.Split (link, PrompterMatches.link_separator);

				/*cross the x number of possibility in links, resolving the conditional one on the way*/
				for (int i = 0; i < links.Length; i++) 
				{
					Match conditional = Regex.Match (links [i], PrompterMatches.conditional_link_value);

					if (!conditional.Success) 
					{
						/*secondly, make sure this isn't a random link*/
						conditional = Regex.Match (links [i], @"\?\?(.+)");
						// A plain link wins at once, so it works as the fallback only when placed
						// last.
						if (!conditional.Success)
							return links [i];
						else 
						{
							String[] randomize = conditional.Groups[1].ToString().Split('|');
							// A new Random on each call, so results over a short time can repeat.
							var rand = new System.Random();
							return randomize[rand.Next(randomize.Length)];
						}
					}

					/*find which variable we are talking about*/
					DialogVariable existing_var = null;
					foreach (var dialog_var in _variables) 
					{
						if (dialog_var.name == conditional.Groups[1].ToString()) 
						{
							existing_var = dialog_var;
							break;
						}
					}

					/*if we didn't find the existing var, it means it has 0 for value*/
					if(existing_var == null)
						existing_var = new DialogVariable(conditional.Groups[1].ToString(), 0);

					int value = int.Parse (conditional.Groups [3].ToString());

					switch (conditional.Groups[2].ToString()) 
					{
						case "=":
							if(existing_var.value == value)
								return conditional.Groups[4].ToString();
							break;

						case "<":
							if(existing_var.value < value)
								return conditional.Groups[4].ToString();
							break;

						case "<=":
							if(existing_var.value <= value)
								return conditional.Groups[4].ToString();
							break;

						case ">":
							if(existing_var.value > value)
								return conditional.Groups[4].ToString();
							break;

						case ">=":
							if(existing_var.value >= value)
								return conditional.Groups[4].ToString();
							break;

						case "!=":
							if(existing_var.value != value)
								return conditional.Groups[4].ToString();
							break;
						default:
							// Reached only if the matched symbol is none of the cases above.
							throw new ResolveLinkSymbolException("Prompter: RuntimeError: Unrecognize comparison symbol: " + conditional.Groups[2].ToString());
					}
				}

				return null;
			}
			else
			{
				// Null or empty links are returned as they are.
				return link;
			}
		}
	}
}
