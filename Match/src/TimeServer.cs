using System;
using System.Globalization;
using System.Threading;
using Lime;

namespace Match
{
	/// <summary>
	/// The game's clock. GetTime(true) is the device clock; GetTime(false) is the trusted time:
	/// the progress server's time (time.php) carried forward by the device uptime, which the
	/// player cannot move by changing the clock. Until the server has answered, the last
	/// registered uptime record stands in for it, if the device has not restarted since;
	/// otherwise the device clock is used. Both include the time shift set by cheats.
	/// </summary>
	public static class TimeServer
	{
		public struct UptimeRecord
		{
			public TimeSpan Uptime;
			public DateTime Time;

			public UptimeRecord(TimeSpan uptime, DateTime time)
			{
				Uptime = uptime;
				Time = time;
			}
		}

		/// <summary>
		/// Raised on the main thread each time a trusted time is registered, so it can be kept
		/// with the application data.
		/// </summary>
		public static event Action<UptimeRecord> TimeUpdated;

		private static readonly object sync = new object();
		private static UptimeRecord? anchor;
		private static bool anchorFromServer;
		private static bool useLocalTime;
		private static TimeSpan cheatShift;
		private static int requestInProgress;
		private static string lastError;

		public static DateTime GetTime(bool useUserTime = true)
		{
			DateTime time;
			lock (sync) {
				if (useUserTime || useLocalTime || anchor == null) {
					time = GetDeviceTime();
				} else {
					time = anchor.Value.Time + (GetDeviceUptime() - anchor.Value.Uptime);
				}
				return time + cheatShift;
			}
		}

		public static TimeSpan GetDeviceUptime()
		{
			return TimeSpan.FromMilliseconds(Android.OS.SystemClock.ElapsedRealtime());
		}

		/// <summary>
		/// Takes a record saved by an earlier run. It is used only if the device has not
		/// restarted since (the uptime has not gone back) and no fresher time is known.
		/// </summary>
		public static void SetLastRegisteredUptime(TimeSpan uptime, DateTime time)
		{
			if (time == default(DateTime)) {
				return;
			}
			lock (sync) {
				if (anchor != null || GetDeviceUptime() < uptime) {
					return;
				}
				anchor = new UptimeRecord(uptime, DateTime.SpecifyKind(time, DateTimeKind.Utc));
				anchorFromServer = false;
			}
		}

		public static void OnAppStartedOrActivated()
		{
			if (Interlocked.CompareExchange(ref requestInProgress, 1, 0) != 0) {
				return;
			}
			RequestServerTimeAsync();
		}

		private static async void RequestServerTimeAsync()
		{
			try {
				var uptimeBefore = GetDeviceUptime();
				var result = await GameHttpClient.Instance.GetServerTimeAsync(CancellationToken.None);
				var uptimeAfter = GetDeviceUptime();
				if (result.Status != GameHttpClient.StatusCode.Ok) {
					lastError = result.Exception?.Message ?? result.Status.ToString();
					return;
				}
				if (!TryParseServerTime(result.Value, out var serverTime)) {
					lastError = "Unreadable server time: " + result.Value;
					return;
				}
				// The answer is taken as the time halfway through the request.
				var record = new UptimeRecord(uptimeBefore + TimeSpan.FromTicks((uptimeAfter - uptimeBefore).Ticks / 2), serverTime);
				Lime.Application.InvokeOnMainThread(() => Register(record));
			} catch (System.Exception e) {
				lastError = e.Message;
			} finally {
				Interlocked.Exchange(ref requestInProgress, 0);
			}
		}

		private static void Register(UptimeRecord record)
		{
			lock (sync) {
				anchor = record;
				anchorFromServer = true;
				lastError = null;
			}
			Logger.Write("TimeServer: server time {0:u}", record.Time);
			TimeUpdated?.Invoke(record);
		}

		/// <summary>
		/// The server answers with the Unix time in seconds (a fraction is allowed) or with a
		/// date and time string, taken as UTC unless it names its offset.
		/// </summary>
		private static bool TryParseServerTime(string text, out DateTime time)
		{
			time = default(DateTime);
			if (string.IsNullOrWhiteSpace(text)) {
				return false;
			}
			text = text.Trim();
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) {
				if (seconds <= 0 || seconds > 253402300799d) {
					return false;
				}
				time = DateTime.UnixEpoch.AddSeconds(seconds);
				return true;
			}
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time)) {
				return true;
			}
			return false;
		}

		public static void AdvanceTimeCheat(TimeSpan time)
		{
			lock (sync) {
				cheatShift += time;
			}
			Logger.Write("TimeServer: time shifted by {0}, total shift {1}", time, cheatShift);
		}

		/// <summary>
		/// From now on both times are the device clock (the shift set by cheats stays).
		/// </summary>
		public static void UseLocalTime()
		{
			lock (sync) {
				useLocalTime = true;
			}
		}

		public static string GetStatus()
		{
			lock (sync) {
				string source;
				if (useLocalTime) {
					source = "Device time (forced)";
				} else if (anchor == null) {
					source = "Device time (no server time yet)";
				} else {
					source = (anchorFromServer ? "Server time" : "Saved uptime record") +
						$" {anchor.Value.Time:u} at uptime {anchor.Value.Uptime}";
				}
				if (cheatShift != TimeSpan.Zero) {
					source += $"\nShifted by {cheatShift}";
				}
				if (lastError != null) {
					source += $"\nLast server error: {lastError}";
				}
				return source;
			}
		}

		private static DateTime GetDeviceTime()
		{
			return DateTime.UnixEpoch.AddMilliseconds(Java.Lang.JavaSystem.CurrentTimeMillis());
		}
	}
}
