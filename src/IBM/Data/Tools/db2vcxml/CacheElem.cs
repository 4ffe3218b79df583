namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Element names of the script-options XML and of the result tables.
	/// </summary>
	public enum CacheElem { NAME, VALUE, SP_BUILD, CurrentSchema, ScriptOptions, Debug }

	/// <summary>
	/// Element names of the z/OS build-options XML.
	/// </summary>
	public enum Options390 { OPTIONS390, BUILD_UTILITY, BIND_OPTIONS, COMPILE_OPTIONS, PRECOMPILE_OPTIONS, PRELINK_OPTIONS, LINK_OPTIONS }
}
