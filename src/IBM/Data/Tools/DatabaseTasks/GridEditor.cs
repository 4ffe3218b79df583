/*
 * Runs one DB2 grid task: it either fills a new data set from a data adapter's select command, or
 * writes the edits in a given data set back through the same adapter inside one transaction. The
 * task type decides which: type 2 takes the retrieve path, and every other type takes the update
 * path. The constructor stores the adapter, data set and object details, builds the display name
 * used in every message, and may append a row limit to the select text. Run and GetMessages do the
 * same work, report progress through AddMessage and data through AddResultSet, and set
 * completionCode; GetMessages also hands back failure text and calls Complete. Listeners added
 * through AddListener receive the task's completed, result-set and message events.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.Commands;
using CNLS = IBM.Data.Tools.Utilities.Common.CNLS;

namespace IBM.Data.Tools.DatabaseTasks {

    public class GridEditor : DbAccessTask {

        /// <summary>
        /// Task type codes compared with Type. Only 2 selects the retrieve path in Run and
        /// GetMessages, and 14 is checked only by AddFailureMessage when it picks an update failure
        /// message.
        /// </summary>
        private const int RunQuery      = 2;
        private const int RunUpdate     = 14;
        /// <summary>
        /// Values stored in completionCode; FinishedError is set by both catch blocks, FinishedOk
        /// only when the whole try block finishes.
        /// </summary>
        private const int FinishedOk    = 1;
        private const int FinishedError = 2;

        public QueryOptions RuntimeSettings {
            get {
                return this.runtimeSettings;
            }
        }
        /// <summary>
        /// Returned exactly as passed to the constructor; nothing in this class calls into it.
        /// </summary>
        public Object ToolWindow {
            get {
                return this.windowToBeNotified;
            }
        }
        public DataSet DataSetToUpdate {
            get {
                return this.dataSetToUpdate;
            }
        }
        public DB2DataAdapter DataAdapter {
            get {
                return this.dataAdapter;
            }
            set {
                this.dataAdapter = value;
            }
        }
        public ObjectType ObjType {
            get {
                return this.objType;
            }
            set {
                this.objType = value;
            }
        }
        public string ObjName {
            get {
                return this.objName;
            }
            set {
                this.objName = value;
            }
        }
        public string ObjOwner {
            get {
                return this.objOwner;
            }
            set {
                this.objOwner = value;
            }
        }
        private QueryOptions	runtimeSettings;
        private DB2DataAdapter	dataAdapter;
        private DataSet		dataSetToUpdate;
        private Object		windowToBeNotified;
        private ObjectType	objType;
        private String		objName;
        private String		objOwner;
        /// <summary>
        /// Built once in the constructor and inserted into every progress and failure message, so
        /// later changes through ObjOwner or ObjName do not change the name these messages show.
        /// </summary>
        private string		fullTableOrViewName;

        public GridEditor( DB2DataAdapter da, 
                 DataSet updatedDataSet,
                 ObjectType objectType,
                 string owner,
                 string name,
                 Object toolWindow,
                 QueryOptions rSettings,
                 TaskFactory taskFactory,
                 TaskRequestor requestor,
                 TaskManager taskManager,
                 int taskType ) : base( taskFactory, requestor, taskManager, taskType ) { 
            this.dataAdapter	  = da;
            this.dataSetToUpdate  = updatedDataSet;
            this.objType          = objectType;
            this.objOwner         = owner;
            this.objName          = name;
            this.windowToBeNotified    = toolWindow;
            this.runtimeSettings  = rSettings;

            // Owner and name are passed through NameFormatter before they are joined, and the raw
            // values stay in objOwner and objName.
            string safeOwner = NameFormatter.GetSafeDelimited( owner );
            string safeName = NameFormatter.GetSafeDelimited( name );

            // A query has no owner, so its text alone is the display name; for a table or view,
            // owner X and name T give the delimited X, a dot, then the delimited T.
            if ( objectType == ObjectType.Query ) {
                // This is a dummy query, so the name of the object is the query text
                fullTableOrViewName = safeName;
            } else {
                fullTableOrViewName = safeOwner + "." + safeName;
            }

            // Only a positive MaxRows adds a limit, and zero or negative leaves the select text
            // unchanged; with MaxRows 100 the text gains " fetch first 100 rows only". The clause
            // is written into the adapter's own SelectCommand, so anything else using that adapter
            // sees the longer text. A null rSettings throws here.
            if ( this.RuntimeSettings.MaxRows > 0 ) {
                // We have to apply the maxRow setting directly to the query rather than the existing dataaddapter
                // because calendaring and timestamp stuff mess with the maxrows otherwise.
                DB2Command command = dataAdapter.SelectCommand;
                command.CommandText = command.CommandText + " fetch first " + RuntimeSettings.MaxRows + " rows only";
            }

            // The requestor is subscribed at construction, and a null requestor is skipped by
            // AddListener.
            this.AddListener( requestor );
        }

        /// <summary>
        /// A null listener is ignored. Both branches subscribe the same three handlers, so the
        /// base-type name test does not change the outcome. Adding the same listener twice
        /// subscribes it twice, and each event then reaches it twice.
        /// </summary>
        public override void AddListener( TaskListener listener ) {

            if ( listener == null ) {
                return;
            }

            string baseTypeName = listener.GetType().BaseType.ToString();

            if ( string.Compare( baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor", false ) == 0 ) {
                this.TaskCompletedEvent += new TaskCompletedEventHandler ( listener.OnTaskCompleted );
                this.ResultSetEvent += new ResultSetEventHandler ( listener.OnResultSet );
                this.MessageEvent += new MessageEventHandler ( listener.OnMessage );
            } else {
                this.TaskCompletedEvent += new TaskCompletedEventHandler ( listener.OnTaskCompleted );
                this.ResultSetEvent += new ResultSetEventHandler ( listener.OnResultSet );
                this.MessageEvent += new MessageEventHandler ( listener.OnMessage );
            }
        }

        /// <summary>
        /// Does the retrieve or update work without calling Complete; GetMessages runs the same
        /// steps and then calls Complete itself.
        /// </summary>
        override public void Run()
        {
            DataSet dataSet = null;
            int resultSetCount;
            XmlDocument xmlDoc;
            // Stays null on the retrieve path, so the rollbacks and the close in finally only act
            // once the update path has begun a transaction.
            DB2Transaction trxn = null;
            string[] nameInserts = { this.fullTableOrViewName };

            try {
                if ( this.Type == RunQuery ) {
                    // Shows the full select text, including any row limit the constructor
                    // appended.
                    this.AddMessage( CNLS.loadString( "ExecutingSQL" ) + this.dataAdapter.SelectCommand.CommandText );
                } else {

                    if ( ObjType == ObjectType.Table ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdatingTable", nameInserts ) );
                    } else if ( ObjType == ObjectType.View ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdatingView", nameInserts ) );
                    } else if ( ObjType == ObjectType.Query ) {
                        this.AddMessage(CNLS.loadString("EditGrid_UpdatingDA", nameInserts));
                    }
                }

                dataSet = new DataSet();

                if ( this.Type == RunQuery ) {
                    // The count comes from the adapter's SelectShape XML. With more than one
                    // result set the fill uses the adapter's default table names; otherwise the
                    // single table is named NewDataSet, the same name the update path passes to
                    // Update.
                    resultSetCount = GetResultSetCount( this.dataAdapter.SelectShape );

                    if ( resultSetCount > 1 ) {
                        this.dataAdapter.Fill( dataSet );
                    } else {
                        this.dataAdapter.Fill( dataSet, "NewDataSet" );
                    }

                    // Published before the row check, so listeners receive the data set even when
                    // it holds no rows.
                    this.AddResultSet( dataSet );

                    // Rows count as retrieved when the data set's XML parses and its root element
                    // has at least one child; otherwise the no-rows message for the object kind is
                    // sent.
                    if ( dataSet != null &&
                         XmlConverter.IsWellFormed( dataSet.GetXml(), out xmlDoc ) &&
                         xmlDoc.DocumentElement.ChildNodes.Count != 0 ) {

                        if ( ObjType == ObjectType.Table ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveTableSucceeded", nameInserts ) );
                        } else if ( ObjType == ObjectType.View ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveViewSucceeded", nameInserts ) );
                        } else if ( ObjType == ObjectType.Query ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveDASucceeded", nameInserts ) );
                        }

                    } else {

                        if ( ObjType == ObjectType.Table ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForTable", nameInserts ) );
                        } else if ( ObjType == ObjectType.View ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForView", nameInserts ) );
                        } else if ( ObjType == ObjectType.Query ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForDA", nameInserts ) );
                        }
                    }

                } else {

                    // The connection is opened only when it is Closed or Broken, and any other
                    // state is used as it is.
                    if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Closed ||
                         this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Broken ) {
                        this.dataAdapter.SelectCommand.Connection.Open();
                    }

                    // One transaction is attached to all four commands, so every insert, update
                    // and delete that Update issues is committed or rolled back together. The
                    // insert, update and delete commands must all be set; a missing one throws
                    // here and is reported through the general catch.
                    trxn = this.dataAdapter.SelectCommand.Connection.BeginTransaction();
                    this.dataAdapter.InsertCommand.Transaction = trxn;
                    this.dataAdapter.UpdateCommand.Transaction = trxn;
                    this.dataAdapter.DeleteCommand.Transaction = trxn;
                    this.dataAdapter.SelectCommand.Transaction = trxn;

                    // With more than one table the whole data set is passed; otherwise only the
                    // NewDataSet table, the name a single-result fill gives it.
                    if ( this.DataSetToUpdate.Tables.Count > 1 ) {
                        this.dataAdapter.Update(this.DataSetToUpdate);
                    } else {
                        this.dataAdapter.Update(this.DataSetToUpdate, "NewDataSet");
                    }

                    if ( ObjType == ObjectType.Table ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateTableSucceeded", nameInserts ) );
                    } else if ( ObjType == ObjectType.View ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateViewSucceeded", nameInserts ) );
                    } else if ( ObjType == ObjectType.Query ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateDASucceeded", nameInserts ) );
                    }

                    // The commit follows the success message, so if Commit throws, listeners see
                    // the success message followed by failure messages.
                    if ( trxn != null ) {
                        trxn.Commit();
                    }
                }

                this.completionCode = FinishedOk;

            } catch ( DB2Exception e ) {

                // The general failure message comes first, then one line per DB2 error giving its
                // index, text, native code, source and SQLSTATE.
                AddFailureMessage();

                for ( int i = 0; i < e.Errors.Count; i++) {
                    this.AddMessage( i.ToString() + ": " + CNLS.loadString( "GeneralError" ) + ": " +
                    e.Errors[i].Message + ": " + e.Errors[i].NativeError + ": " + e.Errors[i].Source + ": " + e.Errors[i].SQLState );
                }

                this.completionCode = FinishedError;

                // Rollback needs both an open connection and a transaction; the retrieve path
                // never has a transaction, so it never rolls back.
                if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Open &&
                     trxn != null ) { 

                     trxn.Rollback();
                }

            } catch ( Exception e ) {
                // For any other exception, only its message text is shown, inserted into the
                // GeneralErrorWindow message.
                string[] diagInserts = { e.Message };

                AddFailureMessage();
                this.AddMessage( CNLS.loadString( "GeneralErrorWindow", diagInserts ) );
                this.completionCode = FinishedError;

                if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Open &&
                     trxn != null ) {

                     trxn.Rollback();
                }
                
            } finally {

                // The connection is closed only when a transaction was started. The retrieve path
                // and a failure before BeginTransaction leave the connection as they found it,
                // even when the update path opened it above.
                if ( trxn != null ) {
                    this.dataAdapter.SelectCommand.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the integer text of the DA_NUM_RESULT_SETS element under the root of the given
        /// XML. It returns 0 when the XML is not well formed or the element is absent, and the
        /// callers treat 0 like a single result set. Text that is not a whole number makes
        /// Convert.ToInt32 throw, which the callers' general catch reports as a failure.
        /// </summary>
        public int GetResultSetCount( String xml ) {

            int			numResultSets = 0;
            XmlDocument	doc = null;
            XmlNode	     	node;

            if ( XmlConverter.IsWellFormed( xml, out doc ) ) {

                node = doc.DocumentElement.SelectSingleNode( "DA_NUM_RESULT_SETS" );

                if ( node != null ) {
                    numResultSets = System.Convert.ToInt32( node.InnerText );
                }
            }

            return ( numResultSets );
        }

        /// <summary>
        /// Follows the same steps and messages as Run, with two changes: DB2 error details are
        /// joined into one string that is returned through failureDetailsString, and Complete is
        /// called at the end. On success failureDetailsString stays null. The returned list is the
        /// one created at the start, and data sets reach listeners through AddResultSet.
        /// </summary>
        public override ArrayList GetMessages( out string failureDetailsString ) {

            DataSet			 dataSet = null;
            int				 resultSetCount;
            XmlDocument		 xmlDoc;
            DB2Transaction	 trxn = null;
            string[]		 nameInserts = { this.fullTableOrViewName };
            ArrayList		 resultSetList = new ArrayList();

            // Set first so the out parameter has a value on every path, including success.
            failureDetailsString = null;

            try {
                if ( this.Type == RunQuery ) {
                    this.AddMessage( CNLS.loadString( "ExecutingSQL" ) + this.dataAdapter.SelectCommand.CommandText );
                } else {

                    if ( ObjType == ObjectType.Table ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdatingTable", nameInserts ) );
                    } else if ( ObjType == ObjectType.View ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdatingView", nameInserts ) );
                    } else if ( ObjType == ObjectType.Query ) {
                        this.AddMessage(CNLS.loadString("EditGrid_UpdatingDA", nameInserts));
                    }
                }

                dataSet = new DataSet();

                // Same choice as Run: a single result set is named NewDataSet so the update path
                // can find it by that name.
                if ( this.Type == RunQuery ) {
                    resultSetCount = GetResultSetCount( this.dataAdapter.SelectShape );
                    if ( resultSetCount > 1 ) {
                        this.dataAdapter.Fill( dataSet );
                    } else {
                        this.dataAdapter.Fill( dataSet, "NewDataSet" );
                    }

                    this.AddResultSet( dataSet );

                    if ( dataSet != null &&
                         XmlConverter.IsWellFormed( dataSet.GetXml(), out xmlDoc ) &&
                         xmlDoc.DocumentElement.ChildNodes.Count != 0 ) {

                        if ( ObjType == ObjectType.Table ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveTableSucceeded", nameInserts ) );
                        } else if ( ObjType == ObjectType.View ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveViewSucceeded", nameInserts ) );
                        } else if ( ObjType == ObjectType.Query ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_RetrieveDASucceeded", nameInserts ) );
                        }

                    } else {

                        if ( ObjType == ObjectType.Table ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForTable", nameInserts ) );
                        } else if ( ObjType == ObjectType.View ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForView", nameInserts ) );
                        } else if ( ObjType == ObjectType.Query ) {
                            this.AddMessage( CNLS.loadString( "EditGrid_NoRowsRetrievedForDA", nameInserts ) );
                        }
                    }

                } else {

                    // Same connection and transaction setup as Run, with the same need for all
                    // four adapter commands to be set.
                    if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Closed ||
                         this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Broken ) {
                        this.dataAdapter.SelectCommand.Connection.Open();
                    }

                    trxn = this.dataAdapter.SelectCommand.Connection.BeginTransaction();
                    this.dataAdapter.InsertCommand.Transaction = trxn;
                    this.dataAdapter.UpdateCommand.Transaction = trxn;
                    this.dataAdapter.DeleteCommand.Transaction = trxn;
                    this.dataAdapter.SelectCommand.Transaction = trxn;

                    if ( this.DataSetToUpdate.Tables.Count > 1 ) {
                        this.dataAdapter.Update(this.DataSetToUpdate);
                    } else {
                        this.dataAdapter.Update(this.DataSetToUpdate, "NewDataSet");
                    }

                    if ( ObjType == ObjectType.Table ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateTableSucceeded", nameInserts ) );
                    } else if ( ObjType == ObjectType.View ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateViewSucceeded", nameInserts ) );
                    } else if ( ObjType == ObjectType.Query ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateDASucceeded", nameInserts ) );
                    }

                    if ( trxn != null ) {
                        trxn.Commit();
                    }
                }

                this.completionCode = FinishedOk;

            } catch ( DB2Exception e ) {

                AddFailureMessage();
                // Entries are joined with no separator, so two errors give "0: …" immediately
                // followed by "1: …", and the whole string is sent as one message.
                failureDetailsString = "";

                for ( int i = 0; i < e.Errors.Count; i++) {
                    failureDetailsString += i.ToString() + ": " + CNLS.loadString( "GeneralError" ) + ": " +
                    e.Errors[i].Message + ": " + e.Errors[i].NativeError + ": " + e.Errors[i].Source + ": " + e.Errors[i].SQLState;
                }

                this.AddMessage(failureDetailsString);
                this.completionCode = FinishedError;

                if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Open &&
                     trxn != null ) { 

                     trxn.Rollback();
                }

            } catch ( Exception e ) {
                string[] diagInserts = { e.Message };

                // The raw exception message goes to the caller, while the listener message wraps
                // it in the GeneralErrorWindow text.
                failureDetailsString = e.Message;
                AddFailureMessage();
                this.AddMessage( CNLS.loadString( "GeneralErrorWindow", diagInserts ) );
                this.completionCode = FinishedError;

                if ( this.dataAdapter.SelectCommand.Connection.State == ConnectionState.Open &&
                     trxn != null ) {

                     trxn.Rollback();
                }

            } finally {

                // As in Run, the connection is closed only after a transaction was begun.
                if ( trxn != null ) {
                    this.dataAdapter.SelectCommand.Connection.Close();
                }

            }
            // Runs after finally on both success and failure and passes the code set above,
            // FinishedOk or FinishedError.
            this.Complete( this.completionCode );
            return ( resultSetList );

        }

        /// <summary>
        /// Picks the failure message for the current task type and object kind. Type 2 gets a
        /// retrieve message and only type 14 gets an update message, so another type that ran the
        /// update path adds nothing here. Object kinds other than Table, View and Query also add
        /// nothing.
        /// </summary>
        private void AddFailureMessage() {

            // Uses the same display name as the progress messages, built in the constructor.
            string[] nameInserts = { this.fullTableOrViewName };

            if ( this.Type == RunQuery ) {

                if ( this.ObjType == ObjectType.Table ) {
                    this.AddMessage( CNLS.loadString( "EditGrid_RetrieveTableFailed", nameInserts ) );

                } else if ( this.ObjType == ObjectType.View ) {
                    this.AddMessage( CNLS.loadString( "EditGrid_RetrieveViewFailed", nameInserts ) );

                } else if ( this.ObjType == ObjectType.Query ) {
                    this.AddMessage( CNLS.loadString( "EditGrid_RetrieveDAFailed", nameInserts ) );
                }

            } else {

                if ( this.Type == RunUpdate ) {

                    if ( this.ObjType == ObjectType.Table ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateTableFailed", nameInserts ) );

                    } else if ( this.ObjType == ObjectType.View ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateViewFailed", nameInserts ) );

                    } else if ( this.ObjType == ObjectType.Query ) {
                        this.AddMessage( CNLS.loadString( "EditGrid_UpdateDAFailed", nameInserts ) );
                    }

                }
            }
        }
    }
}
