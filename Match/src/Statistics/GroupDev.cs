/*
 * Declares an empty statistics group named "dev" that writes no fields.
 */
namespace Match.Statistics
{
    public class GroupDev : StatGroup
    {
        public GroupDev() : base("dev")
	    {

	    }
	}
}
