namespace Prompter.Utils
{
	/// <summary>
	/// Defines all regex match used to parse information in a prompter file.
	/// </summary>
	public static class PrompterMatches
	{
		public static string link = "^(.*)?->(.*)$";

		public static string conditional_link = @"^(\[?.+(=|<|<=|>|>=|!=)\d+\?\]?.+)";
		/// <summary>
		/// Groups: 1 variable, 2 operator, 3 signed number, 4 target. The options are tried in
		/// order, so "&lt;=" matches as "&lt;" and the rule then fails on "=5".
		/// </summary>
		public static string conditional_link_value = @"\[?([a-zA-Z0-9_.-]+?)(=|<|<=|>|>=|!=)([-+]?\d+)\?\]?(.+)";
		public static string link_separator = @"\;\;";
		public static string variable_init = @"^\s*VAR\s*(.+)\s*=\s*([0-9]+)\s*$";
		public static string variable_set = @"\{\s*(.+\s*[+-]?=\s*-?\d+)\s*\}";
		/// <summary>
		/// Takes a negative number too, as variable_set lets the compiler store it ("x=-3").
		/// </summary>
		public static string variable_modifier = @"([a-zA-Z0-9_.-]+?)([+-]?=)(-?\d+)";

		public static string userdata = @"^\s*\+\+\+\s*(.*)$";
		public static string choice = @"^\*(.+)->(.+)$";
		public static string passage = @"^\s*===\s*(.*)$";
	}
}
