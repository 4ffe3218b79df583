/*
 * Runs SQL scripts and stored-procedure builds for a task over a DB2-family connector. Initialize
 * picks the connector by platform and records the platform, version and connection label.
 * ExecuteScript then splits a script on a separator, reads per-script and per-statement options
 * from leading comment lines, and sends each statement either to the connector's procedure-build
 * call (routines on UDB390) or to ExecuteQuery. Outcomes are reported through AddMessage and
 * AddResultSet and also returned as a list of data sets, and an error ends the script unless the
 * options allow continuing. Initialize, or the DbConnection setter, must run before any
 * transaction or script method, since they all dereference the stored connector.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Data;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.db2vutlx;
using Common = IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.DatabaseTasks
{
    public abstract class DbAccessTask : DbTask
	{
        /// <summary>
        /// Both trace loggers are static, so every instance of every subclass writes to the same
        /// two loggers.
        /// </summary>
        private static TraceLogger scriptTrace = new TraceLogger();
        private static TraceLogger initTrace = new TraceLogger();
        /// <summary>
        /// Null until Initialize or the DbConnection setter assigns it; the transaction methods and
        /// ExecuteScript call through it without a null check.
        /// </summary>
        private Db2Connector dbConnection;
        private DbPlatformName platformName;
        private DbPlatformVersion platformVersion;
        /// <summary>
        /// Public field filled by Initialize from the connection name; ConnName only reads it back.
        /// </summary>
        public string ConnectionLabel;

        public string ConnName
        {
            get { return ConnectionLabel; }
        }
        
        public DbAccessTask(
			TaskFactory      factory,
            TaskRequestor    requestor,
			TaskManager      manager,
			int              kind
        )
            : base(factory, requestor, manager, kind)
		{
		}

        /// <summary>
        /// Chooses the connector type from the platform and then copies the platform, version and
        /// name from the same options object. UDB390 gets CatalogQueryBuilder2 and AS400 gets
        /// CatalogQueryGenerator; every other platform, listed or not, gets CatalogQueryBuilder.
        /// The platformVersion stored here later decides whether a UDB390V8 build is switched to
        /// BUILD_DEBUG.
        /// </summary>
        internal void Initialize(CatalogOptions dbconninfo)
        {
            initTrace.TraceEntry("initializeConn", TraceLogger.TraceLevel.Function, 1, "TaskDbAccess.cs", 100);
            initTrace.TraceInfo(105, dbconninfo.GetPlatformName().ToString());
            switch (dbconninfo.GetPlatformName())
            {
                case DbPlatformName.LUW:
                    dbConnection = new CatalogQueryBuilder(dbconninfo);
                    break;
                case DbPlatformName.UDB390:
                    dbConnection = new CatalogQueryBuilder2(dbconninfo);
                    break;
				case DbPlatformName.AS400:
					dbConnection = new CatalogQueryGenerator(dbconninfo);
					break;
                // These three cases and the default build the same connector as LUW.
                case DbPlatformName.DB2ZOS:
                case DbPlatformName.IDS:
                case DbPlatformName.INF:
                    dbConnection = new CatalogQueryBuilder(dbconninfo);
                    break;
                default:
                    dbConnection = new CatalogQueryBuilder(dbconninfo);
                    break;
            }
            this.platformName = dbconninfo.GetPlatformName();
            this.platformVersion = dbconninfo.GetPlatformVersion();
            this.ConnectionLabel = dbconninfo.GetConnectionName();
            initTrace.TraceExit(110, 0);
            return;
        }

        /// <summary>
        /// Lets a caller replace the connector after Initialize; platformName and platformVersion
        /// are not updated, so they can then differ from the connector's own PlatformName, which
        /// ExecuteScript reads.
        /// </summary>
        internal Db2Connector DbConnection
        {
            set { dbConnection = value; }
            get { return dbConnection; }
        }

        public DbPlatformName PlatformName
        {
            get { return platformName; }
        }

        public DbPlatformVersion PlatformVersion
        {
            get { return platformVersion; }
        }

        protected void BeginTransaction()
        {
            dbConnection.BeginTransaction();
        }

        protected void BeginTransaction(IsolationLevel isolationLevel)
        {
            dbConnection.BeginTransaction(isolationLevel);
            return;
        }

        /// <summary>
        /// Commit or Rollback goes to the connector; any other state value is ignored and leaves
        /// the transaction open.
        /// </summary>
        protected void CompleteTransaction(DbCommitRollback state)
        {
            switch (state)
            {
                case DbCommitRollback.Commit:
                    dbConnection.CommitTransaction();
                    break;
                case DbCommitRollback.Rollback:
                    dbConnection.RollbackTransaction();
                    break;
                default:
                    break;
            }
        }

        #region ReadScriptOptions

        /// <summary>
        /// Reads the attributes of a script options element.
        /// </summary>
        private void ReadScriptOptions(string scriptOptions, bool readSeparator,
                                        ref string statementSeparator, ref bool continueOnError,
                                        ref bool gridDisplay, ref bool runOn390, ref bool runOnLUW) 
        {
            // Every failure in here, including XML that does not parse, is caught at the bottom
            // and reported as a message without rethrowing; ref values already set before the
            // failure keep their new values.
            try
            {
                XmlDocument scriptXmlDoc = new XmlDocument();
                // A declaration is prepended before loading, so scriptOptions must be exactly one
                // XML element, for example the ScriptOptions element cut out of a comment line.
                string xmlElem = "<?xml version="+"\"1.0\" "+"encoding="+"\"ISO-8859-1\" ?>";
                xmlElem += scriptOptions;
                scriptXmlDoc.LoadXml(xmlElem);
                XmlAttribute elem = null;

                // Per-statement callers pass false so a separator attribute in a later comment
                // cannot change the separator the script was already split on.
                if (readSeparator)
                {
                    elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.statementSeparator.ToString()];
                    if (elem != null)
                        statementSeparator = elem.Value;
                }

                // Values are compared case-insensitively; a value matching off sets
                // continueOnError true, one matching Enabled sets it false, and any other value
                // leaves it unchanged. The three attributes below follow the same pattern, with
                // off meaning false.
                elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.errors.ToString()];
                if (elem != null)
                {
                    string errorsValue = elem.Value;
                    if (string.Compare(SqlStatement.off.ToString(), errorsValue, true) == 0)
                        continueOnError = true;
                    if (string.Compare(SqlStatement.Enabled.ToString(), errorsValue, true) == 0)
                        continueOnError = false;
                }

                elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.displayGrid.ToString()];
                if (elem != null)
                {
                    string gridValue = elem.Value;
                    if (string.Compare(SqlStatement.off.ToString(), gridValue, true) == 0)
                        gridDisplay = false;
                    if (string.Compare(SqlStatement.Enabled.ToString(), gridValue, true) == 0)
                        gridDisplay = true;
                }

                elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.platform390.ToString()];
                if (elem != null)
                {
                    string platform390 = elem.Value;
                    if (string.Compare(SqlStatement.off.ToString(), platform390, true) == 0)
                        runOn390 = false;
                    if (string.Compare(SqlStatement.Enabled.ToString(), platform390, true) == 0)
                        runOn390 = true;
                }

                elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.platformLUW.ToString()];
                if (elem != null)
                {
                    string platformLUW = elem.Value;
                    if (string.Compare(SqlStatement.off.ToString(), platformLUW, true) == 0)
                        runOnLUW = false;
                    if (string.Compare(SqlStatement.Enabled.ToString(), platformLUW, true) == 0)
                        runOnLUW = true;
                }

                // When the options name an existing assembly file, the connector's
                // InstallCLRAssembly call is made right away, while the options are still being
                // read.
                elem = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.installAssembly.ToString()];
                if (elem != null)
                {
                    string sourceAssembly = elem.Value;
                    if (File.Exists(sourceAssembly))
                    {
                        // An absent target-directory attribute sends an empty string as the
                        // target.
                        string targetDir = "";
                        XmlAttribute scriptDir = scriptXmlDoc.DocumentElement.Attributes[SqlStatement.targetDirectory.ToString()];
                        if (scriptDir != null)
                            targetDir = scriptDir.Value;

                        // Both values go as input VarChar parameters of size 1024, in the order
                        // source then target.
                        ArrayList sqlParameters = new ArrayList();
                        DB2Parameter sourceParameter = new DB2Parameter("SourceAssembly", DB2Type.VarChar, 1024);
                        sourceParameter.Direction = ParameterDirection.Input;
                        sourceParameter.Value = sourceAssembly;
                        sqlParameters.Add(sourceParameter);
                        DB2Parameter targetParameter = new DB2Parameter("TargetDirectory", DB2Type.VarChar, 1024);
                        targetParameter.Direction = ParameterDirection.Input;
                        targetParameter.Value = targetDir;
                        sqlParameters.Add(targetParameter);

                        try
                        {
                            // completionCode and Complete are inherited; 1 marks a successful
                            // install and 2 a failed one.
                            dbConnection.FillResultSet("InstallCLRAssembly", sqlParameters);
                            completionCode = 1;
                            Complete(1);
                        }
                        catch (DB2Exception linex)
                        {
                            // Each DB2 error becomes one message: index, localized prefix,
                            // message, native error, source and SQLSTATE joined by colons.
                            for (int ic = 0; ic < linex.Errors.Count; ic++)
                            {
                                AddMessage(ic + ": " + Common.CNLS.loadString("GeneralError")
                                               + ": " + linex.Errors[ic].Message + ": " + linex.Errors[ic].NativeError
                                               + ": " + linex.Errors[ic].Source + ": " + linex.Errors[ic].SQLState);
                            }
                            completionCode = 2;
                            Complete(2);
                        }
                        catch (System.Exception ex1)
                        {
                            string[] msgstr = new string[]{ex1.Message};
                            AddMessage(Common.CNLS.loadString("GeneralErrorWindow", msgstr));
                            completionCode = 2;
                            Complete(2);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AddMessage(Common.CNLS.loadString("GeneralErrorWindow", new string[] { ex.Message }));
            }

            return;
        }
        #endregion

        #region executeScript
        /// <summary>
        /// Executes a script statement by statement; the result sets are appended to the returned list.
        /// </summary>
        public System.Collections.ArrayList ExecuteScript(string _SQL, string scriptConfig)
        {
             System.Collections.ArrayList resultSets;
             bool continueOnError;
             bool gridDisplay;
	    	 bool runOn390;
	    	 bool runOnLUW;
             bool checkQueryLevel;
             string statementSeparator;
			 scriptTrace.TraceEntry("executeScript", TraceLogger.TraceLevel.Function, 1, "TaskDbAccess.cs", 10);
            // The config is traced only when present; it may be null, as ExecuteCommand passes.
            if ((scriptConfig != null) && (scriptConfig.Length != 0))
            {
                scriptTrace.TraceInfo(12, scriptConfig);
            }

            // Defaults: stop on the first error, show grids, and run on both platform groups;
            // checkQueryLevel makes the UDB390 query-level check run once per call.
            resultSets = new System.Collections.ArrayList();
            continueOnError = false;
            gridDisplay = true;
            runOn390 = true;
            runOnLUW = true;
            checkQueryLevel = true;
            statementSeparator = null;
            // _SQL must not be null; Trim would throw before anything is reported.
            _SQL = _SQL.Trim();

            // a leading comment may carry the script options with the statement separator
            if (_SQL.StartsWith("--"))
            {
                // Only a header that starts with the ScriptOptions element name followed by the
                // separator attribute is read here, and only up to the first "/>".
                string header = _SQL.Substring(2);
                header = header.Trim();
                string beginScriptSeparator;
                beginScriptSeparator = "<" + SqlStatement.ScriptOptions.ToString() + " " + SqlStatement.statementSeparator.ToString();
                if (header.StartsWith(beginScriptSeparator))
                {
                    int scriptSeparatorIndex = header.IndexOf("/>");
                    if (scriptSeparatorIndex > 0)
                    {
                        // Keeps the element including its closing "/>" so it loads as XML; text
                        // after it on the line is ignored.
                        header = header.Substring(0, scriptSeparatorIndex + 2);
                        ReadScriptOptions(header, true, ref statementSeparator, ref continueOnError,
                            ref gridDisplay, ref runOn390, ref runOnLUW);
                    }
                }
            }

            // A separator from the header means the first line was the header comment, so
            // everything up to its newline is dropped; with no newline the whole script was that
            // line and becomes empty.
            if (statementSeparator != null)
            {
                int lineEnd = _SQL.IndexOf("\n");
                if (lineEnd > 0)
                    _SQL = _SQL.Substring(lineEnd);
                else
                    _SQL = "";
            }

            // An empty or missing separator falls back to the configured one, and then to "@".
            if ((statementSeparator == null) || (statementSeparator.Length == 0))
            {
                DbConfig.GetStatementSeparator(out statementSeparator);
                if ((statementSeparator == null) || (statementSeparator.Length == 0))
                    statementSeparator = "@";
            }

            scriptTrace.TraceInfo(15, "statementSeperator:" + statementSeparator);
            AddMessage(Common.CNLS.loadString("ExecutingScript"));
            // Only the first character of the separator splits the script, so "@@" splits on every
            // "@" and leaves empty pieces, which are skipped further down.
            string[] allScriptStatementsArray = _SQL.Split(new char[] { statementSeparator[0] });

            for (int i = 0; i < allScriptStatementsArray.Length; i++)
            {
                string cmdSQL = allScriptStatementsArray[i];
                // Each statement has its own try, so with continueOnError set a failing statement
                // is reported and the loop moves on to the next one.
                try
                {
                    cmdSQL = cmdSQL.Trim();
                    scriptTrace.TraceInfo(20, cmdSQL);

                    // skip leading comment lines, reading the script options they may hold
                    while (cmdSQL.StartsWith("--"))
                    {
                        // Strips the two dashes of one comment line; the loop repeats while the
                        // remaining text still begins with another comment.
                        cmdSQL = cmdSQL.Substring(2);
                        // For an empty comment line such as "--\r\n", the newline sits at index 1,
                        // so the line is trimmed away and the next line is checked.
                        if (cmdSQL.IndexOf("\n") == 1)
                        {
                            cmdSQL = cmdSQL.Trim();
                            continue;
                        }
                        if (cmdSQL.Length != 0)
                        {
                            cmdSQL = cmdSQL.Trim();
                            // Options in a per-statement comment update the error, grid and
                            // platform flags for this and all later statements, not just this one.
                            if (cmdSQL.StartsWith("<" + SqlStatement.ScriptOptions.ToString()))
                            {
                                int optionsEnd = cmdSQL.IndexOf("/>");
                                if (optionsEnd > 0)
                                {
                                    string statementOptions = cmdSQL.Substring(0, optionsEnd + 2);
                                    string unusedSeparator = "";
                                    ReadScriptOptions(statementOptions, false, ref unusedSeparator, ref continueOnError,
                                        ref gridDisplay, ref runOn390, ref runOnLUW);
                                }
                            }
                        }
                        // After the comment text, keep what follows its newline; a comment with no
                        // newline means the whole piece was comment and it is skipped.
                        int commentEnd = cmdSQL.IndexOf("\n");
                        if (commentEnd <= 0)
                        {
                            cmdSQL = null;
                            break;
                        }
                        cmdSQL = cmdSQL.Substring(commentEnd);
                        cmdSQL = cmdSQL.Trim();
                    }

                    // Empty pieces, from blank text, doubled separators or pure comments, run
                    // nothing and produce no message.
                    if ((cmdSQL == null) || (cmdSQL.Length == 0))
                        continue;

                    scriptTrace.TraceInfo(30, cmdSQL);
                    AddMessage(Common.CNLS.loadString("ExecutingSQL") + cmdSQL);
                    scriptTrace.TraceInfo(31, "Conn Platform:" + dbConnection.PlatformName.ToString());
                    scriptTrace.TraceInfo(32, "Platform Script option:platform390:" + runOn390.ToString());
                    scriptTrace.TraceInfo(33, "Platform Script option:platformLUW:" + runOnLUW.ToString());

                    // Uses the connector's own platform: UDB390 runs only if runOn390 is set, the
                    // five listed platforms run only if runOnLUW is set, and any other platform
                    // skips every statement.
                    bool runHere = (runOn390 && (dbConnection.PlatformName == DbPlatformName.UDB390))
                        || (runOnLUW && ((dbConnection.PlatformName == DbPlatformName.LUW)
                                      || (dbConnection.PlatformName == DbPlatformName.IDS)
                                      || (dbConnection.PlatformName == DbPlatformName.INF)
                                      || (dbConnection.PlatformName == DbPlatformName.DB2ZOS)
                                      || (dbConnection.PlatformName == DbPlatformName.AS400)));
                    if (!runHere)
                        continue;

                    DataSet ds = null;
                    bool built = false;

                    // On UDB390, CREATE or DROP PROCEDURE statements go through the connector's
                    // procedure-build call instead of ExecuteQuery.
                    if (dbConnection.PlatformName == DbPlatformName.UDB390)
                    {
                        string routineName = cmdSQL;
                        SPBuildOptions buildOption = SPBuildOptions.NONE;
                        // ParseRoutineStatement gets a copy, so cmdSQL keeps the full statement
                        // text for the build call.
                        if (ParseRoutineStatement(ref routineName, ref buildOption))
                        {
                            // The query-level check runs before the first routine of the script
                            // only; the parsed config must load as XML here, or LoadXml throws
                            // into the statement's catch.
                            if (checkQueryLevel && NameValidator.IsValid(scriptConfig))
                            {
                                XmlDocument parentDoc = new XmlDocument();
                                parentDoc.LoadXml(scriptConfig);
                                ds = dbConnection.BuildProcedureCall(null, null, parentDoc, SPBuildOptions.QUERYLEVEL);
                                // checkResult itself throws when the data set has no OUTPUT rows;
                                // a false result throws with the data set's XML as the message.
                                if (!checkResult(ds))
                                {
                                    if (ds == null)
                                        throw new Exception(Common.CNLS.loadString("GeneralError"));
                                    throw new Exception(ds.GetXml());
                                }
                                checkQueryLevel = false;
                                scriptTrace.TraceInfo(32, checkQueryLevel.ToString());
                            }

                            ds = null;
                            // built comes back true only when the build call succeeded, and then
                            // the statement is not run again through ExecuteQuery below.
                            bool executed = executeSingleStatement(cmdSQL, scriptConfig, out ds, ref built);
                            // A failed build that still returned data has its table errors
                            // collected and thrown when grids are on; with grids off the data set
                            // is only added to the returned list.
                            if (!executed && (ds != null))
                            {
                                if (gridDisplay)
                                {
                                    string tableErrors = GetTableErrors(ds);
                                    if (NameValidator.IsValid(tableErrors))
                                        throw new Exception(tableErrors);
                                }
                                resultSets.Add(ds);
                                scriptTrace.TraceInfo(35, ds.GetXml());
                            }
                        }
                    }

                    // Failed builds fall through and the same statement is then run with
                    // ExecuteQuery.
                    if (built)
                        continue;

                    bool compileModeFailed = false;
                    // True only for a CREATE PROCEDURE statement while the config asks for debug.
                    bool debugProcedure = isDebugProcedure(cmdSQL, scriptConfig);
                    if (debugProcedure && ((dbConnection.PlatformName == DbPlatformName.LUWV9)
                                        || (dbConnection.PlatformName == DbPlatformName.LUW)))
                    {
                        try
                        {
                            ArrayList parmlist = new ArrayList();

                            DB2Parameter compileModeParm = new DB2Parameter();
                            compileModeParm.Direction = System.Data.ParameterDirection.Input;
                            // Passes 1 to sysproc.psmd_set_compilemode before the statement; the
                            // matching call below passes 0 after it.
                            compileModeParm.Value = 1;
                            compileModeParm.DB2Type = DB2Type.Integer;
                            parmlist.Add(compileModeParm);

                            ds = dbConnection.FillResultSet("sysproc.psmd_set_compilemode", parmlist);
                        }
                        catch (DB2Exception linex)
                        {
                            for (int ic = 0; ic < linex.Errors.Count; ic++)
                            {
                                AddMessage(ic + ": " + Common.CNLS.loadString("GeneralError")
                                               + ": " + linex.Errors[ic].Message + ": " + linex.Errors[ic].NativeError
                                               + ": " + linex.Errors[ic].Source + ": " + linex.Errors[ic].SQLState);
                            }
                            // A failed switch is reported but does not stop the statement, and it
                            // suppresses the later reset call.
                            compileModeFailed = true;
                        }
                        catch (System.Exception ex1)
                        {
                            string[] msgstr = new string[]{ex1.Message};
                            AddMessage(Common.CNLS.loadString("GeneralErrorWindow", msgstr));
                            compileModeFailed = true;
                        }
                    }

                    bool selectStatement = false;
                    string upperSQL = cmdSQL.ToUpper();
                    // Uppercased prefix test: "select * from t" counts, "SELECT INTO x" does not,
                    // and a tab or newline after SELECT does not either.
                    if (upperSQL.StartsWith("SELECT ") && !upperSQL.StartsWith("SELECT INTO "))
                    {
                        selectStatement = true;
                    }

                    ds = dbConnection.ExecuteQuery(cmdSQL);

                    if (selectStatement)
                    {
                        XmlDocument resultDoc;
                        // A null data set, XML that is not well formed, or a root with no child
                        // tables all report that no data was retrieved; the data set is still kept
                        // below if it is not null.
                        if ((ds == null)
                            || !XmlConverter.IsWellFormed(ds.GetXml(), out resultDoc)
                            || (resultDoc.DocumentElement.ChildNodes.Count == 0))
                        {
                            AddMessage(Common.CNLS.loadString("NoDataRetrieved"));
                        }
                    }

                    if (ds != null)
                    {
                        // Grid display only controls AddResultSet; every non-null data set is
                        // still added to the returned list.
                        if (gridDisplay)
                            AddResultSet(ds);
                        resultSets.Add(ds);
                        scriptTrace.TraceInfo(40, ds.GetXml());
                    }

                    // The reset to compile mode 0 runs only after a successful switch to 1, and
                    // its errors are reported without being rethrown.
                    if (debugProcedure && !compileModeFailed
                        && ((dbConnection.PlatformName == DbPlatformName.LUWV9)
                         || (dbConnection.PlatformName == DbPlatformName.LUW)))
                    {
                        try
                        {
                            ArrayList parmlist = new ArrayList();

                            DB2Parameter compileModeParm = new DB2Parameter();
                            compileModeParm.Direction = System.Data.ParameterDirection.Input;
                            compileModeParm.Value = 0;
                            compileModeParm.DB2Type = DB2Type.Integer;
                            parmlist.Add(compileModeParm);

                            ds = dbConnection.FillResultSet("sysproc.psmd_set_compilemode", parmlist);
                        }
                        catch (DB2Exception linex)
                        {
                            for (int ic = 0; ic < linex.Errors.Count; ic++)
                            {
                                AddMessage(ic + ": " + Common.CNLS.loadString("GeneralError")
                                               + ": " + linex.Errors[ic].Message + ": " + linex.Errors[ic].NativeError
                                               + ": " + linex.Errors[ic].Source + ": " + linex.Errors[ic].SQLState);
                            }
                        }
                        catch (System.Exception ex1)
                        {
                            string[] msgstr = new string[]{ex1.Message};
                            AddMessage(Common.CNLS.loadString("GeneralErrorWindow", msgstr));
                        }
                    }
                }
                catch (DB2Exception ex)
                {
                    for (int ie = 0; ie < ex.Errors.Count; ie++)
                    {
                        AddMessage(ie + ": " + Common.CNLS.loadString("GeneralError")
                                       + ": " + ex.Errors[ie].Message + ": " + ex.Errors[ie].NativeError
                                       + ": " + ex.Errors[ie].Source + ": " + ex.Errors[ie].SQLState);
                    }
                    // A bare throw rethrows the original exception, ending the loop so no later
                    // statement runs and ExecuteScript returns nothing.
                    if (continueOnError == false)
                        throw;
                }
                catch (System.Exception ex)
                {
                    string[] msgstr = new string[]{ex.Message};
                    AddMessage(Common.CNLS.loadString("GeneralErrorWindow", msgstr));
                    if (continueOnError == false)
                        throw;
                }
            }

            scriptTrace.TraceExit(50, 0);
            return resultSets;
        }

        /// <summary>
        /// GetTableErrors
        /// </summary>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        private string GetTableErrors(DataSet dataSet)
        {
            // Returns null for a null or malformed data set; otherwise a localized header followed
            // by one line per child of every table node.
            XmlDocument xmlDoc;
            XmlNodeList rootNodeList;
            string errors;
            errors = null;
            if (dataSet != null)
            {
                if (XmlConverter.IsWellFormed(dataSet.GetXml(), out xmlDoc) == true)
                {
                    rootNodeList = xmlDoc.DocumentElement.ChildNodes;
                    if (rootNodeList != null)
                    {
                        errors = Common.CNLS.loadString("SeeErrorDetails") + "\r\n";
                        foreach (XmlNode tableNode in rootNodeList)
                        {
                            if (tableNode == null)
                                continue;
                            string tableErrors;
                            tableErrors = tableNode.Name + " : ";
                            foreach (XmlNode tableError in tableNode)
                            {
                                if (tableError != null)
                                {
                                    // A CurrentSchema child whose text NameValidator rejects
                                    // clears the text gathered so far for that table, including
                                    // its name; later children are still appended after it.
                                    if ((string.Compare(CacheElem.CurrentSchema.ToString(), tableError.Name) == 0)
                                        && !NameValidator.IsValid(tableError.InnerText))
                                    {
                                        tableErrors = "";
                                    }
                                    else
                                    {
                                        tableErrors = tableErrors + tableError.InnerText + "\r\n";
                                    }
                                }
                            }
                            // Only table text that NameValidator accepts is added, so a table
                            // cleared to an empty string is dropped.
                            if (NameValidator.IsValid(tableErrors))
                                errors = errors + tableErrors;
                        }
                    }
                }
            }
            return errors;
        }
       
        /// <summary>
        /// Returns false with no data set for empty SQL, an empty config, or a statement that is
        /// not a CREATE, DROP or bare PROCEDURE routine statement. built is true only when the
        /// build call's result passes checkResult.
        /// </summary>
        private bool executeSingleStatement(string _SQL, string scriptConfig, out DataSet dataSet, ref bool built)
        {
            bool handled = false;
            built = false;
            dataSet = null;
            if ((_SQL == null) || (_SQL.Length == 0))
                return handled;
            if ((scriptConfig == null) || (scriptConfig.Length == 0))
                return handled;

            string routineName = _SQL;
            SPBuildOptions buildOption = SPBuildOptions.NONE;
            handled = ParseRoutineStatement(ref routineName, ref buildOption);
            if (!handled)
                return handled;

            // A plain BUILD becomes BUILD_DEBUG only on a UDB390V8 version and only when the
            // config's ScriptOptions/Debug text reads true.
            if (isDebugRequested(scriptConfig) && (buildOption == SPBuildOptions.BUILD)
                && (platformVersion == DbPlatformVersion.UDB390V8))
            {
                buildOption = SPBuildOptions.BUILD_DEBUG;
            }

            handled = executeSingleStatement(_SQL, routineName, scriptConfig, buildOption, out dataSet);
            if (handled)
                built = true;
            return handled;
        }

        /// <summary>
        /// Loads the config as XML, so malformed config throws to the caller, and passes the full
        /// statement, the parsed routine name and the build option to the connector.
        /// </summary>
        private bool executeSingleStatement(string _SQL, string routineName, string scriptConfig, SPBuildOptions buildOption, out DataSet dataSet)
        {
            dataSet = null;
            if ((_SQL != null) && (_SQL.Length != 0))
            {
                if ((routineName != null) && (routineName.Length != 0))
                {
                    if ((scriptConfig != null) && (scriptConfig.Length != 0))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(scriptConfig);
                        dataSet = dbConnection.BuildProcedureCall(_SQL, routineName, xmlDoc, buildOption);
                        return checkResult(dataSet);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Throws when the data set, its OUTPUT table or that table's rows are missing. Otherwise
        /// it reads the OUTPUT column of the first row as a string; null or empty gives false.
        /// </summary>
        private bool checkResult(DataSet dataSet)
        {
            DataRow dataRow = null;
            string state = null;
            if ((dataSet == null)
                || (dataSet.Tables.Count == 0)
                || (dataSet.Tables[RoutineConstant.OUTPUT.ToString()] == null)
                || (dataSet.Tables[RoutineConstant.OUTPUT.ToString()].Rows.Count == 0))
            {
                throw new Exception(Common.CNLS.loadString("GeneralError"));
            }

            dataRow = dataSet.Tables[RoutineConstant.OUTPUT.ToString()].Rows[0];
            if (dataRow[RoutineConstant.OUTPUT.ToString()] == null)
                return false;
            state = (string)dataRow[RoutineConstant.OUTPUT.ToString()];
            if ((state == null) || (state.Length == 0))
                return false;

            // The exact strings "1.15", "0" and "4" pass before any numeric parsing.
            if (string.Compare(state, "1.15") == 0)
            {
                return true;
            }
            else if (string.Compare(state, "0") == 0)
            {
                return true;
            }
            else if (string.Compare(state, "4") == 0)
            {
                return true;
            }
            else
            {
                // Any other value is parsed as a decimal and passes when it falls between 1.15 and
                // 1.20 inclusive: "1.17" gives true, while "2" or "1.1" give false. Text that is
                // not a number makes Convert.ToDecimal throw out of this method.
                decimal numericState = Convert.ToDecimal(state);
                decimal errorLimit = new decimal(1.15);
                decimal warningLimit = new decimal(1.20);
                if (numericState.CompareTo(errorLimit) < 0)
                    return false;
                else if (numericState.CompareTo(warningLimit) > 0)
                    return false;
                else
                    return true;
            }
        }

       /// <summary>
       /// Rewrites _SQL to the routine name and may set _option, returning true only when a
       /// PROCEDURE keyword and a non-empty name are found. For "CREATE PROCEDURE S.P1 (IN X INT)"
       /// the option becomes BUILD and _SQL becomes "S.P1". A statement starting directly with
       /// PROCEDURE also returns true and leaves _option as it was. Any exception yields false.
       /// </summary>
       private bool ParseRoutineStatement(ref string _SQL, ref SPBuildOptions _option)
       {
            bool isRoutine = false;
            char[] stripChars = new char[]{' '};
            string[] argString = null;
            try
            {
                if ((_SQL == null) || (_SQL.Length == 0))
                    return isRoutine;
                _SQL = _SQL.Trim();
                if (_SQL.Length == 0)
                    return isRoutine;

                // Splits on spaces only, so a keyword followed by a tab or newline stays joined to
                // the next word and does not match.
                argString = _SQL.Split(stripChars, 2);
                if ((argString.Length > 0) && (argString[0] != null) && (argString[0].Length > 0))
                {
                    if (string.Compare(argString[0], SqlStatement.CREATE.ToString(), true) == 0)
                    {
                        _option = SPBuildOptions.BUILD;
                        // Cuts the first six characters, the length of CREATE, leaving the rest
                        // for the PROCEDURE test.
                        _SQL = _SQL.Substring(6);
                    }
                    else if (string.Compare(argString[0], SqlStatement.DROP.ToString(), true) == 0)
                    {
                        // DROP sets DESTROY only when text follows the keyword; "DROP" alone ends
                        // with an empty string and returns false.
                        _SQL = _SQL.Substring(4); _SQL = _SQL.Trim();
                        if (_SQL.Length != 0)
                            _option = SPBuildOptions.DESTROY;
                    }
                }

                _SQL = _SQL.Trim();
                if (_SQL.Length == 0)
                    return isRoutine;

                argString = _SQL.Split(stripChars, 2);
                if ((argString.Length == 0) || (argString[0] == null) || (argString[0].Length == 0) ||
                    string.Compare(argString[0], SqlStatement.PROCEDURE.ToString(), true) != 0)
                {
                    return isRoutine;
                }

                // Removes the keyword by its own length, so the remaining text starts with the
                // routine name.
                _SQL = _SQL.Substring(SqlStatement.PROCEDURE.ToString().Length);
                _SQL = _SQL.Trim();
                if (_SQL.Length == 0)
                    return isRoutine;

                // The name ends at the first space, newline or parenthesis; when none follows, the
                // whole rest is taken as the name.
                int nameEnd = _SQL.IndexOfAny(new char[]{' ', '\n', '('});
                if (nameEnd > 0)
                {
                    _SQL = _SQL.Substring(0, nameEnd);
                    _SQL = _SQL.Trim();
                    if (_SQL.Length == 0)
                        return isRoutine;
                }
                isRoutine = true;
            }
            catch
            {
                isRoutine = false;
            }
            return isRoutine;
        }

        /// <summary>
        /// Looks for a ScriptOptions/Debug node in the config and converts its text with
        /// Convert.ToBoolean, so "true" or "False" work in any case. Malformed XML, a missing node,
        /// or text that is not a boolean all give false.
        /// </summary>
        private bool isDebugRequested(string scriptConfig)
        {
            bool debug = false;
            try
            {
                XmlDocument xmlDoc;
                if (XmlConverter.IsWellFormed(scriptConfig, out xmlDoc) == true)
                {
                    string xpath = CacheElem.ScriptOptions.ToString() + "/" + CacheElem.Debug.ToString();
                    XmlNode xmlNode = xmlDoc.SelectSingleNode(xpath);
                    if ((xmlNode != null) && NameValidator.IsValid(xmlNode.InnerText))
                    {
                        debug = Convert.ToBoolean(xmlNode.InnerText);
                    }
                }
            }
            catch
            {
                debug = false;
            }
            return debug;
        }

        /// <summary>
        /// True only when debug is requested and the statement's first two space-separated words
        /// are CREATE and PROCEDURE; any exception gives false.
        /// </summary>
        private bool isDebugProcedure(string _SQL, string scriptConfig)
        {
            bool debugProcedure = false;
            char[] stripChars = new char[]{' '};
            string[] argString = null;
            bool isCreate = false;
            try
            {
                isCreate = isDebugRequested(scriptConfig);
                if (isCreate)
                {
                    isCreate = false;
                    if ((_SQL != null) && (_SQL.Length != 0))
                    {
                        _SQL = _SQL.Trim();
                        if (_SQL.Length != 0)
                        {
                            argString = _SQL.Split(stripChars, 2);
                            if ((argString.Length != 0) && (argString[0] != null) && (argString[0].Length != 0) &&
                                string.Compare(argString[0], SqlStatement.CREATE.ToString(), true) == 0)
                            {
                                // Skips the six characters of CREATE so the second word can be
                                // checked.
                                _SQL = _SQL.Substring(6);
                                isCreate = true;
                            }
                        }
                    }
                }

                if (isCreate && (_SQL.Length != 0))
                {
                    _SQL = _SQL.Trim();
                    if (_SQL.Length != 0)
                    {
                        argString = _SQL.Split(stripChars, 2);
                        if ((argString.Length != 0) && (argString[0] != null) && (argString[0].Length != 0) &&
                            string.Compare(argString[0], SqlStatement.PROCEDURE.ToString(), true) == 0)
                        {
                            debugProcedure = true;
                        }
                    }
                }
            }
            catch
            {
                debugProcedure = false;
            }
            return debugProcedure;
        }
        #endregion

        /// <summary>
        /// Executes a script without a parent directory.
        /// </summary>
        /// <param name="_SQL"></param>
        public void ExecuteCommand(string _SQL)
        {
            // Passes no config, so the routine-build path in executeSingleStatement returns
            // without building and, unless an earlier step throws, statements are left to
            // ExecuteQuery; the returned result sets are discarded.
            ExecuteScript(_SQL, null);
        }
    }
}
