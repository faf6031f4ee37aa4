/*
 * Local note flags with the explicit values zero, one and two.
 */
namespace Match
{
	public enum LocalNoteFlag
	{
		NONE = 0,
		HEADS_UP_NOTIFICATION = 1,
		PROMPT_ASK_FOR_LIFE = 2
	}
}
