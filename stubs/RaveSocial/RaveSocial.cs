// Stand-in for the RaveSocial SDK entry point: a local sign-in that keeps its users in the app's storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using CO.Ravesocial.Sdk.Core;
using CO.Ravesocial.Sdk.Login;

namespace CO.Ravesocial.Sdk
{
	public class RaveException : Java.Lang.Exception
	{
		public RaveException(string message) : base(message)
		{
		}
	}

	public interface IRaveCompletionListener : Android.Runtime.IJavaObject
	{
		void OnComplete(RaveException exception);
	}

	public sealed class RaveCallbackResult : Java.Lang.Object
	{
		public static readonly RaveCallbackResult ResultSuccessful = new RaveCallbackResult("RESULT_SUCCESSFUL");
		public static readonly RaveCallbackResult ResultCanceled = new RaveCallbackResult("RESULT_CANCELED");
		public static readonly RaveCallbackResult ResultError = new RaveCallbackResult("RESULT_ERROR");

		readonly string name;

		RaveCallbackResult(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// The current user is a guest until a sign-in is asked for; then it is signed in with the
	/// asked provider. Users and friends are what this stand-in holds, saved in a file in the
	/// app's storage so that the same user comes back on the next start; a login status listener
	/// hears at once that the current user (a guest or signed in) is logged in, as at a start.
	/// The service's accounts, one a provider, are kept outside any app storage, as the service
	/// keeps them on its servers: in the file that the setting MATCH_SIGN_IN_ACCOUNTS names
	/// (default: RaveSocial/accounts.txt in the user's local application data). The first sign-in
	/// with a provider makes the current user its account; a later one, from any app storage,
	/// becomes that account's user.
	/// </summary>
	public static class RaveSocial
	{
		const string FileName = "ravesocial_users.txt";
		const string AccountsSetting = "MATCH_SIGN_IN_ACCOUNTS";

		static readonly object sync = new object();
		static readonly List<IRaveLoginStatusListener> loginStatusListeners = new List<IRaveLoginStatusListener>();
		static RaveUser current;

		public static bool IsInitialized { get; private set; }
		public static Context CurrentContext { get; private set; }
		public static IList<IRaveUser> Friends { get; } = new List<IRaveUser>();

		public static void Initialize(Context context)
		{
			lock (sync) {
				if (context != null) {
					CurrentContext = context;
				}
				EnsureUser();
				IsInitialized = true;
			}
		}

		static RaveUser EnsureUser()
		{
			lock (sync) {
				if (current == null) {
					current = Load() ?? RaveUser.NewGuest();
					Save();
				}
				return current;
			}
		}

		public static void OnStart(Context context)
		{
			Initialize(context);
		}

		public static void OnStop(Context context)
		{
			OnStop();
		}

		public static void OnStop()
		{
			lock (sync) {
				Save();
			}
		}

		public static IRaveUser CurrentUser => EnsureUser();

		public static bool IsLoggedIn => CurrentUser != null;

		public static bool IsLoggedInAsGuest => CurrentUser?.IsGuest ?? false;

		public static void AddLoginStatusListener(IRaveLoginStatusListener listener)
		{
			lock (sync) {
				if (listener == null || loginStatusListeners.Contains(listener)) {
					return;
				}
				loginStatusListeners.Add(listener);
			}
			listener.OnLoginStatusChanged(RaveLoginStatusListenerRaveLoginStatus.LoggedIn, null);
		}

		public static void LoginWith(string provider, IRaveCompletionListener listener)
		{
			lock (sync) {
				var path = Environment.GetEnvironmentVariable(AccountsSetting) ??
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RaveSocial", "accounts.txt");
				var accounts = (File.Exists(path) ? File.ReadAllLines(path) : new string[0])
					.Select(l => l.Split(new[] { '\t' }, 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
				var account = accounts.TryGetValue(provider, out var line) ? RaveUser.Deserialize(line) : null;
				if (account != null) {
					current = account;
				} else {
					EnsureUser().Connect(provider);
					accounts[provider] = current.Serialize();
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
					File.WriteAllLines(path, accounts.Select(a => a.Key + "\t" + a.Value));
				}
				Save();
			}
			listener?.OnComplete(null);
			NotifyLoginStatus(RaveLoginStatusListenerRaveLoginStatus.LoggedIn);
		}

		public static void ConnectTo(string provider, IRaveCompletionListener listener)
		{
			lock (sync) {
				EnsureUser().Connect(provider);
				Save();
			}
			listener?.OnComplete(null);
		}

		public static void LogOut()
		{
			lock (sync) {
				current = RaveUser.NewGuest();
				Friends.Clear();
				Save();
			}
			NotifyLoginStatus(RaveLoginStatusListenerRaveLoginStatus.LoggedOut);
		}

		static void NotifyLoginStatus(RaveLoginStatusListenerRaveLoginStatus status)
		{
			IRaveLoginStatusListener[] listeners;
			lock (sync) {
				listeners = loginStatusListeners.ToArray();
			}
			foreach (var listener in listeners) {
				listener.OnLoginStatusChanged(status, null);
			}
		}

		internal static string StoragePath
		{
			get {
				var context = CurrentContext ?? Android.App.Application.Context;
				var dir = context?.FilesDir?.AbsolutePath;
				return dir == null ? null : Path.Combine(dir, FileName);
			}
		}

		internal static void Save()
		{
			var path = StoragePath;
			if (path == null || current == null) {
				return;
			}
			var lines = new List<string> { current.Serialize() };
			lines.AddRange(Friends.OfType<RaveUser>().Select(f => f.Serialize()));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
		}

		static RaveUser Load()
		{
			var path = StoragePath;
			if (path == null || !File.Exists(path)) {
				return null;
			}
			var users = File.ReadAllLines(path).Where(l => l.Length > 0).Select(RaveUser.Deserialize).Where(u => u != null).ToList();
			if (users.Count == 0) {
				return null;
			}
			Friends.Clear();
			foreach (var friend in users.Skip(1)) {
				Friends.Add(friend);
			}
			return users[0];
		}
	}
}
