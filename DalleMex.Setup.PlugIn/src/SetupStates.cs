namespace DalleMex.Setup.PlugIn
{
	/// <summary>
	/// The state of a group or entry in the setup tree: the Entry*/Group* states are what the user chose,
	/// the others what the progress made of it.
	/// </summary>
	public enum SetupStates
	{
		None,
		EntryInstall,
		EntryInstallRequired,
		EntryRemove,
		EntryRemoveFixed,
		GroupInstallAll,
		GroupInstallPart,
		GroupRemoveAll,
		GroupRemoveAllFixed,
		InstallRequested,
		Installed,
		RemoveAllRequested,
		RemoveRequested,
		Remove
	}
}
