using DalleMex.Common.Configuration;


namespace DalleMex.Common
{
    /// <summary>
    /// Defines an enumerated list with types of configuration settings.
    /// </summary>
    public enum HNConfigurationTyp {
        /// <summary>
        /// Defines the DominoDoc type
        /// </summary>
        DominoDoc,
        /// <summary>
        /// Defines the SharePoint type
        /// </summary>
        SharePoint
    }
}
