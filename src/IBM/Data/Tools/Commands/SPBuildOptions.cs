/*
 * Declares six build option values, numbered explicitly from zero to five.
 */
namespace IBM.Data.Tools.Commands
{
	public enum SPBuildOptions {NONE=0,BUILD=1,REBUILD=2,DESTROY=3,QUERYLEVEL=4,BUILD_DEBUG=5};
}
