/*
 * Holds a fixed set of publication settings as plain string properties with no validation or
 * logic. Every value starts empty except Publisher, which defaults to "default".
 */
namespace DalleMex.Transformation
{
    // ***********************************************************************
    // Construction Rules define additional settings that must be included in
    // publications
    // ***********************************************************************
    public class HNConstructionRules
    {
        /// <summary>
        /// "default" is used until a caller sets another publisher.
        /// </summary>
        private string publisher = "default";
        public string Publisher
        {
            get { return this.publisher; }
            set { this.publisher = value; }
        }

        private string defaultLinkHandler = "";
        public string DefaultLinkHandler
        {
            get { return this.defaultLinkHandler; }
            set { this.defaultLinkHandler = value; }
        }

        /// <summary>
        /// Four settings cover every pairing of resource and startfile for the native rendition,
        /// one for each from/to combination.
        /// </summary>
        private string nativeResourceFromResource = "";
        public string NativeResourceFromResource
        {
            get { return this.nativeResourceFromResource; }
            set { this.nativeResourceFromResource = value; }
        }
        private string nativeResourceFromStartfile = "";
        public string NativeResourceFromStartfile
        {
            get { return this.nativeResourceFromStartfile; }
            set { this.nativeResourceFromStartfile = value; }
        }
        private string nativeStartfileFromResource = "";
        public string NativeStartfileFromResource
        {
            get { return this.nativeStartfileFromResource; }
            set { this.nativeStartfileFromResource = value; }
        }
        private string nativeStartfileFromStartfile = "";
        public string NativeStartfileFromStartfile
        {
            get { return this.nativeStartfileFromStartfile; }
            set { this.nativeStartfileFromStartfile = value; }
        }

        /// <summary>
        /// The hypertext settings group resource, internal and external link, popup URL and PNG URL
        /// values, each defaulting to an empty string.
        /// </summary>
        private string hypertextResource = "";
        public string HypertextResource
        {
            get { return this.hypertextResource; }
            set { this.hypertextResource = value; }
        }
        private string hypertextLinkInternal = "";
        public string HypertextLinkInternal
        {
            get { return this.hypertextLinkInternal; }
            set { this.hypertextLinkInternal = value; }
        }
        private string hypertextLinkExternal = "";
        public string HypertextLinkExternal
        {
            get { return this.hypertextLinkExternal; }
            set { this.hypertextLinkExternal = value; }
        }
        private string hypertextPopupUrl = "";
        public string HypertextPopupUrl
        {
            get { return this.hypertextPopupUrl; }
            set { this.hypertextPopupUrl = value; }
        }
        private string hypertextPngUrl = "";
        public string HypertextPngUrl
        {
            get { return this.hypertextPngUrl; }
            set { this.hypertextPngUrl = value; }
        }

        /// <summary>
        /// Builds an instance that keeps all the defaults above.
        /// </summary>
        public HNConstructionRules()
			: base() { }
    }
}
