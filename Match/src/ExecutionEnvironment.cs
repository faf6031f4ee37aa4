/*
 * Lists three execution environments: QA, Stage and Production, in that order.
 */
namespace Match
{
	public enum ExecutionEnvironment
	{
		QA,
		Stage,
		Production
	}
}
