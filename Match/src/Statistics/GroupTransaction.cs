/*
 * Describes a transaction: the spend and collect text are written only when not blank, and the two
 * flags are written as 1 or 0.
 */
using Lime;

namespace Match.Statistics
{
    public class GroupTransaction : StatGroup
    {
        public GroupTransaction(string spend, string collect, bool isFree, bool isIap) : base("transaction")
	    {
            if(!spend.IsNullOrWhiteSpace())
	            Json["spend"] = spend;
            if(!collect.IsNullOrWhiteSpace())
	            Json["collect"] = collect;
            Json["isfree"] = isFree ? 1 : 0;
            Json["isiap"] = isIap ? 1 : 0;
	    }
	}
}
