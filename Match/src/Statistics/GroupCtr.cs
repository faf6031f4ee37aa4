/*
 * Records a seconds value and an order number; Set can overwrite both on an existing group.
 */
namespace Match.Statistics
{
    public class GroupCtr : StatGroup
    {
        public GroupCtr(int seconds, int order) : base("ctr")
        {
            Set(seconds, order);
        }

        public void Set(int seconds, int order)
        {
            Json["seconds"] = seconds;
            Json["order"] = order;
        }
    }
}
