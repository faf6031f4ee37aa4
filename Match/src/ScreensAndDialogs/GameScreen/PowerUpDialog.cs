using System;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// Offers a power-up the player has none of: a free one is given at once, otherwise the packs
	/// of it are offered for coins. The callback gets the quantity and the price paid.
	/// </summary>
	public class PowerUpDialog : IUIDialog
	{
		public const string TYPE_ARG = "type";
		public const string QUANTITIY_ARG = "quantity";
		public const string PRICE_ARG = "price";
		public const string CALLBACK_ARG = "callback";

		public City City { get; set; }

		public void Show(Dictionary<string, object> args)
		{
			var type = (PowerUpType)args[TYPE_ARG];
			int quantity = args.TryGetValue(QUANTITIY_ARG, out var q) ? Convert.ToInt32(q) : 1;
			float price = args.TryGetValue(PRICE_ARG, out var p) ? Convert.ToSingle(p) : 0f;
			var callback = args.TryGetValue(CALLBACK_ARG, out var c) ? c as Action<int, int> : null;
			if (price <= 0) {
				callback?.Invoke(quantity, 0);
				return;
			}
			PowerUps.ShowPacksPurchaseDialog(City, type, (boughtQuantity, paid) => callback?.Invoke(boughtQuantity, paid));
		}
	}
}
