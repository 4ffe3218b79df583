/*
 * Tests the catalog side of the task layer: listing, detail, single-object retrieval, column and
 * routine-source tasks built by TaskDbAccess, and the SQL text the three platform query builders
 * produce. One CatalogObjects instance is shared by all tests of the class, so its script creates
 * the objects once before the first test and drops them after the last. Task tests run through
 * TestServer.Run with a consumer and compare one column of the first result table, flattened by
 * Column into a sorted list so row order does not matter. Builder tests only call
 * BuildSelectStatement or BuildObjectStatement and look for exact fragments, double spaces
 * included.
 */
using System;
using System.Collections;
using System.Data;
using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	/// <summary>
	/// Two tables, a view, an index, a trigger, a procedure and two functions that a script gives the database.
	/// </summary>
	public class CatalogObjects : IDisposable
	{
		/// <summary>
		/// The leading options comment makes "@" the statement separator, so the semicolons inside
		/// the $$ routine bodies stay part of their statement. Dropping CAT_T with CASCADE also
		/// removes the view, index and trigger built on it, which frees TRG_FN to be dropped next.
		/// IF EXISTS lets the same text both clear leftovers before creation and clean up
		/// afterwards.
		/// </summary>
		private const string Drop = "--<ScriptOptions statementSeparator=\"@\"/>\nDROP TABLE IF EXISTS CAT_T CASCADE@"
			+ "DROP FUNCTION IF EXISTS TRG_FN@DROP PROCEDURE IF EXISTS CAT_P@DROP FUNCTION IF EXISTS CAT_F@DROP TABLE IF EXISTS \"O'T\"@";

		/// <summary>
		/// Creation order matters: the table precedes its view, index and trigger, and TRG_FN must
		/// exist before CAT_TR names it. The final statement has no trailing "@" because the end of
		/// the script also ends a statement; code 1 is what every test here treats as success.
		/// </summary>
		public CatalogObjects()
		{
			Assert.Equal(1, Run(Drop + "CREATE TABLE CAT_T (ID INTEGER PRIMARY KEY, NAME VARCHAR(20))@"
				+ "CREATE VIEW CAT_V AS SELECT ID FROM CAT_T@CREATE INDEX CAT_I ON CAT_T (NAME)@CREATE TABLE \"O'T\" (A INT)@"
				+ "CREATE FUNCTION TRG_FN() RETURNS TRIGGER LANGUAGE PLPGSQL AS $$ BEGIN RETURN NEW; END $$@"
				+ "CREATE TRIGGER CAT_TR BEFORE INSERT ON CAT_T FOR EACH ROW EXECUTE FUNCTION TRG_FN()@"
				+ "CREATE PROCEDURE CAT_P(IN A INTEGER, INOUT B INTEGER) LANGUAGE PLPGSQL AS $$ BEGIN B := A + 1; END $$@"
				+ "CREATE FUNCTION CAT_F(X INTEGER) RETURNS INTEGER LANGUAGE SQL RETURN X * 2"));
		}

		/// <summary>
		/// Runs after the last test of the class; its code is not checked, so a failed cleanup does
		/// not fail a test.
		/// </summary>
		public void Dispose()
		{
			Run(Drop);
		}

		/// <summary>
		/// Builds an execute-script task with no config and the shared test options, runs it and
		/// hands back the code the recorder holds afterwards.
		/// </summary>
		private static int Run(string script)
		{
			Recorder recorder = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateExecuteScriptTask(script, null, recorder, null, TestServer.Options()));
			return recorder.Code;
		}
	}

	public class CatalogTests : IClassFixture<CatalogObjects>
	{
		private static FilterCriteria Filter(bool excludeSystemSchemas, params FilterItem[] items)
		{
			// AND is the default conjunction between items.
			return Filter("AND", excludeSystemSchemas, items);
		}

		private static FilterCriteria Filter(string conjunction, bool excludeSystemSchemas, params FilterItem[] items)
		{
			// Items keep the order they are added in, and the builder tests show conditions appear
			// in the SQL in that same order.
			FilterCriteria filter = new FilterCriteria(conjunction, excludeSystemSchemas);
			foreach (FilterItem item in items)
				filter.Add(item);
			return filter;
		}

		private static FilterItem Item(FilterType field, string op, params string[] values)
		{
			// One item can carry several values: an IN list, or several patterns that a contains
			// item turns into one ORed group.
			return new FilterItem(field, op, new ArrayList(values));
		}

		// the values of one column over all rows of the first table, sorted, comma-separated
		private static string Column(ArrayList resultSets, string column)
		{
			ArrayList values = new ArrayList();
			// Only the first table of the first result set is read; an empty table yields an empty
			// string.
			foreach (DataRow row in ((DataSet)resultSets[0]).Tables[0].Rows)
				values.Add(row[column].ToString());
			// Sorting makes expected strings independent of row order, e.g. CAT_I,CAT_T_PKEY for
			// the two indexes on CAT_T.
			values.Sort();
			return string.Join(",", (string[])values.ToArray(typeof(string)));
		}

		/// <summary>
		/// Lower-case filter values still find upper-case names, because unquoted values are
		/// upper-cased. The index case also returns the primary key index, since CAT_T_PKEY starts
		/// with CAT_ too. CAT_TR is expected although it does not end in _T, so for triggers the
		/// name filter does not test the trigger's own name. The tablespace case expects both
		/// tablespaces despite IN 'x', so that list ignores the name filter.
		/// </summary>
		[Theory]
		[InlineData(ObjectType.Table, FilterType.Name, "IN", "cat_t", "tabname", "CAT_T")]
		[InlineData(ObjectType.View, FilterType.Name, "contains", "at_v", "tabname", "CAT_V")]
		[InlineData(ObjectType.Index, FilterType.Name, "startswith", "cat_", "indname", "CAT_I,CAT_T_PKEY")]
		[InlineData(ObjectType.Trigger, FilterType.Name, "endswith", "_t", "trigname", "CAT_TR")]
		[InlineData(ObjectType.Procedure, FilterType.Name, "startswith", "cat_", "procname", "CAT_P")]
		[InlineData(ObjectType.Function, FilterType.Name, "startswith", "cat_", "funcname", "CAT_F")]
		[InlineData(ObjectType.Schema, FilterType.Schema, "endswith", "lic", "schemaname", "PUBLIC")]
		[InlineData(ObjectType.Tablespace, FilterType.Name, "IN", "x", "tbspace", "PG_DEFAULT,PG_GLOBAL")]
		public void ListTaskHandsBackTheFilteredObjects(ObjectType type, FilterType field, string op, string value, string column, string expected)
		{
			Primary primary = new Primary();
			TestServer.Run(new TaskDbAccess().CreateScopeTask(type, Filter(true, Item(field, op, value)), primary, null, TestServer.Options()));

			Assert.Equal(1, primary.Code);
			Assert.Equal(expected, Column(primary.ResultSets, column));
		}

		/// <summary>
		/// With OR between the items, CAT_V must still be left out because the table type condition
		/// stays outside the OR group. The empty value in the second item and the empty contains
		/// item add no condition; a contains '' turned into like '%%' would otherwise match every
		/// table.
		/// </summary>
		[Fact]
		public void ListTaskKeepsTheTypeAndTheSystemSchemaExclusionOverAnOrFilterWithAnEmptyValue()
		{
			Primary primary = new Primary();
			TestServer.Run(new TaskDbAccess().CreateScopeTask(ObjectType.Table, Filter("OR", true, Item(FilterType.Name, "IN", "cat_t"),
				Item(FilterType.Name, "IN", "cat_v", ""), Item(FilterType.Name, "contains", "")), primary, null, TestServer.Options()));

			Assert.Equal(1, primary.Code);
			Assert.Equal("CAT_T", Column(primary.ResultSets, "tabname"));
		}

		/// <summary>
		/// The procedure is called through FillResultSet on the same open connection, and the
		/// following catalog lookup must still return its row. Close sits in finally so the
		/// connection is released even when an assertion throws.
		/// </summary>
		[Fact]
		public void CatalogQueryAfterAProcedureCallOnTheSameConnectionRunsAsAQuery()
		{
			Db2Connector connector = new CatalogQueryBuilder(TestServer.Options());
			connector.Open();
			try
			{
				DB2Parameter mode = new DB2Parameter("MODE", DB2Type.Integer);
				mode.Value = 0;
				connector.FillResultSet("sysproc.psmd_set_compilemode", new ArrayList(new object[] { mode }));
				Assert.Equal("CAT_T", connector.GetObjectDataByName(ObjectType.Table, "PUBLIC", "CAT_T").Tables[0].Rows[0]["tabname"]);
			}
			finally
			{
				connector.Close();
			}
		}

		[Theory]
		[InlineData(ObjectType.Table, "cat_t", "colname", "ID,NAME")]
		[InlineData(ObjectType.View, "cat_v", "colname", "ID")]
		[InlineData(ObjectType.Procedure, "cat_p", "parm_mode", "IN,INOUT")]
		[InlineData(ObjectType.Function, "cat_f", "parmname", "X")]
		public void DetailTaskHandsBackColumnsOrParameters(ObjectType type, string name, string column, string expected)
		{
			// Procedures and functions also get a language item. CAT_P is PL/pgSQL yet its
			// parameters are still expected, so the parameter query leaves the language filter
			// out, as the builder test below checks in SQL form.
			FilterCriteria filter = Filter(true, Item(FilterType.Name, "IN", name));
			if (type == ObjectType.Procedure || type == ObjectType.Function)
				filter.Add(Item(FilterType.Language, "IN", "SQL"));
			Primary primary = new Primary();
			TestServer.Run(new TaskDbAccess().CreateItemTask(type, filter, primary, null, TestServer.Options()));

			Assert.Equal(1, primary.Code);
			Assert.Equal(expected, Column(primary.ResultSets, column));
		}

		[Theory]
		[InlineData(ObjectType.Table, "cat_t", "tabname")]
		[InlineData(ObjectType.Table, "\"O'T\"", "tabname")]
		[InlineData(ObjectType.Procedure, "CAT_P", "procname")]
		[InlineData(ObjectType.Function, "\"CAT_F\"", "funcname")]
		public void RetrievalTaskFindsOneObjectBySchemaAndName(ObjectType type, string name, string column)
		{
			Primary primary = new Primary();
			// The schema is passed lower-case and names come plain, lower-case or double-quoted,
			// including the quoted "O'T" whose apostrophe has to survive quoting.
			TestServer.Run(new TaskDbAccess().CreateFieldTask(type, "public", name, primary, null, TestServer.Options()));

			Assert.Equal(1, primary.Code);
			// The expected name strips the double quotes and upper-cases, e.g. "\"O'T\"" becomes
			// O'T and cat_t becomes CAT_T.
			Assert.Equal(name.Trim('"').ToUpper(), Column(primary.ResultSets, column));
		}

		[Fact]
		public void TableTaskHandsBackTheColumnsByName()
		{
			string messages;
			// The simple variant runs the task through GetMessages, which hands the result sets
			// back directly and leaves messages null on success.
			ArrayList resultSets = new TaskDbAccess().CreateBindTaskSimple(ObjectType.View, "PUBLIC", "cat_v", null, TestServer.Options()).GetMessages(out messages);

			Assert.Null(messages);
			Assert.Equal("ID", Column(resultSets, "colname"));

			Primary primary = new Primary();
			// The same lookup through the consumer-based task must give both table columns.
			TestServer.Run(new TaskDbAccess().CreateBindTask(ObjectType.Table, "PUBLIC", "cat_t", primary, null, TestServer.Options()));

			Assert.Equal(1, primary.Code);
			Assert.Equal("ID,NAME", Column(primary.ResultSets, "colname"));
		}

		[Theory]
		[InlineData(ObjectType.Procedure, "cat_p", "B := A + 1")]
		[InlineData(ObjectType.Function, "cat_f", "RETURN (x * 2)")]
		public void ObjectTaskHandsBackTheRoutinesSource(ObjectType type, string name, string source)
		{
			Recorder recorder = new Recorder();
			// Results arrive in a table named after the object type, e.g. "Procedure", with the
			// source in a "text" column.
			TestServer.Run(new TaskDbAccess().CreateObjectTaskSimple(type, "PUBLIC", name, recorder, null, TestServer.Options()));

			Assert.Equal(1, recorder.Code);
			// For the function the expected text is "RETURN (x * 2)", not the "RETURN X * 2" that
			// was created, so this is the text the server keeps for the routine.
			Assert.Contains(source, (string)recorder.Rows(type.ToString())[0]["text"]);
		}

		[Fact]
		public void ListTaskCompletesWithCodeTwoAndTheErrorOnAFilterTheQueryCannotTake()
		{
			string messages;
			Recorder recorder = new Recorder();
			// A name item on a schema list cannot be placed in that query; GetMessages runs the
			// task, the recorder must see code 2 and the messages must carry SQLSTATE 42601, the
			// syntax-error state.
			new TaskDbAccess().CreateScopeTask(ObjectType.Schema, Filter(false, Item(FilterType.Name, "IN", "x")), recorder, null, TestServer.Options()).GetMessages(out messages);

			Assert.Equal(2, recorder.Code);
			Assert.Contains("42601", messages);
		}

		private static Db2Connector Builder(string platform)
		{
			// The connection XML holds only a name and a platform, which is all the builders need
			// to produce SQL text.
			CatalogOptions options = XmlHelper.ReadConnection("<connection name=\"rules\" platform=\"" + platform + "\"/>");
			// Anything other than UDB390 or AS400, including LUW, gets the LUW builder.
			if (platform == "UDB390")
				return new CatalogQueryBuilder2(options);
			if (platform == "AS400")
				return new CatalogQueryGenerator(options);
			return new CatalogQueryBuilder(options);
		}

		[Theory]
		[InlineData("LUW", "rtrim(TABSCHEMA)")]
		[InlineData("UDB390", "TABSCHEMA")]
		[InlineData("AS400", "TABSCHEMA")]
		public void FilterValuesAreUpperCasedUnlessQuotedWithTheirQuotesDoubled(string platform, string schemaEnding)
		{
			// Worked values: abc becomes 'ABC', "MiXed" keeps its case without quotes, o'k becomes
			// 'O''K'; the two contains patterns become one ORed like group; e'f gives 'E''F%' and
			// "gH" gives '%gH'. Only the LUW builder wraps the schema column in rtrim for the
			// endswith test.
			string sql = Builder(platform).BuildSelectStatement(ObjectType.View, Filter(false,
				Item(FilterType.Name, "IN", "abc", "\"MiXed\"", "o'k"), Item(FilterType.Schema, "NOT IN", "sys"),
				Item(FilterType.Name, "contains", "ab", "cd"), Item(FilterType.Name, "startswith", "e'f"),
				Item(FilterType.Name, "endswith", "\"gH\""), Item(FilterType.Schema, "endswith", "x")));

			// The trailing " AND " shows further conditions follow the user's parenthesized group.
			Assert.Contains(" where ( TABNAME IN ('ABC','MiXed','O''K') AND  TABSCHEMA NOT IN ('SYS') AND  ( TABNAME like '%AB%' OR  TABNAME like '%CD%')"
				+ " AND  ( TABNAME like 'E''F%') AND  ( TABNAME like '%gH') AND  ( " + schemaEnding + " like '%X')) AND ", sql);
		}

		[Theory]
		[InlineData("LUW", "where ( PROCSCHEMA not like 'SYS%') AND  ( PROCSCHEMA NOT IN 'SQLJ') AND  ( PROCSCHEMA NOT IN 'XUDF')")]
		[InlineData("UDB390", "where ( PROCSCHEMA not like 'SYS%') ORDER BY")]
		[InlineData("AS400", "where ( PROCSCHEMA not like 'SYS%') AND  ( PROCSCHEMA NOT IN 'SQLJ') AND  ( PROCSCHEMA NOT IN 'XUDF')")]
		public void SystemSchemasAreLeftOutAndTheLanguageFilterOnlyFromParameterQueries(string platform, string exclusion)
		{
			// With system schemas excluded, LUW and AS400 also leave out SQLJ and XUDF, while
			// UDB390 stops at the SYS% test before ORDER BY.
			Db2Connector builder = Builder(platform);
			FilterCriteria filter = Filter(true, Item(FilterType.Language, "IN", "sql"));

			Assert.Contains(exclusion, builder.BuildSelectStatement(ObjectType.Procedure, Filter(true)));
			// The language item appears in the procedure list ahead of the system-schema
			// exclusion.
			Assert.Contains(" where ( LANGUAGE IN ('SQL')) AND  ( PROCSCHEMA not like 'SYS%')", builder.BuildSelectStatement(ObjectType.Procedure, filter));
			// BuildObjectStatement, which produces the parameter query, must not contain the
			// language condition.
			string parameters = builder.BuildObjectStatement(ObjectType.Procedure, filter);
			Assert.Contains(" where ( PROCSCHEMA not like 'SYS%')", parameters);
			Assert.DoesNotContain("LANGUAGE IN", parameters);
		}

		[Theory]
		[InlineData("LUW", "IN ('B')")]
		[InlineData("UDB390", "IN (' ','B')")]
		[InlineData("AS400", "IN (' ','B')")]
		public void ItemsWithoutOperatorOrValueAndEmptyValuesAddNoCondition(string platform, string inList)
		{
			// The languages filter holds only language items, so its parameter query is left with
			// the system-schema exclusion alone.
			Db2Connector builder = Builder(platform);
			FilterCriteria languages = Filter(true, Item(FilterType.Language, "IN", "sql"), Item(FilterType.Language, "IN", "java"));
			// Traced: the item with a null operator adds nothing; of contains "a" and "\"\"" only
			// '%A%' remains, because a quoted empty value counts as empty; IN "", " ", "b" drops
			// the empty value, and LUW also drops the blank one while UDB390 and AS400 keep ' ';
			// startswith with a lone double quote adds nothing.
			FilterCriteria filter = Filter(true, Item(FilterType.Name, null, "x"), Item(FilterType.Name, "contains", "a", "\"\""),
				Item(FilterType.Name, "IN", "", " ", "b"), Item(FilterType.Name, "startswith", "\""), Item(FilterType.Language, "IN", "sql"));

			Assert.Contains(" where ( ( PROCNAME like '%A%') AND  PROCNAME " + inList + " AND  LANGUAGE IN ('SQL')) AND  ( PROCSCHEMA not like 'SYS%')",
				builder.BuildSelectStatement(ObjectType.Procedure, filter));
			Assert.Contains(" where ( ( PROCNAME like '%A%') AND  PROCNAME " + inList + ") AND  ( PROCSCHEMA not like 'SYS%')",
				builder.BuildObjectStatement(ObjectType.Procedure, filter));
			Assert.Contains(" where ( PROCSCHEMA not like 'SYS%')", builder.BuildObjectStatement(ObjectType.Procedure, languages));
		}

		[Theory]
		[InlineData("LUW", " AND  ( TABSCHEMA NOT IN 'SQLJ') AND  ( TABSCHEMA NOT IN 'XUDF') AND VIEWSCHEMA = TABSCHEMA")]
		[InlineData("UDB390", " AND TYPE IN ('V')")]
		[InlineData("AS400", " AND  ( TABSCHEMA NOT IN 'SQLJ') AND  ( TABSCHEMA NOT IN 'XUDF') AND TYPE IN ('V')")]
		public void AnOrFilterStaysOneGroupBeforeTheSystemSchemaAndTypeConditions(string platform, string rest)
		{
			// Both name items share one parenthesized OR group, so the system-schema and type
			// conditions that follow apply to every branch.
			string sql = Builder(platform).BuildSelectStatement(ObjectType.View, Filter("OR", true,
				Item(FilterType.Name, "IN", "a"), Item(FilterType.Name, "IN", "b")));

			// After the shared part LUW joins on VIEWSCHEMA = TABSCHEMA, while UDB390 and AS400
			// select type 'V'.
			Assert.Contains("where ( TABNAME IN ('A') OR  TABNAME IN ('B')) AND  ( TABSCHEMA not like 'SYS%')" + rest, sql);
		}

		[Fact]
		public void ZosIndexAndSchemaListsTakeTheFilter()
		{
			Db2Connector builder = Builder("UDB390");
			// On z/OS the index statement must carry the TBNAME condition twice: after the join
			// before GROUP BY, and again at its very end.
			string indexes = builder.BuildSelectStatement(ObjectType.Index, Filter(false, Item(FilterType.Name, "IN", "t")));

			Assert.Contains("A.CREATOR=B.IXCREATOR) and ( TBNAME IN ('T')) GROUP BY", indexes);
			Assert.EndsWith("A.CREATOR=B.IXCREATOR) and ( TBNAME IN ('T'))", indexes);
			// The z/OS schema list reads SYSSCHEMAAUTH and must end with the schema condition,
			// upper-cased from s.
			Assert.EndsWith("SYSSCHEMAAUTH where ( SCHEMANAME IN ('S'))",
				builder.BuildSelectStatement(ObjectType.Schema, Filter(false, Item(FilterType.Schema, "IN", "s"))));
		}
	}
}
