using System;

namespace Prompter.Runtime
{
	[System.Serializable]
	/// <summary>
	/// Compute the length of a narrative path
	/// </summary>
	public class DialogLength
	{
		/// <summary>
		/// The amount of link found on a path
		/// </summary>
		public int depth = 0;
		/// <summary>
		/// The amount of lines found on a path.
		/// </summary>
		public int lines = 0;
		/// <summary>
		/// The amount of words found on a path.
		/// </summary>
		public int words = 0;

		/// <summary>
		/// Depth counts passages on the path, and the entry passage counts as 1.
		/// </summary>
		public DialogLength(int depth, int lines, int words)
		{
			this.depth = depth;
			this.lines = lines;
			this.words = words;
		}

		public override string ToString()
		{
			return string.Format ("depth:{0} words:{1} lines:{2}", depth, words, lines);
		}
	}
}
