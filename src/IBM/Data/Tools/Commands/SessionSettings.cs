/*
 * Carries a session identifier together with a parameter list and a transaction completion mode.
 * The constructor takes all three unchecked, and properties read or replace each one afterwards.
 */
using System.Collections;

namespace IBM.Data.Tools.Commands
{
	public class SessionSettings
	{

		/// <summary>
		/// Accepts any string, including null or empty, since no check is made.
		/// </summary>
		string m_strSessionID;
		ArrayList m_alParameters;
		DbCommitRollback m_dcrCommitRollback;


		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sessionID">Session ID to close</param>
		/// <param name="alParameters">array list </param>
		/// <param name="dcrCommitRollback">how the transaction is completed</param>
		public SessionSettings( string sessionID, 
				ArrayList alParameters,
				DbCommitRollback  dcrCommitRollback )
		{

			m_strSessionID = sessionID;

			// Stores the caller's list reference, so caller and this object share one ArrayList
			// and edits on either side are seen by both.
			m_alParameters = alParameters;

			m_dcrCommitRollback = dcrCommitRollback;

		}


		// ------------------------------------------------------------------
		// SessionID
		// ------------------------------------------------------------------
		public string SessionID
		{
			get
			{
				return m_strSessionID;
			}
			set
			{
				m_strSessionID = value;
			}
		}


		// ------------------------------------------------------------------
		// Parms
		// ------------------------------------------------------------------
		public ArrayList Parms
		{
			get
			{
				return m_alParameters;
			}
			set
			{
				// Setting Parms to null is allowed; the getter would then return null.
				m_alParameters = value;
			}
		}


		// ------------------------------------------------------------------
		// CommitRollback
		// ------------------------------------------------------------------
		public DbCommitRollback CommitRollback
		{
			get
			{
				return m_dcrCommitRollback;
			}
			set
			{
				m_dcrCommitRollback = value;
			}
		}






	}
}
