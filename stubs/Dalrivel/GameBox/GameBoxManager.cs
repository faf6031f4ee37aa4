// Stand-in for the vendor's GameBox inbox service: the player's inbox on the service is the file GameBox.json in the
// app's storage, a JSON array of messages ({"id", "title", "body", "action": a MessageActionType name, "fleeting",
// "end_time": Unix milliseconds or 0, "payload"}); a download reads it, a processed message leaves it. It is built
// into the game's assembly (Match/Match.csproj), as it answers in the game's message type.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RainbowDash;

namespace Match
{
	public class GameBoxManager
	{
		public static readonly GameBoxManager Instance = new GameBoxManager();

		private readonly List<SimpleGameBoxMessage> messages = new List<SimpleGameBoxMessage>();

		private static string InboxPath => Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "GameBox.json");

		public IEnumerable<string> GetMessagesIDs()
		{
			lock (messages) {
				return messages.Select(m => m.MessageId).ToList();
			}
		}

		public IEnumerable<SimpleGameBoxMessage> GetMessagesData(string languageCode)
		{
			lock (messages) {
				return messages.ToList();
			}
		}

		public Task DownloadMessagesAsync(bool force)
		{
			return Task.Run(() => {
				var inbox = ReadInbox();
				lock (messages) {
					messages.Clear();
					messages.AddRange(inbox.Select(m => new SimpleGameBoxMessage((string)m["id"], (string)m["title"], (string)m["body"],
						m["payload"] != null, System.Enum.Parse<MessageActionType>((string)m["action"]), (bool?)m["fleeting"] ?? false,
						(long?)m["end_time"] ?? 0, m["payload"])));
				}
			});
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
			return Task.Run(() => {
				var inbox = ReadInbox();
				if (inbox.RemoveAll(m => (string)m["id"] == messageId) == 0) {
					throw new KeyNotFoundException("No GameBox message " + messageId);
				}
				File.WriteAllText(InboxPath, new JArray(inbox).ToString());
				lock (messages) {
					messages.RemoveAll(m => m.MessageId == messageId);
				}
			});
		}

		private static List<JToken> ReadInbox()
		{
			return File.Exists(InboxPath) ? JArray.Parse(File.ReadAllText(InboxPath)).ToList() : new List<JToken>();
		}

		public void AddGameBoxDebugMenu(Menu menu)
		{
			var section = menu.Section("GameBox");
			section.Item("Reload messages", Request.LoadRequests);
			section.Item($"Messages: {messages.Count}", () => { });
		}
	}
}
