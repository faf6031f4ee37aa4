// Stand-in for the Android Support library (v4): FragmentActivity, NotificationCompat, NotificationManagerCompat.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Java.Interop;

namespace Android.Support.V4.App
{
	[Register ("android/support/v4/app/FragmentActivity", DoNotGenerateAcw = true)]
	public class FragmentActivity : Activity
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("android/support/v4/app/FragmentActivity", typeof (FragmentActivity));

		public FragmentActivity ()
		{
		}

		protected FragmentActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public override JniPeerMembers JniPeerMembers => _members;

		protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected override Type ThresholdType => _members.ManagedPeerType;
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification ();

			public Builder (Context context, string channelId)
			{
				n.ChannelId = channelId;
			}

			public Builder SetSmallIcon (int icon) { n.Icon = icon; return this; }
			public Builder SetContentTitle (string title) { n.ContentTitle = title; return this; }
			public Builder SetWhen (long when) { n.When = when; return this; }
			public Builder SetAutoCancel (bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetLargeIcon (Android.Graphics.Bitmap icon) { n.LargeIcon = icon; return this; }
			public Builder SetContentIntent (PendingIntent intent) { n.ContentIntent = intent; return this; }

			public Notification Build () => new Notification {
				ChannelId = n.ChannelId, Icon = n.Icon, ContentTitle = n.ContentTitle,
				When = n.When, AutoCancel = n.AutoCancel, LargeIcon = n.LargeIcon, ContentIntent = n.ContentIntent,
			};
		}
	}

	public sealed class NotificationManagerCompat : Java.Lang.Object
	{
		static readonly NotificationManagerCompat instance = new NotificationManagerCompat ();

		NotificationManagerCompat ()
		{
		}

		/// <summary>
		/// context is ignored and one shared instance comes back; the support library builds a new
		/// manager on each call.
		/// </summary>
		public static NotificationManagerCompat From (Context context) => instance;

		public void Notify (int id, Notification notification) => AndroidHost.Notify (id, notification);

		public void Cancel (int id) => AndroidHost.CancelNotification (id);

		public void CancelAll () => AndroidHost.CancelNotification (null);
	}
}

namespace Android.Support.V4.Content.Res
{
	public static class ResourcesCompat
	{
	}
}
