/*
 * An alert dialog telling the player the purchase did not complete.
 */
using Lime;

namespace Match
{
	public class PurchaseCancelledDialog : AlertDialog
	{
		public PurchaseCancelledDialog()
			: base("[]The purchase was not completed.")
		{
		}
	}
}
