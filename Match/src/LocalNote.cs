/*
 * A local notification payload holding sender, text, display fields, an attached social request
 * and a flag string. FromRequestType builds one in which the current Rave user is both the sender
 * and the FriendId of the gift request.
 */
using System;
using RaveSocialSdkCore = CO.Ravesocial.Sdk.Core;
using Match.Social;
using Newtonsoft.Json;

namespace Match
{
	[Serializable]
	public class LocalNote
	{
		public string SenderName;
		public string SenderRaveId;
		public string Message;
		public string Title;
		public string Icon;
		public string Sound;
		public SocialRequest GiftRequest;
		/// <summary>
		/// LocalNoteFlag names joined by "|", or null or blank when no flag is set.
		/// </summary>
		public string Flags;

		/// <summary>
		/// NONE is ignored. Duplicates are not checked, so adding flag A twice gives "A|A".
		/// </summary>
		public void AddFlag(LocalNoteFlag flag)
		{
			if (flag == LocalNoteFlag.NONE) {
				return;
			}

			if (string.IsNullOrWhiteSpace(Flags)) {
				Flags = flag.ToString();
			}
			else {
				Flags = string.Format("{0}|{1}", Flags, flag.ToString());
			}
		}

		public static LocalNote FromRequestType(SocialRequestType requestType)
		{
			var currentRaveUser = RaveUsersProxy.Current;
			var request = new SocialRequest {
				CreationDateTime = TimeServer.GetTime(),
				FriendId = currentRaveUser.RaveId,
				Type = requestType.GetId(),
				Message = requestType.GetMessage()
			};
			// The request's creation time comes from TimeServer, and its Type and Message come
			// from the request type's own id and message.
			return new LocalNote { GiftRequest = request, SenderName = currentRaveUser.DisplayName, SenderRaveId = currentRaveUser.RaveId };
		}
	}
}
