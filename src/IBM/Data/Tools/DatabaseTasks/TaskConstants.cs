/*
 * Groups integer level constants, each equal to its own number; there are no levels five or six.
 */
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.DatabaseTasks
{
	[ComVisible(false)]
	internal struct TaskConstants
	{
		public const int Level10 = 10;
		public const int Level9 = 9;
		public const int Level8 = 8;
		public const int Level7 = 7;
		public const int Level4 = 4;
		public const int Level3 = 3;
		public const int Level2 = 2;
		public const int Level1 = 1;
	}
}
