/*
 * Names the longboard parameters: size, rows and columns.
 */
namespace Match
{
	public enum LongboardParameter
	{
		Size,
		Rows,
		Columns
	}
}
