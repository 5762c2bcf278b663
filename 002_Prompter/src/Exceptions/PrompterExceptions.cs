using System;

namespace Prompter.Exceptions
{
	/// <summary>
	/// Prompter exception, this class will be easily extended in the future
	/// to pin point where some error might occur. 
	/// </summary>
	internal class PrompterException : Exception
	{
		/// <summary>
		/// Base for every runtime error here, so one catch can handle all of them.
		/// </summary>
		public PrompterException(string message)
			:base(message)
		{
		}
	}

	/// <summary>
	/// Thrown if some functions tries to access a passage that
	/// does not exists.
	/// </summary>
	internal class PassageNotFoundException : PrompterException
	{
		public PassageNotFoundException(string message)
			:base(message)
		{
		}
	}

	/// <summary>
	/// When the runtime tries to access a variable that does not exists
	/// in the dialog.
	/// </summary>
	internal class VariableModidificationException : PrompterException
	{
		/// <summary>
		/// Thrown when a modifier's operator is not one of "=", "+=" or "-=".
		/// </summary>
		public VariableModidificationException(string message)
			:base(message)
		{
		}
	}


	/// <summary>
	/// When the dialog has a bad formed link or unknown symbol defined in 
	/// the passage.
	/// </summary>
	internal class ResolveLinkSymbolException : PrompterException
	{
		/// <summary>
		/// Thrown for a comparison symbol ResolveLink doesn't know.
		/// </summary>
		public ResolveLinkSymbolException(string message)
			:base(message)
		{
		}
	}
}
