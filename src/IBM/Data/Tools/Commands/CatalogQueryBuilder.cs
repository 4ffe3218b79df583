/*
 * Builds Db2 catalog SQL text: lists of tables, views, triggers, indexes, procedures, functions,
 * schemas and tablespaces; column or parameter details; routine source; and schema statements.
 * Filter-based calls first turn a FilterCriteria into a "where (...)" fragment through
 * BuildFilterWhereClause, or through BuildParameterFilterWhereClause for routine details.
 * Name-based calls normalize schema and name and build an equality fragment with
 * BuildNameWhereClause. BuildListQuery or BuildDetailQuery then splices that fragment into fixed
 * SELECT text for the object type. Filter values and names are embedded as quoted literals with
 * single quotes doubled. The only inherited state read is platformVersion, which picks the
 * procedure catalog.
 */
using System;
namespace IBM.Data.Tools.Commands
{
	/// <summary>
	/// Holds no state of its own; every method returns a new string, or null when the object type
	/// or input has no query.
	/// </summary>
	public class CatalogQueryBuilder : IBM.Data.Tools.Commands.Db2Connector
	{
		public CatalogQueryBuilder(IBM.Data.Tools.db2vcxml.CatalogOptions options) : base(options)
		{
		}
		/// <summary>
		/// Returns null for a null filter. Otherwise it joins each item that has a condition with
		/// the filter's conjunction, inside one "where (" ... ")". It can then add system-schema
		/// exclusions. Example: one Name item with "contains" and value emp on a Table gives "where
		/// ( ( TABNAME like '%EMP%'))".
		/// </summary>
		private string BuildFilterWhereClause(IBM.Data.Tools.db2vcxml.ObjectType objectType, IBM.Data.Tools.db2vcxml.FilterCriteria filter)
		{
			if (filter == null)
			{
				return null;
			}
			// The column names must match the queries in BuildListQuery. Function columns carry
			// the FF prefix because those queries alias the catalog table as FF. Types with no
			// case here, such as Tablespace, leave all three null.
			string nameColumn = null;
			string schemaColumn = null;
			string languageColumn = null;
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Table:
			case IBM.Data.Tools.db2vcxml.ObjectType.View:
			case IBM.Data.Tools.db2vcxml.ObjectType.Trigger:
			case IBM.Data.Tools.db2vcxml.ObjectType.Index:
				nameColumn = "TABNAME";
				schemaColumn = "TABSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				nameColumn = "PROCNAME";
				schemaColumn = "PROCSCHEMA";
				languageColumn = "LANGUAGE";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				nameColumn = "FF.FUNCNAME";
				schemaColumn = "FF.FUNCSCHEMA";
				languageColumn = "LANGUAGE";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Schema:
				schemaColumn = "SCHEMANAME";
				break;
			}
			// where stays null until the first item with a condition, so a filter with no usable
			// items yields null, or only the exclusions.
			string where = null;
			bool hasCondition = false;
			foreach (IBM.Data.Tools.db2vcxml.FilterItem item in filter.GetItems())
			{
				// Items without a condition add neither a separator nor an opener.
				if (!item.HasCondition(true))
				{
					continue;
				}
				// The opener "where (" is written once; every later item is preceded by the
				// filter-level conjunction instead.
				if (hasCondition)
				{
					where = where + " " + filter.GetConjunction().ToString() + " ";
				}
				else
				{
					where = "where (";
					hasCondition = true;
				}
				string column = null;
				// Picks the column for this item from the object-type mapping above, by what the
				// item filters on.
				IBM.Data.Tools.db2vcxml.FilterType filterType = item.GetFilterType();
				switch (filterType)
				{
				case IBM.Data.Tools.db2vcxml.FilterType.Name:
					column = nameColumn;
					break;
				case IBM.Data.Tools.db2vcxml.FilterType.Schema:
					column = schemaColumn;
					break;
				case IBM.Data.Tools.db2vcxml.FilterType.Language:
					column = languageColumn;
					break;
				}
				// Tracks whether this item has emitted a value yet, so separators go only between
				// values.
				bool hasValue = false;
				// Operators are matched case-insensitively, but the operator text is copied into
				// the SQL as given.
				if (String.Compare(item.GetOperator(), "IN", true) == 0 || String.Compare(item.GetOperator(), "NOT IN", true) == 0)
				{
					where = where + " " + column + " ";
					where += item.GetOperator();
					where += " (";
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where += ",";
						}
						else
						{
							hasValue = true;
						}
						string value = entry;
						// A value wrapped in double quotes is matched exactly as written, without
						// the quotes. Any other value is uppercased, matching how Db2 stores
						// unquoted identifiers. Example: "MixedCase" in quotes becomes MixedCase,
						// and emp becomes EMP.
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
						{
							value = value.Substring(1);
							// A value that is a single double-quote character is empty after the
							// first Substring, so the second trim is skipped.
							if (value.Length != 0)
							{
								value = value.Substring(0, value.Length - 1);
							}
						}
						else
						{
							value = value.ToUpper();
						}
						// Values empty after stripping, or a single space, add no literal.
						// Embedded single quotes are doubled, so O'NEIL becomes 'O''NEIL'.
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'" + value.Replace("'", "''") + "'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "contains", true) == 0)
				{
					where += " (";
					// Each value becomes "column like '%V%'". Values are joined by the item's own
					// conjunction, not the filter's.
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						where = where + " " + column + " ";
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'%" + value.Replace("'", "''") + "%'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "endswith", true) == 0)
				{
					where += " (";
					// Each value becomes a pattern anchored at the end, "like '%V'", with no
					// trailing wildcard.
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						// Schema filters wrap the column in rtrim, so trailing blanks are removed
						// before the end-anchored pattern is applied.
						if (filterType != IBM.Data.Tools.db2vcxml.FilterType.Schema)
						{
							where = where + " " + column + " ";
						}
						else
						{
							where = where + " rtrim(" + column + ") ";
						}
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'%" + value.Replace("'", "''") + "'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "startswith", true) == 0)
				{
					where += " (";
					// Each value becomes a pattern anchored at the start, "like 'V%'".
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						where = where + " " + column + " ";
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'" + value.Replace("'", "''") + "%'";
						}
					}
					where += ")";
				}
			}
			// Closes the "where (" opener only if an item actually wrote it.
			if (hasCondition)
			{
				where += ")";
			}
			// Without exclusion, returns the item clause as is, which may be null.
			if (!filter.ExcludeSystemSchemas())
			{
				return where;
			}
			// Exclusions join the existing clause with AND, or start a fresh "where" when no item
			// applied. They filter the schema column mapped above: SYS-prefixed schemas, SQLJ and
			// XUDF.
			if (hasCondition)
			{
				where = where + " AND ";
			}
			else
			{
				where = "where";
			}
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "not like ";
			where += "'SYS%'";
			where += ")";
			where = where + " AND ";
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "NOT IN ";
			where += "'SQLJ'";
			where += ")";
			where = where + " AND ";
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "NOT IN ";
			where += "'XUDF'";
			where += ")";
			return where;
		}
		/// <summary>
		/// Same construction as BuildFilterWhereClause, but used for routine parameter queries.
		/// Language items are dropped, so only name and schema conditions are applied. In
		/// BuildDetailQuery, FF aliases SYSCAT.FUNCPARMS, so FF.FUNCNAME refers to the parameter
		/// catalog there.
		/// </summary>
		private string BuildParameterFilterWhereClause(IBM.Data.Tools.db2vcxml.ObjectType objectType, IBM.Data.Tools.db2vcxml.FilterCriteria filter)
		{
			if (filter == null)
			{
				return null;
			}
			string nameColumn = null;
			string schemaColumn = null;
			string languageColumn = null;
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Table:
			case IBM.Data.Tools.db2vcxml.ObjectType.View:
			case IBM.Data.Tools.db2vcxml.ObjectType.Trigger:
			case IBM.Data.Tools.db2vcxml.ObjectType.Index:
				nameColumn = "TABNAME";
				schemaColumn = "TABSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				nameColumn = "PROCNAME";
				schemaColumn = "PROCSCHEMA";
				languageColumn = "LANGUAGE";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				nameColumn = "FF.FUNCNAME";
				schemaColumn = "FF.FUNCSCHEMA";
				languageColumn = "LANGUAGE";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Schema:
				schemaColumn = "SCHEMANAME";
				break;
			}
			string where = null;
			bool hasCondition = false;
			foreach (IBM.Data.Tools.db2vcxml.FilterItem item in filter.GetItems())
			{
				IBM.Data.Tools.db2vcxml.FilterType filterType = item.GetFilterType();
				// Language items are skipped before HasCondition, so they never add a separator or
				// the "where (" opener.
				if (filterType == IBM.Data.Tools.db2vcxml.FilterType.Language)
				{
					continue;
				}
				if (!item.HasCondition(true))
				{
					continue;
				}
				if (hasCondition)
				{
					where = where + " " + filter.GetConjunction().ToString() + " ";
				}
				else
				{
					where = "where (";
					hasCondition = true;
				}
				string column = null;
				switch (filterType)
				{
				case IBM.Data.Tools.db2vcxml.FilterType.Name:
					column = nameColumn;
					break;
				case IBM.Data.Tools.db2vcxml.FilterType.Schema:
					column = schemaColumn;
					break;
				case IBM.Data.Tools.db2vcxml.FilterType.Language:
					column = languageColumn;
					break;
				}
				bool hasValue = false;
				// The IN, contains, endswith and startswith branches below build the same text as
				// in BuildFilterWhereClause.
				if (String.Compare(item.GetOperator(), "IN", true) == 0 || String.Compare(item.GetOperator(), "NOT IN", true) == 0)
				{
					where = where + " " + column + " ";
					where += item.GetOperator();
					where += " (";
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where += ",";
						}
						else
						{
							hasValue = true;
						}
						string value = entry;
						// Quoted values keep their case without the quotes; unquoted values are
						// uppercased.
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'" + value.Replace("'", "''") + "'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "contains", true) == 0)
				{
					where += " (";
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						where = where + " " + column + " ";
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'%" + value.Replace("'", "''") + "%'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "endswith", true) == 0)
				{
					where += " (";
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						// Schema filters compare the rtrimmed column against the end-anchored
						// pattern.
						if (filterType != IBM.Data.Tools.db2vcxml.FilterType.Schema)
						{
							where = where + " " + column + " ";
						}
						else
						{
							where = where + " rtrim(" + column + ") ";
						}
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'%" + value.Replace("'", "''") + "'";
						}
					}
					where += ")";
				}
				else if (String.Compare(item.GetOperator(), "startswith", true) == 0)
				{
					where += " (";
					foreach (string entry in item.GetValues())
					{
						if (IBM.Data.Tools.db2vcxml.FilterItem.IsEmptyValue(entry, true))
						{
							continue;
						}
						if (hasValue)
						{
							where = where + " " + item.GetConjunction().ToString() + " ";
						}
						else
						{
							hasValue = true;
						}
						where = where + " " + column + " ";
						where += "like ";
						string value = entry;
						if (value[0].Equals('"') && value[value.Length - 1].Equals('"'))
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
						if (value.Length != 0 && !value.Equals(" "))
						{
							where = where + "'" + value.Replace("'", "''") + "%'";
						}
					}
					where += ")";
				}
			}
			if (hasCondition)
			{
				where += ")";
			}
			if (!filter.ExcludeSystemSchemas())
			{
				return where;
			}
			// where is non-null exactly when an item opened the clause, so this test matches the
			// hasCondition test in BuildFilterWhereClause.
			if (where != null)
			{
				where = where + " AND ";
			}
			else
			{
				where = "where";
			}
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "not like ";
			where += "'SYS%'";
			where += ")";
			where = where + " AND ";
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "NOT IN ";
			where += "'SQLJ'";
			where += ")";
			where = where + " AND ";
			where += " (";
			where = where + " " + schemaColumn + " ";
			where += "NOT IN ";
			where += "'XUDF'";
			where += ")";
			return where;
		}
		/// <summary>
		/// Builds a list query for one object, matched by equality on its schema and name columns.
		/// </summary>
		public override string BuildSelectStatementByName(IBM.Data.Tools.db2vcxml.ObjectType objectType, string schema, string name)
		{
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref schema);
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref name);
			string where = BuildNameWhereClause(objectType, schema, name);
			if (where == null)
			{
				return null;
			}
			return BuildListQuery(objectType, where);
		}
		public override string BuildSelectStatement(IBM.Data.Tools.db2vcxml.ObjectType objectType, IBM.Data.Tools.db2vcxml.FilterCriteria filter)
		{
			// A null where from a null filter is handled per type by BuildListQuery.
			string where = BuildFilterWhereClause(objectType, filter);
			return BuildListQuery(objectType, where);
		}
		/// <summary>
		/// Wraps the where fragment in the list query for the type. The fragment must use the
		/// column names from BuildFilterWhereClause or BuildNameWhereClause. Types without a case
		/// return null.
		/// </summary>
		private string BuildListQuery(IBM.Data.Tools.db2vcxml.ObjectType objectType, string where)
		{
			string tableWhere = null;
			string query = null;
			string functionFilter = null;
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Table:
				// Tables always get a TYPE restriction. With no fragment it opens its own WHERE;
				// otherwise it is ANDed after the fragment. Example: "where ( ...)" becomes "where
				// ( ...) AND TYPE IN (...)".
				if (where == null || where == "")
				{
					tableWhere = " WHERE TYPE IN ('T', 'H', 'S', 'U', 'N') ";
				}
				else
				{
					tableWhere = where + " AND TYPE IN ('T', 'H', 'S', 'U', 'N') ";
				}
				query = "SELECT TABSCHEMA, TABNAME, TYPE, TBSPACE, COLCOUNT, REMARKS FROM SYSCAT.TABLES " + tableWhere + " ORDER BY TABNAME, TABSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.View:
				// Views join SYSCAT.VIEWS to SYSCAT.TABLES. The join condition is appended after
				// any fragment, or opens the WHERE itself.
				query = "SELECT TABSCHEMA, TABNAME, VIEWCHECK, QUALIFIER, CAST(TEXT AS LONG VARCHAR) AS TEXT, COLCOUNT, REMARKS FROM SYSCAT.VIEWS, SYSCAT.TABLES ";
				if (where == null || where == "")
				{
					query += " WHERE VIEWSCHEMA = TABSCHEMA AND VIEWNAME = TABNAME AND TYPE = 'V' ";
				}
				else
				{
					query = query + where + " AND VIEWSCHEMA = TABSCHEMA AND VIEWNAME = TABNAME AND TYPE = 'V' ";
				}
				query += " ORDER BY TABNAME, TABSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Trigger:
				// Trigger and index queries use the fragment as is; a null fragment becomes empty,
				// so all rows are listed.
				if (where == null)
				{
					where = "";
				}
				query = "SELECT TRIGSCHEMA, TRIGNAME, DEFINER, TABSCHEMA, TABNAME, TRIGTIME, TRIGEVENT, GRANULARITY, TEXT, REMARKS FROM SYSCAT.TRIGGERS " + where;
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Index:
				if (where == null)
				{
					where = "";
				}
				query = "SELECT INDSCHEMA, INDNAME,TABSCHEMA, TABNAME,COLNAMES, UNIQUERULE, INDEXTYPE, IENAME, REMARKS FROM SYSCAT.INDEXES " + where;
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				if (where == null)
				{
					where = "";
				}
				// platformVersion is inherited. V7 reads SYSIBM.SYSPROCEDURES; other versions read
				// SYSCAT.PROCEDURES. Both left-join SYSDEPENDENCIES rows with BTYPE 'K' to get the
				// package name. Both wrap the result in TEMP so the fragment's unqualified
				// PROCNAME and PROCSCHEMA refer to the derived table.
				if (platformVersion != IBM.Data.Tools.db2vcxml.DbPlatformVersion.V7)
				{
					query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, CLASS, JAR_ID, PARM_STYLE, CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, PACKAGENAME FROM (SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, CLASS, JAR_ID, PARM_STYLE,CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, BNAME AS PACKAGENAME FROM SYSCAT.PROCEDURES PP LEFT OUTER JOIN SYSIBM.SYSDEPENDENCIES PD ON (PD.DSCHEMA = PP.PROCSCHEMA AND PD.DNAME = PP.SPECIFICNAME AND PD.BTYPE = 'K') ) AS TEMP " + where + " ORDER BY PROCNAME, PROCSCHEMA ";
				}
				else
				{
					query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, CLASS, JAR_ID, PARM_STYLE, CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, PACKAGENAME FROM (SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, FENCED, LANGUAGE, CLASS, JAR_ID, PARM_STYLE, CONTAINS_SQL, PROGRAM_TYPE, RESULT_SETS, REMARKS, BNAME AS PACKAGENAME FROM SYSIBM.SYSPROCEDURES PP LEFT OUTER JOIN SYSIBM.SYSDEPENDENCIES PD ON (PD.DSCHEMA = PP.PROCSCHEMA AND PD.DNAME = PP.SPECIFICNAME AND PD.BTYPE = 'K')) AS TEMP " + where + " ORDER BY PROCNAME, PROCSCHEMA";
				}
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				// This METHOD and ORIGIN restriction is always applied, either as the whole WHERE
				// or ANDed after the fragment.
				functionFilter = " METHOD='N' AND ORIGIN<>'S' ";
				if (where == null || where.Length == 0)
				{
					where = " WHERE " + functionFilter;
				}
				else
				{
					where = where + " AND " + functionFilter;
				}
				// The PARAM common table expression counts parameter rows per specific name. The
				// left join keeps functions with no parameter rows, whose PARM_COUNT is then null.
				query = "WITH PARAM (PCOUNT, SP) AS (SELECT COUNT(*), FF.SPECIFICNAME FROM SYSCAT.FUNCPARMS PP, SYSCAT.FUNCTIONS FF WHERE PP.SPECIFICNAME = FF.SPECIFICNAME GROUP BY FF.SPECIFICNAME) SELECT FF.FUNCSCHEMA, FF.FUNCNAME, FF.SPECIFICNAME, DEFINER, ORIGIN, TYPE, PCOUNT AS PARM_COUNT, FENCED, NULLCALL, CONTAINS_SQL, LANGUAGE, CLASS, JAR_ID, REMARKS, PARM_STYLE, RESULT_COLS FROM SYSCAT.FUNCTIONS FF LEFT OUTER JOIN PARAM ON (FF.SPECIFICNAME = SP) " + where + " ORDER BY FF.FUNCNAME, FF.FUNCSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Schema:
				// The fragment is inserted as is, so a null where leaves only the fixed ORDER BY
				// and fetch options.
				query = "SELECT schemaName, owner, definer, create_time, remarks FROM SYSCAT.Schemata  " + where + "ORDER BY schemaName  FOR FETCH ONLY WITH UR";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Tablespace:
				// The tablespace query ignores where and joins each tablespace to its bufferpool
				// by id.
				query = "SELECT DISTINCT t.TBSpace, t.TbSpaceType, t.Datatype,t.Extentsize,  t.PreFetchSize, t.Overhead, t.TransferRate,t.NGName, t.BufferpoolId, b.bpName,  t.Remarks, t.TBSpaceId , t.PAGESIZE from SYSCAT.tablespaces as t, SYSCAT.bufferpools as b  where t.Bufferpoolid = b.Bufferpoolid  ORDER BY TBSpace  FOR FETCH ONLY WITH UR";
				break;
			}
			return query;
		}
		/// <summary>
		/// Builds "where SCHEMA='s' AND NAME='n'", with nulls treated as empty strings and single
		/// quotes doubled. Example: Table, MY'S, T1 gives "where TABSCHEMA='MY''S' AND
		/// TABNAME='T1'".
		/// </summary>
		private string BuildNameWhereClause(IBM.Data.Tools.db2vcxml.ObjectType objectType, string schema, string name)
		{
			string where = "where";
			string nameColumn = null;
			string schemaColumn = null;
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Table:
			case IBM.Data.Tools.db2vcxml.ObjectType.View:
				schemaColumn = "TABSCHEMA";
				nameColumn = "TABNAME";
				break;
			// Triggers and indexes are matched by the schema and name of the table they belong to.
			case IBM.Data.Tools.db2vcxml.ObjectType.Trigger:
			case IBM.Data.Tools.db2vcxml.ObjectType.Index:
				nameColumn = "TABNAME";
				schemaColumn = "TABSCHEMA";
				break;
			// Procedures and functions are matched on SPECIFICNAME, so the name argument must be
			// the routine's specific name.
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				nameColumn = "SPECIFICNAME";
				schemaColumn = "PROCSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				nameColumn = "SPECIFICNAME";
				schemaColumn = "FUNCSCHEMA";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Schema:
				schemaColumn = "SCHEMANAME";
				break;
			}
			where = where + " " + schemaColumn + "='" + (schema ?? "").Replace("'", "''") + "'";
			where = where + " AND " + nameColumn + "='" + (name ?? "").Replace("'", "''") + "'";
			return where;
		}
		/// <summary>
		/// Procedures and functions use the parameter filter, which drops Language items; other
		/// types use the general filter. The result then goes into BuildDetailQuery.
		/// </summary>
		public override string BuildObjectStatement(IBM.Data.Tools.db2vcxml.ObjectType objectType, IBM.Data.Tools.db2vcxml.FilterCriteria filter)
		{
			string where = null;
			if (objectType == IBM.Data.Tools.db2vcxml.ObjectType.Procedure || objectType == IBM.Data.Tools.db2vcxml.ObjectType.Function)
			{
				where = BuildParameterFilterWhereClause(objectType, filter);
			}
			else
			{
				where = BuildFilterWhereClause(objectType, filter);
			}
			return BuildDetailQuery(objectType, where);
		}
		/// <summary>
		/// Builds a detail query for one object by schema and name. For routines, the name is
		/// matched against the specific name.
		/// </summary>
		public override string BuildObjectStatementByName(IBM.Data.Tools.db2vcxml.ObjectType objectType, string schema, string name)
		{
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref schema);
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref name);
			string where = BuildNameWhereClause(objectType, schema, name);
			if (where == null)
			{
				return null;
			}
			return BuildDetailQuery(objectType, where);
		}
		/// <summary>
		/// Returns column-level rows for tables and views, parameter-level rows for functions and
		/// procedures, and null for every other type. A null fragment becomes empty, so all rows of
		/// that kind are returned.
		/// </summary>
		private string BuildDetailQuery(IBM.Data.Tools.db2vcxml.ObjectType objectType, string where)
		{
			string query = null;
			if (where == null)
			{
				where = "";
			}
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Table:
				// Columns are joined to tables of the table types and left-joined to
				// SYSCAT.DATATYPES for the source type. The result is wrapped in TEMP so
				// unqualified TABSCHEMA and TABNAME in the fragment resolve against it.
				query = "SELECT TABSCHEMA, TABNAME, COLNO, COLNAME, TYPESCHEMA, TYPENAME, LENGTH, UDSCHEMA, SOURCETYPE, SCALE, CODEPAGE, NULLS, KEYSEQ, IDENTITY, REMARKS FROM  (SELECT C.TABSCHEMA, C.TABNAME, C.COLNO, C.COLNAME, C.TYPESCHEMA, C.TYPENAME, C.LENGTH,  C.TYPESCHEMA AS UDSCHEMA, DD.SOURCENAME AS SOURCETYPE, C.SCALE, C.CODEPAGE, C.NULLS, C.KEYSEQ, C.IDENTITY, C.REMARKS  FROM SYSCAT.COLUMNS C INNER JOIN SYSCAT.TABLES T ON  (C.TABSCHEMA = T.TABSCHEMA AND    C.TABNAME = T.TABNAME AND    T.TYPE IN ('T', 'H', 'S', 'U', 'N')) LEFT OUTER JOIN SYSCAT.DATATYPES DD ON  (C.TYPESCHEMA = DD.TYPESCHEMA AND C.TYPENAME = DD.TYPENAME)) AS TEMP " + where + " ORDER BY TABSCHEMA, TABNAME, COLNO";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.View:
				// Same shape as the table query, restricted to table types 'V' and 'W'.
				query = "SELECT TABSCHEMA, TABNAME, COLNO, COLNAME, TYPESCHEMA, TYPENAME, LENGTH, UDSCHEMA, SOURCETYPE, SCALE, CODEPAGE, NULLS, REMARKS FROM  (SELECT C.TABSCHEMA, C.TABNAME, C.COLNO, C.COLNAME, C.TYPESCHEMA, C.TYPENAME, C.LENGTH,  C.TYPESCHEMA AS UDSCHEMA, DD.SOURCENAME AS SOURCETYPE, C.SCALE, C.CODEPAGE, C.NULLS, C.REMARKS  FROM SYSCAT.COLUMNS C INNER JOIN SYSCAT.TABLES T ON  (C.TABSCHEMA = T.TABSCHEMA AND    C.TABNAME = T.TABNAME AND    T.TYPE IN ('V', 'W')) LEFT OUTER JOIN SYSCAT.DATATYPES DD ON  (C.TYPESCHEMA = DD.TYPESCHEMA AND C.TYPENAME = DD.TYPENAME)) AS TEMP " + where + " ORDER BY TABSCHEMA, TABNAME, COLNO";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				// Rows are ordered by specific name, then parameter ordinal, so each routine's
				// parameters stay together and in order.
				query = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, PARMNAME, FF.TYPENAME, FF.TYPESCHEMA AS UDSCHEMA, SOURCENAME AS SOURCETYPE, ROWTYPE, FF.LENGTH, FF.SCALE, AS_LOCATOR, FF.CODEPAGE FROM SYSCAT.FUNCPARMS FF LEFT OUTER JOIN SYSCAT.DATATYPES DD ON (DD.TYPESCHEMA = FF.TYPESCHEMA AND DD.TYPENAME = FF.TYPENAME) " + where + " ORDER BY SPECIFICNAME, ORDINAL ASC";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				// PP aliases SYSCAT.PROCPARMS, and the fragment's PROCNAME and PROCSCHEMA columns
				// are read from it.
				query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, PARMNAME, PP.TYPENAME, PP.TYPESCHEMA AS UDSCHEMA, SOURCENAME AS SOURCETYPE, PP.NULLS, PP.LENGTH, PP.SCALE, PARM_MODE, AS_LOCATOR, PP.CODEPAGE, DBCS_CODEPAGE FROM SYSCAT.PROCPARMS PP LEFT OUTER JOIN SYSCAT.DATATYPES DD ON (DD.TYPESCHEMA = PP.TYPESCHEMA AND DD.TYPENAME = PP.TYPENAME) " + where + " ORDER BY SPECIFICNAME, ORDINAL ASC";
				break;
			default:
				query = null;
				break;
			}
			return query;
		}
		/// <summary>
		/// Procedures and functions use the same query on syscat.routines, matched by specific name
		/// and routine schema. Other types return null.
		/// </summary>
		public override string BuildRoutineSourceStatement(IBM.Data.Tools.db2vcxml.ObjectType objectType, string schema, string name)
		{
			string query = null;
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref schema);
			IBM.Data.Tools.db2vcxml.IdentifierHelper.Normalize(ref name);
			switch (objectType)
			{
			case IBM.Data.Tools.db2vcxml.ObjectType.Procedure:
				query = "select text from syscat.routines where specificname = '" + (name ?? "").Replace("'", "''") + "' and routineschema = '" + (schema ?? "").Replace("'", "''") + "'";
				break;
			case IBM.Data.Tools.db2vcxml.ObjectType.Function:
				query = "select text from syscat.routines where specificname = '" + (name ?? "").Replace("'", "''") + "' and routineschema = '" + (schema ?? "").Replace("'", "''") + "'";
				break;
			}
			return query;
		}
		/// <summary>
		/// Returns null unless NameValidator accepts the schema. An accepted schema is inserted
		/// unquoted, so its case follows Db2 identifier rules.
		/// </summary>
		public override string BuildSetSchemaStatement(string schema)
		{
			string statement = null;
			if (IBM.Data.Tools.db2vcxml.NameValidator.IsValid(schema))
			{
				statement = "set current schema " + schema;
			}
			return statement;
		}
		/// <summary>
		/// Uses a VALUES statement, which returns one row holding the CURRENT SCHEMA special
		/// register.
		/// </summary>
		public override string GetCurrentSchemaStatement()
		{
			return "values current schema";
		}
	}
}
