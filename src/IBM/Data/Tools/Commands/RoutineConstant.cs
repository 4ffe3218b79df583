/*
 * Declares four routine constants whose implicit values run from zero to three.
 */
using System.Data.OleDb;

namespace IBM.Data.Tools.Commands
{
	public enum RoutineConstant {RESULTSET,OUTPUT,RETURN,INPUT};
}
