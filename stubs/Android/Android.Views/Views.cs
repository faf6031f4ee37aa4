// Stand-in for Mono.Android's Android.Views: the activity's window and its decor view flags.
using System;

namespace Android.Views
{
	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		LowProfile = 1,
		HideNavigation = 2,
		Fullscreen = 4,
		LayoutStable = 256,
		LayoutHideNavigation = 512,
		LayoutFullscreen = 1024,
		Immersive = 2048,
		ImmersiveSticky = 4096,
	}

	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 128,
		Fullscreen = 1024,
		ForceNotFullscreen = 2048,
	}

	public enum LayoutInDisplayCutoutMode
	{
		Default = 0,
		ShortEdges = 1,
		Never = 2,
	}

	public class View : Java.Lang.Object
	{
		public StatusBarVisibility SystemUiVisibility { get; set; }

		public WindowInsets RootWindowInsets { get; } = new WindowInsets ();
	}

	/// <summary>This device's screen has no cutout.</summary>
	public class WindowInsets : Java.Lang.Object
	{
		public DisplayCutout DisplayCutout => null;
	}

	public sealed class DisplayCutout : Java.Lang.Object
	{
		public int SafeInsetTop { get; }
		public int SafeInsetBottom { get; }
		public int SafeInsetLeft { get; }
		public int SafeInsetRight { get; }
	}

	public class WindowManagerLayoutParams : Java.Lang.Object
	{
		public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
		public WindowManagerFlags Flags { get; set; }
	}

	public class Window : Java.Lang.Object
	{
		public View DecorView { get; } = new View ();

		public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams ();

		/// <summary>
		/// The flag is only recorded in Attributes; on Android the window also acts on it, e.g.
		/// keeping the screen on for KeepScreenOn.
		/// </summary>
		public void AddFlags (WindowManagerFlags flags) => Attributes.Flags |= flags;

		public void ClearFlags (WindowManagerFlags flags) => Attributes.Flags &= ~flags;
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
	}
}
