/*
 * Holds per-query settings: a row limit, how the transaction ends, and a list of columns. The row
 * limit comes from the caller in the first constructor, or from DbConfig.GetMaxRows in the second,
 * and either value can be overwritten later through MaxRows.
 */
using System.Collections;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Commands
{
	public class QueryOptions
	{

		int m_lMaxRows;
		DbCommitRollback m_dcrCommitRollback;
		/// <summary>
		/// Created with each instance so Columns never returns null, and with no setter callers
		/// fill this same list in place.
		/// </summary>
		ArrayList m_alColumns = new ArrayList(  );


		public QueryOptions( int lMaxRows, DbCommitRollback  dcrCommitRollback  )
		{

			m_lMaxRows = lMaxRows;

			m_dcrCommitRollback = dcrCommitRollback;

		}


		public QueryOptions( DbCommitRollback dcrCommitRollback )
		{

			// The configured limit is written straight into the field through the out parameter.
			DbConfig.GetMaxRows( out m_lMaxRows );

			m_dcrCommitRollback = dcrCommitRollback;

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


		// ------------------------------------------------------------------
		// MaxRows
		// ------------------------------------------------------------------
		public int MaxRows
		{
			get
			{
				return m_lMaxRows;
			}
			set
			{
				m_lMaxRows = value;
			}
		}


		// ------------------------------------------------------------------
		// Columns
		// ------------------------------------------------------------------
		public ArrayList Columns
		{
			get
			{
					return m_alColumns;
			}
		}





	}
}
