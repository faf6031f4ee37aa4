// Stand-in for the Facebook share and game request dialogs: content is built as asked, and no dialog can be shown, so a request is cancelled.
using System.Collections.Generic;
using Android.App;

namespace Xamarin.Facebook.Share.Model
{
	public abstract class ShareContent : Java.Lang.Object
	{
	}

	public class GameRequestContent : ShareContent
	{
		public string Message { get; private set; }
		public string Data { get; private set; }
		public IList<string> Recipients { get; private set; } = new List<string>();

		public class Builder : Java.Lang.Object
		{
			/// <summary>
			/// Build returns this same object every time. A setter called after Build therefore
			/// changes content that was already built, and two Builds give the same instance. The
			/// Facebook SDK builders make a new content object on each build().
			/// </summary>
			readonly GameRequestContent content = new GameRequestContent();

			public Builder SetMessage(string message)
			{
				content.Message = message;
				return this;
			}

			public Builder SetData(string data)
			{
				content.Data = data;
				return this;
			}

			public Builder SetRecipients(IList<string> recipients)
			{
				content.Recipients = new List<string>(recipients);
				return this;
			}

			public Builder SetTo(string to)
			{
				content.Recipients = to == null ? new List<string>() : new List<string> { to };
				return this;
			}

			public Java.Lang.Object Build()
			{
				return content;
			}
		}
	}

	public class AppInviteContent : ShareContent
	{
		public string ApplinkUrl { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly AppInviteContent content = new AppInviteContent();

			public Builder SetApplinkUrl(string url)
			{
				content.ApplinkUrl = url;
				return this;
			}

			public AppInviteContent Build()
			{
				return content;
			}
		}
	}

	public class ShareOpenGraphObject : Java.Lang.Object
	{
		public IDictionary<string, string> Strings { get; } = new Dictionary<string, string>();

		public class Builder : Java.Lang.Object
		{
			readonly ShareOpenGraphObject value = new ShareOpenGraphObject();

			public Builder PutString(string key, string text)
			{
				value.Strings[key] = text;
				return this;
			}

			public ShareOpenGraphObject Build()
			{
				return value;
			}
		}
	}

	public class ShareOpenGraphAction : Java.Lang.Object
	{
		public string ActionType { get; private set; }
		public IDictionary<string, ShareOpenGraphObject> Objects { get; } = new Dictionary<string, ShareOpenGraphObject>();

		public class Builder : Java.Lang.Object
		{
			readonly ShareOpenGraphAction value = new ShareOpenGraphAction();

			public Builder SetActionType(string actionType)
			{
				value.ActionType = actionType;
				return this;
			}

			public Builder PutObject(string key, ShareOpenGraphObject obj)
			{
				value.Objects[key] = obj;
				return this;
			}

			public ShareOpenGraphAction Build()
			{
				return value;
			}
		}
	}

	public class ShareOpenGraphContent : ShareContent
	{
		public string PreviewPropertyName { get; private set; }
		public ShareOpenGraphAction Action { get; private set; }
		public IList<string> PeopleIds { get; private set; } = new List<string>();

		public class Builder : Java.Lang.Object
		{
			readonly ShareOpenGraphContent value = new ShareOpenGraphContent();

			public Builder SetPreviewPropertyName(string name)
			{
				value.PreviewPropertyName = name;
				return this;
			}

			public Builder SetAction(ShareOpenGraphAction action)
			{
				value.Action = action;
				return this;
			}

			public Builder SetPeopleIds(IList<string> peopleIds)
			{
				value.PeopleIds = new List<string>(peopleIds);
				return this;
			}

			public ShareOpenGraphContent Build()
			{
				return value;
			}
		}
	}
}

namespace Xamarin.Facebook.Share.Widget
{
	using Xamarin.Facebook.Share.Model;

	public abstract class FacebookDialogBase : Java.Lang.Object
	{
		protected FacebookDialogBase(Activity activity)
		{
		}

		protected IFacebookCallback Callback { get; private set; }

		/// <summary>
		/// The callback manager is ignored. In the Facebook SDK it carries the dialog's result back
		/// through the activity result. Here the callback is only kept so that Show can cancel at
		/// once.
		/// </summary>
		public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
		{
			Callback = callback;
		}

		/// <summary>
		/// No Facebook app or web dialog can open here, so the dialog is closed at once as if the
		/// user cancelled it.
		/// </summary>
		public void Show(Java.Lang.Object content)
		{
			Callback?.OnCancel();
		}
	}

	public class GameRequestDialog : FacebookDialogBase
	{
		public GameRequestDialog(Activity activity) : base(activity)
		{
		}

		public class Result : Java.Lang.Object
		{
			public string RequestId { get; set; }
			public IList<string> RequestRecipients { get; set; } = new List<string>();
		}
	}

	public class AppInviteDialog : FacebookDialogBase
	{
		public AppInviteDialog(Activity activity) : base(activity)
		{
		}

		public class Result : Java.Lang.Object
		{
		}
	}

	public class ShareDialog : FacebookDialogBase
	{
		public ShareDialog(Activity activity) : base(activity)
		{
		}
	}
}
