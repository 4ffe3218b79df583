/*
 * Turns catalog requests into Db2 SQL text against the QSYS2 catalog views, SYSIBM.SQLTABLES and
 * sysindexes, without executing anything. The public overrides take either a FilterCriteria or an
 * exact schema and name, build a WHERE clause, and hand it to BuildListQuery for object lists or
 * to BuildColumnQuery for columns and parameters, each of which wraps it around a fixed select.
 * Filter clauses are built by string concatenation: each FilterItem picks a column through
 * ResolveColumn, its operator picks an IN list or LIKE patterns, and every value is
 * case-normalized and has its single quotes doubled before it is embedded. Most selects wrap the
 * catalog in a derived table aliased TEMP, so the WHERE clause can use alias names such as
 * TABSCHEMA.
 */
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Commands
{
    /// <summary>
    /// Adds no fields of its own, so each builder depends only on its arguments and the builders
    /// can be called in any order.
    /// </summary>
    public class CatalogQueryGenerator : Db2Connector
    {
        public CatalogQueryGenerator(CatalogOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// Returns null when criteria is null, and also when no item yields a condition and system
        /// schemas are not excluded. Otherwise the result looks like "where ( TABNAME IN ('A','B')
        /// AND  ( TABSCHEMA like 'X%'))", optionally followed by the system-schema exclusion.
        /// </summary>
        private string BuildFilterClause(ObjectType objectType, FilterCriteria criteria)
        {
            if (criteria == null)
            {
                return null;
            }

            string nameColumn = null;
            string schemaColumn = null;
            string languageColumn = null;
            // These are the alias names the wrapping queries expose, not always raw catalog
            // columns. An object type without a case leaves all three columns null.
            switch (objectType)
            {
                case ObjectType.Table:
                case ObjectType.View:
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
                    languageColumn = "LANGUAGE";
                    break;
                case ObjectType.Function:
                    nameColumn = "FUNCNAME";
                    schemaColumn = "FUNCSCHEMA";
                    languageColumn = "LANGUAGE";
                    break;
                // Schema objects have no name or language column, so name or language items
                // resolve to a null column here.
                case ObjectType.Schema:
                    schemaColumn = "SCHEMA_NAME";
                    break;
            }

            string clause = null;
            bool hasCondition = false;
            foreach (FilterItem item in criteria.GetItems())
            {
                // Items that HasCondition(false) rejects add nothing, and in particular no
                // conjunction, so the join words only ever sit between real conditions.
                if (!item.HasCondition(false))
                {
                    continue;
                }

                // The first accepted item opens "where (" and each later one is joined with the
                // criteria-level conjunction. For items A, B and C with AND, this gives "where (A
                // AND B AND C".
                if (hasCondition)
                {
                    clause = clause + " " + criteria.GetConjunction() + " ";
                }
                else
                {
                    hasCondition = true;
                    clause = "where (";
                }

                clause = AppendFilterCondition(clause, item, ResolveColumn(item, nameColumn, schemaColumn, languageColumn));
            }

            // Closes the parenthesis only if one was opened, so an all-empty criteria leaves
            // clause null rather than a bare ")".
            if (hasCondition)
            {
                clause += ")";
            }

            // The exclusion is ANDed after the closing parenthesis, so it applies whatever
            // conjunction joined the user's items.
            if (criteria.ExcludeSystemSchemas())
            {
                clause = AppendSystemSchemaExclusion(clause, criteria, schemaColumn);
            }

            return clause;
        }

        /// <summary>
        /// Same as BuildFilterClause except that Language items are dropped. BuildObjectStatement
        /// uses it for procedures and functions, whose parameter queries in BuildColumnQuery expose
        /// no LANGUAGE column to filter on.
        /// </summary>
        private string BuildRoutineFilterClause(ObjectType objectType, FilterCriteria criteria)
        {
            if (criteria == null)
            {
                return null;
            }

            string nameColumn = null;
            string schemaColumn = null;
            string languageColumn = null;
            switch (objectType)
            {
                case ObjectType.Table:
                case ObjectType.View:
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
                    languageColumn = "LANGUAGE";
                    break;
                case ObjectType.Function:
                    nameColumn = "FUNCNAME";
                    schemaColumn = "FUNCSCHEMA";
                    languageColumn = "LANGUAGE";
                    break;
                case ObjectType.Schema:
                    schemaColumn = "SCHEMA_NAME";
                    break;
            }

            string clause = null;
            bool hasCondition = false;
            foreach (FilterItem item in criteria.GetItems())
            {
                // Skipped before the conjunction step, so a dropped Language item never leaves a
                // dangling AND or OR behind.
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
                    clause = clause + " " + criteria.GetConjunction() + " ";
                }
                else
                {
                    hasCondition = true;
                    clause = "where (";
                }

                clause = AppendFilterCondition(clause, item, ResolveColumn(item, nameColumn, schemaColumn, languageColumn));
            }

            if (hasCondition)
            {
                clause += ")";
            }

            if (criteria.ExcludeSystemSchemas())
            {
                clause = AppendSystemSchemaExclusion(clause, criteria, schemaColumn);
            }

            return clause;
        }

        /// <summary>
        /// Maps the item's filter type to one of the three columns chosen by the caller. Any other
        /// filter type yields null.
        /// </summary>
        private static string ResolveColumn(FilterItem item, string nameColumn, string schemaColumn, string languageColumn)
        {
            switch (item.GetFilterType())
            {
                case FilterType.Name:
                    return nameColumn;
                case FilterType.Schema:
                    return schemaColumn;
                case FilterType.Language:
                    return languageColumn;
            }

            return null;
        }

        /// <summary>
        /// Items with a null or unrecognized operator return the clause unchanged. Because the
        /// caller has already appended the opening text or a conjunction, nothing is added after it
        /// in that case.
        /// </summary>
        private static string AppendFilterCondition(string clause, FilterItem item, string column)
        {
            string op = item.GetOperator();
            if (op == null)
            {
                return clause;
            }

            switch (op)
            {
                // The operator text is copied into the SQL as-is, e.g. " TABNAME NOT IN
                // ('A','B')".
                case "IN":
                case "NOT IN":
                    return AppendValueList(clause, item, column);
                // The prefix and suffix place the % wildcards. For the value abc: contains gives
                // '%ABC%', endswith gives '%ABC' and startswith gives 'ABC%'.
                case "contains":
                    return AppendPatternList(clause, item, column, "'%", "%'");
                case "endswith":
                    return AppendPatternList(clause, item, column, "'%", "'");
                case "startswith":
                    return AppendPatternList(clause, item, column, "'", "%'");
            }

            return clause;
        }

        /// <summary>
        /// Builds " column OP (" followed by quoted values and ")". Values for which
        /// FilterItem.IsEmptyValue reports empty are skipped entirely, including their comma.
        /// </summary>
        private static string AppendValueList(string clause, FilterItem item, string column)
        {
            clause = clause + " " + column + " ";
            clause += item.GetOperator();
            clause += " (";
            bool separator = false;
            foreach (string current in item.GetValues())
            {
                if (FilterItem.IsEmptyValue(current, false))
                {
                    continue;
                }

                // The separator flag puts a comma before every value except the first one kept. It
                // is set before normalization, so the comma is written even when the normalized
                // value turns out empty.
                if (separator)
                {
                    clause += ",";
                }
                else
                {
                    separator = true;
                }

                string value = NormalizeValue(current);
                if (value.Length != 0)
                {
                    // The value has already had its quotes doubled by NormalizeValue, so wrapping
                    // it in single quotes yields a valid string literal. For example, O'NEIL
                    // becomes 'O''NEIL'.
                    clause = clause + "'" + value + "'";
                }
            }

            clause += ")";
            return clause;
        }

        /// <summary>
        /// Builds a parenthesized group of LIKE tests joined by the item's own conjunction, not the
        /// criteria's. For the values a and b with OR under startswith, it gives " ( COL like 'A%'
        /// OR  COL like 'B%')".
        /// </summary>
        private static string AppendPatternList(string clause, FilterItem item, string column, string prefix, string suffix)
        {
            clause += " (";
            bool separator = false;
            foreach (string current in item.GetValues())
            {
                if (FilterItem.IsEmptyValue(current, false))
                {
                    continue;
                }

                if (separator)
                {
                    // The conjunction comes from the FilterItem, so values within one item can be
                    // ORed while the items themselves are ANDed by the criteria.
                    clause = clause + " " + item.GetConjunction() + " ";
                }
                else
                {
                    separator = true;
                }

                clause = clause + " " + column + " ";
                clause += "like ";
                string value = NormalizeValue(current);
                if (value.Length != 0)
                {
                    clause = clause + prefix + value + suffix;
                }
            }

            clause += ")";
            return clause;
        }

        /// <summary>
        /// A value wrapped in double quotes keeps its exact case with the quotes removed. Any other
        /// value is upper-cased. For example, "MySchema" in double quotes gives MySchema, while
        /// payroll gives PAYROLL. The result is then passed through EscapeLiteral.
        /// </summary>
        private static string NormalizeValue(string value)
        {
            string normalized = value;
            // Requires a non-empty string, so an empty value skips both branches' indexing. A lone
            // double quote matches, because its first and last characters are the same character.
            if (normalized.Length > 0 && normalized[0] == '"' && normalized[normalized.Length - 1] == '"')
            {
                normalized = normalized.Substring(1);
                // Guards the second Substring: for a lone double quote, removing the first
                // character already leaves an empty string.
                if (normalized.Length != 0)
                {
                    normalized = normalized.Substring(0, normalized.Length - 1);
                }
            }
            else
            {
                normalized = normalized.ToUpper();
            }

            return EscapeLiteral(normalized);
        }

        /// <summary>
        /// Doubles each single quote, the SQL escape inside a quoted literal. A null value passes
        /// through as null.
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
        /// Adds three ANDed tests on the schema column. They exclude schemas whose names start with
        /// SYS, plus the two fixed schema names. A null clause starts a new "where"; otherwise the
        /// tests are appended with AND.
        /// </summary>
        private static string AppendSystemSchemaExclusion(string clause, FilterCriteria criteria, string schemaColumn)
        {
            if (clause != null)
            {
                clause = clause + " AND ";
            }
            else
            {
                // Reached when no item produced a condition, so the exclusion alone forms the
                // WHERE clause.
                clause = "where";
            }

            clause += " (";
            clause = clause + " " + schemaColumn + " ";
            clause += "not like ";
            clause += "'SYS%'";
            clause += ")";
            clause = clause + " AND ";
            clause += " (";
            clause = clause + " " + schemaColumn + " ";
            clause += "NOT IN ";
            clause += "'SQLJ'";
            clause += ")";
            clause = clause + " AND ";
            clause += " (";
            clause = clause + " " + schemaColumn + " ";
            clause += "NOT IN ";
            clause += "'XUDF'";
            clause += ")";
            return clause;
        }

        /// <summary>
        /// Normalizes schema and name in place through IdentifierHelper before they are quoted by
        /// BuildNameClause, then wraps the resulting exact-match clause in the list query for the
        /// object type.
        /// </summary>
        public override string BuildSelectStatementByName(ObjectType objectType, string schema, string name)
        {
            IdentifierHelper.Normalize(ref schema);
            IdentifierHelper.Normalize(ref name);
            string whereClause = this.BuildNameClause(objectType, schema, name);
            if (whereClause == null)
            {
                return null;
            }

            return this.BuildListQuery(objectType, whereClause);
        }

        /// <summary>
        /// A null filter clause is passed through, and BuildListQuery treats it as no filter.
        /// </summary>
        public override string BuildSelectStatement(ObjectType objectType, FilterCriteria criteria)
        {
            string whereClause = this.BuildFilterClause(objectType, criteria);
            return this.BuildListQuery(objectType, whereClause);
        }

        /// <summary>
        /// Appends the filter to a fixed select for each object type. Object types without a case,
        /// such as Schema, return null.
        /// </summary>
        private string BuildListQuery(ObjectType objectType, string filter)
        {
            string condition = null;
            string query = null;
            if (filter == null)
            {
                // Lets the Table and View cases test Length, so they can choose between opening a
                // new WHERE and ANDing onto the caller's clause.
                filter = "";
            }

            switch (objectType)
            {
                case ObjectType.Table:
                    // The table-type restriction is always present. With no filter it opens its
                    // own WHERE; otherwise it is ANDed after the caller's "where (...)".
                    if (filter.Length == 0)
                    {
                        condition = " WHERE TABLE_TYPE IN ('TABLE','SYSTEM TABLE') ";
                    }
                    else
                    {
                        condition = filter + " AND TABLE_TYPE IN ('TABLE','SYSTEM TABLE') ";
                    }

                    query = "SELECT TABLE_CAT, TABLE_SCHEM as TABSCHEMA, TABLE_NAME as TABNAME, CASE TABLE_TYPE WHEN 'NICKNAME' THEN 'SYNONYM' ELSE TABLE_TYPE END as TYPE, REMARKS  FROM SYSIBM.SQLTABLES ";
                    // SQLTABLES is queried directly rather than through a derived table, and WHERE
                    // cannot use select-list aliases, so the filter's alias names are rewritten to
                    // the real columns. ORDER BY can use aliases, so it keeps TABNAME and
                    // TABSCHEMA.
                    condition = condition.Replace("TABSCHEMA", "TABLE_SCHEM");
                    condition = condition.Replace("TABNAME", "TABLE_NAME");
                    query += condition;
                    query += " ORDER BY TABNAME, TABSCHEMA";
                    break;
                case ObjectType.View:
                    if (filter.Length == 0)
                    {
                        condition = " WHERE TYPE IN ('V') ";
                    }
                    else
                    {
                        condition = filter + " AND TYPE IN ('V') ";
                    }

                    // The derived table exposes QSYS2.SYSTABLES columns under the alias names the
                    // filter uses. DISTINCT removes duplicate rows from the outer select.
                    query = "SELECT distinct TABSCHEMA, TABNAME, TYPE, REMARKS FROM (SELECT TABLE_OWNER AS TABSCHEMA, TABLE_NAME AS TABNAME, TABLE_TYPE AS TYPE, LONG_COMMENT AS REMARKS FROM QSYS2.SYSTABLES) AS TEMP ";
                    query += condition;
                    query += " ORDER BY TABNAME, TABSCHEMA";
                    break;
                case ObjectType.Trigger:
                    // Here TABSCHEMA and TABNAME alias the triggering table's schema and name, so
                    // name and schema filters match the table a trigger is defined on, not the
                    // trigger's own name.
                    query = "SELECT TRIGSCHEMA, TRIGNAME, TABSCHEMA, TABNAME, TRIGTIME, TRIGEVENT, GRANULARITY, TEXT, REMARKS FROM (SELECT TRIGGER_SCHEMA AS TRIGSCHEMA, TRIGGER_NAME AS TRIGNAME, EVENT_OBJECT_SCHEMA AS TABSCHEMA, EVENT_OBJECT_TABLE AS TABNAME, ACTION_TIMING AS TRIGTIME, EVENT_MANIPULATION AS TRIGEVENT, ACTION_ORIENTATION AS GRANULARITY, ACTION_STATEMENT AS TEXT, LONG_COMMENT AS REMARKS FROM QSYS2.SYSTRIGGERS) AS TEMP ";
                    query += filter;
                    break;
                case ObjectType.Index:
                    // Queried directly with no derived table; the filter's TBNAME and TBCREATOR
                    // are real columns of sysindexes. This case adds no ORDER BY.
                    query = "select NAME, CREATOR, TBNAME, TBCREATOR, TBDBNAME, UNIQUERULE, COLCOUNT,DBNAME, SYS_IXNAME, SYS_IDNAME, SYS_TNAME from sysindexes ";
                    query += filter;
                    break;
                case ObjectType.Procedure:
                    // The CASE expression maps SQL_DATA_ACCESS to one-letter codes, and PARM_COUNT
                    // adds the IN, OUT and INOUT parameter counts. For example, 2 IN and 1 OUT
                    // give 3.
                    query = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, DEFINER, PARM_COUNT, DETERMINISTIC, LANGUAGE, IMPLEMENTATION, PARM_STYLE, CASE CONTAINS_SQL WHEN 'NONE' THEN 'N' WHEN 'CONTAINS' THEN 'C' WHEN 'READS' THEN 'R' WHEN 'MODIFIES' THEN 'M' END, RESULT_SETS, REMARKS FROM (SELECT ROUTINE_SCHEMA AS PROCSCHEMA, ROUTINE_NAME AS PROCNAME, SPECIFIC_NAME AS SPECIFICNAME, ROUTINE_DEFINER AS DEFINER, IN_PARMS + OUT_PARMS + INOUT_PARMS AS PARM_COUNT, IS_DETERMINISTIC AS DETERMINISTIC, EXTERNAL_LANGUAGE AS LANGUAGE, EXTERNAL_NAME AS IMPLEMENTATION, PARAMETER_STYLE AS PARM_STYLE, SQL_DATA_ACCESS AS CONTAINS_SQL, RESULT_SETS, LONG_COMMENT AS REMARKS FROM QSYS2.SYSPROCS) AS TEMP ";
                    query += filter;
                    query += " ORDER BY PROCNAME, PROCSCHEMA";
                    break;
                case ObjectType.Function:
                    // For functions, PARM_COUNT is IN_PARMS plus NUMBER_OF_RESULTS, and the same
                    // CASE yields one-letter SQL-access codes.
                    query = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, DEFINER, ORIGIN, TYPE, PARM_COUNT, CASE CONTAINS_SQL WHEN 'NONE' THEN 'N' WHEN 'CONTAINS' THEN 'C' WHEN 'READS' THEN 'R' WHEN 'MODIFIES' THEN 'M' END, LANGUAGE, IMPLEMENTATION, DETERMINISTIC, PARM_STYLE, NULLCALL, FINAL_CALL, SCRATCHPAD, DBINFO, EXTERNAL_ACTION, RESULT_COLS, PARALLELIZABLE, REMARKS FROM (SELECT ROUTINE_SCHEMA AS FUNCSCHEMA, ROUTINE_NAME AS FUNCNAME, SPECIFIC_NAME AS SPECIFICNAME, ROUTINE_DEFINER AS DEFINER, FUNCTION_ORIGIN AS ORIGIN, FUNCTION_TYPE AS TYPE, IN_PARMS + NUMBER_OF_RESULTS AS PARM_COUNT, SQL_DATA_ACCESS AS CONTAINS_SQL, EXTERNAL_LANGUAGE AS LANGUAGE, EXTERNAL_NAME AS IMPLEMENTATION, IS_DETERMINISTIC AS DETERMINISTIC, PARAMETER_STYLE AS PARM_STYLE, IS_NULL_CALL AS NULLCALL, FINAL_CALL, SCRATCH_PAD AS SCRATCHPAD, DBINFO, EXTERNAL_ACTION, NUMBER_OF_RESULTS AS RESULT_COLS, PARALLELIZABLE, LONG_COMMENT AS REMARKS FROM QSYS2.SYSFUNCS) AS TEMP ";
                    query += filter;
                    query += " ORDER BY FUNCNAME, FUNCSCHEMA";
                    break;
            }

            return query;
        }

        /// <summary>
        /// Builds an exact-match clause of the form "where TABSCHEMA='S' AND TABNAME='N'", with
        /// both values escaped. It never adds a wildcard, whatever the values contain.
        /// </summary>
        private string BuildNameClause(ObjectType objectType, string schema, string name)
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
                    // Functions are matched by specific name rather than routine name, so an
                    // overloaded function is selected through one specific name.
                    nameColumn = "SPECIFICNAME";
                    schemaColumn = "FUNCSCHEMA";
                    break;
                case ObjectType.Schema:
                    schemaColumn = "SCHEMA_NAME";
                    break;
            }

            clause = clause + " " + schemaColumn + "='" + EscapeLiteral(schema) + "'";
            clause = clause + " AND " + nameColumn + "='" + EscapeLiteral(name) + "'";
            return clause;
        }

        /// <summary>
        /// Routines use the variant without language items. All other object types use the full
        /// filter clause, including language items.
        /// </summary>
        public override string BuildObjectStatement(ObjectType objectType, FilterCriteria criteria)
        {
            string whereClause = null;
            if (objectType == ObjectType.Procedure || objectType == ObjectType.Function)
            {
                whereClause = this.BuildRoutineFilterClause(objectType, criteria);
            }
            else
            {
                whereClause = this.BuildFilterClause(objectType, criteria);
            }

            return this.BuildColumnQuery(objectType, whereClause);
        }

        /// <summary>
        /// Mirrors BuildSelectStatementByName, but targets the column or parameter query instead of
        /// the object list.
        /// </summary>
        public override string BuildObjectStatementByName(ObjectType objectType, string schema, string name)
        {
            IdentifierHelper.Normalize(ref schema);
            IdentifierHelper.Normalize(ref name);
            string whereClause = this.BuildNameClause(objectType, schema, name);
            if (whereClause == null)
            {
                return null;
            }

            return this.BuildColumnQuery(objectType, whereClause);
        }

        /// <summary>
        /// Returns column rows for tables and views, and parameter rows for procedures and
        /// functions. Trigger, Index and Schema have no case and yield null.
        /// </summary>
        private string BuildColumnQuery(ObjectType objectType, string filter)
        {
            string result = null;
            if (filter == null)
            {
                filter = "";
            }

            switch (objectType)
            {
                case ObjectType.Table:
                    // The join on T.TYPE = 'T' keeps only columns of tables. The LEFT OUTER JOIN
                    // to SYSTYPES keeps columns of built-in types, leaving SOURCETYPE null for
                    // them. Rows are ordered by column position within each table.
                    result = "SELECT distinct TABSCHEMA, TABNAME, COLNAME, TYPENAME, LENGTH, UDSCHEMA, UDTYPE, SOURCETYPE,  SCALE, NULLS, REMARKS, ORDINAL_POSITION FROM  (SELECT C.TABLE_OWNER AS TABSCHEMA, C.TABLE_NAME AS TABNAME, C.COLUMN_NAME AS COLNAME,  C.DATA_TYPE AS TYPENAME, C.LENGTH AS LENGTH,  C.USER_DEFINED_TYPE_SCHEMA AS UDSCHEMA, C.USER_DEFINED_TYPE_NAME AS UDTYPE, TYPES.SOURCE_TYPE AS SOURCETYPE, C.NUMERIC_SCALE AS SCALE, C.IS_NULLABLE AS NULLS, C.LONG_COMMENT AS REMARKS, ORDINAL_POSITION  FROM QSYS2.SYSCOLUMNS C JOIN QSYS2.SYSTABLES T ON  (C.TABLE_OWNER = T.TABLE_OWNER AND   C.TABLE_NAME = T.TABLE_NAME AND   T.TYPE = 'T') LEFT OUTER JOIN QSYS2.SYSTYPES TYPES ON ( C.USER_DEFINED_TYPE_SCHEMA = TYPES.USER_DEFINED_TYPE_SCHEMA AND C.USER_DEFINED_TYPE_NAME = TYPES.USER_DEFINED_TYPE_NAME)) AS TEMP ";
                    result += filter;
                    result += " ORDER BY TABSCHEMA, TABNAME, ORDINAL_POSITION ";
                    break;
                case ObjectType.View:
                    // Same shape as the table query, but T.TYPE = 'V' keeps only view columns, and
                    // the select lists the columns in a different order.
                    result = "SELECT distinct TABSCHEMA, TABNAME, COLNAME, TYPENAME, LENGTH, SCALE, NULLS, REMARKS, ORDINAL_POSITION,  UDSCHEMA, UDTYPE, SOURCETYPE FROM  (SELECT C.TABLE_OWNER AS TABSCHEMA, C.TABLE_NAME AS TABNAME, C.COLUMN_NAME AS COLNAME,  C.DATA_TYPE AS TYPENAME, C.LENGTH AS LENGTH, C.NUMERIC_SCALE AS SCALE,   C.IS_NULLABLE AS NULLS, C.LONG_COMMENT AS REMARKS,  ORDINAL_POSITION, C.USER_DEFINED_TYPE_SCHEMA AS UDSCHEMA,  C.USER_DEFINED_TYPE_NAME AS UDTYPE, SOURCE_TYPE AS SOURCETYPE FROM QSYS2.SYSCOLUMNS C JOIN QSYS2.SYSTABLES T ON  (C.TABLE_OWNER = T.TABLE_OWNER AND   C.TABLE_NAME = T.TABLE_NAME AND   T.TYPE = 'V') LEFT OUTER JOIN QSYS2.SYSTYPES TYPES ON ( C.USER_DEFINED_TYPE_SCHEMA = TYPES.USER_DEFINED_TYPE_SCHEMA AND C.USER_DEFINED_TYPE_NAME = TYPES.USER_DEFINED_TYPE_NAME)) AS TEMP ";
                    result += filter;
                    result += " ORDER BY TABSCHEMA, TABNAME, ORDINAL_POSITION ";
                    break;
                case ObjectType.Procedure:
                    // Each row is one parameter from SYSPARMS, joined to SYSPROCS on specific
                    // schema and name. The CASE shortens AS_LOCATOR to Y or N. Ordering by
                    // SPECIFICNAME and then ORDINAL keeps each overload's parameters together and
                    // in declaration order.
                    result = "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, PARMNAME, TYPENAME, UDSCHEMA, UDTYPE, SOURCETYPE, NULLS, LENGTH, PRECISION, SCALE, PARM_MODE, CASE AS_LOCATOR WHEN 'YES' THEN 'Y' WHEN 'NO' THEN 'N' END, CODEPAGE, ORDINAL FROM (SELECT ROUTINE_SCHEMA AS PROCSCHEMA, ROUTINE_NAME AS PROCNAME, PARM.SPECIFIC_NAME AS SPECIFICNAME, PARAMETER_NAME AS PARMNAME, DATA_TYPE AS TYPENAME, USER_DEFINED_TYPE_SCHEMA AS UDSCHEMA, DATA_TYPE_NAME AS UDTYPE, SOURCE_TYPE AS SOURCETYPE, IS_NULLABLE AS NULLS, PARM.CHARACTER_MAXIMUM_LENGTH AS LENGTH, PARM.NUMERIC_PRECISION AS PRECISION, PARM.NUMERIC_SCALE AS SCALE, PARAMETER_MODE AS PARM_MODE, AS_LOCATOR, PARM.CCSID AS CODEPAGE, ORDINAL_POSITION AS ORDINAL FROM QSYS2.SYSPARMS PARM LEFT OUTER JOIN QSYS2.SYSPROCS PROC ON (PARM.SPECIFIC_SCHEMA = PROC.SPECIFIC_SCHEMA AND PARM.SPECIFIC_NAME = PROC.SPECIFIC_NAME) LEFT OUTER JOIN QSYS2.SYSTYPES TYPES ON (DATA_TYPE_SCHEMA = TYPES.USER_DEFINED_TYPE_SCHEMA AND DATA_TYPE_NAME = TYPES.USER_DEFINED_TYPE_NAME)) AS TEMP ";
                    result += filter;
                    result += " ORDER BY SPECIFICNAME, ORDINAL ASC";
                    break;
                case ObjectType.Function:
                    // Same parameter shape as procedures, but joined to SYSFUNCS, with ROW_TYPE in
                    // place of the nullability and parameter-mode columns.
                    result = "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, PARMNAME, TYPENAME, UDSCHEMA, UDTYPE, SOURCETYPE, ROWTYPE, LENGTH, PRECISION, SCALE, CASE AS_LOCATOR WHEN 'YES' THEN 'Y' WHEN 'NO' THEN 'N' END, CODEPAGE, ORDINAL FROM (SELECT ROUTINE_SCHEMA AS FUNCSCHEMA, ROUTINE_NAME AS FUNCNAME, PARM.SPECIFIC_NAME AS SPECIFICNAME, PARAMETER_NAME AS PARMNAME, DATA_TYPE AS TYPENAME, USER_DEFINED_TYPE_SCHEMA AS UDSCHEMA, DATA_TYPE_NAME AS UDTYPE, SOURCE_TYPE AS SOURCETYPE, ROW_TYPE AS ROWTYPE, PARM.CHARACTER_MAXIMUM_LENGTH AS LENGTH, PARM.NUMERIC_PRECISION AS PRECISION, PARM.NUMERIC_SCALE AS SCALE, AS_LOCATOR, PARM.CCSID AS CODEPAGE, ORDINAL_POSITION AS ORDINAL FROM QSYS2.SYSPARMS PARM LEFT OUTER JOIN QSYS2.SYSFUNCS PROC ON (PARM.SPECIFIC_SCHEMA = PROC.SPECIFIC_SCHEMA AND PARM.SPECIFIC_NAME = PROC.SPECIFIC_NAME) LEFT OUTER JOIN QSYS2.SYSTYPES TYPES ON (DATA_TYPE_SCHEMA = TYPES.USER_DEFINED_TYPE_SCHEMA AND DATA_TYPE_NAME = TYPES.USER_DEFINED_TYPE_NAME)) AS TEMP ";
                    result += filter;
                    result += " ORDER BY SPECIFICNAME, ORDINAL ASC";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads the stored routine text from QSYS2.SYSROUTINES by exact name and schema, with both
        /// values escaped. Other object types return null.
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
                    query = "select ROUTINE_DEFINITION as text from QSYS2.SYSROUTINES where ROUTINE_NAME = '" + EscapeLiteral(name) + "' and ROUTINE_SCHEMA = '" + EscapeLiteral(schema) + "'";
                    break;
            }

            return query;
        }

        /// <summary>
        /// The schema name is concatenated unquoted and unescaped, so the statement is built only
        /// when NameValidator.IsValid accepts the name. Otherwise the method returns null.
        /// </summary>
        public override string BuildSetSchemaStatement(string schema)
        {
            string result = null;
            if (NameValidator.IsValid(schema))
            {
                result = "set current schema " + schema;
            }

            return result;
        }

        public override string GetCurrentSchemaStatement()
        {
            // sysibm.sysdummy1 is Db2's one-row table, so this select returns the current SQL ID
            // as a single value.
            return "select current sqlid from sysibm.sysdummy1";
        }
    }
}
