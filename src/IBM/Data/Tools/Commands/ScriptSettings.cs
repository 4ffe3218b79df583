/*
 * Bundles what a scripted call needs: script text to run before it, script text to run after it,
 * the call's parameter list and the transaction completion mode. The constructor stores all four
 * as given, with no null or empty checks. Each value can then be read or replaced through its
 * property.
 */
using System.Collections;

namespace IBM.Data.Tools.Commands
{
	public class ScriptSettings
	{

		/// <summary>
		/// Either script may be null or empty here; nothing in this class checks it.
		/// </summary>
		string sPreExecScript;
		string sPostExecScript;
		ArrayList m_alParameters;
		DbCommitRollback m_dcrCommitRollback;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="strPreExecScript">script to run before the call</param>
		/// <param name="strPostExecScript">script to run after the call</param>
		/// <param name="alParameters">array list of parameters for the call</param>
		/// <param name="dcrCommitRollback">how the transaction is completed</param>
		public ScriptSettings( string strPreExecScript, string strPostExecScript,
				ArrayList alParameters,
				DbCommitRollback  dcrCommitRollback )
		{

			sPreExecScript = strPreExecScript;

			sPostExecScript = strPostExecScript;

			// Only the reference is stored, so later changes the caller makes to this ArrayList
			// show through Parms, and the reverse.
			m_alParameters = alParameters;

			m_dcrCommitRollback = dcrCommitRollback;

		}


		// ------------------------------------------------------------------
		// PreExecScript
		// ------------------------------------------------------------------
		public string PreExecScript
		{
			get
			{
				return sPreExecScript;
			}
			set
			{
				sPreExecScript = value;
			}
		}


		// ------------------------------------------------------------------
		// PostExecScript
		// ------------------------------------------------------------------
		public string PostExecScript
		{
			get
			{
				return sPostExecScript;
			}
			set
			{
				sPostExecScript = value;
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
				// Replacing the list swaps the reference; the previous list is left untouched for
				// whoever else holds it.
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
