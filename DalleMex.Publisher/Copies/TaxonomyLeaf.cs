/*
 * Holds seven string values describing one taxonomy entry, set through one constructor and then
 * read or replaced through plain get/set properties that do no checks.
 */
using DalleMex.Taxonomy.Data;

namespace DalleMex.Publisher
{
    public class TaxonomyLeaf
    {
        // Fields    
        protected string pubId = "";
        protected string pubTitle = "";
        protected string pubUrl = "";
        protected string structureId = "";
        protected string parentElementId = "";
        protected string lastModifiedBy = "";
        protected string lastModifiedDate = "";

        // Properties
        public string PubId
        {
            get { return pubId; }
            set { pubId = value; }
        }
        public string PubTitle
        {
            get { return pubTitle; }
            set { pubTitle = value; }
        }
        public string PubUrl
        {
            get { return pubUrl; }
            set { pubUrl = value; }
        }
        public string StructureId
        {
            get { return structureId; }
            set { structureId = value; }
        }
        /// <summary>
        /// The parent is referenced only by an identifier string, which nothing here resolves or
        /// checks.
        /// </summary>
        public string ParentElementId
        {
            get { return parentElementId; }
            set { parentElementId = value; }
        }
        public string LastModifiedBy
        {
            get { return lastModifiedBy; }
            set { lastModifiedBy = value; }
        }
        /// <summary>
        /// The date stays in whatever string form the caller supplied, since nothing here parses or
        /// validates it.
        /// </summary>
        public string LastModifiedDate
        {
            get { return lastModifiedDate; }
            set { lastModifiedDate = value; }
        }

        // CTOR
        public TaxonomyLeaf(
            string pubId,
            string pubTitle,
            string pubUrl,
            string structureId,
            string parentElementId,
            string lastModifiedBy,
            string lastModifiedDate)
        {
            // With no parameterless constructor, every instance needs all seven values in this
            // order; each is stored exactly as passed, so a null argument leaves its field null.
            this.pubId = pubId;
            this.pubTitle = pubTitle;
            this.pubUrl = pubUrl;
            this.structureId = structureId;
            this.parentElementId = parentElementId;
            this.lastModifiedBy = lastModifiedBy;
            this.lastModifiedDate = lastModifiedDate;
        }
    }
}
