using System;

namespace DalleMex.Publisher
{
    /// <summary>
    /// One record for a publication placed under a taxonomy element; all fields are kept as plain
    /// strings, including the modification date, so no parsing or validation happens here.
    /// </summary>
    class TaxonomyLeaf
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Publication's Id
        /// </summary>
        public string PubId
        {
            get { return this.pubId; }
            set { this.pubId = value; }
        }

        /// <summary>
        /// Gets or sets the Publication's Title
        /// </summary>
        public string PubTitle
        {
            get { return this.pubTitle; }
            set { this.pubTitle = value; }
        }

        /// <summary>
        /// Gets or sets the Publication's URL.
        /// </summary>
        public string PubUrl
        {
            get { return this.pubUrl; }
            set { this.pubUrl = value; }
        }

        /// <summary>
        /// Gets or sets the Structure Id.
        /// </summary>
        public string StructureId
        {
            get { return this.structureId; }
            set { this.structureId = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the element that the publication is linked to.
        /// </summary>
        public string ParentElementId
        {
            get { return this.parentElementId; }
            set { this.parentElementId = value; }
        }

        /// <summary>
        /// Gets or sets the LastModifiedBy String.
        /// </summary>
        public string LastModifiedBy
        {
            get { return this.lastModifiedBy; }
            set { this.lastModifiedBy = value; }
        }

        /// <summary>
        /// Gets or sets the LastModifiedDate string.
        /// </summary>
        public string LastModifiedDate
        {
            get { return this.lastModifiedDate; }
            set { this.lastModifiedDate = value; }
        }
        
        #endregion

        #region Class Members

        /// <summary>
        /// The guid for the Publication
        /// </summary>
        protected string pubId = "";

        /// <summary>
        /// The title of the Publication.
        /// </summary>
        protected string pubTitle = "";

        /// <summary>
        /// The full url to the Publication.
        /// </summary>
        protected string pubUrl = "";

        /// <summary>
        /// The structure Id.
        /// </summary>
        protected string structureId = "";

        /// <summary>
        /// Holds the value of the leaf that the publication is linked to.
        /// </summary>
        protected string parentElementId = "";

        /// <summary>
        /// The login name of the last modifier.
        /// </summary>
        protected string lastModifiedBy = "";

        /// <summary>
        /// The date of the last modification.
        /// </summary>
        protected string lastModifiedDate = "";

        #endregion

        #region Constructor

        /// <summary>
        /// Values are stored as given, so a null argument replaces the empty-string field default
        /// and the matching property then returns null.
        /// </summary>
        public TaxonomyLeaf(string pubId, string pubTitle, string pubUrl, string structureId, string parentElementId, string lastModifiedBy, string lastModifiedDate)
        {
            this.pubId = pubId;
            this.pubTitle = pubTitle;
            this.pubUrl = pubUrl;
            this.structureId = structureId;
            // ParentElementId is the key TaxonomyLeafsInElement.Add groups by, so changing it
            // after the leaf has been added does not move the leaf to another group.
            this.parentElementId = parentElementId;
            this.lastModifiedBy = lastModifiedBy;
            this.lastModifiedDate = lastModifiedDate;
        }
        #endregion

    }
}
