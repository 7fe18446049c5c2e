namespace HNFieldMappingAdmin.Controls
{
	/// <summary>
	/// The pages of this site keep their focus, expanded sections and scroll position with the
	/// HNConfiguration site's control (Controls/SmartNavControl.ascx), which has the API they call.
	/// </summary>
	public class SmartNavControl : HNConfiguration.Controls.SmartNavControl
	{
	}
}
