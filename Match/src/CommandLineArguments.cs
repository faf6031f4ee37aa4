/*
 * Parses process arguments into two optional string values and a list of CommandLineFlag values,
 * which the indexer then queries.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Match
{
	public class CommandLineArguments
	{
		public readonly string TestScript;
		public readonly string StatisticsFile;

		List<CommandLineFlag> flags = new List<CommandLineFlag>();

		public CommandLineArguments(string[] args)
		{
			// Only --testscript:value and --statfile:value are consumed here. They are split at
			// the first colon, so the value may itself contain colons. Any other argument, with or
			// without a colon, is matched as a flag.
			foreach (var arg in args) {
				if (arg.Contains(':')) {
					var pair = arg.Split(new char[] { ':' }, 2);
					switch (pair[0]) {
						case "--testscript":
							TestScript = pair[1];
							continue;
						case "--statfile":
							StatisticsFile = pair[1];
							continue;
					}
				}
				Set(arg);
			}
		}

		/// <summary>
		/// Compares case-insensitively against "--" plus each enum name, so --showallfriendsasstuck
		/// sets ShowAllFriendsAsStuck. An unmatched argument only prints a warning.
		/// </summary>
		public void Set(string arg)
		{
			bool found = false;
			CommandLineFlag flag = CommandLineFlag.ShowAllFriendsAsStuck;
			foreach (var value in (CommandLineFlag[])Enum.GetValues(typeof(CommandLineFlag))) {
				if (arg.ToLowerInvariant() == "--" + value.ToString().ToLowerInvariant()) {
					found = true;
					flag = value;
				}
			}
			if (found) {
				flags.Add(flag);
				return;
			}
			Console.WriteLine("WARNING! Unknown command line argument: " + arg);
		}

		public bool this[CommandLineFlag flag] { get { return flags.Contains(flag); } }
	}
}
