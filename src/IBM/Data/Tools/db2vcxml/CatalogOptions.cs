namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// One connection's options, as the connection XML gives them (see XmlHelper).
	/// </summary>
	public class CatalogOptions
	{
		private string name;
		private string server;
		private string database;
		private string owner;
		private string userId;
		private string password;
		private string schema;
		private string extraOptions;
		private DbPlatformName platformName;
		private DbPlatformVersion platformVersion;

		/// <summary>
		/// The arguments are not in field order: userId and password come before schema, and schema
		/// comes before owner. Both pairs are strings, so swapping them still compiles.
		/// </summary>
		public CatalogOptions(string name, string server, string database, string userId, string password,
			string schema, string owner, string extraOptions, DbPlatformName platformName, DbPlatformVersion platformVersion)
		{
			this.name = name;
			this.server = server;
			this.database = database;
			this.userId = userId;
			this.password = password;
			this.schema = schema;
			this.owner = owner;
			this.extraOptions = extraOptions;
			this.platformName = platformName;
			this.platformVersion = platformVersion;
		}

		// the server: host or host:port
		public string GetServer()
		{
			return server;
		}

		// the database
		public string GetDatabase()
		{
			return database;
		}

		// the owner used in DDL
		public string GetOwner()
		{
			return owner;
		}

		// more connection-string text, as key=value; pairs
		public string GetOptions()
		{
			return extraOptions;
		}

		// the default schema
		public string DefaultSchema
		{
			get { return schema; }
		}

		// the connection's name
		public string GetConnectionName()
		{
			return name;
		}

		public string GetUserId()
		{
			return userId;
		}

		public string GetPassword()
		{
			return password;
		}

		public DbPlatformName GetPlatformName()
		{
			return platformName;
		}

		public DbPlatformVersion GetPlatformVersion()
		{
			return platformVersion;
		}
	}
}
