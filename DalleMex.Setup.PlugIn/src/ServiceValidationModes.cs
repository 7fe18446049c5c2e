namespace DalleMex.Setup.PlugIn
{
	/// <summary>
	/// How the logon account of a service is checked (the validate attribute of a service entry).
	/// </summary>
	public enum ServiceValidationModes
	{
		Sql,
		Moss,
		Office,
		File,
		LocalPath,
		Disabled
	}
}
