/*
 * Reports whether lives are unlimited and whether content has run out, each as 1 or 0.
 */
namespace Match.Statistics
{
    public class GroupFlags : StatGroup
    {
        public GroupFlags() : base("flags")
	    {
            Json["unlimitedlives"] = The.Progress.InfiniteLives() ? 1 : 0;
            Json["endofcontent"] = The.Progress.IsEndOfContent() ? 1 : 0;
	    }
	}
}
