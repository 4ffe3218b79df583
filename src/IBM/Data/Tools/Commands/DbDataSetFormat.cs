/*
 * Declares a format enum whose single member, COLUMN, equals zero.
 */
namespace IBM.Data.Tools.Commands
{
	public enum DbDataSetFormat {COLUMN=0};
}
