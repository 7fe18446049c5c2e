using DalleMex.Common;

namespace DalleMex.Common
{
	/// <summary>
	/// Defines an enumerated list with types of configuration settings.
	/// </summary>
	public enum HNConfigurationSection
	{
        /// <summary>
        /// The section which contains all attributes
        /// </summary>
        All = 0,
        /// <summary>
        /// Defines the EventRouter type
        /// </summary>
        EventRouter =  1,
        /// <summary>
        /// Defines the DocumentManagementSystem type
        /// </summary>
        DocumentManagementSystem =  2,
        /// <summary>
        /// Defines the FilesystemConnector type
        /// </summary>
        FilesystemConnector = 3
	}
}
