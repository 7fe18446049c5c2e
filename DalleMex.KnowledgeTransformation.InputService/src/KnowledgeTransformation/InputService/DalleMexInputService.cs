/*
 * Runs a Windows service that polls a master index database for publication requests, passes each
 * to a configured transformer, and cancels the requests listed in a cancel view. OnStart checks
 * the license and loads configuration into fields. It builds a transformer dictionary keyed by
 * name, with "*" as the default, and picks a web-service or folder conversion queue from the URL
 * prefix. It then starts two one-shot timers, whose handlers restart them in their finally blocks
 * unless the shared serviceStopped flag is set. In volume-license mode the request loop counts
 * distinct completed publications, mails a reminder or limit notice from an XML template, and
 * stops at the limit.
 */
namespace DalleMex.KnowledgeTransformation.InputService
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Configuration;
	using System.Configuration.Install;
	using System.Data;
	using System.Data.SqlClient;
	using System.ServiceProcess;
	using System.Reflection;
	using System.Xml;
	using System.Xml.XPath;
	using System.Threading;
	using System.Text;
	using System.IO;
	using System.Net;
	using System.Net.Mail;

	using DalleMex.License;
	using DalleMex.Common;
	using DalleMex.Common.Transformation;
	using DalleMex.KnowledgeTransformation.InputService.hnktconversionwebservice;
	using DalleMex.Transformation;
	
	/// <summary>
	/// RunInstaller(true) lets the .NET install tooling find this class; the constructor adds a
	/// service installer and a process installer to Installers.
	/// </summary>
	[RunInstaller(true)]
	public class HNKTInputInstaller : Installer
	{
		// Required designer variable.		
		#region Private members ...........................................

		private System.ComponentModel.IContainer components = null;

		private System.ServiceProcess.ServiceInstaller serviceInstaller;

		private System.ServiceProcess.ServiceProcessInstaller processInstaller;
		#endregion

		#region Public methods ............................................
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion

		#region Constructors ..............................................

		/// <summary>
		/// The account starts as LocalSystem. It switches to User only when a file named after the
		/// assembly path plus ".info" supplies a username on its first line and a password on its
		/// second.
		/// </summary>
		public HNKTInputInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Configure the installers
			this.serviceInstaller = new ServiceInstaller();
			this.processInstaller = new ServiceProcessInstaller();
			
			// Set start mode. This can also be done from the properties window.
			serviceInstaller.StartType = ServiceStartMode.Automatic;
			
			// Set service name. This can also be done from the properties window.
			serviceInstaller.ServiceName = "HN_KTInputService";
			
			// Set service display name. This can also be done from the properties window.
			serviceInstaller.DisplayName = "HN KTInputService";
			
			// Set service description. This can also be done from the properties window.
			serviceInstaller.Description = "HN Input Engine";
			
			// Add the installers to the collection
			this.Installers.Add(serviceInstaller);
			
			// Specify that the service run under the specified account.
			// This can also be done from the properties window.
			processInstaller.Account = ServiceAccount.LocalSystem;
			
			// The following code will retrieve the username and password for
			// the service from the service.exe.info file and set the Account member
			// appropriately.  By creating a file with this information, you can leave
			// the account member on ServiceAccount.User, and no prompting will occur.
			try
			{
				string infoFile = Assembly.GetExecutingAssembly().Location + ".info";
				
				if (File.Exists(infoFile))
				{
					using (StreamReader SR = new StreamReader(infoFile))
					{
						string username = SR.ReadLine();
                        string password = SR.ReadLine();
						// Both lines must be non-empty. ReadLine returns null past the end of the
						// file, so a file with only a username keeps LocalSystem.
						if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
						{
							processInstaller.Username = username;
							processInstaller.Password = password;
							processInstaller.Account = ServiceAccount.User;
						}
					}
				}
			}
			catch (Exception)
			{
				//no need to handle -- this will default to running as a local administrator
                processInstaller.Account = ServiceAccount.LocalSystem;
			}

			// Add the processInstaller to the collection
			Installers.Add(processInstaller);

            // Writes the description into the registry while the installer is being constructed.
            // If the service key does not exist yet, OpenSubKey returns null, SetValue throws, and
            // the empty catch ignores it.
            setDescription(serviceInstaller.ServiceName, serviceInstaller.Description);
		}

		/// <summary>
		/// Sets the Description value under HKLM
		/// System\CurrentControlSet\Services\&lt;serviceName&gt;; any failure is ignored.
		/// </summary>
		public void setDescription(string serviceName, string description)
		{
			try
			{
			string keyServices = "System\\CurrentControlSet\\Services\\";
			Microsoft.Win32.RegistryKey entry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
			keyServices + serviceName, true);
			entry.SetValue("Description", description);
			}
			catch
			{
			}
		}
		#endregion
	}
	
	/// <summary>
	/// The service itself: the service base calls OnStart and OnStop, and all other work runs in
	/// the two timer handlers.
	/// </summary>
	class HNKTInputService : ServiceBase
	{
		#region Private members ...........................................

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Static and shared by both timer handlers. Once it is true, neither handler restarts its
		/// timer. OnStop, a failed OnStart and the volume-limit checks set it, and nothing here
		/// clears it.
		/// </summary>
		private static bool serviceStopped = false;

		/// <summary>
		/// Both timers have AutoReset false and are restarted by their own handlers, so a timer's
		/// ticks never overlap each other, though the two timers can run at the same time.
		/// </summary>
		private System.Timers.Timer timer = null;
		private System.Timers.Timer cancelTimer = null;

		/// <summary>
		/// Zero means no volume limit. Only "Volume" mode sets it in OnStart, and timer_Elapsed
		/// skips every volume check while it is 0.
		/// </summary>
		private int licenseVolumeSize = 0;
		/// <summary>
		/// How many publications before the limit the reminder mail goes out; OnStart overwrites it
		/// in volume mode.
		/// </summary>
		private int licenseVolumeReminderSize = 10;
		/// <summary>
		/// Only evaluation licenses set licenseWarning. licenseWarningLastOutput holds the hour of
		/// day it was last logged.
		/// </summary>
		private string licenseWarning = null;
		private int licenseWarningLastOutput = -1;
		
		private string workFolder;
		private string masterIndexConnectionString;
		private string requestsToProcessView;
		private int retryFailedLimit;
		private int concurrentRequestsLimit;
		/// <summary>
		/// OnStart creates exactly one of the two conversion queues, and cancelTimer_Elapsed picks
		/// between them by testing the web service for null.
		/// </summary>
		protected HNQueue conversionQueueFileSystem;
		protected HNKTConversionWebService conversionQueueWebService;
		protected HNQueue outputQueue;
		private HNConfigurationPublishingServer configuration;
		/// <summary>
		/// Holds the configured transformers by name; the "*" entry is the fallback for requests
		/// whose transformer is missing or unknown.
		/// </summary>
		private Dictionary<string, HNTransformer> transformers;
		#endregion

		#region Public methods ............................................
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Timer
			// 
			this.timer = new System.Timers.Timer();
			this.cancelTimer = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelTimer)).BeginInit();

            // 
            // Timer.
            //
            this.timer.AutoReset = false;
			this.timer.Interval = 5000;

            //
            //Canceltimer
            //
            this.cancelTimer.AutoReset = false;
            this.cancelTimer.Interval = 5000;
            // 
            // HNKTInputService
			// 
			this.ServiceName = "HN_InputService";
			
            ((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelTimer)).EndInit();
        }
			#endregion
		#endregion

		#region Constructors ..............................................
		/// <summary>
		/// The 5000 ms intervals set by InitializeComponent are replaced by ServiceInterval in
		/// OnStart; neither timer runs until OnStart starts it.
		/// </summary>
		public HNKTInputService()
		{
			this.InitializeComponent();
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            this.cancelTimer.Elapsed += new System.Timers.ElapsedEventHandler(cancelTimer_Elapsed);
        }
		#endregion

		#region Private members ...........................................

		/// <summary>
		/// Drains the queue of requests to process. It marks this server live, then takes the next
		/// request from the view, enforces the volume license, runs the matching transformer and
		/// disposes the request. It repeats until GetNextRequest returns null.
		/// </summary>
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if(serviceStopped)
			{
				return;
			}

			try
			{
				if (!String.IsNullOrEmpty(licenseWarning))
				{
					// Only the hour of day is compared. For example, if the warning was last
					// logged at 9:00, a tick at 9:59 stays silent and a tick at 10:00 logs again.
					if (licenseWarningLastOutput != DateTime.Now.Hour)
					{
						log.WarnFormat(licenseWarning);
						licenseWarningLastOutput=DateTime.Now.Hour;
					}
				}

				HNSqlRequest.UpdateLiveStatus(masterIndexConnectionString, true);

				HNSqlRequest request = HNSqlRequest.GetNextRequest(workFolder, masterIndexConnectionString, requestsToProcessView, retryFailedLimit, concurrentRequestsLimit);
				
				while(request != null)
				{
					// volumeSizes[0] counts distinct completed PubIds and volumeSizes[1] the same
					// excluding this request's PubId. The two exact-match checks run only when
					// they differ, i.e. when this PubId already has a completed entry.
					if(licenseVolumeSize > 0)
					{
						int[] volumeSizes = getVolumeSizes(request.Document.PubId.Value);
						if(volumeSizes[0] != volumeSizes[1])
						{
							// Worked numbers with a limit of 100 and a reminder size of 10:
							// volumeSizes[1] of 99 gives 99+1 == 100, so the service sends the
							// limit mail and stops. A value of 89 gives 89+1+10 == 100, so it
							// sends a reminder and carries on.
							if (volumeSizes[1] + 1 == licenseVolumeSize)
							{
								log.FatalFormat("This DalleMex license has reached the maximum number of {0} publications.", licenseVolumeSize);
								
								sendLicenseVolumeNotification(false,volumeSizes[1] + 1);

								serviceStopped = true;
								return;
							}
							else if (volumeSizes[1] + 1 + licenseVolumeReminderSize == licenseVolumeSize)
							{
								log.WarnFormat("This DalleMex license will reach the maximum number of publications after processing the next {0} publications.", licenseVolumeReminderSize);
								
								sendLicenseVolumeNotification(true, volumeSizes[1] + 1);
							}
						}
						// Runs whatever the PubId comparison gave. For example, volumeSizes[1] of
						// 100 with a limit of 100 gives 101 > 100, so the request goes back to
						// Pending, the live status is cleared and the service stops before
						// transforming it.
						if (volumeSizes[1] + 1 > licenseVolumeSize)
						{
							request.UpdateQueueStatus("Pending", true);

							HNSqlRequest.UpdateLiveStatus(masterIndexConnectionString, false);

							serviceStopped = true;
							return;
						}
					}
				
					string transformerName = request.Document.Transformer;
					// 'Default' transformer is special:
					// User has specified to use the default transformer always, so we set the transformerName to what defacto
					// the default transformer name is.
					if (String.Equals(transformerName, "default", StringComparison.CurrentCultureIgnoreCase))
					{
						transformerName = "*";
					}
					
					HNTransformer transformer = null;
					// An unknown name makes the indexer throw KeyNotFoundException, and a null
					// name throws ArgumentNullException. Both are swallowed here, so transformer
					// stays null and the fallback below applies.
					try
					{
						transformer = transformers[transformerName];
					}
					catch
					{
					}
					
					if (transformer == null)
					{
						// An unknown non-empty name is logged, while an empty one falls back
						// silently.
						if (!String.IsNullOrEmpty(transformerName))
						{
							log.WarnFormat("Transformer '{0}' has not been configured. Default transformer will be used", transformerName);
						}

						// If no "*" transformer is configured, this throws. The outer catch logs
						// the exception and the loop ends for this tick.
						transformer = transformers["*"];
					}

					transformer.TransformInput(request);

					request.Dispose();

                    HNSqlRequest.UpdateLiveStatus(masterIndexConnectionString, true);

					request = HNSqlRequest.GetNextRequest(workFolder, masterIndexConnectionString, requestsToProcessView, retryFailedLimit, concurrentRequestsLimit);
				}
			}
			catch (Exception exception)
			{
				// Only the message is logged. The finally still restarts the timer, so the next
				// tick tries again.
				log.ErrorFormat("Failed to start transformation input [{0}]", exception.Message);
			}
			finally
			{
				// The license checks or OnStop may have set serviceStopped during this tick; if
				// so, the timer stays stopped.
				if (!serviceStopped)
				{
					timer.Start();
				}
			}
		}

        /// <summary>
        /// Each pass reads the newest row from MI_REQUEST_TO_CANCEL_VIEW that belongs to this
        /// machine or has no KT_SERVER. It cancels that request in the conversion and output
        /// queues, then marks the matching MI_QUEUE row Canceled. The loop ends when the view
        /// returns no row or the status update fails.
        /// </summary>
        private void cancelTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The connection string stays empty until OnStart has loaded configuration. This
			// return comes before the try, so the finally does not run and the cancel timer is not
			// restarted.
			if(String.IsNullOrEmpty(masterIndexConnectionString))
			{
				return;
			}
			
			SqlConnection connection = null;
			SqlCommand command = null;
			SqlDataReader reader = null;
            
			try
			{
				connection = new SqlConnection(masterIndexConnectionString);

				connection.Open();
				
				command = new SqlCommand();
				command.Connection = connection;
				command.CommandTimeout = 240;	//4 minutes
                
				HNString docId = null;
				HNBoolean effective = null;
                HNString workflow = null;
				HNDateTime pubDateTime = null;
                
				bool Error = false;

                while (!Error)
                {
				  command.CommandText = "select top 1 [DOC_ID], [EFFECTIVE], [AUDIENCE], [PUB_DATE] from [MI_REQUEST_TO_CANCEL_VIEW] where [KT_SERVER] is null or [KT_SERVER]=@KT_SERVER order by [PUB_DATE] desc";
				  command.Parameters.Clear();
				  command.Parameters.Add("@KT_SERVER", System.Data.SqlDbType.NVarChar);
				  command.Parameters["@KT_SERVER"].Value = Environment.MachineName;

				  reader = command.ExecuteReader();
				  // Columns are read by position in SELECT order (0 to 3), so the column list and
				  // these reads must change together.
				  if(reader.Read())
				  {
					int count = 0;
					docId = new HNString(reader, count++);
					effective = new HNBoolean(reader, count++);
                    workflow = new HNString(reader, count++);
					pubDateTime = new HNDateTime(reader, count++);
				  }
				  else
				  {
					Error = true;
				  }
				  reader.Close();

                  if(Error)
				  {
					return;
				  }
                
				  // The ID is DOC_ID, then "_A" for the "Approval" audience or "_P" for any other,
				  // then "1" or "0" for EFFECTIVE. For example, DOC_ID "D42" with Approval and
				  // effective gives "D42_A1".
				  string requestID = docId.Value + (workflow.Value == "Approval" ? "_A" : "_P") + (effective.Value ? "1" : "0");
				
				  if (conversionQueueWebService != null)
				  {
					conversionQueueWebService.CancelConversion(requestID);
				  }
				  else
				  {
					conversionQueueFileSystem.ChangeRequestStatus(requestID, "cancel");
				  }
                
				  // The output queue is cancelled whichever conversion queue is in use.
				  outputQueue.ChangeRequestStatus(requestID, "cancel");
                
				  // A failed status update is logged and ends this tick; the next tick reads the view again.
				  try
				  {
						// The row is matched on all four values read from the view, converted with
						// ToSql.
						command.CommandText = "update MI_QUEUE set STATUS='Canceled' where DOC_ID=@DOC_ID and EFFECTIVE=@EFFECTIVE and AUDIENCE=@AUDIENCE and PUB_DATE=@PUB_DATE";
						command.Parameters.Clear();
						command.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
						command.Parameters["@DOC_ID"].Value = docId.ToSql();
						command.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
						command.Parameters["@EFFECTIVE"].Value = effective.ToSql();
						command.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
						command.Parameters["@AUDIENCE"].Value = workflow.ToSql();
						command.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
						command.Parameters["@PUB_DATE"].Value = pubDateTime.ToSql();
						command.ExecuteNonQuery();

						log.InfoFormat("Transformation aborted upon cancellation. The publication request '{0}' has been cancelled.", requestID);
				  }
				  catch (Exception exception)
				  {
                      log.WarnFormat("Failed to update request queue status [{0}]",exception.Message);
                      Error = true;
                  }
                }
			}
			catch (Exception exception)
			{
				// A failed connection, query or queue call ends this tick; the next tick reads the
				// view again.
				log.WarnFormat("Failed to cancel publication request [{0}]",exception.Message);
			}
			finally
			{
                if (reader != null)
                {
                    reader.Close();
                }
                if (command != null)
                {
                    command.Dispose();
                }
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
				// As in timer_Elapsed, the timer restarts only while the service has not been
				// stopped.
				if(!serviceStopped)
				{
					cancelTimer.Start();
				}
			}
		}

		/// <summary>
		/// In "Volume" mode the volume limit and reminder size are loaded and IsValid is not
		/// checked. Any other mode must pass IsValid, or OnStart returns before any timer starts.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			if(HNLicense.Mode == "Volume")
			{
				licenseVolumeSize = HNLicense.VolumeSize;
				
				try
				{
					// A missing or non-numeric setting makes Int32.Parse throw, and the value
					// falls back to 10.
					licenseVolumeReminderSize = Int32.Parse(ConfigurationManager.AppSettings["HNLicenseSendReminderMailPublicationsToProcessSize"]);
				}
				catch
				{
					licenseVolumeReminderSize = 10;
				}
			}
			else
			{
				if(!HNLicense.IsValid)
				{
					log.Fatal("The DalleMex license validation failed. Please contact your vendor or send a mail to support@vendor.example.");
					return;
				}

				if(HNLicense.Mode == "Evaluation" 
					|| HNLicense.Mode == "EvaluationLimited")
				{
					try
					{
						DateTime expireDate = HNLicense.EvaluationExpirationDate;
						// TimeSpan.Days truncates, so 2 days 20 hours reads as 2 days, and an
						// expiry date in the past gives a negative count.
						TimeSpan timeSpan = expireDate.Subtract(DateTime.Now);
						licenseWarning = string.Format("The DalleMex license will expire after {0} days.", timeSpan.Days);
						licenseWarningLastOutput=DateTime.Now.Hour;
						log.WarnFormat(licenseWarning);
					}
					catch
					{
					}
				}
			}
			HNLicense.DisposeType();	//KT overwrite

			try
			{
				this.configuration = new HNConfigurationPublishingServer();

				if(this.configuration == null)
				{
					throw new Exception("Configuration not loaded");
				}

                this.workFolder = configuration.KnowledgeTransformation.WorkDirectory;
                this.masterIndexConnectionString = configuration.MasterIndex.Connection;
                this.requestsToProcessView = configuration.MasterIndex.RequestsToProcessView;
                this.retryFailedLimit = configuration.KnowledgeTransformation.RetryFailedLimit;
                this.concurrentRequestsLimit = configuration.KnowledgeTransformation.ConcurrentRequestsLimit;
                if(log.IsDebugEnabled) log.DebugFormat("concurrentRequestsLimit: {0}", concurrentRequestsLimit);
				// Transformers load in configuration order. Dictionary.Add throws on a duplicate
				// name, which sends the start into the catch below.
				this.transformers = new Dictionary<string, HNTransformer>();
				
				int count = configuration.Transformers.Count;

                for(int i = 0; i < count; ++i)
				{
					DalleMex.Common.Configuration.PublishingServer.HNTransformer element = configuration.Transformers[i];
					HNTransformer transformer =	HNTransformer.LoadType(element, configuration);
					transformers.Add(transformer.TransformerConfiguration.Name, transformer);					
				}

				// Only a warning is logged here; a missing "*" entry surfaces when timer_Elapsed
				// needs the fallback.
				if(!transformers.ContainsKey("*") || transformers["*"] == null)
				{
					log.Warn("Default transformer has not been configured");
				}

                string conversionUrl = configuration.KnowledgeTransformation.ConversionUrl;
                if (conversionUrl.StartsWith("http://") || conversionUrl.StartsWith("https://"))
                {
                    this.conversionQueueWebService = new hnktconversionwebservice.HNKTConversionWebService();
                    this.conversionQueueWebService.Credentials = CredentialCache.DefaultNetworkCredentials;
                    this.conversionQueueWebService.Url = conversionUrl;
                }
                else
                {
                    this.conversionQueueFileSystem = new HNQueue(conversionUrl);
                }
                
				// The output queue is always folder-based and is used only by the cancel handler.
				this.outputQueue = new HNQueue(configuration.KnowledgeTransformation.OutputDirectory);

				HNSqlRequest.CleanUpLiveStatus(masterIndexConnectionString);
				
				// Both timers use the configured ServiceInterval as milliseconds, which is the
				// unit Timer.Interval takes.
				timer.Interval = configuration.KnowledgeTransformation.ServiceInterval;
				timer.Start();
                
				cancelTimer.Interval = configuration.KnowledgeTransformation.ServiceInterval;
                cancelTimer.Start();
            }
			catch (Exception exception)
			{
				// The process keeps running; with serviceStopped set, timer_Elapsed returns
				// immediately and no timer is restarted.
				log.FatalFormat("Input service failed to start [{0}]", exception.Message);
				serviceStopped = true;
			}
		}

		/// <summary>
		/// serviceStopped is set first, so a tick already in progress finishes its current work but
		/// does not restart its timer.
		/// </summary>
		protected override void OnStop()
		{
			serviceStopped = true;
            if (cancelTimer != null)
            {
                cancelTimer.Stop();
            }
			if (timer != null)
			{
				timer.Stop();
			}

			HNSqlRequest.UpdateLiveStatus(masterIndexConnectionString, false);
		}

		/// <summary>
		/// Returns the distinct completed PubIds overall, then the same count excluding pubId. For
		/// example, with completed publications A, B and C, pubId B gives [3, 2] and pubId D gives
		/// [3, 3]. On any failure the counts not yet read stay at 0.
		/// </summary>
		private int[] getVolumeSizes(string pubId)
		{
			int[] volumeSizes = new int[2] { 0, 0 };
			
			if (String.IsNullOrEmpty(pubId))
			{
				// A null pubId becomes the empty string, so the parameter always gets a value.
				pubId = "";
			}
			
			SqlDataReader reader = null;
			SqlConnection connection = null;
			
			
			try
				{
				connection = new SqlConnection(masterIndexConnectionString);

				connection.Open();

				SqlCommand command = new SqlCommand();
				command.Connection = connection;
				command.CommandTimeout = 240;	//4 minutes
				command.CommandText = "select count(distinct m.[PUB_ID]) from [MI_MAIN] as m inner join [MI_QUEUE] as q on q.[DOC_ID]=m.[DOC_ID] where q.[STATUS]='Completed'";
				reader = command.ExecuteReader();
				
				if(reader.Read())
				{
					volumeSizes[0] = reader.GetInt32(0);
					
					reader.Close();

					command.CommandText = "select count(distinct m.[PUB_ID]) from [MI_MAIN] as m inner join [MI_QUEUE] as q on q.[DOC_ID]=m.[DOC_ID] where q.[STATUS]='Completed' and m.[PUB_ID]!=@PUB_ID";
					command.Parameters.Add("@PUB_ID", System.Data.SqlDbType.NVarChar);
					command.Parameters["@PUB_ID"].Value = pubId;
					reader = command.ExecuteReader();

					if(reader.Read())
					{
						volumeSizes[1] = reader.GetInt32(0);
						reader.Close();
					}
				}
				reader = null;
			}
			catch(Exception exception)
			{
				log.WarnFormat("Retrieving the current volume sizes failed [{0}]", exception.Message);
			}
			finally
				{
				try
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
				
				catch {}
				
				try
				{
					if (connection != null)
					{
					
						if (connection.State == ConnectionState.Open)
						{
							connection.Close();
						}
					}
				}
				catch {}
				}
			
			return volumeSizes;
		}

		/// <summary>
		/// Sends one mail built from the XML file named by the HNLicenseMailDefinition setting. It
		/// uses the reminder or expired subject and body and replaces the placeholders with the
		/// limit, the processed count and their difference. Failures in reading, parsing the nodes
		/// or sending are logged, and no mail is sent.
		/// </summary>
		private void sendLicenseVolumeNotification(bool sendReminder,int currentVolumeSize)
		{
			string mailDefinitionTemplate = null;
			
			try
			{
				string mailDefinitionXmlFile = ConfigurationManager.AppSettings["HNLicenseMailDefinition"];

				if (!String.IsNullOrEmpty(mailDefinitionXmlFile))
				{
				
					if (File.Exists(mailDefinitionXmlFile))
					{
						// The file is opened with read, write and delete sharing, so reading it
						// does not fail while another process holds it open.
						using (StreamReader mailDefinitionXmlStreamReader = new StreamReader(new FileStream(mailDefinitionXmlFile, FileMode.Open, FileAccess.Read, FileShare.Read
							| FileShare.Write | FileShare.Delete)))
						{
							mailDefinitionTemplate = mailDefinitionXmlStreamReader.ReadToEnd();
						}
					}
				}
			}
			catch(Exception)
			{
				mailDefinitionTemplate = null;
			}

			if (String.IsNullOrEmpty(mailDefinitionTemplate))
			{
				log.Warn("Unable to load license definition file. No mail will be send.");
				return;
			}

			XmlDocument mailDefinition = new XmlDocument();
			mailDefinition.XmlResolver = null;
			// LoadXml is outside any try, so malformed XML throws out to timer_Elapsed, whose
			// catch logs it.
			mailDefinition.LoadXml(mailDefinitionTemplate);
				
			string mailType = "";
			string mailSubject = "";
			string mailBody = "";
			string errorMessage = "";
				
			try
			{
				// errorMessage is set before each lookup so the catch can say which part was
				// missing. A missing node makes SelectSingleNode return null, and the following
				// member access throws.
				errorMessage = "Unable to extract the type of the maildescription";
				mailType = mailDefinition.SelectSingleNode("/maildescription/@type").Value.ToLower();

				if (sendReminder)
				{
					errorMessage = "Unable to extract the mailsubject";
					mailSubject = mailDefinition.SelectSingleNode("/maildescription/reminder/mailsubject").InnerText;
					errorMessage = "Unable to extract the mailbody";
					mailBody = mailDefinition.SelectSingleNode("/maildescription/reminder/mailbody").InnerXml;
				}
				else
				{
					errorMessage = "Unable to extract the mailsubject";
					mailSubject = mailDefinition.SelectSingleNode("/maildescription/expired/mailsubject").InnerText;
					errorMessage = "Unable to extract the mailbody";
					mailBody = mailDefinition.SelectSingleNode("/maildescription/expired/mailbody").InnerXml;
				}
			}
			catch (Exception exception)
			{
				errorMessage = errorMessage + " from the smtp license definition file." + Environment.NewLine + "No mail will be send." + Environment.NewLine + exception.Message;
				log.Warn(errorMessage);
				return;
			}

			StringBuilder mailSubjectBuilder = null;
			StringBuilder mailBodyBuilder = null;

			bool addHTMLTags = mailType == "html" && mailBody.Substring(0,6).ToLower() != "<html>";
			
			string strLicenseVolumeSize	= licenseVolumeSize.ToString();
			string strCurrentVolumeSize	= currentVolumeSize.ToString();
			// For example, a limit of 100 with 90 processed fills the placeholders with "100",
			// "90" and "10".
			string strVolumeDiff = (licenseVolumeSize - currentVolumeSize).ToString();
			try
			{
				mailSubjectBuilder = new StringBuilder(mailSubject);
				mailSubjectBuilder = mailSubjectBuilder.Replace("{%hn:volumeSize%}",strLicenseVolumeSize);
				mailSubjectBuilder = mailSubjectBuilder.Replace("{%hn:publicationsProcessed%}",strCurrentVolumeSize);
				mailSubjectBuilder = mailSubjectBuilder.Replace("{%hn:publicationsToProcess%}",strVolumeDiff);
				mailBodyBuilder = new StringBuilder((addHTMLTags ? "<html><body>" : "") + mailBody);

				mailBodyBuilder = mailBodyBuilder.Replace("{%hn:volumeSize%}",strLicenseVolumeSize);
				mailBodyBuilder = mailBodyBuilder.Replace("{%hn:publicationsProcessed%}",strCurrentVolumeSize);
				mailBodyBuilder = mailBodyBuilder.Replace("{%hn:publicationsToProcess%}",strVolumeDiff);
				// These replacements turn "&amp;" from InnerXml back into "&", and make every "/>"
				// end in ">".
				mailBodyBuilder = mailBodyBuilder.Replace("&amp;","&");
				mailBodyBuilder = mailBodyBuilder.Replace("/>", ">");

				if (addHTMLTags)
				{
					mailBodyBuilder.Append("</body></html>");
				}
				
				string notificationSender = ConfigurationManager.AppSettings["HNLicenseMailFrom"];
				string notificationRecipients = ConfigurationManager.AppSettings["HNLicenseMailTo"];
					
				// The sender and recipients come from the HNLicenseMailFrom and HNLicenseMailTo
				// app settings; the recipient string may list several comma-separated addresses.
				MailMessage mailMessage = new MailMessage(notificationSender,notificationRecipients);
				mailMessage.IsBodyHtml = mailType == "html";
				mailMessage.Priority = MailPriority.High;
				mailMessage.Subject = mailSubjectBuilder.ToString();
				mailMessage.Body = mailBodyBuilder.ToString();

				// The mail goes through the SMTP server from the publishing configuration, using
				// the service account's network credentials.
				SmtpClient smtpClient = new SmtpClient(configuration.Smtp.Server);
				smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;
				smtpClient.Send(mailMessage);
			}
			catch(Exception exception)
			{
				errorMessage = "Composing license notification mail failed." + Environment.NewLine + "No mail will be send." + Environment.NewLine + exception.Message;
				log.Warn(errorMessage);
			}
		}
		#endregion
	}
}
