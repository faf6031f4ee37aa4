/*
 * Shows an avatar image after running the "Def" animation. The image is either a given texture,
 * the connected user's avatar, or the default avatar.
 */
using Lime;
using Match.Social;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class AvatarElement : SceneElement
	{
		private Widget AvatarImage => Root["FBAvatarImage"];

		public ITexture Texture {
			get => AvatarImage.Texture;
			set => AvatarImage.Texture = value;
		}

		public AvatarElement(Widget root) : base(root, "Def") {
		}

		public void SetCurrentUserAvatar() {
			AvatarImage.Texture = The.SocialManager.IsConnected
				? The.SocialDatabase.Me.AvatarTexture
				: SocialUser.DefaultAvatarTexture;
		}
	}
}
