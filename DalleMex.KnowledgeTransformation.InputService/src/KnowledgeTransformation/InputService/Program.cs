using System.ServiceProcess;

namespace DalleMex.KnowledgeTransformation.InputService
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// More than one user service may exist within the same process. To add
			// another service to this process, change the following line to
			// create a second service object.
			ServiceBase[] ServicesToRun;
			// Run blocks for the life of the process and passes start and stop commands to the
			// service.
			ServicesToRun = new ServiceBase[] { new HNKTInputService() };
			ServiceBase.Run(ServicesToRun);
		}
	}
}
