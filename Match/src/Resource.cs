namespace Match
{
	public partial class Resource
	{
		public partial class Style
		{
			static Style() {
				// Runs once, before first use of Style, so its IDs match the values assigned at
				// runtime rather than the compile-time ones.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {}

		}

		/// <summary>
		/// Constants are inlined into callers at compile time, so runtime ID updates never reach
		/// them.
		/// </summary>
		public class Xml
		{
			// aapt resource value: 0x7f070000
			public const int belvedere_attachment_storage = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int network_security_config = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int zendesk_attachment_storage = 2131165186;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml() {}

		}
	}
}
