/*
 * Android broadcast receiver that turns an intent carrying message, title and identifier extras
 * into a posted notification on the "general" channel. Both bitmaps are decoded from resources
 * once and cached in static fields, and are decoded again only when missing or recycled. Tapping
 * the notification opens MainActivity with a "message" extra. A custom RemoteViews layout, filled
 * with the same two strings and the cached background, replaces the content view after the builder
 * has built the notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;

using Java.Lang;

using NotificationBuilder = Android.Support.V4.App.NotificationCompat.Builder;
using Resource = Match.Resource;

namespace SpaceRanger.Android
{
	[BroadcastReceiver]
	public class NotificationScheduler : BroadcastReceiver
	{
		private const string GeneralChannel = "general";
		private const int NotificationIcon = 2130837689;
		private const int NotificationIconOld = 2130837684;
		private const int PushNotificationBackground = 2130837710;

		private static Bitmap icon;
		private static Bitmap background;

		public override void OnReceive (Context context, Intent intent)
		{
			string message = intent.GetStringExtra ("message");
			string title = intent.GetStringExtra ("title");
			// Missing identifier defaults to 0, and notifying again with the same id replaces the
			// earlier notification.
			int identifier = intent.GetIntExtra ("identifier", 0);

			// Without both strings no notification is posted.
			if (message == null || title == null)
				return;

			NotificationBuilder builder = new NotificationBuilder (context, GeneralChannel);
			builder.SetSmallIcon (NotificationIcon).SetContentTitle (message).SetWhen (JavaSystem.CurrentTimeMillis ())
				.SetAutoCancel (true);
			if (icon == null || icon.IsRecycled)
				icon = BitmapFactory.DecodeResource (context.Resources, NotificationIconOld);
			builder.SetLargeIcon (icon);
			Intent mainIntent = new Intent (context, typeof(Match.MainActivity));
			mainIntent.PutExtra ("message", "local note");
			// Request code 0 with CancelCurrent cancels any earlier pending intent for the same
			// target before creating this one.
			PendingIntent resultIntent = PendingIntent.GetActivity (context, 0, mainIntent, PendingIntentFlags.CancelCurrent);
			builder.SetContentIntent (resultIntent);
			RemoteViews collapsedView = new RemoteViews (context.PackageName, Resource.Layout.PushNotification);
			collapsedView.SetTextViewText (Resource.Id.title, message);
			collapsedView.SetTextViewText (Resource.Id.body, title);
			if (background == null || background.IsRecycled)
				background = BitmapFactory.DecodeResource (context.Resources, PushNotificationBackground);
			collapsedView.SetImageViewBitmap (Resource.Id.background, background);
			Notification notification = builder.Build ();
			// Assigned after Build so the custom layout overrides the collapsed view the builder
			// produced.
			notification.ContentView = collapsedView;
			NotificationManagerCompat.From (context).Notify (identifier, notification);
		}

		private static bool IsLollipopOrGreater ()
		{
			return Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop;
		}

		/// <summary>
		/// Picks NotificationIcon on Lollipop (API 21) and later, and NotificationIconOld on
		/// earlier releases.
		/// </summary>
		private static int GetNotificationIcon ()
		{
			return IsLollipopOrGreater () ? NotificationIcon : NotificationIconOld;
		}
	}
}
