/*
 * Caches each property of the current Rave user in a local field and refreshes it lazily, using
 * one bit per property in dirtyFlags. A getter reads through the RaveUser property only while its
 * bit is set, stores the result and clears the bit. Later reads then return the cached value until
 * PropagateDirtyFlags marks that bit dirty again. Setters compare against the getter, update the
 * cache and write the new value to the underlying user. RaveReadyListener calls Initialize when
 * the SDK is ready, which re-dirties every property except RaveId so the next reads fetch fresh
 * data.
 */
using System;
using Android.Runtime;
using CO.Ravesocial.Sdk.Core;
using Com.Dalrivel.Bfglib.Bfgreporting;
using Java.Lang;
using Java.Util;
using Org.Json;
using Lime;

namespace Match
{
	public class RaveUsersProxy : Java.Lang.Object, IRaveUser
	{
		/// <summary>
		/// There is one bit per cached value, and All (0xFFFF) covers exactly the 16 bits from
		/// RaveUser through Birthdate. Bits are combined with |, as in Initialize.
		/// </summary>
		[Flags]
		public enum RaveUserDirtyFlags
		{
			None = 0x0,
			RaveUser = 0x1,
			RaveId = 0x2,
			FacebookId = 0x4,
			IsGuest = 0x8,
			IsAuthenticated = 0x10,
			DisplayName = 0x20,
			PictureURL = 0x40,
			Email = 0x80,
			RealName = 0x100,
			Username = 0x200,
			ThirdPartyId = 0x400,
			TwitterId = 0x800,
			GooglePlusId = 0x1000,
			AccountState = 0x2000,
			Gender = 0x4000,
			Birthdate = 0x8000,
			All = 0xFFFF
		}
		
		/// <summary>
		/// A set bit means the matching field is stale, so the next call to its getter must re-read
		/// it.
		/// </summary>
		private RaveUserDirtyFlags dirtyFlags;
		private static RaveUsersProxy current;
		
		private IRaveUser raveUser;
		private string raveId;
		private string facebookId;
		private string displayName;
		private bool isGuest;
		private bool isCurrentAuthenticated;
		private string pictureURL;
		private string email;
		private string thirdPartyId;
		private string twitterId;
		private string realName;
		private string username;
		private string googlePlusId;
		private RaveUserRaveUserState accountState;
		private string gender;
		private Date birthdate;
		
		public static RaveUsersProxy Current
		{
			get { return current ?? (current = new RaveUsersProxy()); }
		}

		public RaveUsersProxy()
		{
			// Starts fully dirty so each property's first read fetches from the SDK instead of
			// returning a default field value.
			PropagateDirtyFlags(RaveUserDirtyFlags.All);
		}
		
		public bool IsRaveInitialized { get; private set; }

		/// <summary>
		/// This is the source for the other getters. RaveUsers.Current is re-read only when the
		/// RaveUser bit is set, so dirtying a single property does not replace the cached user
		/// object.
		/// </summary>
		private IRaveUser RaveUser
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.RaveUser))
				{
					raveUser = RaveUsers.Current;
					SetFlag(RaveUserDirtyFlags.RaveUser, false);
				}
				return raveUser;
			}
		}
		
		public string RaveId
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.RaveId))
				{
					// With no user, the field caches null and the bit is still cleared, so null is
					// returned until the RaveId bit is set again.
					raveId = RaveUser?.RaveId;
					SetFlag(RaveUserDirtyFlags.RaveId, false);
				}
				return raveId;
			}
		}

		public string FacebookId
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.FacebookId))
				{
					facebookId = RaveUser?.FacebookId;
					SetFlag(RaveUserDirtyFlags.FacebookId, false);
				}
				return facebookId;
			}
		}

		public string DisplayName
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.DisplayName))
				{
					displayName = RaveUser?.DisplayName;
					SetFlag(RaveUserDirtyFlags.DisplayName, false);
				}
				return displayName;
			}
			// Comparing with the getter may first refresh the cache, and writing an equal value is
			// skipped. The bit stays clear afterwards, so the getter returns the stored value.
			set
			{
				if (value != DisplayName)
				{
					displayName = value;
					RaveUser.DisplayName = displayName;
				}
			}
		}

		public bool IsGuest
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.IsGuest))
				{
					// With no user, this defaults to true, so the user is treated as a guest.
					isGuest = RaveUser?.IsGuest ?? true;
					SetFlag(RaveUserDirtyFlags.IsGuest, false);
				}
				return isGuest;
			}
		}

		public bool IsCurrentAuthenticated
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.IsAuthenticated))
				{
					// This is read from the shared SDK instance, not from the user object, so it
					// does not depend on RaveUser.
					isCurrentAuthenticated = LorvozaRave.SharedInstance().IsCurrentAuthenticated;
					SetFlag(RaveUserDirtyFlags.IsAuthenticated, false);
				}
				return isCurrentAuthenticated;
			}
		}
		
		public string PictureURL
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.PictureURL))
				{
					pictureURL = RaveUser?.PictureURL;
					SetFlag(RaveUserDirtyFlags.PictureURL, false);
				}
				return pictureURL;
			}
			set
			{
				if (value != PictureURL)
				{
					pictureURL = value;
					RaveUser.PictureURL = pictureURL;
				}
			}
		}

		public string Email
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.Email))
				{
					email = RaveUser?.Email;
					SetFlag(RaveUserDirtyFlags.Email, false);
				}
				return email;
			}
			set
			{
				if (value != Email)
				{
					email = value;
					RaveUser.Email = email;
				}
			}
		}

		public string ThirdPartyId
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.ThirdPartyId))
				{
					thirdPartyId = RaveUser?.ThirdPartyId;
					SetFlag(RaveUserDirtyFlags.ThirdPartyId, false);
				}
				return thirdPartyId;
			}
		}

		public string TwitterId
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.TwitterId))
				{
					twitterId = RaveUser?.TwitterId;
					SetFlag(RaveUserDirtyFlags.TwitterId, false);
				}
				return twitterId;
			}
		}

		public string RealName
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.RealName))
				{
					realName = RaveUser?.RealName;
					SetFlag(RaveUserDirtyFlags.RealName, false);
				}
				return realName;
			}
			set
			{
				if (value != RealName)
				{
					realName = value;
					RaveUser.RealName = value;
				}
			}
		}

		public string Username
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.Username))
				{
					username = RaveUser?.Username;
					SetFlag(RaveUserDirtyFlags.Username, false);
				}
				return username;
			}
			set
			{
				if (value != Username)
				{
					username = value;
					RaveUser.Username = username;
				}
			}
		}

		public string GooglePlusId
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.GooglePlusId))
				{
					googlePlusId = RaveUser?.GooglePlusId;
					SetFlag(RaveUserDirtyFlags.GooglePlusId, false);
				}
				return googlePlusId;
			}
		}

		public RaveUserRaveUserState AccountState
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.AccountState))
				{
					accountState = RaveUser?.AccountState;
					SetFlag(RaveUserDirtyFlags.AccountState, false);
				}
				return accountState;
			}
		}

		public string Gender
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.Gender))
				{
					gender = RaveUser?.Gender;
					SetFlag(RaveUserDirtyFlags.Gender, false);
				}
				return gender;
			}
			set
			{
				if (value != Gender)
				{
					gender = value;
					RaveUser.Gender = gender;
				}
			}
		}

		public Date Birthdate
		{
			get
			{
				if (HasFlag(RaveUserDirtyFlags.Birthdate))
				{
					birthdate = RaveUser?.Birthdate;
					SetFlag(RaveUserDirtyFlags.Birthdate, false);
				}
				return birthdate;
			}
			set
			{
				if (value != Birthdate)
				{
					birthdate = value;
					RaveUser.Birthdate = birthdate;
				}
			}
		}
		
		private void SetFlag(RaveUserDirtyFlags mask, bool value)
		{
			if (value)
				dirtyFlags |= mask;
			else
				dirtyFlags &= ~mask;
		}
		
		private bool HasFlag(RaveUserDirtyFlags mask)
		{
			// Returns true only if every bit in mask is set. For example, with dirtyFlags 0x82
			// (RaveId|Email), HasFlag(Email) gives 0x80 == 0x80, which is true.
			// HasFlag(Email|Gender) gives 0x80 != 0x4080, which is false.
			return (dirtyFlags & mask) == mask;
		}
		
		/// <summary>
		/// This only sets bits; clearing happens in the getters through SetFlag.
		/// </summary>
		public void PropagateDirtyFlags(RaveUserDirtyFlags mask)
		{
			dirtyFlags |= mask;
		}
		
		/// <summary>
		/// Runs once, because later calls do nothing while IsRaveInitialized stays true.
		/// </summary>
		public void Initialize(string raveId)
		{
			if (!IsRaveInitialized)
			{
				IsRaveInitialized = true;
				// The RaveId bit is left out of the mask below, so this value is returned only if
				// that bit was already clear. While the bit is still set from the constructor, the
				// next RaveId read replaces it with RaveUser?.RaveId.
				this.raveId = raveId;

				PropagateDirtyFlags
				(
					RaveUserDirtyFlags.RaveUser 	|
		            RaveUserDirtyFlags.FacebookId 	|
		            RaveUserDirtyFlags.IsGuest		|
					RaveUserDirtyFlags.IsAuthenticated |
		            RaveUserDirtyFlags.DisplayName	|
		            RaveUserDirtyFlags.PictureURL	|
		            RaveUserDirtyFlags.Email		|
		            RaveUserDirtyFlags.RealName		|
		            RaveUserDirtyFlags.Username		|
		            RaveUserDirtyFlags.ThirdPartyId	|
		            RaveUserDirtyFlags.TwitterId	|
		            RaveUserDirtyFlags.GooglePlusId	|
		            RaveUserDirtyFlags.AccountState	|
		            RaveUserDirtyFlags.Gender		|
		            RaveUserDirtyFlags.Birthdate
				);
			}
		}
	}
}
