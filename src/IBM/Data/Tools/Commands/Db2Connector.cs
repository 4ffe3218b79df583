/*
 * Wraps a DB2 ADO.NET connection, one reusable command object and an optional transaction, and
 * turns SQL text, procedure calls and an assembly upload into DataSets or out values. The public
 * constructor builds the connection string from CatalogOptions; the query entry points then route
 * through ProcessSql, ProcessSqlParam or ProcessSqlRowsAffected, which share adoCommand,
 * objectPrefix and adoTransaction, so each call overwrites the text, type and parameters left by
 * the previous one. Paths that use ExecuteNonQuery need the connection opened first with Open,
 * while adapter-based paths go through DbDataAdapter.Fill. The catalog getters take their SQL from
 * virtual Build methods that return null at this level, so they depend on a derived class
 * supplying statements.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Xml;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Commands
{
    /// <summary> 
    /// Database connection class.
    /// </summary> 
    /// <remarks>
    /// This class provides the basic original connection and command
    /// functions required by the VS Database server explorer plug-in.
    /// </remarks>
    public class Db2Connector
    {
        /// <summary>
        /// Set from CatalogOptions or fixed by the private constructor; InstallAssembly compares it
        /// with the version to choose the install routine.
        /// </summary>
        protected DbPlatformName platformName;  // server platform
        protected DbPlatformVersion platformVersion; // server platform version
        /// <summary>
        /// Stays null when the public constructor gets a null CatalogOptions, which makes Open and
        /// Close throw.
        /// </summary>
        protected DB2Connection adoConnection  = null;
        /// <summary>
        /// While non-null, every query helper enlists adoCommand in this transaction before
        /// executing.
        /// </summary>
        protected DB2Transaction adoTransaction;
        /// <summary>
        /// Single command shared by all helpers and InstallAssembly; it is created by the public
        /// constructor, and each user clears its parameters and rewrites its text before running.
        /// </summary>
        protected DB2Command adoCommand; // command object
        /// <summary>
        /// When non-empty, prepended verbatim with no separator to SQL text; ProcessSqlParam skips
        /// it for stored procedure calls.
        /// </summary>
        string objectPrefix; // object prefix
        /// <summary>
        /// First choice for qualifying an unqualified procedure name and for the build owner in
        /// BuildProcedureCall.
        /// </summary>
        string defaultSchema; // default schema name
        /// <summary>
        /// Last fallback, after defaultSchema and ownerName, for procedure qualification and build
        /// owner.
        /// </summary>
        string authId; // for authid in define
        /// <summary>
        /// Second fallback, between defaultSchema and authId, in BuildProcedureCall.
        /// </summary>
        internal string ownerName; // for authid in ddl generation
        /// <summary>
        /// Static, so every instance writes to the same loggers; sqlTrace covers the SQL helpers
        /// and TestConnection, routineTrace covers BuildProcedureCall.
        /// </summary>
        private static TraceLogger sqlTrace = new TraceLogger();
        private static TraceLogger routineTrace = new TraceLogger() ;
        // used by external user to create their own connection
        public Db2Connector(CatalogOptions inCi)
        {

            // With null input nothing is created, so the connection and command stay null.
            if( null != inCi )
            {
                // we have connection info
                string sConn = "";

                // create connection
                adoConnection = new DB2Connection();
                // Owner is taken only when non-empty, so an empty owner leaves ownerName null and
                // it drops out of the fallback chain.
                if( inCi.GetOwner() != null && ( inCi.GetOwner().Length != 0 ) )
                {
                    ownerName = inCi.GetOwner();
                }


                if( (inCi.GetUserId() != null) && ( inCi.GetUserId().Length != 0) )
                {
                    authId = inCi.GetUserId();
                }

                // Each accepted piece is added as key=value followed by a semicolon; server "H"
                // and database "D" with no credentials give "server=H;database=D;".
                if (NameValidator.IsValid(inCi.GetServer()))
                    sConn += "server=" + inCi.GetServer() + ";";

                 // The user id is recorded as authId and also written into the connection string.
                 if ((null != inCi.GetUserId()) && (inCi.GetUserId().Length != 0 )){
                     authId = inCi.GetUserId();

                    sConn += "user id=" + inCi.GetUserId() + ";";
                 }

                 if ((null != inCi.GetPassword()) && (inCi.GetPassword().Length != 0 )){
                    sConn += "password=" + inCi.GetPassword() + ";";
                 }

                   if (NameValidator.IsValid(inCi.GetDatabase()))
                    sConn += "database=" + inCi.GetDatabase() + ";";

                // Options are appended raw after the keyed pieces, so they must already be in
                // key=value; form.
                if (NameValidator.IsValid(inCi.GetOptions()))
                    sConn += inCi.GetOptions();
                // Read through a property rather than a getter; an empty string is copied as is,
                // only null keeps the default.
                if (inCi.DefaultSchema != null)
                    defaultSchema = inCi.DefaultSchema;
                // If no piece was accepted the connection string is set to null rather than left
                // as an empty string.
                if (sConn.Length != 0)
                    adoConnection.ConnectionString = sConn;
                else
                    adoConnection.ConnectionString = null;

                // set name and version properties
                platformName = inCi.GetPlatformName();
                platformVersion = inCi.GetPlatformVersion();

                // create command object
                adoCommand = new DB2Command();
            }
        }

        /// <summary>
        /// Builds a fixed connection for DB2 LUW 9.1 from the three values; it creates no command
        /// object, and the fourth argument becomes ownerName.
        /// </summary>
        private Db2Connector(string dbName, string user, string pwd, String auth)
        {
            // create connection using parms
            adoConnection = new DB2Connection();
            // Keys are joined without a trailing semicolon, giving for example "database=D;user
            // id=U;password=P".
            adoConnection.ConnectionString = "database=" + dbName + ";user id=" + user + ";password=" + pwd;

            // assume we are 9.1 db2luw
            platformName = DbPlatformName.DB2LUW;
            platformVersion = DbPlatformVersion.DB2LUW_VERSION_91;

            // keep authid
            authId = user;
            ownerName = auth;
        }

        // open the connection
        public void Open()
        {
            // Throws a plain Exception rather than a DB2 error when no connection object exists.
            if (null == adoConnection)
            {
                throw new Exception("IBM.Data.Tools.db2vdbax: adoConn obj is NULL");
            }

            // Opening is left to the caller; ExecuteNonQuery in ProcessSqlRowsAffected and
            // InstallAssembly needs the connection already open.
            adoConnection.Open();
        }

        // close the connection   
        public void Close()
        {
            if (null == adoConnection)
            {
                throw new Exception("IBM.Data.Tools.db2vdbax: adoConn obj is NULL");
            }

             adoConnection.Close();
        }

        // commit the transaction
        public void CommitTransaction()
        {
            // Commit silently does nothing when there is no transaction, no connection or the
            // connection is not open, so callers get no signal in those cases.
            if( null == adoTransaction )
                return;
            if( null == adoConnection )
                return;
            if( adoConnection.State != ConnectionState.Open )
                return;
            adoTransaction.Commit();
        }

        // rollback the transaction
        public void RollbackTransaction()
        {
            // Same silent guards as CommitTransaction.
            if( null == adoTransaction )
                return;
            if( null == adoConnection )
                return;
            if( adoConnection.State != ConnectionState.Open )
                return;
            adoTransaction.Rollback();
        }

        // begin a new transaction
        public void BeginTransaction()
        {
            // Needs an open connection; the new transaction replaces the field and is picked up by
            // the next helper call.
            adoTransaction = adoConnection.BeginTransaction();
        }

        // begin a new transaction
        public void BeginTransaction(IsolationLevel lvl)
        {
            // Same as the parameterless overload but with the given isolation level.
            adoTransaction = adoConnection.BeginTransaction(lvl);
        }


        /// <summary>
        /// Exposes the underlying connection, which is null when construction had no
        /// CatalogOptions.
        /// </summary>
        public DB2Connection AdoConn
        {
            get
            {
                return adoConnection;
            }
        }
        // PlatformName property
        public DbPlatformName PlatformName
        {
            get
            {
                return platformName;
            }
            set
            {
                // Changing the name here changes which routine InstallAssembly calls.
                platformName = value;
            }
        }

        // PlatformVersion property
        public DbPlatformVersion PlatformVersion
        {
             get
             {
                    return platformVersion;
             }
            set
            {
                // Read back through the property by InstallAssembly when choosing the install
                // routine.
                platformVersion = value;
            }
        }

        // the connection's default schema
        public string SchemaName
        {
            get
            {
                // Only filled from CatalogOptions.DefaultSchema, so it is null after the private
                // constructor.
                return defaultSchema;
            }
        }

        // test a connection: the server's product and version, or the error text and a negative code
        public void TestConnection(string connectionString, string userId, string password, string requestId,
            out string serverInfo, out string errorMessage, out int returnCode)
        {
            // Outs are reset first so a successful test leaves errorMessage null and returnCode 0.
            serverInfo = null;
            errorMessage = null;
            returnCode = 0;
            // A null connection string counts as empty, and credentials are appended with a
            // leading semicolon: "database=D" with user U gives "database=D;user id=U".
            string sConn = (connectionString != null) ? connectionString : "";
            if (NameValidator.IsValid(userId))
                sConn += ";user id=" + userId;
            if (NameValidator.IsValid(password))
                sConn += ";password=" + password;
            // Only the request id is traced, not the connection string.
            sqlTrace.TraceInfo(40, "connection test " + requestId);

            // A separate connection is used, so the instance's adoConnection, command and
            // transaction are left untouched.
            DB2Connection testConnection = new DB2Connection();
            try
            {
                testConnection.ConnectionString = sConn;
                testConnection.Open();
                DB2Command levelCommand = new DB2Command();
                levelCommand.Connection = testConnection;
                levelCommand.CommandText = "SELECT SERVICE_LEVEL FROM SYSIBMADM.ENV_INST_INFO";
                // A query with no row yields null; a non-string value makes the cast throw, which
                // the general catch reports as -1.
                serverInfo = (string)levelCommand.ExecuteScalar();
            }
            catch (DB2Exception e)
            {
                // The first error's native code is returned when negative, otherwise -1; native
                // error -5 gives -5, while 0, a positive code or an empty error list gives -1.
                returnCode = (e.Errors.Count != 0 && e.Errors[0].NativeError < 0) ? e.Errors[0].NativeError : -1;
                // errorMessage starts null, which string concatenation treats as empty, so entries
                // read "0: ...", "1: ..." joined with no separator.
                for (int i = 0; i < e.Errors.Count; i++)
                    errorMessage += i + ": " + CNLS.loadString("GeneralError") + ": " + e.Errors[i].Message + ": " + e.Errors[i].SQLState;
            }
            catch (Exception e)
            {
                returnCode = -1;
                errorMessage = e.Message;
            }
            finally
            {
                // Runs on success and failure so the test connection is released in every case.
                testConnection.Close();
            }
        }

        // get db2transaction object
        public DB2Transaction AdoTrans
        {
            get
            {
                return adoTransaction;
            }
            set
            {
               // Lets outside code replace the transaction that the helpers enlist their command
               // in.
               adoTransaction = value;
            }

        }

        // process sql command
        // iTableName = the table name for the dataset table
        // iSql = the sql to be processed
        private DataSet ProcessSql(string iTableName, string iSql)
        {
            // Runs plain SQL text with no parameters and returns the adapter's result tables.
            string sql = null;
            int db2Timeout;

            sqlTrace.TraceEntry("processSql", TraceLogger.TraceLevel.ALL, 1, "DbConn.cs", 10);
            // Text rejected by NameValidator returns null before the shared command is touched.
            if (!NameValidator.IsValid(iSql))
                return null;

            // The prefix and the SQL are joined with nothing between them, so the prefix must end
            // with its own separator.
            if (objectPrefix != null && objectPrefix.Length != 0)
            {
                sql = objectPrefix;
                sql += iSql;
            }
            else
                sql = iSql;

            // pass it on
            adoCommand.CommandText = sql;
            adoCommand.CommandType = CommandType.Text;
            // The command is shared, so parameters left by an earlier call are removed.
            adoCommand.Parameters.Clear();
            sqlTrace.TraceInfo(15, sql);
            adoCommand.Connection = adoConnection;

            // calculate the command timeout
            db2Timeout = 30;
            // The timeout in seconds is reread from DbConfig on each call, so a changed setting
            // applies to the next query.
            DbConfig.GetCommandTimeout(out db2Timeout);

            adoCommand.CommandTimeout = db2Timeout;

            if (adoTransaction != null)
                adoCommand.Transaction = adoTransaction;

            // process the sql for a result dataset
            DB2DataAdapter adapter = new DB2DataAdapter();
            adapter.SelectCommand = adoCommand;

            DataSet r = new DataSet();
            // Fill names the first result table iTableName and any further result sets
            // iTableName1, iTableName2 and so on; per ADO.NET it opens a closed connection for the
            // call and closes it again.
            adapter.Fill(r, iTableName);
            sqlTrace.TraceExit(17, 0);

            // return result dataset
            return r;
        }

        // process sql command
        // iTableName = the table name for the dataset table
        // iSql = the sql to be processed
        // iParms = the params for the sql (SP calls)
        // iIsProcedure = a flag that marks the sql as a stored procedure call
        private DataSet ProcessSqlParam(string iTableName, string iSql, ArrayList iParms,
            bool iIsProcedure)
        {
            // Reads the configured timeout and delegates to the overload that takes an explicit
            // timeout.
            int cmdTimeout = 30;
            DbConfig.GetCommandTimeout(out cmdTimeout);

            return ProcessSqlParam(iTableName, iSql, iParms,
                iIsProcedure, cmdTimeout);
        }

        // process sql command
        // iTableName = the table name for the dataset table
        // iSql = the sql to be processed
        // iParms = the params for the sql (SP calls)
        // iIsProcedure = a flag that marks the sql as a stored procedure call
        // iCmdTimeout = the timeout in secs for the command
        private DataSet ProcessSqlParam(string iTableName, string iSql, ArrayList iParms, 
                            bool iIsProcedure, int iCmdTimeout)
        {
            string sql = null;
            DB2DataAdapter adapter;
            DataSet r;
            int maxRows;

            sqlTrace.TraceEntry("processSqlParam", TraceLogger.TraceLevel.ALL, 1, "DbConn.cs", 20);
            if (!NameValidator.IsValid(iSql))
                return null;
            // Unlike ProcessSql, an invalid table name also returns null.
            if (!NameValidator.IsValid(iTableName))
                return null;

            // prep the command object for the sql
            adoCommand.Connection = adoConnection;
            adoCommand.CommandTimeout = iCmdTimeout;

            // For procedure calls the command text is the procedure name, so the prefix is not
            // added.
            if (objectPrefix != null && objectPrefix.Length != 0 && !iIsProcedure)
            {
                sql = objectPrefix;
                sql += iSql;
            }
            else
                sql = iSql;

            adoCommand.CommandText = sql;
            sqlTrace.TraceInfo(25, sql);

            // process based on sql type parm
            if (iIsProcedure)
                adoCommand.CommandType = CommandType.StoredProcedure;
            else
                adoCommand.CommandType = CommandType.Text;

            if (adoTransaction != null)
                adoCommand.Transaction = adoTransaction;

            adapter = new DB2DataAdapter();
            adapter.SelectCommand = adoCommand;
            // Caller parameters are attached after clearing; output values are written back into
            // these same objects, which is what the loop further down reads.
            adoCommand.Parameters.Clear();

            if (iParms != null)
            {
                foreach (DB2Parameter parm in iParms)
                {
                    adapter.SelectCommand.Parameters.Add(parm);
                }
            }

            // dataset to return
            r = new DataSet();

            // init the max row count
            maxRows = -1;
            // A negative limit means fill everything; otherwise only the first maxRows records
            // from record 0 are loaded, so a limit of 100 over 250 rows keeps 100.
            DbConfig.GetMaxRows(out maxRows);

            // get the dataset
            if (maxRows < 0)
                adapter.Fill(r, iTableName);
            else
                adapter.Fill(r, 0, maxRows, iTableName);

            // get the output parms
            if (iParms != null && iParms.Count != 0)
            {
                // Parameter values are gathered into output, return and input tables named from
                // RoutineConstant and NAME or VALUE columns, alongside the result tables.
                DataTable outTable = new DataTable(RoutineConstant.OUTPUT.ToString());
                outTable.Columns.Add(RoutineConstant.OUTPUT.ToString());
                DataTable retTable = new DataTable(RoutineConstant.RETURN.ToString());
                retTable.Columns.Add(RoutineConstant.RETURN.ToString());
                DataRow newRow = null;
                DataTable inTable = new DataTable(RoutineConstant.INPUT.ToString());
                inTable.Columns.Add(CacheElem.NAME.ToString());
                inTable.Columns.Add(CacheElem.VALUE.ToString());

                foreach (DB2Parameter pm in iParms)
                {
                    switch (pm.Direction)
                    {
                        // An input row is added even when its value is DBNull, but then its name
                        // and value cells stay empty.
                        case ParameterDirection.Input:
                            newRow = inTable.NewRow();
                            if (pm.Value != System.DBNull.Value)
                            {
                                newRow[CacheElem.NAME.ToString()] = pm.ParameterName;
                                newRow[CacheElem.VALUE.ToString()] = pm.Value;
                            }
                            inTable.Rows.Add(newRow);
                            break;
                        // Output and input-output values are added only when not DBNull, and carry
                        // no parameter name, so rows follow parameter order.
                        case ParameterDirection.Output:
                        case ParameterDirection.InputOutput:
                            newRow = outTable.NewRow();
                            if (pm.Value != System.DBNull.Value)
                            {
                                newRow[RoutineConstant.OUTPUT.ToString()] = pm.Value;
                                outTable.Rows.Add(newRow);
                            }
                            break;
                        // A return value is added only when not DBNull.
                        case ParameterDirection.ReturnValue:
                            newRow = retTable.NewRow();
                            if (pm.Value != System.DBNull.Value)
                            {
                                newRow[RoutineConstant.RETURN.ToString()] = pm.Value;
                                retTable.Rows.Add(newRow);
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Each extra table is added only if it received rows, after the result tables, in
                // the order output, return, input.
                if (outTable.Rows.Count != 0)
                    r.Tables.Add(outTable);
                if (retTable.Rows.Count != 0)
                    r.Tables.Add(retTable);
                if (inTable.Rows.Count != 0)
                    r.Tables.Add(inTable);
            }

            sqlTrace.TraceExit(27, 0);
            return r;
        }

        // install an assembly on the server thru a routine call
        public void InstallAssembly(string inAssemblyFile, string inDirName,
                        string inAssemblyName, string inAssemblyGuid, 
                        out string aExternalFile, out string resultMessage,
                        out int resultCode)
        {
            int fileLen;
            byte[] assemblyBuf;
            int bytesRead;

            // Result codes: -2 missing file, -4 empty file, -5 short read, -1 any exception,
            // otherwise the code reported by the server routine.
            aExternalFile = "";
            resultMessage = "";
            resultCode = 0;

            try
            {
                if (!File.Exists(inAssemblyFile))
                {
                    resultCode = -2;
                    resultMessage = CNLS.loadString("AssemblyNotFound", new String[] { inAssemblyFile });
                    return;
                }

                // read the assembly
                FileStream fs = new FileStream(inAssemblyFile, FileMode.Open, FileAccess.Read);
                try
                {
                    // The whole file is read into memory in a single Read call; a read that
                    // returns fewer bytes is reported as -5 rather than retried.
                    fileLen = (int)fs.Length;
                    if (fileLen == 0)
                    {
                        resultCode = -4;
                        resultMessage = CNLS.loadString("AssemblyNoLength", new String[] { inAssemblyFile });
                        return;
                    }

                    assemblyBuf = new byte[fileLen];
                    bytesRead = fs.Read(assemblyBuf, 0, fileLen);
                }
                finally
                {
                    // The finally also runs on the -4 early return, so the stream is closed on
                    // every path out of the read.
                    fs.Close();
                }

                if (bytesRead != fileLen)
                {
                    resultCode = -5;
                    resultMessage = CNLS.loadString("AssemblyCantReadAll", new String[] { inAssemblyFile });
                    return;
                }

                // pick the install routine
                if (platformName == DbPlatformName.DB2LUW && PlatformVersion == DbPlatformVersion.IBMDATA_V8)
                    adoCommand.CommandText = "db2psmdr!InstallAssembly";
                else
                    adoCommand.CommandText = "SYSPROC.DNET_INSTALLASSEMBLY";

                // set up to install thru call
                adoCommand.CommandType = CommandType.StoredProcedure;

                // The shared command is reconfigured here, so its previous text, type and
                // parameters are lost.
                adoCommand.Connection = adoConnection;
                adoCommand.Parameters.Clear();
                // Seven parameters in call order: directory, name and GUID text, the assembly as a
                // BLOB of up to 4194304 bytes, then external file name, result code and result
                // text as outputs.
                adoCommand.Parameters.Add( new DB2Parameter("INDIRNAME", DB2Type.VarChar, 1024, ParameterDirection.Input, true, 0, 0, "INDIRNAME", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("INASSEMBLYNAME", DB2Type.VarChar, 1024, ParameterDirection.Input, true, 0, 0, "INASSEMBLYNAME", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("INASSEMBLYGUID", DB2Type.VarChar, 1024, ParameterDirection.Input, true, 0, 0, "INASSEMBLYGUID", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("INASSEMBLYBIN", DB2Type.Blob, 4194304, ParameterDirection.Input, true, 0, 0, "INASSEMBLYBIN", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("OUTASSEMBLYEXTERNAL", DB2Type.VarChar, 1024, ParameterDirection.Output, true, 0, 0, "OUTASSEMBLYEXTERNAL", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("OUTRESULTCODE", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, "OUTRESULTCODE", DataRowVersion.Current, null) );
                adoCommand.Parameters.Add( new DB2Parameter("OUTRESULTTOKEN", DB2Type.VarChar, 1024, ParameterDirection.Output, true, 0, 0, "OUTRESULTTOKEN", DataRowVersion.Current, null) );

                adoCommand.Parameters["INDIRNAME"].Value = inDirName;
                adoCommand.Parameters["INASSEMBLYNAME"].Value = inAssemblyName;
                adoCommand.Parameters["INASSEMBLYGUID"].Value = inAssemblyGuid;
                // Output text buffers are sized to 1024 so server values up to that length come
                // back whole.
                adoCommand.Parameters["OUTASSEMBLYEXTERNAL"].Size = 1024;
                adoCommand.Parameters["OUTASSEMBLYEXTERNAL"].Value = null;
                adoCommand.Parameters["OUTRESULTCODE"].Value = 0;
                adoCommand.Parameters["OUTRESULTTOKEN"].Size = 1024;
                adoCommand.Parameters["OUTRESULTTOKEN"].Value = null;
                adoCommand.Parameters["INASSEMBLYBIN"].Value = assemblyBuf;

                // Unlike the adapter paths, ExecuteNonQuery needs the connection already opened by
                // Open.
                adoCommand.ExecuteNonQuery();

                // parse results
                aExternalFile = adoCommand.Parameters["OUTASSEMBLYEXTERNAL"].Value.ToString();

                // The code is parsed from its string form; a DBNull value gives an empty string,
                // which fails to convert and is reported by the general catch as -1.
                resultCode = System.Convert.ToInt32 (adoCommand.Parameters["OUTRESULTCODE"].Value.ToString());

                resultMessage = adoCommand.Parameters["OUTRESULTTOKEN"].Value.ToString();
            }
            catch (DB2Exception e)
            {
                // DB2 errors add native error and source to each entry, more detail than
                // TestConnection gives; resultMessage starts as "" so entries accumulate.
                resultCode = -1;
                for (int i = 0; i < e.Errors.Count; i++)
                {
                    resultMessage +=
                        i + ": " +
                        CNLS.loadString("GeneralError") + ": " +
                        e.Errors[i].Message + ": " +
                        e.Errors[i].NativeError + ": " +
                        e.Errors[i].Source + ": " +
                        e.Errors[i].SQLState;
                }
            }
            catch (Exception e)
            {
                resultCode = -1;
                resultMessage = e.Message;
            }
        }
        
        // process sql command with rowsaffected
        // iTableName = the table name for the dataset table
        // iSql = the sql to be processed
        // iParms = the params for the sql
        private DataSet ProcessSqlRowsAffected(string iTableName, string iSql, ArrayList iParms)
        {
            // Runs a data-changing statement and wraps its affected-row count in a DataSet instead
            // of returning rows.
            string sql = null;
            int db2Timeout;
            int rowsAffected;

            sqlTrace.TraceEntry("processSqlRowsAffected", TraceLogger.TraceLevel.ALL, 1, "DbConn.cs", 30);
            if (!NameValidator.IsValid(iSql))
                return null;
            if (!NameValidator.IsValid(iTableName))
                return null;

            // Same verbatim prefix rule as ProcessSql.
            if (objectPrefix != null && objectPrefix.Length != 0)
            {
                sql = objectPrefix;
                sql += iSql;
            }
            else
                sql = iSql;

            adoCommand.CommandText = sql;
            adoCommand.CommandType = CommandType.Text;

            sqlTrace.TraceInfo(35, sql);
            // pass it on
            adoCommand.Connection = adoConnection;
            db2Timeout = 30;
            DbConfig.GetCommandTimeout(out db2Timeout);

            adoCommand.CommandTimeout = db2Timeout;

            if (adoTransaction != null)
                adoCommand.Transaction = adoTransaction;

            adoCommand.Parameters.Clear();
            if (iParms != null)
            {
                foreach (DB2Parameter parm in iParms)
                {
                    adoCommand.Parameters.Add(parm);
                }
            }

            // Needs an open connection, since ExecuteNonQuery does not open it as Fill does.
            rowsAffected = adoCommand.ExecuteNonQuery();

            // The DataSet takes iTableName as its name and holds one table and column named
            // SQLROWSAFFECTED; an UPDATE touching 3 rows gives one row with "3", as the untyped
            // column defaults to string.
            DataSet r = new DataSet( iTableName );
            DataTable rowsAffectedTable = new DataTable( SqlStatement.SQLROWSAFFECTED.ToString() );
            rowsAffectedTable.Columns.Add( SqlStatement.SQLROWSAFFECTED.ToString() );
            DataRow rowsAffectedRow = rowsAffectedTable.NewRow();
            rowsAffectedRow[ SqlStatement.SQLROWSAFFECTED.ToString() ] = rowsAffected;
            rowsAffectedTable.Rows.Add( rowsAffectedRow );
            r.Tables.Add( rowsAffectedTable );
            sqlTrace.TraceExit(37, 0);

            return r;
        }


        // get dataset for printing stmts
        // input: query type, column name and possible table name
        // output: the statment to print (view defn, create table, create indexes)
        public DataSet GetObjectData(ObjectType inType, FilterCriteria inFilter)
        {
            // The result table is named after the object type, so callers look it up by that name.
            string sql = this.BuildSelectStatement(inType, inFilter);
            return this.ProcessSql(inType.ToString(), sql);
        }

        public DataSet GetObjectDataByName(ObjectType inType, string inSchema, string inName)
        {
            string sql = this.BuildSelectStatementByName( inType, inSchema, inName );
            return this.ProcessSql( inType.ToString(), sql );
        }
        public DataSet GetColumnsByName(ObjectType inType, string inSchema,
            string inName)
        {
            string sql = this.BuildObjectStatementByName( inType, inSchema, inName );
            // Column results are named COLUMN whichever object type was asked for.
            return this.ProcessSql(DbDataSetFormat.COLUMN.ToString(), sql);
        }

        // this overload handles the old way of getting cols
        public DataSet GetColumnsByCriteria(ObjectType inType, FilterCriteria inFilter)
        {
            string sql = this.BuildObjectStatement( inType, inFilter );
            return this.ProcessSql(DbDataSetFormat.COLUMN.ToString(), sql);
        }
        public DataSet ExecuteQuery(string inStmt)
        {
            // Routed through ExecuteSql without parameters, so INSERT, UPDATE and DELETE text here
            // still returns the rows-affected set.
            return this.ExecuteSql( inStmt, null );
        }

        // process any statements aside from those handled by queries
        // that is, insert, delete, etc
        public DataSet ExecuteSql(string inStmt, ArrayList inParms)
        {
            DataSet r = null;
            // Only the first space-separated token is checked, case-insensitively, against the
            // SqlStatement INSERT, UPDATE and DELETE names; "delete from T" takes the
            // rows-affected path, while text with a leading space yields an empty first token and
            // is run as a query.
            string[] stmtToks = inStmt.Split( ' ' );
            if( stmtToks.Length == 0 )
                r = this.ProcessSqlParam(RoutineConstant.RESULTSET.ToString(), inStmt, inParms, false);
            else if (string.Compare(stmtToks[0], SqlStatement.INSERT.ToString(), true) == 0
                || string.Compare(stmtToks[0], SqlStatement.UPDATE.ToString(), true) == 0
                || string.Compare(stmtToks[0], SqlStatement.DELETE.ToString(), true) == 0)
                r = this.ProcessSqlRowsAffected(RoutineConstant.RESULTSET.ToString(), inStmt, inParms);
            else
                r = this.ProcessSqlParam(RoutineConstant.RESULTSET.ToString(), inStmt, inParms, false);
            // Queries go to ProcessSqlParam as text, not as procedure calls, so the prefix is
            // applied.
            return r;
        }

        // build and run the call of the sql procedure build utility
        // CALL <utility> (function, procedure name, source, bind options,
        //      compile options, precompile options, prelink options, link options,
        //      runtime options, source data set, build owner, build utility, return code)
        public DataSet BuildProcedureCall(string iSource, string iProcName, XmlDocument iOptions,
            SPBuildOptions iBuildOption)
        {
            string optionPath;
            string value;
            string callStmt;
            ArrayList parms;
            DB2Parameter parm;
            int offs;
            DataSet returnSet = null;

            routineTrace.TraceEntry("executeSQL390", TraceLogger.TraceLevel.ALL, 1, "DbConn.cs", 50);
            // NONE returns null without running anything.
            if (iBuildOption == SPBuildOptions.NONE)
                return returnSet;

            // all but a level query need a procedure name
            if (iBuildOption != SPBuildOptions.QUERYLEVEL && (iProcName == null || iProcName.Length == 0))
                return returnSet;

            // a build needs the options
            if ((iBuildOption == SPBuildOptions.BUILD || iBuildOption == SPBuildOptions.REBUILD
                || iBuildOption == SPBuildOptions.BUILD_DEBUG) && iOptions == null)
                return returnSet;

            // Relative path built from enum names; each option is read at this path plus the
            // option's own element name.
            optionPath = CacheElem.SP_BUILD.ToString() + "/" + Options390.OPTIONS390.ToString() + "/";
            routineTrace.TraceInfo(51, optionPath);
            if (iOptions != null)
                routineTrace.TraceInfo(51, iOptions.OuterXml);

            // the build utility to call
            value = null;
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.BUILD_UTILITY.ToString());

            callStmt = "CALL ";
            // The called utility comes from the document, then DbConfig, then SYSPROC.DSNTPSMP
            // when neither gives a non-empty name.
            if (value != null && value.Length != 0)
            {
                routineTrace.TraceInfo(52, value);
                callStmt += value;
            }
            else
            {
                bool found = DbConfig.GetBuildUtility(out value);
                if (!found || value == null || value.Length == 0)
                    value = "SYSPROC.DSNTPSMP";
                callStmt += value;
            }

            // the options below come from the options document alone
            value = null;
            // Thirteen markers match the thirteen parameters added below; binding is positional,
            // so adding order must not change.
            callStmt += " (?,?,?,?,?,?,?,?,?,?,?,?,?)";
            routineTrace.TraceInfo(52, callStmt);
            parms = new ArrayList();

            // function
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 20;
            parm.Direction = ParameterDirection.Input;
            // The function is sent as the enum's name text.
            parm.Value = iBuildOption.ToString();
            parms.Add(parm);
            routineTrace.TraceInfo(54, (string)parm.Value);

            // procedure name
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 27;
            parm.Direction = ParameterDirection.Input;
            if (iProcName == null || iProcName.Length == 0)
            {
                parm.Value = "";
            }
            else
            {
                // A name with a dot after its first character is sent as is; otherwise it is
                // qualified with defaultSchema, ownerName or authId in that order, so "P1" with
                // default schema "S" becomes "S.P1".
                offs = iProcName.IndexOf(".");
                if (offs > 0)
                    parm.Value = iProcName;
                else if (defaultSchema != null && defaultSchema.Length != 0)
                    parm.Value = defaultSchema + "." + iProcName;
                else if (ownerName != null && ownerName.Length != 0)
                    parm.Value = ownerName + "." + iProcName;
                else if (authId != null && authId.Length != 0)
                    parm.Value = authId + "." + iProcName;
            }
            routineTrace.TraceInfo(56, (string)parm.Value);
            parms.Add(parm);

            // procedure source
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 32672;
            parm.Direction = ParameterDirection.Input;
            // Source text is sent only for the build functions; others send an empty string.
            if (iBuildOption == SPBuildOptions.BUILD || iBuildOption == SPBuildOptions.REBUILD
                || iBuildOption == SPBuildOptions.BUILD_DEBUG)
                parm.Value = iSource;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(58, (string)parm.Value);

            // bind options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 1024;
            parm.Direction = ParameterDirection.Input;
            // value is read fresh only when a document exists; the reset above keeps the utility
            // name from leaking into this slot when none does.
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.BIND_OPTIONS.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(60, (string)parm.Value);

            // compile options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 225;
            parm.Direction = ParameterDirection.Input;
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.COMPILE_OPTIONS.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(62, (string)parm.Value);

            // precompile options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 225;
            parm.Direction = ParameterDirection.Input;
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.PRECOMPILE_OPTIONS.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(64, (string)parm.Value);

            // prelink options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 225;
            parm.Direction = ParameterDirection.Input;
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.PRELINK_OPTIONS.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(66, (string)parm.Value);

            // link options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 225;
            parm.Direction = ParameterDirection.Input;
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.LINK_OPTIONS.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(68, (string)parm.Value);

            // runtime options
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 32672;
            parm.Direction = ParameterDirection.Input;
            // Runtime options and the source data set are sent empty in every call.
            parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(70, (string)parm.Value);

            // source data set
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 80;
            parm.Direction = ParameterDirection.Input;
            parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(72, (string)parm.Value);

            // build owner
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 8;
            parm.Direction = ParameterDirection.Input;
            // The owner uses the same precedence as name qualification and falls back to an empty
            // string.
            if (defaultSchema != null && defaultSchema.Length != 0)
                parm.Value = defaultSchema;
            else if (ownerName != null && ownerName.Length != 0)
                parm.Value = ownerName;
            else if (authId != null && authId.Length != 0)
                parm.Value = authId;
            else
                parm.Value = "";
            parms.Add(parm);
            routineTrace.TraceInfo(74, (string)parm.Value);

            // build utility
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 18;
            parm.Direction = ParameterDirection.Input;
            // This slot's fallback is the fixed utility name, not DbConfig, so it can differ from
            // the name in the CALL text.
            if (iOptions != null)
                value = XmlConverter.GetNodeText(iOptions, optionPath + Options390.BUILD_UTILITY.ToString());
            if (value != null && value.Length != 0)
                parm.Value = value;
            else
                parm.Value = "SYSPROC.DSNTPSMP";
            parms.Add(parm);
            routineTrace.TraceInfo(76, (string)parm.Value);

            // return code
            parm = new DB2Parameter();
            parm.DB2Type = DB2Type.VarChar;
            parm.Size = 225;
            // The output value comes back in the OUTPUT table that ProcessSqlParam adds to the
            // returned set.
            parm.Direction = ParameterDirection.Output;
            parms.Add(parm);

            // build and run it
            returnSet = this.ProcessSqlParam(ObjectType.Procedure.ToString(), callStmt, parms, false);
            if (returnSet != null)
                routineTrace.TraceInfo(80, returnSet.GetXml());

            routineTrace.TraceExit(82, 0);
            return returnSet;
        }

        // process sql and return the result as xml
        public string QueryXml(string iInSql)
        {
            // Serializes every table from ExecuteQuery, including any output or rows-affected
            // tables, into one XML string.
            return this.ExecuteQuery( iInSql ).GetXml();
        }

        // process any statements aside from those handled by queries
        // that is, insert, delete, etc
        public string QueryXmlWithParams(string iSql, ArrayList iParms)
        {
            // Same routing as ExecuteSql, including the rows-affected branch, then serialized to
            // XML.
            return this.ExecuteSql(iSql, iParms).GetXml();
        }

        // process stored procedure calls
        public DataSet FillResultSet(string iSql, ArrayList iParms)
        {
            // iSql is treated as a procedure name, so no prefix is added and CommandType becomes
            // StoredProcedure.
            return this.ProcessSqlParam(RoutineConstant.RESULTSET.ToString(), iSql, iParms, true);
        }

        public DataSet FillResultSetWithTimeout(string iSql, ArrayList iParms, int inCmdTimeout)
        {
            // The explicit timeout is used instead of the configured one.
            return this.ProcessSqlParam(RoutineConstant.RESULTSET.ToString(), iSql, iParms, true, inCmdTimeout);
        }
        

        public DataSet GetObjectDataWithSchema(ObjectType iType, string iSchema, string iObjectName)
        {
            // The result table is named after the object type.
            string sql = this.BuildRoutineSourceStatement(iType, iSchema, iObjectName);
            return this.ProcessSql(iType.ToString(), sql);
        }


        // no routines dataset at this level
        public DataSet GetNullDataSet( string iTableName )
        {
            // Returns null for every table name.
            return null;
        }

        // build full sql string for a given source col
        public virtual string BuildSelectStatement( ObjectType iType, FilterCriteria iFilter)
        {
            // Returns null here; a derived class supplies the SQL that GetObjectData runs.
            return null;
        }

        // build full sql string for source cols
        public virtual string BuildSelectStatementByName(ObjectType iType, string iSchemaName,
            string iObjectName)
        {
            // Returns null here; supplies SQL for GetObjectDataByName in a derived class.
            return null;
        }


        // build full sql string for printing cols
        public virtual string BuildObjectStatement( ObjectType iType, FilterCriteria iFilter)
        {
            // Returns null here; supplies SQL for GetColumnsByCriteria in a derived class.
            return null;
        }

        // build full sql string for printing cols using qtd name
        public virtual string BuildObjectStatementByName(ObjectType iType, string iSchemaName,
            string iObjectName)
        {
            // Returns null here; supplies SQL for GetColumnsByName in a derived class.
            return null;
        }

        // build full sql string
        public virtual string BuildRoutineSourceStatement(ObjectType iType, string iSchemaName,
            string iObjectName)
        {
            // Returns null here; supplies SQL for GetObjectDataWithSchema in a derived class.
            return null;
        }
        // build full sql string
        public virtual string BuildSetSchemaStatement(string iSchemaName)
        {
            // Returns null here; not called by the shown code.
            return null;
        }
        // build full sql string
        public virtual string GetCurrentSchemaStatement()
        {
            // Returns null here; not called by the shown code.
            return null;
        }
    }
}
