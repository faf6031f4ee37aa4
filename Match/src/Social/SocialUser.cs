/*
 * Describes one social user: identity, contact fields, cached game progress and the avatar, each
 * with its own timestamp, all serialized with Yuzu. The avatar is kept as raw image bytes in
 * AvatarBitmap and decoded into a Texture2D on demand. The decoded texture is not serialized. When
 * no avatar can be decoded, the user gets a shared fallback texture, which depends on IsAssistant.
 * CreateHelper builds the built-in helper user, whose Id is HelperId.
 */
namespace Match.Social
{
    using System;
    using System.Linq;
    using Lime;
    using Match;
    using Yuzu;
    using Exception = System.Exception;

    public class SocialUser
    {
        [YuzuMember]
        public string Id;

        [YuzuMember]
        public string Name;

        [YuzuMember]
        public byte[] AvatarBitmap;

        [YuzuMember]
        public DateTime AvatarTimestamp;

        [YuzuMember]
        public GameProgress GameProgress;

        [YuzuMember]
        public DateTime GameProgressTimestamp;

        [YuzuMember]
        public string Email;

        [YuzuMember]
        public string PictureURL;

        [YuzuMember]
        public string RaveId;

        [YuzuMember]
        public bool IsRegisteredForMessaging;

        [YuzuMember]
        public bool IsAssistant;

        /// <summary>
        /// This Id marks the built-in helper. Requests from a sender with this FriendId never
        /// expire in SocialDatabase.ClearExpiredMessages.
        /// </summary>
        public const string HelperId = "@Helper"; 

        /// <summary>
        /// Both fallback textures are created lazily once and shared by every user.
        /// </summary>
        private static ITexture defaultAvatarTexture;
        private static ITexture inboxAvatarTexture;

        /// <summary>
        /// Has no YuzuMember attribute, so it is not saved. After loading it is rebuilt from
        /// AvatarBitmap on first access.
        /// </summary>
        private ITexture avatarTexture;
        public ITexture AvatarTexture {
            get { return GetAvatarTexture(); }
        }

        public bool AvatarTextureLoaded {
            get { return avatarTexture != null || AvatarBitmap != null; }
        }

        public string ShortName
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Name))
                {
                    // Returns the text before the first space, for example "Ann" for "Ann Lee". It
                    // is null for an empty or whitespace-only name.
                    return this.Name.Split(' ').FirstOrDefault();
                }
                return null;
            }
        }

        public static ITexture DefaultAvatarTexture {
            get { 
                return defaultAvatarTexture ??
                    (defaultAvatarTexture = new SerializableTexture("Shell/UI/Data/Social/SocialTMPAvatarMap"));
            }
        }

        public static ITexture InboxAvatarTexture {
            get {
                return inboxAvatarTexture ??
                    (inboxAvatarTexture = new SerializableTexture("Shell/UI/Data/Social/SocialTMPAvatarInbox"));
            }
        }

        public static SocialUser CreateHelper()
        {
            // The helper's texture is set directly with no AvatarBitmap behind it, so it is never
            // decoded from bytes.
            return new SocialUser() {
                Id = HelperId,
                avatarTexture = new SerializableTexture("Shell/Chars/Host/AvatarSmall"),
                Name = "Helper".Localize(),
            };
        }

        private ITexture GetAvatarTexture()
        {
            // Decodes lazily, only once. If decoding throws, both the texture and the bytes are
            // cleared, so later calls fall back at once instead of failing again.
            if (avatarTexture == null && AvatarBitmap != null) {
                avatarTexture = new Texture2D();
                try {
                    (avatarTexture as Texture2D).LoadImage(AvatarBitmap);
                } catch (Exception e) {
                    Logger.Write("Error while loading avatar texture: {0}", e.Message);
                    avatarTexture = null;
                    AvatarBitmap = null;
                }
            }

            // With no decoded avatar, assistants get the inbox picture and all other users get the
            // default one.
            return avatarTexture ?? (IsAssistant ? InboxAvatarTexture : DefaultAvatarTexture);
        }

        /// <summary>
        /// Called after new bytes arrive. It reuses the existing texture object when there is one,
        /// so holders of AvatarTexture see the new image. A decode failure clears the bytes just as
        /// GetAvatarTexture does.
        /// </summary>
        public void InvalidateAvatarTexture()
        {
            if (AvatarBitmap != null) {
                if (avatarTexture == null)
                    avatarTexture = new Texture2D();
                try {
                    (avatarTexture as Texture2D).LoadImage(AvatarBitmap);
                } catch (Exception e) {
                    Logger.Write("Error while loading avatar texture: {0}", e.Message);
                    avatarTexture = null;
                    AvatarBitmap = null;
                }
            }
        }
    }
}
