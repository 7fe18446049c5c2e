using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using DalleMex.Common;

namespace DalleMex.Transformation
{
	/// <summary>
	/// Base of the publishers a transformer runs on an assembled publication. The configured
	/// publisher names the class and its assembly; the class takes the publication in its
	/// constructor.
	/// </summary>
	public abstract class HNPublisher
	{
		protected HNPublication publication;

		protected HNPublisher(HNPublication publication)
		{
			this.publication = publication;
		}

		public abstract void Publish();
		public abstract void PublishTopics();
		public abstract void PublishMeta();
		public abstract void Delete();
		public abstract void DeleteTopics(StringCollection formats);
		public abstract void Finish(bool confirm);

		/// <summary>
		/// Creates the configured publisher for the publication. A relative assembly path is
		/// resolved against the directory of this assembly, as for transformers.
		/// </summary>
		public static HNPublisher LoadType(HNPublication publication, DalleMex.Common.Configuration.PublishingServer.HNPublisher cfgPublisher)
		{
			string assemblyFile = cfgPublisher.AssemblyFile;
			if (!Path.IsPathRooted(assemblyFile))
			{
				assemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyFile);
			}
			string message = string.Format("Publisher '{0}' couldn't be created from assembly '{1}'", cfgPublisher.ClassName, assemblyFile);
			try
			{
				HNPublisher publisher = (HNPublisher)Assembly.LoadFrom(assemblyFile).CreateInstance(cfgPublisher.ClassName, false, BindingFlags.CreateInstance, null, new object[] { publication }, null, null);
				if (publisher == null) throw new Exception("Type not found");
				return publisher;
			}
			catch (TargetInvocationException exc)
			{
				if (exc.InnerException != null) throw exc.InnerException;
				throw new HNTypeLoadException(string.Format("{0} [{1}]", message, exc.Message), exc);
			}
			catch (Exception exc)
			{
				throw new HNTypeLoadException(string.Format("{0} [{1}]", message, exc.Message), exc);
			}
		}
	}
}
