/*
 * Download prompt for a language bundle. For CN, TW, KR or JP it switches to another layout that
 * shows the bundle size and a code-specific animation. On close, the language is applied only if
 * the bundle attaches.
 */
using Lime;
using System.Linq;

namespace Match
{
	public class DownloadingLanguagePack: NeedDownload
	{
		private string languageCode;
		private static string[] asianLangs = {"CN", "TW", "KR", "JP"};

		public DownloadingLanguagePack(System.Action onOk, DLCBundle bundle, string languageCode): base(bundle, "", onOk, true)
		{
			this.languageCode = languageCode.ToUpper();
			if (asianLangs.Contains(this.languageCode))
				SetupForAsianLang();
		}

		public override void Close()
		{
			base.Close();
			if ( bundle.Attach() ) {
				The.Application.SetLanguage(languageCode);
			}
		}

		private void SetupForAsianLang()
		{
			var winNode = Root["Content"];
			winNode.RunAnimation("AsianLang");
			winNode["amount"].As<IText>().Text = bundle.Size.ToString();
			winNode["LocDownload"].RunAnimation(languageCode);
		}
	}
}
