// Stand-in for the RaveSocial SDK users: the user record the local sign-in holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Util;

namespace CO.Ravesocial.Sdk.Core
{
	public interface IRaveUser : Android.Runtime.IJavaObject
	{
		string RaveId { get; }
		string FacebookId { get; }
		string DisplayName { get; set; }
		bool IsGuest { get; }
		string PictureURL { get; set; }
		string Email { get; set; }
		string ThirdPartyId { get; }
		string TwitterId { get; }
		string RealName { get; set; }
		string Username { get; set; }
		string GooglePlusId { get; }
		RaveUserRaveUserState AccountState { get; }
		string Gender { get; set; }
		Date Birthdate { get; set; }
	}

	public sealed class RaveUserRaveUserState : Java.Lang.Object
	{
		public static readonly RaveUserRaveUserState Guest = new RaveUserRaveUserState("GUEST");
		public static readonly RaveUserRaveUserState Authenticated = new RaveUserRaveUserState("AUTHENTICATED");

		readonly string name;

		RaveUserRaveUserState(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Any name other than AUTHENTICATED gives Guest in this stub, unlike a Java enum's
		/// valueOf, which throws for a name it does not know.
		/// </summary>
		internal static RaveUserRaveUserState ValueOf(string name)
		{
			return name == Authenticated.name ? Authenticated : Guest;
		}
	}

	public interface IRaveAppDataKeysManagerRaveAppDataKeysStateObserver : Android.Runtime.IJavaObject
	{
		void AppDataKeyStateChanged(string selectedKey, IList<string> unresolvedKeys);
	}

	public static class RaveUsers
	{
		public static IRaveUser Current => RaveSocial.CurrentUser;
	}

	public class RaveUser : Java.Lang.Object, IRaveUser
	{
		const char Separator = '\t';

		readonly List<string> providers = new List<string>();

		public string RaveId { get; private set; }
		public string FacebookId { get; private set; }
		public string DisplayName { get; set; }
		public bool IsGuest => providers.Count == 0;
		public string PictureURL { get; set; }
		public string Email { get; set; }
		public string ThirdPartyId { get; private set; }
		public string TwitterId { get; private set; }
		public string RealName { get; set; }
		public string Username { get; set; }
		public string GooglePlusId { get; private set; }
		public RaveUserRaveUserState AccountState => IsGuest ? RaveUserRaveUserState.Guest : RaveUserRaveUserState.Authenticated;
		public string Gender { get; set; }
		public Date Birthdate { get; set; }

		public static RaveUser NewGuest()
		{
			return new RaveUser { RaveId = Guid.NewGuid().ToString("N").ToUpperInvariant() };
		}

		internal void Connect(string provider)
		{
			if (!string.IsNullOrEmpty(provider) && !providers.Contains(provider)) {
				providers.Add(provider);
			}
		}

		internal string Serialize()
		{
			var fields = new[] {
				RaveId, FacebookId, DisplayName, PictureURL, Email, ThirdPartyId, TwitterId, RealName,
				Username, GooglePlusId, Gender, Birthdate?.Time.ToString(), string.Join(",", providers)
			};
			return string.Join(Separator.ToString(), fields.Select(Escape));
		}

		internal static RaveUser Deserialize(string line)
		{
			var f = line.Split(Separator).Select(Unescape).ToArray();
			if (f.Length < 13 || string.IsNullOrEmpty(f[0])) {
				return null;
			}
			var user = new RaveUser {
				RaveId = f[0], FacebookId = f[1], DisplayName = f[2], PictureURL = f[3], Email = f[4],
				ThirdPartyId = f[5], TwitterId = f[6], RealName = f[7], Username = f[8], GooglePlusId = f[9],
				Gender = f[10], Birthdate = f[11] == null ? null : new Date(long.Parse(f[11]))
			};
			if (f[12] != null) {
				user.providers.AddRange(f[12].Split(',').Where(p => p.Length > 0));
			}
			return user;
		}

		static string Escape(string s)
		{
			return s == null ? "\\0" : s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			if (s == "\\0") {
				return null;
			}
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					i++;
					sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
				} else {
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
	}
}
