// Stand-in for the .NET Framework's InstallUtil.exe, which the setup runs from the runtime folder to install and
// remove the Windows services (ServiceUtilities). Mono has none by that name, and its installutil refuses the
// /LogToConsole=true switch the setup passes. This one takes "[/u] [/option[=value]]... assembly" (the assembly
// last, as its path may begin with "/" here) and hands the assembly to System.Configuration.Install, which runs its
// installers (RunInstaller classes) in a transaction; /u removes. The exit code is 0 on success, 1 on a failure, which is written to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;

class InstallUtil
{
	static int Main(string[] args)
	{
		bool uninstall = false;
		string assembly = args[args.Length - 1];
		List<string> options = new List<string>();
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i].Substring(1) == "u" || args[i].Substring(1) == "uninstall") uninstall = true;
			else options.Add(args[i].Substring(1));
		}
		try
		{
			AssemblyInstaller installer = new AssemblyInstaller(assembly, options.ToArray());
			installer.UseNewContext = true;
			if (uninstall)
			{
				installer.Uninstall(null);
			}
			else
			{
				TransactedInstaller transacted = new TransactedInstaller();
				transacted.Installers.Add(installer);
				transacted.Install(new Hashtable());
			}
			Console.WriteLine("{0} of {1} done.", uninstall ? "Uninstall" : "Install", assembly);
			return 0;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}
	}
}
