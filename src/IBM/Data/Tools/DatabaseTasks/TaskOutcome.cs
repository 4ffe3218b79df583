/*
 * Declares a task outcome enum whose only member, Success, equals zero.
 */
namespace IBM.Data.Tools.DatabaseTasks
{
	public enum TaskOutcome{Success}
}
