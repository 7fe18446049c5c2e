using System.Collections.Generic;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion
{
	/// <summary>
	/// The tasks of a conversion or of a parent task, each created by HNTask.LoadType from its
	/// configuration, in configuration order.
	/// </summary>
	public class HNTaskCollection
	{
		private List<HNTask> tasks = new List<HNTask>();

		public HNTaskCollection(CfgTaskCollection cfgTasks)
		{
			if (cfgTasks == null) return;
			for (int i = 0, l = cfgTasks.Count; i < l; i++)
			{
				tasks.Add(HNTask.LoadType(cfgTasks[i]));
			}
		}

		public int Count
		{
			get { return tasks.Count; }
		}

		public HNTask this[int index]
		{
			get { return tasks[index]; }
		}
	}
}
