/*
 * Declares the callback shape for scheduling a notification message after a number of seconds
 * under an id.
 */
namespace Match
{
	public delegate void ScheduleNotificationDelegate(string message, int seconds, int id);
}
