/*
 * Declares a command source contract that is hidden from COM. It exposes Reset and SetConnection,
 * which takes a DB2Connection. It also declares six read-only DB2Command properties, each paired
 * with a Create method of the same name.
 */
using System.Runtime.InteropServices;
using IBM.Data.DB2;

namespace IBM.Data.Tools.DatabaseTasks
{
	[ComVisible(false)]
	public interface IDbCommandSource
	{
		void Reset(
			);
		void SetConnection(
			DB2Connection connection);
		DB2Command GetReportCommand
		{
			get;
		}
		DB2Command InitSessionCommand
		{
			get;
		}
		DB2Command SendCommand
		{
			get;
		}
		DB2Command SetSessionCommand
		{
			get;
		}
		DB2Command CleanupCommand
		{
			get;
		}
		DB2Command KillSessionCommand
		{
			get;
		}

		DB2Command CreateReportCommand(
			);
		DB2Command CreateInitSessionCommand(
			);
		DB2Command CreateSendCommand(
			);
		DB2Command CreateSetSessionCommand(
			);
		DB2Command CreateCleanupCommand(
			);
		DB2Command CreateKillSessionCommand(
			);


	}
}
