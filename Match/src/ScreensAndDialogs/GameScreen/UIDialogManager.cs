using System;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// A dialog opened with named arguments.
	/// </summary>
	public interface IUIDialog
	{
		City City { get; set; }
		void Show(Dictionary<string, object> args);
	}

	/// <summary>
	/// Opens dialogs that take their settings as named arguments.
	/// </summary>
	public static class UIDialogManager
	{
		/// <summary>
		/// The dialog of this kind as this city shows it.
		/// </summary>
		public static T GetSpecificDialog<T>(this City city) where T : IUIDialog, new()
		{
			var dialog = new T();
			dialog.City = city;
			return dialog;
		}

		public static void ShowDialog(IUIDialog dialog, Action<Dictionary<string, object>> setup)
		{
			var args = new Dictionary<string, object>();
			setup?.Invoke(args);
			dialog.Show(args);
		}
	}
}
