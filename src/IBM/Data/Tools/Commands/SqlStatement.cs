/*
 * Names twenty-eight explicitly numbered values, zero through twenty-seven, mixing SQL statement
 * kinds with option names; no two members share a value.
 */
using System.Data.OleDb;
namespace IBM.Data.Tools.Commands
{
	public enum SqlStatement { INSERT = 0, UPDATE = 1, DELETE = 2, CREATE = 3, DROP = 4,SPECIFIC=5, PROCEDURE=6,FUNCTION=7,SQL= 8, SQLROWSAFFECTED = 9,ScriptOptions=10,errors=11,displayGrid=12,platform390=13,platformLUW=14,Enabled=15,off=16,statementSeparator=17,installAssembly=18,sourceFile=19,targetFile=20,clrID=21,targetDirectory=22,regionStart=23,regionEnd=24,type=25,guid=26,WLMRefresh=27};
}
