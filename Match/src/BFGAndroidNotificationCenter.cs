/*
 * Relays notifications posted to a native notification center as C# events. Initialize registers
 * the object as observer for each notification name, pairing the name with a handler method name.
 * Because the handlers carry [Export], the native side can call them by that name, and each
 * handler forwards its notification to the matching event. Subscribers attach to the events, and
 * Terminate drops every registration of the object at once.
 */
using System;
using Com.Dalrivel.Bfglib;
using Java.Interop;

namespace Match
{
    /// <summary>
    /// Deriving from Java.Lang.Object gives the instance a Java peer, so it can be handed to the
    /// native center as an observer and have its methods called back.
    /// </summary>
    public class BFGAndroidNotificationCenter : Java.Lang.Object
    {
        /// <summary>
        /// Shared instance; subscribers must attach to the same instance that Initialize was called
        /// on to receive anything.
        /// </summary>
        public static readonly BFGAndroidNotificationCenter Instance = new BFGAndroidNotificationCenter();

        public void Initialize()
        {
            var nc = NSNotificationCenter.DefaultCenter();

            // The second argument is the handler's exported name as a plain string, so renaming a
            // handler without updating it here silently stops delivery for that notification.
            nc.AddObserver(this, "HandleColdStart", "BFGPROMODASHBOARD_NOTIFICATION_CONTINUE", null);
            nc.AddObserver(this, "HandleWarmStart", "BFGPROMODASHBOARD_NOTIFICATION_APPLICATION_RESUMED", null);
            nc.AddObserver(this, "HandleBrandingComplete", "BFGBRANDING_NOTIFICATION_COMPLETED", null);
            nc.AddObserver(this, "HandlePurchaseProductInformationSucceed", "NOTIFICATION_PURCHASE_PRODUCTINFORMATION", null);
            nc.AddObserver(this, "HandlePurchaseProductInformationFailed", "NOTIFICATION_PURCHASE_PRODUCTINFORMATION_FAILED", null);
            nc.AddObserver(this, "HandleBillingInitializeFailed", "NOTIFICATION_BILLING_INITIALIZE_FAILED", null);
            nc.AddObserver(this, "HandleBillingInitializeSucceeded", "NOTIFICATION_BILLING_INITIALIZE_SUCCEEDED", null);
            nc.AddObserver(this, "HandlePurchaseSucceeded", "NOTIFICATION_PURCHASE_SUCCEEDED", null);
            nc.AddObserver(this, "HandlePurchaseFailed", "NOTIFICATION_PURCHASE_FAILED", null);
            nc.AddObserver(this, "HandlePurchaseCancelled", "NOTIFICATION_PURCHASE_CANCELLED", null);
            nc.AddObserver(this, "HandlePurchaseAskUser", "NOTIFICATION_PURCHASE_ASKUSER", null);
            nc.AddObserver(this, "HandleRestoreFailed", "NOTIFICATION_RESTORE_FAILED", null);
            nc.AddObserver(this, "HandleRestoreSucceeded", "NOTIFICATION_RESTORE_SUCCEEDED", null);
            nc.AddObserver(this, "HandleUDIDUpdated", "BFG_NOTIFICATION_ADVERTISING_ID_AVAILABLE", null);
        }

        /// <summary>
        /// Removes this object from every notification it observes in one call, so no handler below
        /// runs afterwards until Initialize registers again.
        /// </summary>
        public void Terminate()
        {
            NSNotificationCenter.DefaultCenter().RemoveObserver(this);
        }

        /// <summary>
        /// Each event receives the raw native notification unchanged; any payload must be read from
        /// it by the subscriber.
        /// </summary>
        public event Action<NSNotification> ColdStart;
        public event Action<NSNotification> WarmStart;
        public event Action<NSNotification> BrandingComplete;
        public event Action<NSNotification> BillingInitializeFailed;
        public event Action<NSNotification> BillingInitializeSucceeded;
        public event Action<NSNotification> PurchaseProductInformationSucceed;
        public event Action<NSNotification> PurchaseProductInformationFailed;
        public event Action<NSNotification> PurchaseSucceeded;
        public event Action<NSNotification> PurchaseFailed;
        public event Action<NSNotification> PurchaseCancelled;
        public event Action<NSNotification> PurchaseAskUser;
        public event Action<NSNotification> RestoreFailed;
        public event Action<NSNotification> RestoreSucceeded;
        public event Action<NSNotification> UDIDUpdated;
        public event Action<NSNotification> PlacementContentStartPurchase;

        /// <summary>
        /// [Export] publishes the method to Java under its own name, which is the string the
        /// registrations in Initialize refer to.
        /// </summary>
        [Export]
        public void HandlePurchaseAskUser(NSNotification notification)
        {
            PurchaseAskUser.SafeInvoke(notification);
        }

        [Export]
        public void HandleColdStart(NSNotification notification)
        {
            ColdStart.SafeInvoke(notification);
        }

        [Export]
        public void HandleWarmStart(NSNotification notification)
        {
            WarmStart.SafeInvoke(notification);
        }

        /// <summary>
        /// Set the first time branding completes and never reset, so BrandingComplete fires at most
        /// once per instance.
        /// </summary>
        private bool isBrandingCompletedOnce;

        [Export]
        public void HandleBrandingComplete(NSNotification notification)
        {
            // Repeated branding notifications are dropped here, including any that arrive after
            // Terminate and a second Initialize.
            if (isBrandingCompletedOnce)
            {
                return;
            }
            isBrandingCompletedOnce = true;
            BrandingComplete.SafeInvoke(notification);
        }

        [Export]
        public void HandleBillingInitializeFailed(NSNotification notification)
        {
            BillingInitializeFailed.SafeInvoke(notification);
        }

        [Export]
        public void HandleBillingInitializeSucceeded(NSNotification notification)
        {
            BillingInitializeSucceeded.SafeInvoke(notification);
        }

        [Export]
        public void HandlePurchaseProductInformationSucceed(NSNotification notification)
        {
            PurchaseProductInformationSucceed.SafeInvoke(notification);
        }

        [Export]
        public void HandlePurchaseProductInformationFailed(NSNotification notification)
        {
            PurchaseProductInformationFailed.SafeInvoke(notification);
        }

        [Export]
        public void HandlePurchaseSucceeded(NSNotification notification)
        {
            PurchaseSucceeded.SafeInvoke(notification);
        }

        [Export]
        public void HandlePurchaseFailed(NSNotification notification)
        {
            PurchaseFailed.SafeInvoke(notification);
        }

        [Export]
        public void HandlePurchaseCancelled(NSNotification notification)
        {
            PurchaseCancelled.SafeInvoke(notification);
        }

        [Export]
        public void HandleRestoreFailed(NSNotification notification)
        {
            RestoreFailed.SafeInvoke(notification);
        }

        [Export]
        public void HandleRestoreSucceeded(NSNotification notification)
        {
            RestoreSucceeded.SafeInvoke(notification);
        }

        [Export]
        public void HandleUDIDUpdated(NSNotification notification)
        {
            UDIDUpdated.SafeInvoke(notification);
        }

        [Export]
        public void HandlePlacementContentStartPurchase(NSNotification notification)
        {
            PlacementContentStartPurchase.SafeInvoke(notification);
        }
    }
}
