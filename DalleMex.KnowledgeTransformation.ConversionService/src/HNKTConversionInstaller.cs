/*
 * Registers the Windows service with installer tools: a service installer sets the name, display
 * name, description and automatic start, and a process installer chooses the account it runs
 * under. The account is LocalSystem unless a file named after the executing assembly plus ".info"
 * exists and its first two lines are both non-empty. In that case those lines are used as user
 * name and password. Both installers are added to the Installers collection in the constructor,
 * and the description is also written directly into the service's registry key, with any error
 * there ignored.
 */
#region Using Directives

using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

#endregion

namespace DalleMex.KnowledgeTransformation.ConversionService
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class when the
    /// assembly is installed.
    /// </summary>
    [RunInstaller(true)]
    public class HNKTConversionInstaller : Installer
    {
        /// <summary>
        /// Holds designer components only so Dispose can release them.
        /// </summary>
        private IContainer components;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        private System.ServiceProcess.ServiceProcessInstaller processInstaller;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        // Installer constructor
        public HNKTConversionInstaller()
        {
            InitializeComponent();

            // Create an install for the service
            serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // setDescription builds the registry path from this value, so both must stay the same.
            serviceInstaller.ServiceName = "RendaLor";
            serviceInstaller.DisplayName = "VALDENIA KTConversionService";
            serviceInstaller.Description = "VALDENIA Conversion Engine";

            Installers.Add(serviceInstaller);

            // Create an install for the process
            processInstaller = new System.ServiceProcess.ServiceProcessInstaller();

            // Set up the install to be executed with LocalSystem access
            // Change to User and add username and password for proper usage
            processInstaller.Account = ServiceAccount.LocalSystem;

            try
            {
                // The credentials file sits next to the assembly, e.g. Service.exe.info for
                // Service.exe; line one is the user name, line two the password.
                string infoPath = Assembly.GetExecutingAssembly().Location + ".info";
                if (File.Exists(infoPath))
                {
                    using (StreamReader sr = new StreamReader(infoPath))
                    {
                        string username = sr.ReadLine();
                        string password = sr.ReadLine();
                        // If either line is missing or empty, the account stays LocalSystem.
                        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                        {
                            processInstaller.Username = username;
                            processInstaller.Password = password;
                            processInstaller.Account = ServiceAccount.User;
                        }
                    }
                }
            }
            catch
            {
                // Any failure while reading the file falls back to LocalSystem.
                processInstaller.Account = ServiceAccount.LocalSystem;
            }

            Installers.Add(processInstaller);

            setDescription(serviceInstaller.ServiceName, "VALDENIA Conversion Engine");
        }

        public void setDescription(string serviceName, string description)
        {
            try
            {
                // OpenSubKey returns null when the service key does not exist, so SetValue then
                // throws; the empty catch swallows this and any permission error, and the
                // description is left unset.
                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + serviceName, true);
                serviceKey.SetValue("Description", description);
            }
            catch
            {
            }
        }
    }
}
