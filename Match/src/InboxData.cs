/*
 * Serializable inbox state kept per string key, recording through Yuzu whether each message was
 * deleted or opened.
 */
using System.Collections.Generic;
using Lime;
using Yuzu;

namespace Match
{
	public class InboxMessageData
	{
		[YuzuMember]
		public bool Deleted;
		[YuzuMember]
		public bool Opened;
	}

	public class InboxData
	{
		[YuzuMember]
		public Dictionary<string, InboxMessageData> InboxMessagesData = new Dictionary<string, InboxMessageData>();
	}
}
