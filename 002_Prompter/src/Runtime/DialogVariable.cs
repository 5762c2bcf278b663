using System;

namespace Prompter.Runtime
{
	[System.Serializable]
	/// <summary>
	/// A stored variable retrieved after compiling a file.
	/// </summary>
	public class DialogVariable
	{
		[UnityEngine.SerializeField]
		private string _name = null;

		public string name { get { return _name; } }

		[UnityEngine.SerializeField]
		private int _value;

		public int value { get { return _value; } }
	
		public DialogVariable(string var_name, int var_value)
		{
			_name = var_name;
			_value = var_value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Prompter.Runtime.DialogVariable"/> class.
		/// </summary>
		/// <param name="variable">Variable.</param>
		public DialogVariable(DialogVariable variable)
		{
			// A null source leaves the name null and the value 0.
			if(variable != null)
			{
				_name = variable.name;
				_value = variable.value;
			}
		}

		public override string ToString ()
		{
			return _name + "=" + _value.ToString();
		}
	}
}
