/*
 * Defines the three transaction outcome choices, NONE through Rollback, numbered zero to two.
 */
using System.Data.OleDb;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.DB2;


namespace IBM.Data.Tools.Commands
{
	public enum DbCommitRollback { NONE = 0, Commit = 1, Rollback = 2 }
}
