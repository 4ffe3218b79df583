/*
 * Declares three execution modes with implicit values zero, one and two.
 */
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.DatabaseTasks
{
	public enum ExecutionMode{Primary,Secondary,Tertiary}
}
