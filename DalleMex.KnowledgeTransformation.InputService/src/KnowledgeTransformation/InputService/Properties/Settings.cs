/*
 * Gives typed access to application settings through one shared Default instance. Its single
 * property returns the conversion web service URL, read from configuration under the property's
 * own name, with a default value built in.
 */
namespace DalleMex.KnowledgeTransformation.InputService.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the settings object so that the one shared instance can be read from
        /// several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The WebServiceUrl special setting marks this value as a web service URL.
        /// </summary>
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/hnktconversionwebservice/transform.asmx")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string HNKTInputService_hnktconversionwebservice_HNKTConversionWebService {
            get {
                return ((string)(this["HNKTInputService_hnktconversionwebservice_HNKTConversionWebService"]));
            }
        }
    }
}
