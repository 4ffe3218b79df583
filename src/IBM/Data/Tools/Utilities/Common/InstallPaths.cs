using System;

namespace IBM.Data.Tools.Utilities.Common
{
	public class InstallPaths
	{
		/// <summary>
		/// The DB2 client's install folder, from the DB2PATH environment variable as DB2 sets it.
		/// </summary>
		public static string GetInstallPath()
		{
			// Null when DB2PATH is not set in this process's environment.
			return Environment.GetEnvironmentVariable("DB2PATH");
		}
	}

	/// <summary>
	/// The DB2 client's tools in the bin folder of its install folder.
	/// </summary>
	public enum DB2Utils { DB2BATCH }
}
