using System;
using System.IO;
using Android.App;
using Com.Dalrivel.Bfglib;
using Com.Dalrivel.Bfglib.LorvozaGdpr;
using Xunit;

namespace Match.Tests
{
	public class VendorBindingTests
	{
		class PolicyListener : Java.Lang.Object, ILorvozaPolicyListener
		{
			public int Completed;
			public void OnPoliciesCompleted() => Completed++;
			public void WillShowPolicies() { }
		}

		[Fact]
		public void ManagerCallsThroughTheBindingReachTheVendorLibrary()
		{
			Environment.SetEnvironmentVariable("MATCH_APP_STORAGE", Path.Combine(Path.GetTempPath(), "match-tests-" + Guid.NewGuid()));
			AndroidHost.Start(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "002_Match"));
			var listener = new PolicyListener();
			LorvozaManager.AddPolicyListener(listener);
			Assert.False(LorvozaManager.IsInitialized);

			LorvozaManager.InitializeWithActivity(new Activity(), null);

			Assert.True(LorvozaManager.IsInitialized);
			Assert.Equal(1, listener.Completed);
			Assert.False(LorvozaManager.DidAcceptPolicyControl("gdpr"));
		}
	}
}
