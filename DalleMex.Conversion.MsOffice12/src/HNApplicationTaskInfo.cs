using System;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Application task tracking information.
	/// </summary>
	public class HNApplicationTaskInfo
	{
    /// <summary>
    /// The name of the task.
    /// </summary>
		public string Name;
    /// <summary>
    /// The task token.
    /// </summary>
		public string Token;
    /// <summary>
    /// The task start date.
    /// </summary>
		public DateTime StartDate=DateTime.MinValue;

    /// <summary>
    /// Initialize.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="token"></param>
    /// <param name="startDate"></param>
		public HNApplicationTaskInfo(string name,string token,DateTime startDate)
		{
			Name=name;
			Token=token;
			StartDate=startDate;
		}

    /// <summary>
    /// Get the objects description.
    /// </summary>
		public override string ToString()
		{
			// The format includes milliseconds so that tasks started close together can be told
			// apart in logs.
			return string.Format("'{0}' '{1}' '{2}'",Name,Token,StartDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
		}
	}
}
