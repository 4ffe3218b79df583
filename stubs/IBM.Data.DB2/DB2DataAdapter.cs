// Stand-in for IBM's DB2 .NET provider type DB2DataAdapter, running on PostgreSQL through Npgsql.
using System.Data.Common;

namespace IBM.Data.DB2
{
    /// <summary>
    /// Fills DataSets from, and writes their changes back through, DB2Commands; the work is
    /// DbDataAdapter's. As with any ADO.NET adapter, Fill opens a closed connection and
    /// closes it afterwards.
    /// </summary>
    public sealed class DB2DataAdapter : DbDataAdapter
    {
        private const string OneResultSetShape = "<DA_SHAPE><DA_NUM_RESULT_SETS>1</DA_NUM_RESULT_SETS></DA_SHAPE>";

        private string selectShape;

        public DB2DataAdapter()
        {
        }

        public new DB2Command SelectCommand
        {
            get { return (DB2Command)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new DB2Command InsertCommand
        {
            get { return (DB2Command)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        public new DB2Command UpdateCommand
        {
            get { return (DB2Command)base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        public new DB2Command DeleteCommand
        {
            get { return (DB2Command)base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }

        /// <summary>
        /// XML describing the shape of the select command's result, such as
        /// &lt;DA_SHAPE&gt;&lt;DA_NUM_RESULT_SETS&gt;1&lt;/DA_NUM_RESULT_SETS&gt;&lt;/DA_SHAPE&gt;.
        /// Unless set, the select command is taken to return one result set.
        /// </summary>
        public string SelectShape
        {
            get { return selectShape ?? OneResultSetShape; }
            set { selectShape = value; }
        }
    }
}
