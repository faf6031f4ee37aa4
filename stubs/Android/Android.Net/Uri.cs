// Stand-in for Mono.Android's Android.Net.Uri.
using System;
using System.Linq;
using Android.Runtime;

namespace Android.Net
{
	[Register ("android/net/Uri", DoNotGenerateAcw = true)]
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri (string text)
		{
			this.text = text;
		}

		public static Uri Parse (string uriString) => uriString == null ? throw new Java.Lang.NullPointerException ("uriString") : new Uri (uriString);

		int SchemeEnd => text.IndexOf (':') is int i && i > 0 && text.Substring (0, i).All (c => char.IsLetterOrDigit (c) || c == '+' || c == '-' || c == '.') ? i : -1;

		public string Scheme => SchemeEnd < 0 ? null : text.Substring (0, SchemeEnd);

		System.Uri Parsed => System.Uri.TryCreate (text, UriKind.Absolute, out var u) ? u : null;

		/// <summary>
		/// Host and Path come from System.Uri, so text it cannot read as absolute gives null for
		/// both, where Android still splits a relative path out.
		/// </summary>
		public string Host => Parsed?.Host is string h && h.Length > 0 ? h : null;

		public string Path => Parsed is System.Uri u ? System.Uri.UnescapeDataString (u.AbsolutePath) : null;

		public override string ToString () => text;

		public override bool Equals (object obj) => obj is Uri u && u.text == text;

		public override int GetHashCode () => text.GetHashCode ();
	}
}

namespace Android.Net
{
	/// <summary>The device is online when one of the machine's network interfaces (other than loopback) is up.</summary>
	[Register ("android/net/ConnectivityManager", DoNotGenerateAcw = true)]
	public sealed class ConnectivityManager : Java.Lang.Object
	{
		internal static readonly ConnectivityManager Instance = new ConnectivityManager ();

		ConnectivityManager ()
		{
		}

		public NetworkInfo ActiveNetworkInfo {
			get {
				var up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces ()
					.Any (n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
				return up ? new NetworkInfo (true) : null;
			}
		}
	}

	[Register ("android/net/NetworkInfo", DoNotGenerateAcw = true)]
	public sealed class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo (bool connected)
		{
			IsConnected = connected;
		}

		public bool IsConnected { get; }
	}
}
