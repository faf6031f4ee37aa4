/*
 * Holds a static Request entry point whose body performs no action.
 */
namespace Match
{
	public static class ReviewController
	{
		public static void Request()
		{
		}
	}
}
