/*
 * Hands a source id and a menu item string, both fixed at construction, with the sender to
 * handlers of the delegate declared below.
 */
using System;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// EventArgs for HnMenu's OnClick event
	/// </summary>
	public class HnMenuItemClickEventInfo : EventArgs
	{
		public readonly string SourceId;
		public readonly string MenuItem;

		public HnMenuItemClickEventInfo(string sourceId, string menuItem)
		{
			SourceId = sourceId;
			MenuItem = menuItem;
		}
	}


	public delegate void HnMenuItemClickEventHandler(object sender, HnMenuItemClickEventInfo info);
}
