using Match;
using Xunit;

namespace Match.Tests
{
	public class CommandLineArgumentsTests
	{
		[Fact]
		public void ScriptKeepsEverythingAfterTheFirstColonAndFlagsMatchAnyCase()
		{
			var args = new CommandLineArguments(new[] { "--testscript:a:b", "--RESETGAMEPROGRESS", "--nosuchflag" });
			Assert.Equal("a:b", args.TestScript);
			Assert.Null(args.StatisticsFile);
			Assert.True(args[CommandLineFlag.ResetGameProgress]);
			Assert.False(args[CommandLineFlag.ShowAllFriendsAsStuck]);
		}
	}
}
