// Stand-in for Mono.Android's Java.Net, Java.Security and Java.Math: the types the code names.
namespace Java.Net
{
	[Android.Runtime.Register ("java/net/URL", DoNotGenerateAcw = true)]
	public sealed class URL : Java.Lang.Object
	{
		readonly string spec;

		public URL (string spec)
		{
			// The spec is stored unchecked, whereas Java's URL throws MalformedURLException on a
			// malformed spec.
			this.spec = spec;
		}

		public override string ToString () => spec;
	}
}

namespace Java.Security
{
	[Android.Runtime.Register ("java/security/MessageDigest", DoNotGenerateAcw = true)]
	public abstract class MessageDigest : Java.Lang.Object
	{
	}
}

namespace Java.Math
{
	[Android.Runtime.Register ("java/math/BigDecimal", DoNotGenerateAcw = true)]
	public class BigDecimal : Java.Lang.Number
	{
		public BigDecimal (string val) : base ((object) decimal.Parse (val, System.Globalization.CultureInfo.InvariantCulture))
		{
		}
	}
}
