using System;
using System.IO;
using System.Xml;
using DalleMex.License;
using DalleMex.Schema.Model;
using HNConfiguration.Model;
using HNConfiguration.Model.DmsServer;
using HNConfiguration.Model.DmsServer.FilesystemConnector;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// HNConfiguration.Model, DalleMex.Schema.Model, DalleMex.License and RALNEZO.
	/// </summary>
	public class ModelsTests
	{
		// HNConfigAdmin reads the file named by AppSetting HNConfigurationFile, so each run gets its
		// own application domain with a configuration file that sets it, as a site's web.config does.
		static string[] RunWithConfigurationFile(string configurationFile, CrossAppDomainDelegate job)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string appConfig = Path.Combine(dir, "app.config");
			File.WriteAllText(appConfig, "<configuration><appSettings><add key=\"HNConfigurationFile\" value=\"" + configurationFile + "\" /></appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = appConfig;
			AppDomain domain = AppDomain.CreateDomain("HNConfiguration", null, setup);
			try
			{
				domain.DoCallBack(job);
				return (string[])domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
				Directory.Delete(dir, true);
			}
		}

		static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/Models/DallemexConfiguration.xml");

		static void LoadChangeCheckSave()
		{
			HNConfigAdmin admin = new HNConfigAdmin();
			HNWatchFolder[] folders = admin.GetActiveDmsServerElement().AllFilesystemConnectorElements[0].AllWatchFolderElements;
			bool modifiedAfterLoad = admin.IsModified;
			string checkBefore = admin.CheckInfoXml;
			folders[0].BookkeepingFile = DataFile;
			bool modifiedAfterChange = admin.IsModified;
			string checkAfter = admin.CheckInfoXml;
			admin.Save();
			AppDomain.CurrentDomain.SetData("result", new string[] {
				folders.Length.ToString(), folders[1].IsEnabled.ToString(), modifiedAfterLoad.ToString(),
				modifiedAfterChange.ToString(), admin.IsModified.ToString(), checkBefore, checkAfter });
		}

		[Fact]
		public void HNConfigAdminLoadsChangesChecksAndSavesAConfigurationFile()
		{
			string file = Path.GetTempFileName();
			File.Copy(DataFile, file, true);
			try
			{
				string[] r = RunWithConfigurationFile(file, LoadChangeCheckSave);

				Assert.Equal(new string[] { "2", "False", "False", "True", "False" }, new string[] { r[0], r[1], r[2], r[3], r[4] });
				Assert.Contains("The BookkeepingFile 'missing.xml' does not exist.", r[5]);
				Assert.DoesNotContain("does not exist", r[6]);
				// the switched-off watch folder is not checked
				Assert.DoesNotContain("nowhere", r[5]);

				XmlDocument saved = new XmlDocument();
				saved.Load(file);
				Assert.Equal(DataFile, saved.SelectSingleNode("/DallemexConfiguration/DmsServer/FilesystemConnector/WatchFolder/@BookkeepingFile").Value);
				Assert.NotNull(saved.SelectSingleNode("/DallemexConfiguration/DmsServer/FilesystemConnector/Disabled_WatchFolder[@BaseDirectory='nowhere']"));
				Assert.Equal(" one watch folder on, one switched off ", saved.SelectSingleNode("/DallemexConfiguration/comment()").Value);
			}
			finally
			{
				File.Delete(file);
			}
		}

		static void LoadWithFailure()
		{
			string message = "";
			try { new HNConfigAdmin(); }
			catch (HNConfigurationException e) { message = e.Message; }
			AppDomain.CurrentDomain.SetData("result", new string[] { message });
		}

		[Fact]
		public void HNConfigAdminRefusesAFileWithAnotherRootAndReportsAFileItCannotRead()
		{
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "<Other />");
				Assert.Equal("Couldn't find required node '/DallemexConfiguration'.", RunWithConfigurationFile(file, LoadWithFailure)[0]);

				File.WriteAllText(file, "<DallemexConfiguration>");
				Assert.Equal(string.Format("Couldn't load configuration file '{0}'.", file), RunWithConfigurationFile(file, LoadWithFailure)[0]);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void AttributeValuesMustMatchTheWholePattern()
		{
			HNDmsServer dms = new HNDmsServer();
			dms.DefaultEventLogLevel = "12";
			Assert.Throws<ArgumentNullException>(() => dms.DefaultEventLogLevel = "12a");
			Assert.Equal("12", dms.DefaultEventLogLevel);
			Assert.Throws<ArgumentException>(() => new HNComment("a --> b"));
		}

		[Fact]
		public void ChildrenAreTakenOnlyOneLevelBelowTheirParentsPath()
		{
			HNConfigAdmin admin = new HNConfigAdmin();
			HNDmsServer dms = new HNDmsServer();
			HNFilesystemConnector connector = new HNFilesystemConnector();

			Assert.False(admin.AddChild(connector));
			Assert.False(admin.AddChild(new HNWatchFolder()));
			Assert.True(admin.AddChild(dms));
			Assert.True(dms.AddChild(connector));
			Assert.Same(connector, admin.SearchNode(connector.Id));
			Assert.Same(dms, admin.GetActiveDmsServerElement());
			// appending goes through AddChild; InsertChild takes existing positions only
			Assert.Throws<ArgumentException>(() => dms.InsertChild(1, new HNFilesystemConnector()));
		}

		[Fact]
		public void ASavedSchemaKeepsItsMatchersAndItsMarkedUpValues()
		{
			HNSchema schema = new HNSchema();
			schema.SchemaDescription.SchemaDescription = "a<b>";
			HNBreakerLevel level = new HNBreakerLevel();
			level.Matchers.Add(new HNFieldMatcher { FieldName = "Title" });
			schema.TableOfContents.Add(level);
			HNContentClassification note = new HNContentClassification { CssClassification = "note" };
			note.Matcher = new HNPatternMatcher { PatternName = "Note:" };
			schema.ContentClassifications.Add(note);
			string written = schema.ToXmlString();

			HNSchema reloaded = HNSchema.LoadFromXml(written);
			Assert.Equal("Title", ((HNFieldMatcher)((HNBreakerLevel)reloaded.TableOfContents[0]).Matchers[0]).FieldName);
			Assert.Equal("Note:", ((HNPatternMatcher)((HNContentClassification)reloaded.ContentClassifications[0]).Matcher).PatternName);
			XmlDocument saved = new XmlDocument();
			saved.LoadXml(written);
			Assert.Equal("a<b>", saved.SelectSingleNode("/HNS/description/@schemadescription").Value);
		}

		[Fact]
		public void WithoutALicenceFileTheLicenceIsInvalid()
		{
			HNLicense.DisposeType();
			Assert.False(HNLicense.IsValid);
			Assert.Equal("Invalid", HNLicense.Mode);
			Assert.Equal(0, HNLicense.VolumeSize);
			Assert.Equal(DateTime.MaxValue, HNLicense.EvaluationExpirationDate);
		}

		[Fact]
		public void EachCodeRangeReadsItsOwnTableAndOtherCodesGiveNoText()
		{
			// the bounds of the toolkit, .NET and OCR ranges
			Assert.Equal("Function successful. Ignore this marker", new RALNEZO.Exception((RALNEZO.Exception.CodeConstants)5).Message);
			Assert.Equal("The LtDlgRes13n dll is not loaded", new RALNEZO.Exception((RALNEZO.Exception.CodeConstants)(-901)).Message);
			Assert.Equal("Bitmap is linked and cannot be changed", new RALNEZO.Exception((RALNEZO.Exception.CodeConstants)(-10005)).Message);
			Assert.Equal("Function not successful", new RALNEZO.Exception((RALNEZO.Exception.CodeConstants)(-20000)).Message);
			Assert.Equal("The OCR toolkit is locked", new RALNEZO.Exception(RALNEZO.Exception.CodeConstants.OcrLocked).Message);
			// just outside them
			foreach (int code in new int[] { 6, -902, -9999, -10006, -19999, -20045 })
				Assert.Equal("", new RALNEZO.Exception((RALNEZO.Exception.CodeConstants)code).Message);
			// a message of the caller's own wins over the table
			Assert.Equal("scanner gone", new RALNEZO.Exception("scanner gone", RALNEZO.Exception.CodeConstants.FileSeek).Message);
		}
	}
}
