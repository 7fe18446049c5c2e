/*
 * A task that does no conversion work: its process step only writes a debug log entry, and any
 * exception there is logged and rethrown.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using log4net;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion
{
	public class DummyTask : HNTask
	{
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	 
		public DummyTask(CfgTask cfgTask) : base(cfgTask)
		{
		}

		/// <summary>
		/// Ignores all three arguments; the base class Process still does the queue bookkeeping and
		/// runs child tasks around this call.
		/// </summary>
		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, System.Collections.Specialized.NameValueCollection properties)
		{
			try
			{
				log.Debug("Starting dummy task");
			}

			catch (Exception exc)
			{
				log.ErrorFormat("Dummy task failed [{0}]", exc.Message);
				throw exc;
			}
		}
	}
}
