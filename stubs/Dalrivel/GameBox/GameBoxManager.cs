// Stand-in for the vendor's GameBox inbox service: there is no server, so the inbox stays empty. It is built
// into the game's assembly (002_Match/Match.csproj), as it answers in the game's message type.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RainbowDash;

namespace Match
{
	public class GameBoxManager
	{
		public static readonly GameBoxManager Instance = new GameBoxManager();

		private readonly List<SimpleGameBoxMessage> messages = new List<SimpleGameBoxMessage>();

		public IEnumerable<string> GetMessagesIDs()
		{
			return messages.Select(m => m.MessageId).ToList();
		}

		public IEnumerable<SimpleGameBoxMessage> GetMessagesData(string languageCode)
		{
			return messages.ToList();
		}

		public Task DownloadMessagesAsync(bool force)
		{
			return Task.CompletedTask;
		}

		public Task AcknowledgeImpressionAsync(string messageId)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// A processed message leaves the inbox.
		/// </summary>
		public Task ProcessMessageActionAsync(string messageId)
		{
			if (messages.RemoveAll(m => m.MessageId == messageId) == 0) {
				return Task.FromException(new KeyNotFoundException("No GameBox message " + messageId));
			}
			return Task.CompletedTask;
		}

		public void AddGameBoxDebugMenu(Menu menu)
		{
			var section = menu.Section("GameBox");
			section.Item("Reload messages", Request.LoadRequests);
			section.Item($"Messages: {messages.Count}", () => { });
		}
	}
}
