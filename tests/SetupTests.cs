using System;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using DalleMex.Setup.Controls;
using DalleMex.Setup.PlugIn;
using DalleMex.Setup.PlugIn.Utilities;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>The setup's plug-ins run against the SQL Server stand-in, with Mono's registry kept in a temp folder.</summary>
	public sealed class SetupFixture : IDisposable
	{
		public readonly SqlServerFixture Sql;
		public readonly string InstallFolder = Path.Combine(Path.GetTempPath(), "dallemex-setup-" + Guid.NewGuid().ToString("N"));

		public SetupFixture()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(InstallFolder, "registry"));
			Sql = new SqlServerFixture();
			// The stand-in fixture made HNMI already: the plug-in is to make it.
			using (SqlConnection connection = Sql.Open("master"))
				new SqlCommand("DROP DATABASE [HNMI]", connection).ExecuteNonQuery();
		}

		public void Dispose()
		{
			RegistryUtilities.RemoveAllDalleMex();
			Sql.Dispose();
			try { Directory.Delete(InstallFolder, true); } catch (IOException) { }
		}
	}

	public class SetupTests : IClassFixture<SetupFixture>
	{
		readonly SetupFixture fixture;

		public SetupTests(SetupFixture fixture)
		{
			this.fixture = fixture;
			string setupFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			PlugInContext.SetupFolder = setupFolder;
			PlugInContext.PlugInsFolder = Path.Combine(setupFolder, "PlugIns");
			PlugInContext.InstallModeFolder = Path.Combine(PlugInContext.PlugInsFolder, "Standard");
			PlugInContext.DallemexFolder = fixture.InstallFolder;
			PlugInContext.IsRemoveAllRequested = false;
			PlugInContext.Load();
			PlugInContext.SqlServer = new SqlServerUtilities.SqlServer("127.0.0.1", "127.0.0.1," + fixture.Sql.Port, "") { UserName = "sa", UserPassword = "standin" };
			PlugInContext.PlugIns = null;
		}

		// The states the selection tree gives the entries, with the KT services left out.
		static void selectDatabaseOnly()
		{
			PlugInConfigurationCollection plugIns = PlugInContext.PlugIns;
			for (int i = 0; i < plugIns.Count; i++)
			{
				if (plugIns[i].IsGroup || plugIns[i].IsInstalled) continue;
				plugIns[i].SetupState = plugIns[i].Id == "TransformationKTServices" ? SetupStates.EntryRemove
					: plugIns[i].IsRequired ? SetupStates.EntryInstallRequired : SetupStates.EntryInstall;
			}
		}

		static bool process()
		{
			return ProgressPanel.Run(PlugInContext.PlugIns.PlugInsToInstallOrRemove, delegate { });
		}

		bool hnmiExists()
		{
			using (SqlConnection connection = fixture.Sql.Open("master"))
			{
				SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection);
				command.Parameters.AddWithValue("@name", "HNMI");
				return Convert.ToInt32(command.ExecuteScalar()) > 0;
			}
		}

		[Fact]
		public void InstallModifyAndRemoveAllWithTheDatabasePlugIn()
		{
			// Install: HNMI is made from SqlCommands.HNMI.xml and the plug-in is recorded in the registry.
			selectDatabaseOnly();
			Assert.True(process());
			Assert.True(hnmiExists());
			using (SqlConnection connection = fixture.Sql.Open("HNMI"))
				Assert.True(Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM MI_DTPROFILES", connection).ExecuteScalar()) > 0);
			Assert.Equal("1.0", RegistryUtilities.GetDalleMexValue("HNMI(Database)", "Version"));
			Assert.Contains("initial catalog=master", SecurityUtilities.Decrypt(RegistryUtilities.GetDalleMexValue("HNMI(Database)", "ConnectionString")));
			Assert.True(PlugInContext.IsDalleMexInstalled);

			// Modify with the selection unchanged: the installed plug-in is kept and nothing runs.
			PlugInContext.PlugIns = null;
			selectDatabaseOnly();
			PlugInConfigurationCollection changes = PlugInContext.PlugIns.PlugInsToInstallOrRemove;
			Assert.Empty(changes);
			Assert.True(PlugInContext.PlugIns[1].IsInstalled);
			Assert.True(hnmiExists());

			// Remove all: every installed plug-in is uninstalled, HNMI dropped and its registry key gone.
			PlugInContext.PlugIns = null;
			PlugInContext.IsRemoveAllRequested = true;
			Assert.True(process());
			Assert.False(hnmiExists());
			Assert.False(RegistryUtilities.DalleMexKeyExists("HNMI(Database)"));
			Assert.Equal(SetupStates.RemoveAllRequested, PlugInContext.PlugIns[1].SetupState);
		}

		[Fact]
		public void InstallAndRemoveAllWithTheKTServicesPlugIn()
		{
			// The machine this plug-in expects: the system PATH key, InstallUtil.exe in the runtime folder (.ci/run puts
			// stubs/InstallUtil there) and a machine.config, which Save writes to and which is put back afterwards.
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Session Manager\Environment").Close();
			string machineConfig = RuntimeEnvironment.SystemConfigurationFile;
			string savedMachineConfig = File.ReadAllText(machineConfig);
			try
			{
				PlugInConfigurationCollection plugIns = PlugInContext.PlugIns;
				plugIns[1].SetupState = SetupStates.EntryRemove;
				plugIns[3].SetupState = SetupStates.EntryInstall;
				Assert.True(process());

				// The zips are unpacked: the three services under bin\HN_KTServices, the service files into the folder.
				string services = Path.Combine(fixture.InstallFolder, "bin", "HN_KTServices");
				Assert.True(File.Exists(Path.Combine(services, "HN_KTInputService", "HN_KTInputService.exe")));
				Assert.True(File.Exists(Path.Combine(services, "RendaLor", "RendaLor.exe")));
				Assert.True(File.Exists(Path.Combine(services, "HN_KTOutputService", "HN_KTOutputService.exe")));
				Assert.True(File.Exists(Path.Combine(fixture.InstallFolder, "HNApprovalMail.xml")));
				// The configuration is written from dallemexconfig_default.xml with the chosen SQL Server.
				string config = File.ReadAllText(Path.Combine(fixture.InstallFolder, "dallemexconfig.xml"));
				Assert.Contains("127.0.0.1," + fixture.Sql.Port, config);
				Assert.Contains("HNHDS", config);
				// The installed services read it: started with its folder's configuration file, the output service's
				// OnStart finds the chosen SQL Server and its publishers through the setting the setup wrote into
				// machine.config, and the conversion service, reading the same setting, the conversion of a .pdf request.
				AppDomain domain = AppDomain.CreateDomain("HN_KTOutputService", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
					ConfigurationFile = Path.Combine(services, "HN_KTOutputService", "HN_KTOutputService.exe.config") });
				domain.DoCallBack(readServiceConfiguration);
				Assert.Contains("127.0.0.1," + fixture.Sql.Port, (string)domain.GetData("MasterIndex"));
				Assert.Equal(new[] { "SharepointWS", "SharepointShadow" }, (string[])domain.GetData("Publishers"));
				Assert.Equal("Pdf", (string)domain.GetData("PdfConversion"));
				AppDomain.Unload(domain);
				Assert.Equal(services, RegistryUtilities.GetDalleMexValue("Knowledge Transformation Services", "KTServicesFolder"));

				// Remove all takes the services folder and the plug-in's registry key back.
				PlugInContext.PlugIns = null;
				PlugInContext.IsRemoveAllRequested = true;
				Assert.Single(PlugInContext.PlugIns.PlugInsToInstallOrRemove);
				Assert.True(process());
				Assert.False(Directory.Exists(services));
				Assert.False(File.Exists(Path.Combine(fixture.InstallFolder, "HNApprovalMail.xml")));
				Assert.False(RegistryUtilities.DalleMexKeyExists("Knowledge Transformation Services"));
			}
			finally
			{
				File.WriteAllText(machineConfig, savedMachineConfig);
				System.Configuration.ConfigurationManager.RefreshSection("appSettings");
			}
		}

		[Fact]
		public void ASqlLoginPasswordWithASemicolonStaysOneValue()
		{
			SqlServerUtilities.SqlServer server = new SqlServerUtilities.SqlServer("127.0.0.1", "127.0.0.1,14330", "") { UserName = "sa", UserPassword = "pa;ss=word" };
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(server.GetConnectionString("HNMI"));
			Assert.Equal("pa;ss=word", builder.Password);
			Assert.Equal("HNMI", builder.InitialCatalog);
		}

		static void readServiceConfiguration()
		{
			DalleMex.Common.HNConfigurationPublishingServer publishingServer = new DalleMex.Common.HNConfigurationPublishingServer();
			AppDomain.CurrentDomain.SetData("MasterIndex", publishingServer.MasterIndex.Connection);
			AppDomain.CurrentDomain.SetData("Publishers", publishingServer.Publishers.AllPublisherNames);
			// the conversion a request goes to: the first whose extensions hold the file's
			DalleMex.Common.Configuration.Conversions.CfgConversionCollection conversions = new DalleMex.Common.HNConfigurationConversions().Conversions;
			for (int i = conversions.Count - 1; i >= 0; i--)
				if (conversions[i].Extensions.Contains(".pdf")) AppDomain.CurrentDomain.SetData("PdfConversion", conversions[i].Name);
		}

		[Fact]
		public void PluginsXmlGivesGroupsEntriesServicesAndRequirements()
		{
			PlugInConfigurationCollection plugIns = PlugInContext.PlugIns;
			Assert.Equal(4, plugIns.Count);
			Assert.True(plugIns[0].IsGroup);
			Assert.True(plugIns[0].HasRequiredEntries);
			Assert.False(plugIns[2].HasRequiredEntries);
			Assert.IsType<DalleMex.Setup.PlugIn.Database.HNMI.PlugInSetup>(plugIns[1].PlugIn);
			Assert.True(plugIns[1].IsRequired);
			Assert.Equal("1.0", plugIns[3].Version);
			Assert.Equal("no", plugIns[3].Parameters["installWebService"]);
			Assert.Equal(3, plugIns[3].Services.Count);
			Assert.Equal(new[] { ServiceValidationModes.Sql, ServiceValidationModes.Moss }, plugIns[3].Services["HN_KTOutputService.exe"].ValidationModes.ToArray());
			Assert.Equal(new[] { "mssql2005" }, new[] { plugIns.AllRequirements[0] });
			Assert.Single(plugIns.AllRequirements);
			Assert.Equal(2, plugIns.PreCheckedPlugInsToInstall.Count);
			// Only entries set to install count toward the disk space.
			plugIns[1].SetupState = SetupStates.EntryInstallRequired;
			plugIns[3].SetupState = SetupStates.EntryRemove;
			Assert.Equal(10485760L, plugIns.RequiredSize);
		}

		[Fact]
		public void SelectionStatesDecideWhatIsInstalledOrRemoved()
		{
			PlugInConfigurationCollection plugIns = PlugInContext.PlugIns;
			plugIns[1].SetupState = SetupStates.EntryInstallRequired;
			plugIns[3].SetupState = SetupStates.EntryRemove;
			Assert.Equal(new[] { "DatabaseHNMI" }, new[] { plugIns.PlugInsToInstall[0].Id });
			Assert.Single(plugIns.PlugInsToInstall);
			Assert.Empty(plugIns.PlugInsToRemove);
			plugIns[3].SetupState = SetupStates.EntryInstall;
			Assert.Equal(2, plugIns.PlugInsToInstallOrRemove.Count);
			// Remove all asks nothing to be installed, whatever is checked.
			PlugInContext.IsRemoveAllRequested = true;
			Assert.Empty(plugIns.PlugInsToInstall);
			Assert.Empty(plugIns.PreCheckedPlugInsToInstall);
		}

		[Fact]
		public void CachedUserInputKeepsFieldsAndSecuresPasswords()
		{
			string cachedFile = Path.Combine(PlugInContext.SetupFolder, "cachedInput.xml");
			try
			{
				CachedUserInput.SetFieldValue("sql.InstanceName", "host\\sql <1>");
				CachedUserInput.SetSecuredFieldValue("sql.UserPassword", "pa'ss&word");
				CachedUserInput.Save();
				Assert.DoesNotContain("pa'ss", File.ReadAllText(cachedFile));
				CachedUserInput.SetFieldValue("sql.InstanceName", "changed");
				CachedUserInput.Load();
				Assert.Equal("host\\sql <1>", CachedUserInput.GetFieldValue("sql.InstanceName"));
				Assert.Equal("pa'ss&word", CachedUserInput.GetSecuredFieldValue("sql.UserPassword"));
			}
			finally
			{
				File.Delete(cachedFile);
			}
		}
	}
}
