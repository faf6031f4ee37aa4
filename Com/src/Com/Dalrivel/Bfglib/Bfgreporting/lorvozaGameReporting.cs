/*
 * Exposes a Java reporting class to managed code over JNI. Each Java method gets a public member
 * that converts its arguments to JNI values and calls through the shared `_members` cache using a
 * "name.signature" key. Temporary Java strings are released in `finally` blocks. Overridable
 * methods also get a static cached delegate, a `Get…Handler` that builds it once, and an `n_…`
 * callback that turns JNI handles back into managed values. Instances come from `SharedInstance`
 * or the handle constructor, and the `DeepLink` event is built on top of `SetDeepLinkListener`.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgreporting
{
    /// <summary>
    /// Ties this managed type to the named Java class so the runtime can map between them.
    /// `DoNotGenerateAcw=true` means no separate Java-side wrapper class is produced for this type,
    /// because the Java class it names already exists and is used as is.
    /// </summary>
    [global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgreporting/lorvozaGameReporting", DoNotGenerateAcw=true)]
    public class LorvozaGameReporting : global::Java.Lang.Object
    {
        /// <summary>
        /// These static delegate fields start out null, and each is filled once by its matching
        /// `Get…Handler` method the first time it is asked for. Because they are static, every
        /// instance and every managed subclass shares the same callback delegate.
        /// </summary>
        static System.Delegate cb_getCustomData;
        static System.Delegate cb_setCustomData_Ljava_util_Map_;
        static System.Delegate cb_getLastLevelPlayed;
        static System.Delegate cb_setLastLevelPlayed_Ljava_lang_String_;
        static System.Delegate cb_getPlayerSpend;
        static System.Delegate cb_logAchievementEarned_Ljava_lang_String_;
        /// <summary>
        /// Backs the seven-argument `logCustomEvent` callback. The field name spells out the full
        /// JNI parameter list, so every method overload gets its own distinct slot.
        /// </summary>
        static System.Delegate cb_logCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_;
        static System.Delegate cb_logCustomPlacement_Ljava_lang_String_;
        static System.Delegate cb_logGameCompleted;
        static System.Delegate cb_logGameHintRequested;
        static System.Delegate cb_logIAPButtonTapped_I;
        static System.Delegate cb_logLevelFinished_Ljava_lang_String_;
        static System.Delegate cb_logLevelStart_Ljava_lang_String_;
        static System.Delegate cb_logMainMenuShown;
        static System.Delegate cb_logMiniGameFinished_Ljava_lang_String_;
        static System.Delegate cb_logMiniGameSkipped_Ljava_lang_String_;
        static System.Delegate cb_logMiniGameStart_Ljava_lang_String_;
        static System.Delegate cb_logOptionsShown;
        static System.Delegate cb_logPurchaseMainMenuClosed;
        static System.Delegate cb_logPurchaseMainMenuShown;
        static System.Delegate cb_logPurchasePayWallClosed_Ljava_lang_String_;
        static System.Delegate cb_logPurchasePayWallShown_Ljava_lang_String_;
        /// <summary>
        /// These two fields belong to the two overloads of `logRewardedVideoSeenWithProvider`. The
        /// one-string and two-string versions differ only in their encoded parameter lists, so
        /// mixing them up would wire the wrong callback shape.
        /// </summary>
        static System.Delegate cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_;
        static System.Delegate cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_;
        /// <summary>
        /// Caches the callback for `setDeepLinkListener`. That is the Java entry point the
        /// `DeepLink` event below relies on.
        /// </summary>
        static System.Delegate cb_setDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_;
        /// <summary>
        /// The setter takes a primitive float (JNI `F`), unlike the `PlayerSpend` getter, which
        /// hands back a boxed `Java.Lang.Float` object.
        /// </summary>
        static System.Delegate cb_setPlayerSpend_F;

        /// <summary>
        /// This is the single per-class cache of the Java class reference and its method IDs, keyed
        /// by the Java class name and this managed type. Every instance and static call below
        /// resolves its Java method through this object, using the `__id` strings.
        /// </summary>
        internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaGameReporting", typeof (LorvozaGameReporting));

        /// <summary>
        /// Gives the raw JNI class handle held by `_members`. The handle is owned by that cache, so
        /// callers must only read it and never delete it.
        /// </summary>
        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        /// <summary>
        /// Points the inherited `Java.Lang.Object` machinery at this class's own member cache,
        /// instead of the base class's, whenever it looks up methods for this instance.
        /// </summary>
        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get {
                return _members;
            }
        }

        /// <summary>
        /// This is the Java class handle the runtime compares against when deciding how to dispatch
        /// a call on an instance of this type or a managed subclass of it.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        /// <summary>
        /// This is the managed counterpart of `ThresholdClass`. When the instance's type differs
        /// from it (a managed subclass), the member cache can make a non-virtual call to the
        /// declared Java method, so a managed override that calls `base` does not loop back into
        /// itself.
        /// </summary>
        protected override global::System.Type ThresholdType {
            get {
                return _members.ManagedPeerType;
            }
        }

        /// <summary>
        /// The runtime uses this constructor to wrap an existing Java object. `transfer` says
        /// whether the wrapper takes ownership of `javaReference` (for example, a local reference
        /// it must later release) or only borrows it. There is no public constructor, so managed
        /// callers normally obtain instances through `SharedInstance`.
        /// </summary>
        protected LorvozaGameReporting (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

        /// <summary>
        /// The `Register` attribute on the `CustomData` getter names this method. The runtime calls
        /// it when a managed subclass overrides the property, so that Java calls to `getCustomData`
        /// are routed to `n_GetCustomData`.
        /// </summary>
        static Delegate GetGetCustomDataHandler ()
        {
            // Lazy creation means the wrapper delegate is built only on first registration.
            // `JNINativeWrapper.CreateDelegate` wraps `n_GetCustomData` so it can be invoked
            // safely across the JNI boundary.
            if (cb_getCustomData == null)
                cb_getCustomData = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCustomData);
            return cb_getCustomData;
        }

        /// <summary>
        /// This is the entry point Java calls. `jnienv` is the JNI environment of the calling
        /// thread, and `native__this` is the Java object the call was made on.
        /// </summary>
        static IntPtr n_GetCustomData (IntPtr jnienv, IntPtr native__this)
        {
            // `DoNotTransfer` finds or creates the managed peer without taking ownership of
            // `native__this`, which stays owned by the Java caller for the duration of the call.
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Reads the possibly overridden managed property and turns the dictionary into a new
            // local reference to a Java map. JNI releases that local reference once the value has
            // been handed back to the Java caller.
            return global::Android.Runtime.JavaDictionary<Java.Lang.Long, string>.ToLocalJniHandle (__this.CustomData);
        }

        static Delegate GetSetCustomData_Ljava_util_Map_Handler ()
        {
            if (cb_setCustomData_Ljava_util_Map_ == null)
                cb_setCustomData_Ljava_util_Map_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetCustomData_Ljava_util_Map_);
            return cb_setCustomData_Ljava_util_Map_;
        }

        /// <summary>
        /// Java calls this when a managed override of the `CustomData` setter must run. The map
        /// argument arrives as `native_p0`.
        /// </summary>
        static void n_SetCustomData_Ljava_util_Map_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Wraps the incoming Java map as an `IDictionary<Long, string>` without taking over
            // the caller's reference, which stays valid only for this call.
            global::System.Collections.Generic.IDictionary<Java.Lang.Long, string> p0 = global::Android.Runtime.JavaDictionary<Java.Lang.Long, string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.CustomData = p0;
        }

        /// <summary>
        /// `CustomData` maps `Java.Lang.Long` keys to strings. The getter forwards to
        /// `getCustomData` and the setter to `setCustomData`. The property is virtual so a managed
        /// subclass can replace both directions, and the two `n_…` callbacks above make Java use
        /// that replacement.
        /// </summary>
        public unsafe virtual global::System.Collections.Generic.IDictionary<Java.Lang.Long, string> CustomData {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='getCustomData' and count(parameter)=0]"
            [Register ("getCustomData", "()Ljava/util/Map;", "GetGetCustomDataHandler")]
            get {
                // The key is the Java method name, a dot, and its exact JNI signature. If it does
                // not match a method on the Java class, the lookup in `_members` fails at run time
                // rather than at compile time.
                const string __id = "getCustomData.()Ljava/util/Map;";
            try {

                // The call takes no arguments, so the argument pointer is null. The result comes
                // back as a local JNI reference that this method must release or hand over.
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
                // `TransferLocalRef` gives the local reference to the dictionary wrapper, which
                // becomes responsible for releasing it. Without this, each read would leak one
                // entry in the thread's local reference table.
                return global::Android.Runtime.JavaDictionary<Java.Lang.Long, string>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
            }
        }
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='setCustomData' and count(parameter)=1 and parameter[1][@type='java.util.Map&lt;java.lang.Long, java.lang.String&gt;']]"
            [Register ("setCustomData", "(Ljava/util/Map;)V", "GetSetCustomData_Ljava_util_Map_Handler")]
            set {
                const string __id = "setCustomData.(Ljava/util/Map;)V";
            // The Java map handle is created before the `try`, so the `finally` block only runs
            // once there is a handle to delete.
            IntPtr native_value = global::Android.Runtime.JavaDictionary<Java.Lang.Long, string>.ToLocalJniHandle (value);
            try {
                // The argument array lives on this stack frame only. JNI copies the values during
                // the call, so nothing needs to stay alive after `InvokeVirtualVoidMethod`
                // returns.
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_value);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                // Releasing the local reference in `finally` frees it even when the Java setter
                // throws. Calling the setter repeatedly in a loop without this would exhaust the
                // limited local reference table.
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
            }
        }
        }

        /// <summary>
        /// The `Register` attribute on the `LastLevelPlayed` getter names this handler. It follows
        /// the same once-only delegate creation as the `CustomData` handlers above.
        /// </summary>
        static Delegate GetGetLastLevelPlayedHandler ()
        {
            if (cb_getLastLevelPlayed == null)
                cb_getLastLevelPlayed = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLastLevelPlayed);
            return cb_getLastLevelPlayed;
        }

        static IntPtr n_GetLastLevelPlayed (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Converts the managed property value into a fresh Java string for the Java caller.
            // The returned local reference is released by JNI after the native method returns.
            return global::Android.Runtime.JNIEnv.NewString (__this.LastLevelPlayed);
        }

        static Delegate GetSetLastLevelPlayed_Ljava_lang_String_Handler ()
        {
            if (cb_setLastLevelPlayed_Ljava_lang_String_ == null)
                cb_setLastLevelPlayed_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetLastLevelPlayed_Ljava_lang_String_);
            return cb_setLastLevelPlayed_Ljava_lang_String_;
        }

        /// <summary>
        /// Java calls this when a managed subclass has overridden the `LastLevelPlayed` setter.
        /// </summary>
        static void n_SetLastLevelPlayed_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Reads the Java string's text into a managed string while leaving the caller's
            // reference untouched, because `DoNotTransfer` means it still belongs to Java.
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LastLevelPlayed = p0;
        }

        /// <summary>
        /// `LastLevelPlayed` is a virtual string property backed by `getLastLevelPlayed` and
        /// `setLastLevelPlayed`. Strings cross the boundary by conversion in both directions, so
        /// the managed value and the Java string are separate objects.
        /// </summary>
        public unsafe virtual string LastLevelPlayed {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='getLastLevelPlayed' and count(parameter)=0]"
            [Register ("getLastLevelPlayed", "()Ljava/lang/String;", "GetGetLastLevelPlayedHandler")]
            get {
                const string __id = "getLastLevelPlayed.()Ljava/lang/String;";
            try {

                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
                // `TransferLocalRef` lets `GetString` release the Java result reference after
                // reading its text, so nothing is left for this getter to clean up.
                return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
            }
        }
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='setLastLevelPlayed' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [Register ("setLastLevelPlayed", "(Ljava/lang/String;)V", "GetSetLastLevelPlayed_Ljava_lang_String_Handler")]
            set {
                const string __id = "setLastLevelPlayed.(Ljava/lang/String;)V";
            // `NewString` builds a Java string from `value` as a local reference, which is deleted
            // in the `finally` block below once `setLastLevelPlayed` has returned or thrown.
            IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_value);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
            }
        }
        }

        /// <summary>
        /// This handler registers the managed override path for `getPlayerSpend`. The `PlayerSpend`
        /// property below has only a getter, so there is no matching setter handler here.
        /// </summary>
        static Delegate GetGetPlayerSpendHandler ()
        {
            if (cb_getPlayerSpend == null)
                cb_getPlayerSpend = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPlayerSpend);
            return cb_getPlayerSpend;
        }

        static IntPtr n_GetPlayerSpend (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Hands Java a new local reference to the `Float` object returned by the managed
            // property, rather than a primitive value, because the Java signature returns
            // `java.lang.Float`.
            return global::Android.Runtime.JNIEnv.ToLocalJniHandle (__this.PlayerSpend);
        }

        /// <summary>
        /// `PlayerSpend` is a boxed `Java.Lang.Float` because `getPlayerSpend` returns an object,
        /// so a null result from Java surfaces here as null. Values are written through
        /// `SetPlayerSpend(float)` instead of a property setter.
        /// </summary>
        public unsafe virtual global::Java.Lang.Float PlayerSpend {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='getPlayerSpend' and count(parameter)=0]"
            [Register ("getPlayerSpend", "()Ljava/lang/Float;", "GetGetPlayerSpendHandler")]
            get {
                const string __id = "getPlayerSpend.()Ljava/lang/Float;";
            try {

                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
                // `GetObject` takes over the returned local reference and yields a managed `Float`
                // wrapper for it.
                return global::Java.Lang.Object.GetObject<Java.Lang.Float> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
            }
        }
        }

        /// <summary>
        /// Unlike the other members, this property is not virtual and calls `getPurchaseLocation`
        /// with a non-virtual invocation. It always runs the implementation declared on this Java
        /// class, even if a Java subclass overrides the method.
        /// </summary>
        public unsafe string PurchaseLocation {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='getPurchaseLocation' and count(parameter)=0]"
            [Register ("getPurchaseLocation", "()Ljava/lang/String;", "GetGetPurchaseLocationHandler")]
            get {
                const string __id = "getPurchaseLocation.()Ljava/lang/String;";
            try {

                // The non-virtual call dispatches against this class's own method ID, which is why
                // the lookup goes through the same `__id` string while ignoring any Java-side
                // override.
                var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
                return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
            }
        }
        }

        /// <summary>
        /// The `LogAchievementEarned` method's `Register` attribute names this handler. The runtime
        /// uses it to route Java calls into a managed override of that method.
        /// </summary>
        static Delegate GetLogAchievementEarned_Ljava_lang_String_Handler ()
        {
            if (cb_logAchievementEarned_Ljava_lang_String_ == null)
                cb_logAchievementEarned_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogAchievementEarned_Ljava_lang_String_);
            return cb_logAchievementEarned_Ljava_lang_String_;
        }

        /// <summary>
        /// Java invokes this with the achievement argument as a raw string handle. It unwraps both
        /// the receiver and the argument before calling the managed method.
        /// </summary>
        static void n_LogAchievementEarned_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // `DoNotTransfer` keeps the Java caller in charge of the string reference, so this
            // callback must not and does not delete it.
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogAchievementEarned (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logAchievementEarned' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logAchievementEarned", "(Ljava/lang/String;)V", "GetLogAchievementEarned_Ljava_lang_String_Handler")]
        public unsafe virtual void LogAchievementEarned (string p0)
        {
            // The key includes `(Ljava/lang/String;)V`, meaning one string argument and no return
            // value. Changing the managed parameter list without changing this key would break the
            // lookup.
            const string __id = "logAchievementEarned.(Ljava/lang/String;)V";
            // Creates a Java copy of `p0` as a local reference before the call. The `finally`
            // block deletes it whether or not the Java method throws.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                // Virtual dispatch reaches the Java object's most-derived `logAchievementEarned`,
                // unless the instance is a managed subclass, where the member cache can switch to
                // the declared method to avoid re-entering the override.
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// This handler is named by the seven-argument `LogCustomEvent` below. It builds a delegate
        /// whose shape is two environment/receiver pointers, seven argument handles and a boolean
        /// result.
        /// </summary>
        static Delegate GetLogCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_Handler ()
        {
            if (cb_logCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_ == null)
                cb_logCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, bool>) n_LogCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_);
            return cb_logCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_;
        }

        /// <summary>
        /// Java reaches this callback when a managed subclass overrides `LogCustomEvent`. Each of
        /// the seven Java arguments arrives as a raw handle and is unwrapped by its own declared
        /// type.
        /// </summary>
        static bool n_LogCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3, IntPtr native_p4, IntPtr native_p5, IntPtr native_p6)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            // The two `Integer` arguments become managed `Java.Lang.Integer` wrappers, not .NET
            // ints, so a Java null stays null instead of turning into 0.
            global::Java.Lang.Integer p1 = global::Java.Lang.Object.GetObject<Java.Lang.Integer> (native_p1, JniHandleOwnership.DoNotTransfer);
            global::Java.Lang.Integer p2 = global::Java.Lang.Object.GetObject<Java.Lang.Integer> (native_p2, JniHandleOwnership.DoNotTransfer);
            string p3 = global::Android.Runtime.JNIEnv.GetString (native_p3, JniHandleOwnership.DoNotTransfer);
            string p4 = global::Android.Runtime.JNIEnv.GetString (native_p4, JniHandleOwnership.DoNotTransfer);
            string p5 = global::Android.Runtime.JNIEnv.GetString (native_p5, JniHandleOwnership.DoNotTransfer);
            // The `Hashtable` argument is wrapped as a managed `Java.Util.Hashtable` over the same
            // Java object. The caller keeps ownership of the reference.
            global::Java.Util.Hashtable p6 = global::Java.Lang.Object.GetObject<Java.Util.Hashtable> (native_p6, JniHandleOwnership.DoNotTransfer);
            // The boolean returned by the managed method, whether overridden or not, is passed
            // straight back to Java as the `logCustomEvent` result.
            bool __ret = __this.LogCustomEvent (p0, p1, p2, p3, p4, p5, p6);
            return __ret;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logCustomEvent' and count(parameter)=7 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Integer'] and parameter[3][@type='java.lang.Integer'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String'] and parameter[6][@type='java.lang.String'] and parameter[7][@type='java.util.Hashtable']]"
        [Register ("logCustomEvent", "(Ljava/lang/String;Ljava/lang/Integer;Ljava/lang/Integer;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/util/Hashtable;)Z", "GetLogCustomEvent_Ljava_lang_String_Ljava_lang_Integer_Ljava_lang_Integer_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_util_Hashtable_Handler")]
        public unsafe virtual bool LogCustomEvent (string p0, global::Java.Lang.Integer p1, global::Java.Lang.Integer p2, string p3, string p4, string p5, global::Java.Util.Hashtable p6)
        {
            // The signature ends in `Z`, so the Java method returns a boolean. This is why the
            // call below uses `InvokeVirtualBooleanMethod` rather than a void call.
            const string __id = "logCustomEvent.(Ljava/lang/String;Ljava/lang/Integer;Ljava/lang/Integer;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/util/Hashtable;)Z";
            // Only the four string arguments (`p0`, `p3`, `p4`, `p5`) need new Java objects. The
            // `Integer` and `Hashtable` arguments already wrap Java objects and reuse their
            // existing handles.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            IntPtr native_p3 = global::Android.Runtime.JNIEnv.NewString (p3);
            IntPtr native_p4 = global::Android.Runtime.JNIEnv.NewString (p4);
            IntPtr native_p5 = global::Android.Runtime.JNIEnv.NewString (p5);
            try {
                // There are seven slots, matching the seven parameters in `__id` in order. Slots
                // 0, 3, 4 and 5 take the new string handles, and slots 1, 2 and 6 take borrowed
                // handles.
                JniArgumentValue* __args = stackalloc JniArgumentValue [7];
                __args [0] = new JniArgumentValue (native_p0);
                // A null `p1` is sent as a zero handle, which Java receives as null. Otherwise the
                // peer's own handle is borrowed rather than duplicated. For example,
                // `LogCustomEvent("x", null, n, …)` gives slot 1 a zero handle and slot 2 `n`'s
                // existing handle.
                __args [1] = new JniArgumentValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
                __args [2] = new JniArgumentValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
                __args [3] = new JniArgumentValue (native_p3);
                __args [4] = new JniArgumentValue (native_p4);
                __args [5] = new JniArgumentValue (native_p5);
                // The `Hashtable` handle is borrowed from its managed peer just like the `Integer`
                // handles, so it stays valid as long as the caller holds `p6`.
                __args [6] = new JniArgumentValue (p6 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p6).Handle);
                var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
                // The Java boolean result is returned as is. When the Java method throws, the
                // exception propagates to the caller after the `finally` block runs, and there is
                // no result.
                return __rm;
            } finally {
                // Only the references created by `NewString` above are deleted. The borrowed
                // handles in slots 1, 2 and 6 still belong to their managed wrappers and must not
                // be released here.
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p3);
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p4);
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p5);
            }
        }

        /// <summary>
        /// The `LogCustomPlacement` method below names this handler for routing Java calls into a
        /// managed override.
        /// </summary>
        static Delegate GetLogCustomPlacement_Ljava_lang_String_Handler ()
        {
            if (cb_logCustomPlacement_Ljava_lang_String_ == null)
                cb_logCustomPlacement_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogCustomPlacement_Ljava_lang_String_);
            return cb_logCustomPlacement_Ljava_lang_String_;
        }

        /// <summary>
        /// This Java-facing callback unwraps the placement string and forwards it to the managed
        /// `LogCustomPlacement`.
        /// </summary>
        static void n_LogCustomPlacement_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogCustomPlacement (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logCustomPlacement' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logCustomPlacement", "(Ljava/lang/String;)V", "GetLogCustomPlacement_Ljava_lang_String_Handler")]
        public unsafe virtual void LogCustomPlacement (string p0)
        {
            const string __id = "logCustomPlacement.(Ljava/lang/String;)V";
            // The placement string is turned into a Java local reference, which must outlive the
            // call and is freed in `finally`.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogGameCompleted` handler builds an `Action` with only the environment and receiver
        /// pointers, because the Java method takes no arguments.
        /// </summary>
        static Delegate GetLogGameCompletedHandler ()
        {
            if (cb_logGameCompleted == null)
                cb_logGameCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogGameCompleted);
            return cb_logGameCompleted;
        }

        /// <summary>
        /// Nothing needs converting besides the receiver, so this callback just resolves the
        /// managed peer and calls its `LogGameCompleted`.
        /// </summary>
        static void n_LogGameCompleted (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogGameCompleted ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logGameCompleted' and count(parameter)=0]"
        [Register ("logGameCompleted", "()V", "GetLogGameCompletedHandler")]
        public unsafe virtual void LogGameCompleted ()
        {
            // The `()V` signature means no arguments and no result, so the call below passes a
            // null argument array.
            const string __id = "logGameCompleted.()V";
            try {
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// Same pattern as the `LogGameCompleted` handler: the `LogGameHintRequested` attribute
        /// names it, and it builds its delegate once on first request.
        /// </summary>
        static Delegate GetLogGameHintRequestedHandler ()
        {
            if (cb_logGameHintRequested == null)
                cb_logGameHintRequested = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogGameHintRequested);
            return cb_logGameHintRequested;
        }

        /// <summary>
        /// Java enters here only when a managed subclass overrides `LogGameHintRequested`.
        /// Otherwise the Java implementation runs without passing through managed code.
        /// </summary>
        static void n_LogGameHintRequested (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogGameHintRequested ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logGameHintRequested' and count(parameter)=0]"
        [Register ("logGameHintRequested", "()V", "GetLogGameHintRequestedHandler")]
        public unsafe virtual void LogGameHintRequested ()
        {
            const string __id = "logGameHintRequested.()V";
            try {
                // There are no arguments to convert or release, so the `finally` block has no
                // cleanup to do.
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// This handler's delegate takes a plain `int` as its third parameter, because the Java
        /// argument is a primitive `I` and arrives by value instead of as a handle.
        /// </summary>
        static Delegate GetLogIAPButtonTapped_IHandler ()
        {
            if (cb_logIAPButtonTapped_I == null)
                cb_logIAPButtonTapped_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_LogIAPButtonTapped_I);
            return cb_logIAPButtonTapped_I;
        }

        /// <summary>
        /// The int comes straight from Java without any conversion or reference handling, and is
        /// passed on to the managed method.
        /// </summary>
        static void n_LogIAPButtonTapped_I (IntPtr jnienv, IntPtr native__this, int p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogIAPButtonTapped (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logIAPButtonTapped' and count(parameter)=1 and parameter[1][@type='int']]"
        [Register ("logIAPButtonTapped", "(I)V", "GetLogIAPButtonTapped_IHandler")]
        public unsafe virtual void LogIAPButtonTapped (int p0)
        {
            // `(I)V` is one primitive int argument and no return value.
            const string __id = "logIAPButtonTapped.(I)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // The int is stored directly in the argument slot. For example,
                // `LogIAPButtonTapped(3)` sends the value 3 with no Java object created, so there
                // is nothing to delete afterwards.
                __args [0] = new JniArgumentValue (p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
            }
        }

        /// <summary>
        /// The `LogLevelFinished` method names this handler, which follows the same once-only
        /// delegate pattern as the other single-string callbacks.
        /// </summary>
        static Delegate GetLogLevelFinished_Ljava_lang_String_Handler ()
        {
            if (cb_logLevelFinished_Ljava_lang_String_ == null)
                cb_logLevelFinished_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogLevelFinished_Ljava_lang_String_);
            return cb_logLevelFinished_Ljava_lang_String_;
        }

        /// <summary>
        /// Unwraps the level string from Java and hands it to the possibly overridden managed
        /// `LogLevelFinished`.
        /// </summary>
        static void n_LogLevelFinished_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogLevelFinished (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logLevelFinished' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logLevelFinished", "(Ljava/lang/String;)V", "GetLogLevelFinished_Ljava_lang_String_Handler")]
        public unsafe virtual void LogLevelFinished (string p0)
        {
            const string __id = "logLevelFinished.(Ljava/lang/String;)V";
            // The level string becomes a Java local reference for the duration of the call, and is
            // released in `finally` whatever the outcome.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogLevelStart` method names this handler. It is shaped exactly like the
        /// `LogLevelFinished` handler, and only the target method differs.
        /// </summary>
        static Delegate GetLogLevelStart_Ljava_lang_String_Handler ()
        {
            if (cb_logLevelStart_Ljava_lang_String_ == null)
                cb_logLevelStart_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogLevelStart_Ljava_lang_String_);
            return cb_logLevelStart_Ljava_lang_String_;
        }

        /// <summary>
        /// Java enters here when a managed subclass overrides `LogLevelStart`. The level string is
        /// read without taking over Java's reference.
        /// </summary>
        static void n_LogLevelStart_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogLevelStart (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logLevelStart' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logLevelStart", "(Ljava/lang/String;)V", "GetLogLevelStart_Ljava_lang_String_Handler")]
        public unsafe virtual void LogLevelStart (string p0)
        {
            const string __id = "logLevelStart.(Ljava/lang/String;)V";
            // The Java string for the level name is created before the `try` so the `finally`
            // cleanup always has a valid handle.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogMainMenuShown` method names this handler. The delegate has no argument
        /// parameters because the Java method takes none.
        /// </summary>
        static Delegate GetLogMainMenuShownHandler ()
        {
            if (cb_logMainMenuShown == null)
                cb_logMainMenuShown = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogMainMenuShown);
            return cb_logMainMenuShown;
        }

        /// <summary>
        /// Resolves the managed peer for the Java receiver and calls its `LogMainMenuShown`, which
        /// is the only work needed for an argument-less callback.
        /// </summary>
        static void n_LogMainMenuShown (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogMainMenuShown ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logMainMenuShown' and count(parameter)=0]"
        [Register ("logMainMenuShown", "()V", "GetLogMainMenuShownHandler")]
        public unsafe virtual void LogMainMenuShown ()
        {
            const string __id = "logMainMenuShown.()V";
            try {
                // The null argument array matches the empty parameter list in `()V`.
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// The `LogMiniGameFinished` method names this handler, routing Java calls into a managed
        /// override.
        /// </summary>
        static Delegate GetLogMiniGameFinished_Ljava_lang_String_Handler ()
        {
            if (cb_logMiniGameFinished_Ljava_lang_String_ == null)
                cb_logMiniGameFinished_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogMiniGameFinished_Ljava_lang_String_);
            return cb_logMiniGameFinished_Ljava_lang_String_;
        }

        /// <summary>
        /// Converts the single string argument from Java and forwards it to the managed
        /// `LogMiniGameFinished`.
        /// </summary>
        static void n_LogMiniGameFinished_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogMiniGameFinished (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logMiniGameFinished' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logMiniGameFinished", "(Ljava/lang/String;)V", "GetLogMiniGameFinished_Ljava_lang_String_Handler")]
        public unsafe virtual void LogMiniGameFinished (string p0)
        {
            const string __id = "logMiniGameFinished.(Ljava/lang/String;)V";
            // The Java string built for the mini-game name is owned by this method and deleted in
            // the `finally` block below.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogMiniGameSkipped` method names this handler, which caches its delegate in
        /// `cb_logMiniGameSkipped_Ljava_lang_String_`.
        /// </summary>
        static Delegate GetLogMiniGameSkipped_Ljava_lang_String_Handler ()
        {
            if (cb_logMiniGameSkipped_Ljava_lang_String_ == null)
                cb_logMiniGameSkipped_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogMiniGameSkipped_Ljava_lang_String_);
            return cb_logMiniGameSkipped_Ljava_lang_String_;
        }

        /// <summary>
        /// Same unwrapping as the other string callbacks, targeting `LogMiniGameSkipped`.
        /// </summary>
        static void n_LogMiniGameSkipped_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogMiniGameSkipped (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logMiniGameSkipped' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logMiniGameSkipped", "(Ljava/lang/String;)V", "GetLogMiniGameSkipped_Ljava_lang_String_Handler")]
        public unsafe virtual void LogMiniGameSkipped (string p0)
        {
            const string __id = "logMiniGameSkipped.(Ljava/lang/String;)V";
            // The local string reference is released in `finally`, so repeated calls do not build
            // up references in the JNI frame.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogMiniGameStart` method names this handler. The callback delegate takes one string
        /// handle after the environment and receiver.
        /// </summary>
        static Delegate GetLogMiniGameStart_Ljava_lang_String_Handler ()
        {
            if (cb_logMiniGameStart_Ljava_lang_String_ == null)
                cb_logMiniGameStart_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogMiniGameStart_Ljava_lang_String_);
            return cb_logMiniGameStart_Ljava_lang_String_;
        }

        /// <summary>
        /// Java-facing entry for a managed override of `LogMiniGameStart`. The string argument
        /// stays owned by Java.
        /// </summary>
        static void n_LogMiniGameStart_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogMiniGameStart (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logMiniGameStart' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logMiniGameStart", "(Ljava/lang/String;)V", "GetLogMiniGameStart_Ljava_lang_String_Handler")]
        public unsafe virtual void LogMiniGameStart (string p0)
        {
            const string __id = "logMiniGameStart.(Ljava/lang/String;)V";
            // Creates the Java string argument. Its reference is dropped in `finally` after
            // `logMiniGameStart` returns or throws.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogOptionsShown` method names this handler. It has no arguments, so the delegate
        /// carries only the environment and receiver.
        /// </summary>
        static Delegate GetLogOptionsShownHandler ()
        {
            if (cb_logOptionsShown == null)
                cb_logOptionsShown = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogOptionsShown);
            return cb_logOptionsShown;
        }

        /// <summary>
        /// Resolves the peer and calls `LogOptionsShown`, and nothing else needs converting.
        /// </summary>
        static void n_LogOptionsShown (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogOptionsShown ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logOptionsShown' and count(parameter)=0]"
        [Register ("logOptionsShown", "()V", "GetLogOptionsShownHandler")]
        public unsafe virtual void LogOptionsShown ()
        {
            const string __id = "logOptionsShown.()V";
            try {
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// The `LogPurchaseMainMenuClosed` method names this handler. It is the closing counterpart
        /// of the `LogPurchaseMainMenuShown` handler below and shares its shape.
        /// </summary>
        static Delegate GetLogPurchaseMainMenuClosedHandler ()
        {
            if (cb_logPurchaseMainMenuClosed == null)
                cb_logPurchaseMainMenuClosed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogPurchaseMainMenuClosed);
            return cb_logPurchaseMainMenuClosed;
        }

        /// <summary>
        /// This callback lets Java reach a managed override of `LogPurchaseMainMenuClosed`. Only
        /// the receiver handle is unwrapped.
        /// </summary>
        static void n_LogPurchaseMainMenuClosed (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogPurchaseMainMenuClosed ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logPurchaseMainMenuClosed' and count(parameter)=0]"
        [Register ("logPurchaseMainMenuClosed", "()V", "GetLogPurchaseMainMenuClosedHandler")]
        public unsafe virtual void LogPurchaseMainMenuClosed ()
        {
            const string __id = "logPurchaseMainMenuClosed.()V";
            try {
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// The `LogPurchaseMainMenuShown` method names this handler, which caches its delegate in
        /// `cb_logPurchaseMainMenuShown`.
        /// </summary>
        static Delegate GetLogPurchaseMainMenuShownHandler ()
        {
            if (cb_logPurchaseMainMenuShown == null)
                cb_logPurchaseMainMenuShown = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogPurchaseMainMenuShown);
            return cb_logPurchaseMainMenuShown;
        }

        /// <summary>
        /// Resolves the managed peer without taking ownership of the receiver, then calls
        /// `LogPurchaseMainMenuShown`.
        /// </summary>
        static void n_LogPurchaseMainMenuShown (IntPtr jnienv, IntPtr native__this)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.LogPurchaseMainMenuShown ();
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logPurchaseMainMenuShown' and count(parameter)=0]"
        [Register ("logPurchaseMainMenuShown", "()V", "GetLogPurchaseMainMenuShownHandler")]
        public unsafe virtual void LogPurchaseMainMenuShown ()
        {
            const string __id = "logPurchaseMainMenuShown.()V";
            try {
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
            } finally {
            }
        }

        /// <summary>
        /// The `LogPurchasePayWallClosed` method names this handler. Unlike the purchase menu
        /// events, the pay-wall events carry one string argument.
        /// </summary>
        static Delegate GetLogPurchasePayWallClosed_Ljava_lang_String_Handler ()
        {
            if (cb_logPurchasePayWallClosed_Ljava_lang_String_ == null)
                cb_logPurchasePayWallClosed_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogPurchasePayWallClosed_Ljava_lang_String_);
            return cb_logPurchasePayWallClosed_Ljava_lang_String_;
        }

        /// <summary>
        /// Unwraps the pay-wall string argument and forwards it to the managed
        /// `LogPurchasePayWallClosed`.
        /// </summary>
        static void n_LogPurchasePayWallClosed_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogPurchasePayWallClosed (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logPurchasePayWallClosed' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logPurchasePayWallClosed", "(Ljava/lang/String;)V", "GetLogPurchasePayWallClosed_Ljava_lang_String_Handler")]
        public unsafe virtual void LogPurchasePayWallClosed (string p0)
        {
            const string __id = "logPurchasePayWallClosed.(Ljava/lang/String;)V";
            // The string argument is turned into a Java local reference that is freed in
            // `finally`.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// The `LogPurchasePayWallShown` method names this handler. It mirrors the handler for
        /// `LogPurchasePayWallClosed`.
        /// </summary>
        static Delegate GetLogPurchasePayWallShown_Ljava_lang_String_Handler ()
        {
            if (cb_logPurchasePayWallShown_Ljava_lang_String_ == null)
                cb_logPurchasePayWallShown_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogPurchasePayWallShown_Ljava_lang_String_);
            return cb_logPurchasePayWallShown_Ljava_lang_String_;
        }

        /// <summary>
        /// Java-facing entry for an override of `LogPurchasePayWallShown`. The caller keeps
        /// ownership of the string reference.
        /// </summary>
        static void n_LogPurchasePayWallShown_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogPurchasePayWallShown (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logPurchasePayWallShown' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logPurchasePayWallShown", "(Ljava/lang/String;)V", "GetLogPurchasePayWallShown_Ljava_lang_String_Handler")]
        public unsafe virtual void LogPurchasePayWallShown (string p0)
        {
            const string __id = "logPurchasePayWallShown.(Ljava/lang/String;)V";
            // The Java string created here lives only until the `finally` block deletes it.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// This handler serves only the one-string overload of `LogRewardedVideoSeenWithProvider`.
        /// The two-string overload has its own handler and cached field.
        /// </summary>
        static Delegate GetLogRewardedVideoSeenWithProvider_Ljava_lang_String_Handler ()
        {
            if (cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_ == null)
                cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogRewardedVideoSeenWithProvider_Ljava_lang_String_);
            return cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_;
        }

        /// <summary>
        /// Java calls this for the one-argument form. It forwards to the managed overload with a
        /// single string, so overriding one overload does not affect the other.
        /// </summary>
        static void n_LogRewardedVideoSeenWithProvider_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.LogRewardedVideoSeenWithProvider (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logRewardedVideoSeenWithProvider' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register ("logRewardedVideoSeenWithProvider", "(Ljava/lang/String;)V", "GetLogRewardedVideoSeenWithProvider_Ljava_lang_String_Handler")]
        public unsafe virtual void LogRewardedVideoSeenWithProvider (string p0)
        {
            const string __id = "logRewardedVideoSeenWithProvider.(Ljava/lang/String;)V";
            // A single Java string is created for the one-argument form and released in `finally`.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
            }
        }

        /// <summary>
        /// This handler serves the two-string overload. Its delegate has two handle parameters
        /// after the environment and receiver, which sets it apart from the one-string handler
        /// above.
        /// </summary>
        static Delegate GetLogRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_Handler ()
        {
            if (cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_ == null)
                cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_LogRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_);
            return cb_logRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_;
        }

        /// <summary>
        /// Both string arguments are unwrapped without taking ownership before calling the
        /// two-argument managed overload.
        /// </summary>
        static void n_LogRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            string p1 = global::Android.Runtime.JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.LogRewardedVideoSeenWithProvider (p0, p1);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='logRewardedVideoSeenWithProvider' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
        [Register ("logRewardedVideoSeenWithProvider", "(Ljava/lang/String;Ljava/lang/String;)V", "GetLogRewardedVideoSeenWithProvider_Ljava_lang_String_Ljava_lang_String_Handler")]
        public unsafe virtual void LogRewardedVideoSeenWithProvider (string p0, string p1)
        {
            const string __id = "logRewardedVideoSeenWithProvider.(Ljava/lang/String;Ljava/lang/String;)V";
            // Two local references are created here, one for each string argument, and each is
            // deleted separately in `finally`.
            IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            IntPtr native_p1 = global::Android.Runtime.JNIEnv.NewString (p1);
            try {
                // The argument slots follow the Java parameter order: `p0` goes in slot 0 and `p1`
                // in slot 1.
                JniArgumentValue* __args = stackalloc JniArgumentValue [2];
                __args [0] = new JniArgumentValue (native_p0);
                __args [1] = new JniArgumentValue (native_p1);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                // Both references are released even when the Java method throws, so neither one
                // stays in the local reference table.
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p1);
            }
        }

        /// <summary>
        /// Holds the listener implementor created for the `DeepLink` event, without keeping it
        /// alive from the managed side. One implementor is shared by every handler added while it
        /// is alive.
        /// </summary>
        WeakReference weak_implementor_SetDeepLinkListener;

        /// <summary>
        /// Turns the Java listener callback into a .NET event. Adding a handler installs an
        /// implementor through `SetDeepLinkListener` if needed, and removing the last handler
        /// clears the Java listener. Calling `SetDeepLinkListener` directly replaces the listener
        /// this event depends on.
        /// </summary>
        public event global::System.EventHandler<Com.Dalrivel.Bfglib.Deeplinking.LorvozaDeepLinkEventArgs> DeepLink {
            add {
                // If no live implementor exists, `EventHelper` creates one through
                // `__CreateILorvozaDeepLinkListenerImplementor`, passes it to
                // `SetDeepLinkListener` and stores it weakly. In every case it then adds `value`
                // to the implementor's `Handler`.
                global::Java.Interop.EventHelper.AddEventHandler<Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListener, Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerImplementor>(
                        ref weak_implementor_SetDeepLinkListener,
                        __CreateILorvozaDeepLinkListenerImplementor,
                        SetDeepLinkListener,
                        __h => __h.Handler += value);
            }
            remove {
                // Removes `value` from the implementor's `Handler`. When `__IsEmpty` reports no
                // handlers remain, `SetDeepLinkListener(null)` detaches the Java listener and the
                // stored reference is cleared, so the next add starts fresh.
                global::Java.Interop.EventHelper.RemoveEventHandler<Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListener, Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerImplementor> (
                        ref weak_implementor_SetDeepLinkListener,
                        global::Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerImplementor.__IsEmpty,
                        __v => SetDeepLinkListener (null),
                        __h => __h.Handler -= value);
            }
        }

        /// <summary>
        /// This is the factory `EventHelper` calls when the first `DeepLink` handler is added. The
        /// new implementor is given this instance.
        /// </summary>
        Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerImplementor __CreateILorvozaDeepLinkListenerImplementor ()
        {
            return new Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerImplementor (this);
        }

        /// <summary>
        /// The `SetDeepLinkListener` method names this handler so a managed override of it also
        /// receives calls that originate in Java.
        /// </summary>
        static Delegate GetSetDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_Handler ()
        {
            if (cb_setDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_ == null)
                cb_setDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_);
            return cb_setDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_;
        }

        static void n_SetDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The listener arrives as a Java object handle and is resolved to a managed
            // `ILorvozaDeepLinkListener` without taking ownership. A zero handle resolves to null.
            Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListener p0 = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListener> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetDeepLinkListener (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='setDeepLinkListener' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.deeplinking.lorvozaDeepLinkListener']]"
        [Register ("setDeepLinkListener", "(Lcom/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListener;)V", "GetSetDeepLinkListener_Lcom_dalrivel_bfglib_deeplinking_lorvozaDeepLinkListener_Handler")]
        public unsafe virtual void SetDeepLinkListener (global::Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListener p0)
        {
            // The listener interface type is spelled out in the signature, so the Java method only
            // accepts objects implementing that interface.
            const string __id = "setDeepLinkListener.(Lcom/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListener;)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // A null listener is sent as a zero handle, which clears the Java listener.
                // Otherwise `p0` must be a `Java.Lang.Object` for the cast to succeed, and its
                // existing handle is borrowed rather than a new reference being created.
                __args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
            }
        }

        /// <summary>
        /// The `SetPlayerSpend` method names this handler. The delegate takes a primitive `float`,
        /// because the Java parameter is `F` and is passed by value.
        /// </summary>
        static Delegate GetSetPlayerSpend_FHandler ()
        {
            if (cb_setPlayerSpend_F == null)
                cb_setPlayerSpend_F = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, float>) n_SetPlayerSpend_F);
            return cb_setPlayerSpend_F;
        }

        /// <summary>
        /// The float comes from Java unchanged and goes straight to the managed `SetPlayerSpend`,
        /// with no reference handling.
        /// </summary>
        static void n_SetPlayerSpend_F (IntPtr jnienv, IntPtr native__this, float p0)
        {
            Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting __this = global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.SetPlayerSpend (p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='setPlayerSpend' and count(parameter)=1 and parameter[1][@type='float']]"
        [Register ("setPlayerSpend", "(F)V", "GetSetPlayerSpend_FHandler")]
        public unsafe virtual void SetPlayerSpend (float p0)
        {
            const string __id = "setPlayerSpend.(F)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // The float is placed directly in the argument slot. For example,
                // `SetPlayerSpend(4.99f)` sends that value without creating any Java object, which
                // is why the `finally` block has nothing to release.
                __args [0] = new JniArgumentValue (p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaGameReporting']/method[@name='sharedInstance' and count(parameter)=0]"
        [Register ("sharedInstance", "()Lcom/dalrivel/bfglib/bfgreporting/lorvozaGameReporting;", "")]
        public static unsafe global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting SharedInstance ()
        {
            // This is a static Java method with no receiver, so it goes through `StaticMethods`.
            // Its `Register` connector is empty because a static method cannot be overridden from
            // a subclass.
            const string __id = "sharedInstance.()Lcom/dalrivel/bfglib/bfgreporting/lorvozaGameReporting;";
            try {

                // Static invocation passes no instance and no arguments. The result is a local
                // reference to the Java object returned by `sharedInstance`.
                var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
                // `GetObject` returns the already registered managed peer for that Java object if
                // there is one, or otherwise wraps it using the handle constructor, taking over
                // the local reference. A null Java result gives null.
                return global::Java.Lang.Object.GetObject<Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
            }
        }
    }
}
