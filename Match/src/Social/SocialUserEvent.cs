/*
 * Stored user-event message with its UTC creation time, the time it was shown, and an optional
 * city filter.
 */
using System;
using Yuzu;

namespace Match.Social
{
	public class SocialUserEvent 
	{
		[YuzuMember]
		public string Message;

		[YuzuMember]
		public DateTime dateCreated;
		
		[YuzuMember]
		public DateTime? dateShown;

		[YuzuMember]
		public City? city;
	}
}
