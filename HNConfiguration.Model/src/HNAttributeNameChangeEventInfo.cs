/*
 * Event data carrying an attribute's name before and after a rename.
 */
using System;

namespace HNConfiguration.Model 
{
	public class HNAttributeNameChangeEventInfo : EventArgs
	{
		public readonly string OldName, NewName;

		public HNAttributeNameChangeEventInfo(string oldName, string newName) : base()
		{
			OldName = oldName;
			NewName = newName;
		}
	}
}
