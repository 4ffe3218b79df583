/*
 * Declares an empty class whose only constructor does nothing and holds no state.
 */
namespace IBM.Data.Tools.Commands
{
	public class LegacyCommandBuilder
	{

		public LegacyCommandBuilder()
		{
		}

	}
}
