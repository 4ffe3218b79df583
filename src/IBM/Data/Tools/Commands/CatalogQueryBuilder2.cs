/*
 * Builds SQL text that reads the SYSIBM catalog for tables, views, triggers, indexes, procedures,
 * functions, schemas and tablespaces. Each public override first turns either a FilterCriteria or
 * a schema/name pair into a where clause. It then splices that clause into a fixed SELECT chosen
 * by object type: list queries go through BuildCatalogQuery, and column or parameter detail
 * queries go through BuildDetailQuery. The where clauses name the column aliases of each inner
 * subquery (TABSCHEMA, PROCNAME and so on), so the per-type column choices must stay in step with
 * those aliases. Procedure, function and routine-source text depends on the inherited
 * platformVersion and uses other catalog tables when it is ZosV7. Nothing is executed here;
 * callers get strings, or null for object types a builder has no case for.
 */
using System;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Commands
{
	/// <summary>
	/// Catalog query builder whose queries read SYSIBM tables, with the connection options handled
	/// by the Db2Connector base.
	/// </summary>
	public class CatalogQueryBuilder2 : Db2Connector
	{
		public CatalogQueryBuilder2(CatalogOptions options) : base(options)
		{}
		
		/// <summary>
		/// Returns "where (...)" built from the criteria, or null when criteria is null. It also
		/// returns null when no item has a condition and system schemas are not excluded. Each item
		/// that has a condition becomes one group, and groups are joined by the criteria's
		/// conjunction. For example, a Table filter with one Name item, "startswith" and value emp
		/// yields "where ( ( TABNAME like 'EMP%'))".
		/// </summary>
		private string BuildWhereClause(ObjectType objectType, FilterCriteria criteria)
		{
			string nameColumn = null;
			string schemaColumn = null;
			string extraColumn = null;
			string clause;
			bool hasCondition;
			string column;
			bool separated;
			string value;
			string op;
			if (criteria == null)
			{
				return null;
			}
			// Column names are the aliases exposed by the subqueries in BuildCatalogQuery; for
			// triggers TABNAME/TABSCHEMA alias the trigger's TBNAME/TBOWNER, so triggers are
			// filtered by their table. Types without a case, such as Tablespace, leave all three
			// columns null.
			switch (objectType)
			{
				case ObjectType.Table:
				case ObjectType.View:
					nameColumn = "TABNAME";
					schemaColumn = "TABSCHEMA";
					break;
				case ObjectType.Trigger:
					nameColumn = "TABNAME";
					schemaColumn = "TABSCHEMA";
					break;
				case ObjectType.Index:
					nameColumn = "TBNAME";
					schemaColumn = "TBCREATOR";
					break;
				case ObjectType.Procedure:
					nameColumn = "PROCNAME";
					schemaColumn = "PROCSCHEMA";
					extraColumn = "LANGUAGE";
					break;
				case ObjectType.Function:
					nameColumn = "FUNCNAME";
					schemaColumn = "FUNCSCHEMA";
					extraColumn = "LANGUAGE";
					break;
				case ObjectType.Schema:
					schemaColumn = "SCHEMANAME";
					break;
			}
			clause = null;
			hasCondition = false;
			foreach (FilterItem item in criteria.GetItems())
			{
				// Items without a condition add nothing, not even a conjunction, so the first item
				// that has a condition is the one that opens "where (".
				if (!item.HasCondition(false))
				{
					continue;
				}
				if (hasCondition)
				{
					// The conjunction's ToString text is written into the SQL as is, between the
					// groups.
					clause = clause + " " + criteria.GetConjunction().ToString() + " ";
				}
				else
				{
					hasCondition = true;
					clause = "where (";
				}
				column = null;
				// Language items map to extraColumn, which only Procedure and Function set.
				switch (item.GetFilterType())
				{
					case FilterType.Name:
						column = nameColumn;
						break;
					case FilterType.Schema:
						column = schemaColumn;
						break;
					case FilterType.Language:
						column = extraColumn;
						break;
				}
				separated = false;
				op = item.GetOperator();
				if (op == null)
				{
					continue;
				}
				// IN and NOT IN render a comma-separated literal list; for example, the values abc
				// and "Xy" give " TABNAME IN ('ABC','Xy')".
				if (op == "IN" || op == "NOT IN")
				{
					clause = clause + " " + column + " ";
					clause += op;
					clause += " (";
					foreach (string raw in item.GetValues())
					{
						// Values that FilterItem.IsEmptyValue reports as empty are skipped before
						// any separator is written.
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause += ",";
						}
						else
						{
							separated = true;
						}
						value = raw;
						// A value wrapped in double quotes loses the quotes and keeps its case;
						// any other value is uppercased, matching SQL's folding of unquoted
						// identifiers. A lone '"' is both the first and the last character:
						// Substring(1) leaves it empty, the length check avoids Substring(0, -1),
						// and the empty value is then skipped below.
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						// Doubling single quotes keeps the value inside one SQL literal, so O'Neil
						// becomes 'O''NEIL'.
						clause += "'" + value.Replace("'", "''") + "'";
					}
					clause += ")";
				}
				else if (op == "contains")
				{
					// "contains" becomes one LIKE '%v%' test per value, and these are joined by
					// the item's own conjunction, for example " TABNAME like '%EMP%' OR  TABNAME
					// like '%DEPT%'".
					separated = false;
					clause += " (";
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'%" + value.Replace("'", "''") + "%'";
					}
					clause += ")";
				}
				else if (op == "endswith")
				{
					// "endswith" uses the pattern '%v', with values joined by the item's
					// conjunction in the same way.
					clause += " (";
					separated = false;
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'%" + value.Replace("'", "''") + "'";
					}
					clause += ")";
				}
				else if (op == "startswith")
				{
					// "startswith" uses the pattern 'v%', so emp becomes 'EMP%'.
					clause += " (";
					separated = false;
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'" + value.Replace("'", "''") + "%'";
					}
					clause += ")";
				}
			}
			// Closes the "where (" opened by the first item that had a condition.
			if (hasCondition)
			{
				clause += ")";
			}
			// The system-schema test is always joined with AND, whatever the criteria's
			// conjunction. With no other condition the result is "where ( TABSCHEMA not like
			// 'SYS%')" for tables.
			if (criteria.ExcludeSystemSchemas())
			{
				if (hasCondition)
				{
					clause = clause + " AND ";
				}
				else
				{
					clause = "where";
				}
				clause += " (";
				clause = clause + " " + schemaColumn + " ";
				clause += "not like ";
				clause += "'SYS%'";
				clause += ")";
			}
			return clause;
		}
		
		/// <summary>
		/// Same clause building as BuildWhereClause, except that Language items are dropped. The
		/// procedure and function detail subqueries in BuildDetailQuery expose no LANGUAGE column,
		/// so a LANGUAGE test could not apply to them.
		/// </summary>
		private string BuildRoutineWhereClause(ObjectType objectType, FilterCriteria criteria)
		{
			string nameColumn = null;
			string schemaColumn = null;
			string extraColumn = null;
			string clause;
			bool hasCondition;
			string column;
			bool separated;
			string value;
			string op;
			if (criteria == null)
			{
				return null;
			}
			switch (objectType)
			{
				case ObjectType.Table:
				case ObjectType.View:
					nameColumn = "TABNAME";
					schemaColumn = "TABSCHEMA";
					break;
				case ObjectType.Trigger:
					nameColumn = "TABNAME";
					schemaColumn = "TABSCHEMA";
					break;
				case ObjectType.Index:
					nameColumn = "TBNAME";
					schemaColumn = "TBCREATOR";
					break;
				case ObjectType.Procedure:
					nameColumn = "PROCNAME";
					schemaColumn = "PROCSCHEMA";
					extraColumn = "LANGUAGE";
					break;
				case ObjectType.Function:
					nameColumn = "FUNCNAME";
					schemaColumn = "FUNCSCHEMA";
					extraColumn = "LANGUAGE";
					break;
				case ObjectType.Schema:
					schemaColumn = "SCHEMANAME";
					break;
			}
			clause = null;
			hasCondition = false;
			foreach (FilterItem item in criteria.GetItems())
			{
				// Skipped before the condition check, so a Language item never opens "where (" and
				// never adds a conjunction.
				if (item.GetFilterType() == FilterType.Language)
				{
					continue;
				}
				if (!item.HasCondition(false))
				{
					continue;
				}
				if (hasCondition)
				{
					clause = clause + " " + criteria.GetConjunction().ToString() + " ";
				}
				else
				{
					hasCondition = true;
					clause = "where (";
				}
				column = null;
				switch (item.GetFilterType())
				{
					case FilterType.Name:
						column = nameColumn;
						break;
					case FilterType.Schema:
						column = schemaColumn;
						break;
					case FilterType.Language:
						column = extraColumn;
						break;
				}
				separated = false;
				op = item.GetOperator();
				if (op == null)
				{
					continue;
				}
				if (op == "IN" || op == "NOT IN")
				{
					clause = clause + " " + column + " ";
					clause += op;
					clause += " (";
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause += ",";
						}
						else
						{
							separated = true;
						}
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'" + value.Replace("'", "''") + "'";
					}
					clause += ")";
				}
				else if (op == "contains")
				{
					separated = false;
					clause += " (";
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'%" + value.Replace("'", "''") + "%'";
					}
					clause += ")";
				}
				else if (op == "endswith")
				{
					clause += " (";
					separated = false;
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'%" + value.Replace("'", "''") + "'";
					}
					clause += ")";
				}
				else if (op == "startswith")
				{
					clause += " (";
					separated = false;
					foreach (string raw in item.GetValues())
					{
						if (FilterItem.IsEmptyValue(raw, false))
						{
							continue;
						}
						if (separated)
						{
							clause = clause + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							separated = true;
						}
						clause = clause + " " + column + " ";
						clause += "like ";
						value = raw;
						if (value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1);
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						if (value.Length == 0)
						{
							continue;
						}
						clause += "'" + value.Replace("'", "''") + "%'";
					}
					clause += ")";
				}
			}
			if (hasCondition)
			{
				clause += ")";
			}
			if (criteria.ExcludeSystemSchemas())
			{
				// Branch order is reversed from BuildWhereClause, but the resulting text is the
				// same.
				if (!hasCondition)
				{
					clause = "where";
				}
				else
				{
					clause = clause + " AND ";
				}
				clause += " (";
				clause = clause + " " + schemaColumn + " ";
				clause += "not like ";
				clause += "'SYS%'";
				clause += ")";
			}
			return clause;
		}
		
		/// <summary>
		/// Normalizes schema and name through IdentifierHelper, builds an exact-match where clause,
		/// and wraps it in the list query for the type.
		/// </summary>
		public override string BuildSelectStatementByName(ObjectType objectType, string schema, string name)
		{
			IdentifierHelper.Normalize(ref schema);
			IdentifierHelper.Normalize(ref name);
			string whereClause = this.BuildNameWhereClause(objectType, schema, name);
			if (whereClause == null)
			{
				return null;
			}
			return this.BuildCatalogQuery(objectType, whereClause);
		}
		
		/// <summary>
		/// A null criteria gives a null clause, which BuildCatalogQuery treats as empty, so every
		/// object of the type is listed; for Table and View the TYPE filter still applies.
		/// </summary>
		public override string BuildSelectStatement(ObjectType objectType, FilterCriteria criteria)
		{
			string whereClause = this.BuildWhereClause(objectType, criteria);
			return this.BuildCatalogQuery(objectType, whereClause);
		}
		
		/// <summary>
		/// Picks the catalog SELECT for the object type and places the where clause after its
		/// subquery. Table, View, Procedure and Function also get an ORDER BY on name, then schema.
		/// Types without a case return null.
		/// </summary>
		private string BuildCatalogQuery(ObjectType objectType, string whereClause)
		{
			string typeFilter;
			string query = null;
			string condition;
			// Turning null into "" lets the Length checks and concatenations below run without
			// null handling.
			if (whereClause == null)
			{
				whereClause = "";
			}
			switch (objectType)
			{
				case ObjectType.Table:
					// The TYPE test is added with AND when a clause already exists; otherwise it
					// supplies its own WHERE.
					if (whereClause.Length != 0)
					{
						typeFilter = whereClause + " AND TYPE IN ('T', 'G', 'X', 'N') ";
					}
					else
					{
						typeFilter = " WHERE TYPE IN ('T', 'G', 'X', 'N') ";
					}
					// The subquery renames CREATOR, NAME and TSNAME to TABSCHEMA, TABNAME and
					// TBSPACE, so filters written with those names apply to the outer select.
					query = "SELECT TABSCHEMA, TABNAME, TYPE, TBSPACE, REMARKS FROM (SELECT CREATOR AS TABSCHEMA, NAME AS TABNAME, TYPE, TSNAME AS TBSPACE, REMARKS FROM SYSIBM.SYSTABLES) AS TEMP ";
					query += typeFilter;
					query += " ORDER BY TABNAME, TABSCHEMA";
					break;
				case ObjectType.View:
					if (whereClause.Length != 0)
					{
						typeFilter = whereClause + " AND TYPE IN ('V') ";
					}
					else
					{
						typeFilter = " WHERE TYPE IN ('V') ";
					}
					query = "SELECT TABSCHEMA, TABNAME, TYPE, TBSPACE, REMARKS FROM (SELECT CREATOR AS TABSCHEMA, NAME AS TABNAME, TYPE, TSNAME AS TBSPACE, REMARKS FROM SYSIBM.SYSTABLES) AS TEMP ";
					query += typeFilter;
					query += " ORDER BY TABNAME, TABSCHEMA";
					break;
				case ObjectType.Trigger:
					// Trigger listing gets the where clause but no ORDER BY.
					query = "SELECT TRIGSCHEMA, TRIGNAME, DEFINER, TABSCHEMA, TABNAME, TRIGTIME, TRIGEVENT, GRANULARITY, TEXT, REMARKS FROM (SELECT SCHEMA AS TRIGSCHEMA, NAME AS TRIGNAME, CREATEDBY AS DEFINER, TBOWNER AS TABSCHEMA, TBNAME AS TABNAME, TRIGTIME, TRIGEVENT, GRANULARITY, TEXT, REMARKS FROM SYSIBM.SYSTRIGGERS) AS TEMP ";
					query += whereClause;
					break;
				case ObjectType.Index:
					// UNION ALL of two branches. The first covers index parts with PARTITION > 0,
					// grouped per index with a count of distinct partitions. The second covers
					// PARTITION = 0 rows, with that partition value in the same position. Each
					// branch has its own WHERE, so a filter has to reach both.
					query = "SELECT A.CREATOR, A.NAME, A.TBCREATOR, A.TBNAME, A.UNIQUERULE, A.INDEXTYPE, A.INDEXSPACE, A.CLUSTERING,A.ERASERULE, A.CLOSERULE, A.COLCOUNT, A.DBID, A.DBNAME, A.BPOOL, A.PGSIZE, A.DSETPASS, A.PIECESIZE, A.COPY,COUNT(DISTINCT B.PARTITION) FROM SYSIBM.SYSINDEXES A, SYSIBM.SYSINDEXPART B WHERE B.PARTITION>0 AND (A.NAME=B.IXNAME AND A.CREATOR=B.IXCREATOR) GROUP BY A.CREATOR, A.NAME, A.TBCREATOR, A.TBNAME, A.UNIQUERULE,A.INDEXTYPE, A.INDEXSPACE, A.CLUSTERING, A.ERASERULE, A.CLOSERULE, A.COLCOUNT, A.DBID, A.DBNAME, A.BPOOL, A.PGSIZE, A.DSETPASS, A.PIECESIZE, A.COPY UNION ALL SELECT A.CREATOR, A.NAME, A.TBCREATOR, A.TBNAME, A.UNIQUERULE, A.INDEXTYPE, A.INDEXSPACE, A.CLUSTERING, A.ERASERULE, A.CLOSERULE, A.COLCOUNT, A.DBID, A.DBNAME, A.BPOOL, A.PGSIZE, A.DSETPASS, A.PIECESIZE, A.COPY, B.PARTITION FROM SYSIBM.SYSINDEXES A, SYSIBM.SYSINDEXPART B WHERE B.PARTITION=0 AND (A.NAME=B.IXNAME AND A.CREATOR=B.IXCREATOR) ";
					condition = whereClause;
					// Strips the five-letter "where" and inserts the rest before " GROUP BY" in
					// the first branch and at the end of the second. For example, "where ( (
					// TBNAME like 'EMP%'))" adds "and ( ( TBNAME like 'EMP%'))" to each branch.
					// The text holds only one " GROUP BY", so Replace touches only the first
					// branch.
					if (condition.StartsWith("where") || condition.StartsWith("WHERE"))
					{
						condition = condition.Remove(0, 5);
						query = query.Replace(" GROUP BY", " and" + condition + " GROUP BY");
						query += "and" + condition;
					}
					else
					{
						// An empty clause lands here and leaves the query unchanged.
						query += whereClause;
					}
					break;
				case ObjectType.Procedure:
					// Outside ZosV7, options come from SYSROUTINES_OPTS and SYSJAVAOPTS through
					// LEFT OUTER JOINs, so procedures without option rows are still listed with
					// null option columns. ZosV7 joins SYSPSMOPTS instead and returns no Java
					// columns.
					if (platformVersion != DbPlatformVersion.ZosV7)
					{
						query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, CLASS, JAR_SCHEMA, JAR_ID, PARM_STYLE, CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, COLLID, WLM_ENVIRONMENT, BUILDSCHEMA, BUILDNAME, BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, BIND_OPTS, JBUILDSCHEMA, JBUILDNAME, JBUILDOWNER, JBIND_OPTS FROM (SELECT PP.SCHEMA AS PROCSCHEMA, PP.NAME AS PROCNAME, SPECIFICNAME, PP.CREATEDBY AS DEFINER, PARM_COUNT, DETERMINISTIC, FENCED, LANGUAGE, EXTERNAL_NAME AS IMPLEMENTATION, CLASS, PP.JARSCHEMA AS JAR_SCHEMA, PP.JAR_ID, PARAMETER_STYLE AS PARM_STYLE, SQL_DATA_ACCESS AS CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, PP.COLLID AS COLLID, WLM_ENVIRONMENT, OPTS.BUILDSCHEMA, OPTS.BUILDNAME, OPTS.BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, OPTS.BIND_OPTS, JJ.BUILDSCHEMA AS JBUILDSCHEMA, JJ.BUILDNAME AS JBUILDNAME, JJ.BUILDOWNER AS JBUILDOWNER, JJ.BIND_OPTS AS JBIND_OPTS FROM SYSIBM.SYSROUTINES PP LEFT OUTER JOIN SYSIBM.SYSROUTINES_OPTS OPTS ON (PP.SCHEMA = OPTS.SCHEMA AND PP.NAME = ROUTINENAME) LEFT OUTER JOIN SYSIBM.SYSJAVAOPTS JJ ON (PP.JARSCHEMA = JJ.JARSCHEMA AND PP.JAR_ID = JJ.JAR_ID) WHERE ROUTINETYPE = 'P') AS TEMP ";
					}
					else
					{
						query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, PARM_STYLE, CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, COLLID, WLM_ENVIRONMENT, BUILDSCHEMA, BUILDNAME, BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, BIND_OPTS FROM (SELECT PP.SCHEMA AS PROCSCHEMA, PP.NAME AS PROCNAME, SPECIFICNAME, PP.CREATEDBY AS DEFINER, PARM_COUNT, DETERMINISTIC, FENCED, LANGUAGE, EXTERNAL_NAME AS IMPLEMENTATION, PARAMETER_STYLE AS PARM_STYLE, SQL_DATA_ACCESS AS CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, PP.COLLID AS COLLID, WLM_ENVIRONMENT, BUILDSCHEMA, BUILDNAME, BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, BIND_OPTS FROM SYSIBM.SYSROUTINES PP LEFT OUTER JOIN SYSIBM.SYSPSMOPTS OPTS ON ( PP.SCHEMA = OPTS.SCHEMA AND PP.NAME = OPTS.PROCEDURENAME) WHERE ROUTINETYPE = 'P') AS TEMP ";
					}
					// The outer clause filters on the subquery aliases; ROUTINETYPE = 'P' is
					// already applied inside.
					query += whereClause;
					query += " ORDER BY PROCNAME, PROCSCHEMA";
					break;
				case ObjectType.Function:
					if (platformVersion != DbPlatformVersion.ZosV7)
					{
						// PARM_COUNT here is parameters plus result columns. PARM_STYLE maps D to
						// DB2SQL and G or N to DB2GENRL; any other code yields NULL because the
						// CASE has no ELSE.
						query = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, DEFINER, ORIGIN, TYPE, PARM_COUNT, FENCED, CONTAINS_SQL, LANGUAGE, CLASS, JAR_SCHEMA, JAR_ID, NULLCALL, CASE PARM_STYLE WHEN 'D' THEN 'DB2SQL' WHEN 'G' THEN 'DB2GENRL' WHEN 'N' THEN 'DB2GENRL' END, RESULT_COLS, REMARKS, COLLID, WLM_ENVIRONMENT, BUILDSCHEMA, BUILDNAME, BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, BIND_OPTS, JBUILDSCHEMA, JBUILDNAME, JBUILDOWNER, JBIND_OPTS FROM (SELECT FF.SCHEMA AS FUNCSCHEMA, FF.NAME AS FUNCNAME, SPECIFICNAME, CREATEDBY AS DEFINER, ORIGIN, FUNCTION_TYPE AS TYPE, PARM_COUNT + RESULT_COLS AS PARM_COUNT, FENCED, SQL_DATA_ACCESS AS CONTAINS_SQL, LANGUAGE, CLASS, FF.JARSCHEMA AS JAR_SCHEMA, FF.JAR_ID, NULL_CALL AS NULLCALL, CAST (PARAMETER_STYLE AS CHAR(8)) AS PARM_STYLE, RESULT_COLS, REMARKS, COLLID, WLM_ENVIRONMENT, OPTS.BUILDSCHEMA, OPTS.BUILDNAME, OPTS.BUILDOWNER, PRECOMPILE_OPTS, COMPILE_OPTS, PRELINK_OPTS, LINK_OPTS, OPTS.BIND_OPTS, JJ.BUILDSCHEMA AS JBUILDSCHEMA, JJ.BUILDNAME AS JBUILDNAME, JJ.BUILDOWNER AS JBUILDOWNER, JJ.BIND_OPTS AS JBIND_OPTS FROM SYSIBM.SYSROUTINES FF LEFT OUTER JOIN SYSIBM.SYSROUTINES_OPTS OPTS ON (FF.SCHEMA = OPTS.SCHEMA AND NAME = ROUTINENAME) LEFT OUTER JOIN SYSIBM.SYSJAVAOPTS JJ ON (FF.JARSCHEMA = JJ.JARSCHEMA AND FF.JAR_ID = JJ.JAR_ID) WHERE ROUTINETYPE = 'F') AS TEMP ";
					}
					else
					{
						// The ZosV7 variant reads SYSROUTINES alone, returns fewer columns and
						// puts WLM_ENVIRONMENT before COLLID, so readers of the result must not
						// rely on fixed positions across versions.
						query = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, DEFINER, ORIGIN, TYPE, PARM_COUNT, FENCED, CONTAINS_SQL, LANGUAGE, NULLCALL, CASE PARM_STYLE WHEN 'D' THEN 'DB2SQL' WHEN 'G' THEN 'DB2GENRL' WHEN 'N' THEN 'DB2GENRL' END, RESULT_COLS, REMARKS, WLM_ENVIRONMENT, COLLID FROM (SELECT SCHEMA AS FUNCSCHEMA, NAME AS FUNCNAME, SPECIFICNAME, CREATEDBY AS DEFINER, ORIGIN, FUNCTION_TYPE AS TYPE, PARM_COUNT + RESULT_COLS AS PARM_COUNT, FENCED, SQL_DATA_ACCESS AS CONTAINS_SQL, LANGUAGE, NULL_CALL AS NULLCALL, CAST (PARAMETER_STYLE AS CHAR(8)) AS PARM_STYLE, RESULT_COLS, REMARKS, WLM_ENVIRONMENT, COLLID FROM SYSIBM.SYSROUTINES WHERE ROUTINETYPE = 'F') AS TEMP ";
					}
					query += whereClause;
					query += " ORDER BY FUNCNAME, FUNCSCHEMA";
					break;
				case ObjectType.Schema:
					// Schema rows come from SYSSCHEMAAUTH and are filtered on SCHEMANAME.
					query = "select GRANTOR, GRANTEE, SCHEMANAME, AUTHHOWGOT, Grantor, CREATEINAUTH, ALTERINAUTH, DROPINAUTH, GRANTEDTS, IBMREQD from SYSIBM.SYSSCHEMAAUTH ";
					query += whereClause;
					break;
				case ObjectType.Tablespace:
					// No where clause is appended here, so every tablespace is returned whatever
					// the filter says.
					query = "select NAME as TBSpace, CREATOR, DBNAME, DBID, OBID, PSID, BPOOL, PARTITIONS, LOCKRULE, PGSIZE, ERASERULE, STATUS, IMPLICIT, NTABLES, NACTIVE, CLOSERULE from SYSIBM.SYSTABLESPACE";
					break;
			}
			return query;
		}
		
		/// <summary>
		/// Builds "where S='schema' AND N='name'" with both values quote-escaped; for example, a
		/// table ADMIN.O'NEIL gives "where TABSCHEMA='ADMIN' AND TABNAME='O''NEIL'". For Function
		/// the name is compared with SPECIFICNAME, not FUNCNAME.
		/// </summary>
		private string BuildNameWhereClause(ObjectType objectType, string schema, string name)
		{
			string clause = "where";
			string nameColumn = null;
			string schemaColumn = null;
			switch (objectType)
			{
				case ObjectType.Table:
				case ObjectType.View:
					schemaColumn = "TABSCHEMA";
					nameColumn = "TABNAME";
					break;
				case ObjectType.Trigger:
					nameColumn = "TABNAME";
					schemaColumn = "TABSCHEMA";
					break;
				case ObjectType.Index:
					nameColumn = "TBNAME";
					schemaColumn = "TBCREATOR";
					break;
				case ObjectType.Procedure:
					nameColumn = "PROCNAME";
					schemaColumn = "PROCSCHEMA";
					break;
				case ObjectType.Function:
					nameColumn = "SPECIFICNAME";
					schemaColumn = "FUNCSCHEMA";
					break;
				case ObjectType.Schema:
					schemaColumn = "SCHEMANAME";
					break;
			}
			clause = clause + " " + schemaColumn + "='" + EscapeLiteral(schema) + "'";
			clause = clause + " AND " + nameColumn + "='" + EscapeLiteral(name) + "'";
			return clause;
		}
		
		/// <summary>
		/// Doubles single quotes for use inside a SQL literal. Null comes back as null, which
		/// string concatenation then renders as empty text.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			if (value == null)
			{
				return null;
			}
			return value.Replace("'", "''");
		}
		
		/// <summary>
		/// Procedure and Function take the routine clause builder because their detail queries have
		/// no LANGUAGE column. BuildDetailQuery has cases only for Table, View, Procedure and
		/// Function, so other types come back null.
		/// </summary>
		public override string BuildObjectStatement(ObjectType objectType, FilterCriteria criteria)
		{
			string whereClause;
			if (objectType == ObjectType.Procedure)
			{
				whereClause = this.BuildRoutineWhereClause(objectType, criteria);
			}
			else if (objectType == ObjectType.Function)
			{
				whereClause = this.BuildRoutineWhereClause(objectType, criteria);
			}
			else
			{
				whereClause = this.BuildWhereClause(objectType, criteria);
			}
			return this.BuildDetailQuery(objectType, whereClause);
		}
		
		/// <summary>
		/// Detail query for one object; for functions, the name has to be the specific name,
		/// because BuildNameWhereClause matches it against SPECIFICNAME.
		/// </summary>
		public override string BuildObjectStatementByName(ObjectType objectType, string schema, string name)
		{
			IdentifierHelper.Normalize(ref schema);
			IdentifierHelper.Normalize(ref name);
			string whereClause = this.BuildNameWhereClause(objectType, schema, name);
			if (whereClause == null)
			{
				return null;
			}
			return this.BuildDetailQuery(objectType, whereClause);
		}
		
		/// <summary>
		/// Returns column rows for tables and views and parameter rows for procedures and
		/// functions, with the where clause placed after the subquery.
		/// </summary>
		private string BuildDetailQuery(ObjectType objectType, string whereClause)
		{
			string query = null;
			if (whereClause == null)
			{
				whereClause = "";
			}
			switch (objectType)
			{
				case ObjectType.Table:
					// COLNO-1 makes column numbers zero-based, so the first catalog column (COLNO
					// 1) is reported as 0. The join on SYSTABLES keeps only columns whose table
					// has one of the listed TYPE codes, and FOR FETCH ONLY marks the cursor
					// read-only.
					query = "SELECT TABSCHEMA, TABNAME, COLNO, COLNAME, TYPESCHEMA, TYPENAME, UDSCHEMA, LENGTH,SCALE, SOURCETYPEID, DATATYPEID, NULLS, REMARKS FROM (SELECT C.TBCREATOR AS TABSCHEMA, C.TBNAME AS TABNAME, COLNO-1 as COLNO, C.NAME AS COLNAME, TYPESCHEMA, TYPENAME, TYPESCHEMA AS UDSCHEMA, C.LENGTH AS LENGTH, C.SCALE AS SCALE, SOURCETYPEID, DATATYPEID, C.NULLS AS NULLS, C.KEYSEQ, C.REMARKS AS REMARKS FROM SYSIBM.SYSCOLUMNS C  JOIN SYSIBM.SYSTABLES T ON (C.TBCREATOR = T.CREATOR AND C.TBNAME = T.NAME AND T.TYPE IN ('G', 'T', 'X'))) AS TEMP ";
					query += whereClause;
					query += " ORDER BY TABSCHEMA, TABNAME, COLNO FOR FETCH ONLY";
					break;
				case ObjectType.View:
					query = "SELECT TABSCHEMA, TABNAME, COLNO, COLNAME, TYPESCHEMA, TYPENAME, UDSCHEMA, LENGTH,SCALE, SOURCETYPEID, DATATYPEID, NULLS, REMARKS FROM (SELECT C.TBCREATOR AS TABSCHEMA, C.TBNAME AS TABNAME, COLNO-1 as COLNO, C.NAME AS COLNAME, TYPESCHEMA, TYPENAME, TYPESCHEMA AS UDSCHEMA, C.LENGTH AS LENGTH, C.SCALE AS SCALE, SOURCETYPEID, DATATYPEID, C.NULLS AS NULLS, C.KEYSEQ, C.REMARKS AS REMARKS FROM SYSIBM.SYSCOLUMNS C  JOIN SYSIBM.SYSTABLES T ON (C.TBCREATOR = T.CREATOR AND C.TBNAME = T.NAME AND T.TYPE IN ('V'))) AS TEMP ";
					query += whereClause;
					query += " ORDER BY TABSCHEMA, TABNAME, COLNO FOR FETCH ONLY";
					break;
				case ObjectType.Procedure:
					// Parameters are joined to their procedure by SPECIFICNAME and SCHEMA. ROWTYPE
					// 'P' reads as IN, 'O' as OUT, and anything else as INOUT. Ordering by
					// SPECIFICNAME, then ORDINAL, keeps each overload's parameters together and in
					// position order.
					query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, PARMNAME, TYPENAME, UDSCHEMA, DATATYPEID, SOURCETYPEID, LENGTH, SCALE, PARM_MODE, AS_LOCATOR, ENCODING_SCHEME, ROWTYPE FROM (SELECT PARMS.SCHEMA AS PROCSCHEMA, PARMS.NAME AS PROCNAME, PARMS.SPECIFICNAME AS SPECIFICNAME, PARMNAME, TYPENAME, TYPESCHEMA AS UDSCHEMA, DATATYPEID, SOURCETYPEID, LENGTH, SCALE, CASE ROWTYPE WHEN 'P' THEN 'IN' WHEN 'O' THEN 'OUT' ELSE 'INOUT' END AS PARM_MODE, ROUT.COLLID AS COLLID, LOCATOR AS AS_LOCATOR, ENCODING_SCHEME, ROWTYPE, ORDINAL FROM SYSIBM.SYSPARMS PARMS, SYSIBM.SYSROUTINES ROUT WHERE ROUT.ROUTINETYPE = 'P' AND ROUT.SPECIFICNAME = PARMS.SPECIFICNAME AND ROUT.SCHEMA = PARMS.SCHEMA ) AS TEMP ";
					query += whereClause;
					query += " ORDER BY TEMP.SPECIFICNAME, TEMP.ORDINAL ASC ";
					break;
				case ObjectType.Function:
					// Function parameters come straight from SYSPARMS, filtered by ROUTINETYPE =
					// 'F'; ROWTYPE is returned raw, with no mode mapping.
					query = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, PARMNAME, TYPENAME, UDSCHEMA, DATATYPEID, SOURCETYPEID, ROWTYPE, LENGTH, SCALE, AS_LOCATOR, ENCODING_SCHEME FROM (SELECT SCHEMA AS FUNCSCHEMA, NAME AS FUNCNAME, SPECIFICNAME, PARMNAME, TYPENAME, TYPESCHEMA AS UDSCHEMA, DATATYPEID, SOURCETYPEID, ROWTYPE, LENGTH, SCALE, LOCATOR AS AS_LOCATOR, ENCODING_SCHEME, ORDINAL FROM SYSIBM.SYSPARMS WHERE ROUTINETYPE = 'F') AS TEMP ";
					query += whereClause;
					query += " ORDER BY TEMP.SPECIFICNAME, TEMP.ORDINAL ASC";
					break;
			}
			return query;
		}
		
		/// <summary>
		/// Returns the source query for a procedure or function, and null for any other type.
		/// Outside ZosV7 the source comes back as several CREATESTMT rows with SEQNO &gt; 0 in
		/// SEQNO order, which the caller joins in that order. ZosV7 reads PROCCREATESTMT from
		/// SYSPSM under the alias CREATESTMT, so both paths expose the same column name.
		/// </summary>
		public override string BuildRoutineSourceStatement(ObjectType objectType, string schema, string name)
		{
			string query = null;
			IdentifierHelper.Normalize(ref schema);
			IdentifierHelper.Normalize(ref name);
			switch (objectType)
			{
				case ObjectType.Procedure:
				case ObjectType.Function:
					if (platformVersion != DbPlatformVersion.ZosV7)
					{
						query = "select CREATESTMT from SYSIBM.SYSROUTINES_SRC where ROUTINENAME = '" + EscapeLiteral(name) + "' and SCHEMA = '" + EscapeLiteral(schema) + "' and SEQNO > 0 order by SEQNO";
					}
					else
					{
						query = "SELECT PROCCREATESTMT  as CREATESTMT FROM SYSIBM.SYSPSM  WHERE PROCEDURENAME = '" + EscapeLiteral(name) + "' and SCHEMA = '" + EscapeLiteral(schema) + "'";
					}
					break;
			}
			return query;
		}
		
		/// <summary>
		/// Returns a SET CURRENT SQLID statement only when NameValidator.IsValid accepts the id,
		/// otherwise null; single quotes are doubled inside the literal.
		/// </summary>
		public override string BuildSetSchemaStatement(string sqlId)
		{
			if (NameValidator.IsValid(sqlId))
			{
				return "set current sqlid = '" + sqlId.Replace("'", "''") + "'";
			}
			return null;
		}
		
		/// <summary>
		/// Reads CURRENT SQLID through SYSIBM.SYSDUMMY1, a one-row table, so the query returns a
		/// single value.
		/// </summary>
		public override string GetCurrentSchemaStatement()
		{
			return "select current sqlid from sysibm.sysdummy1";
		}
	}
}
