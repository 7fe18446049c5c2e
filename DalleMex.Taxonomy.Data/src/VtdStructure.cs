/*
 * Holds one taxonomy tree: per-language attribute sets, a list of top-level elements, and
 * publications attached directly to the root. The tree serializes to XML as "Structure". It saves
 * its own row and attribute rows through a SqlCommand that the caller supplies. IsDirty compares a
 * stored hash of the ToString text with the current one. LoadPublications reads leaf rows from the
 * database, evens out their sort order and context, marks the ones found in the publication
 * database as published, and then attaches each one to the root or to its parent element.
 * VtdStructureCollection stores structures keyed by Id.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Text;
using DalleMex.Taxonomy.Data;

namespace DalleMex.Taxonomy.Data
{
    #region VtdStructure

    // Root class for taxonomy structure
    [XmlTypeAttribute(TypeName="Structure")]
    public class VtdStructure
	{
        #region Class variables

        /// <summary>
        /// Every constructor creates these three collections with this structure as owner; the
        /// public setters, used by XML deserialization, can replace them.
        /// </summary>
        private VtdAttributeSetCollection   attributes              = null;
        private VtdElementCollection        elements                = null;
        private VtdPublicationCollection    publications            = null;
        /// <summary>
        /// Every constructor sets this field, but HasPublications reads it directly and allows for
        /// null, while the AllPublicationIds getter recreates it when it is null.
        /// </summary>
        private StringCollection            allPublicationIds       = null; 
        /// <summary>
        /// Created lazily by its getter, and replaced with a new empty table on every call to
        /// LoadPublications.
        /// </summary>
        private System.Collections.Hashtable originalPubOrders      = null;

        #endregion

        #region Properties

        /// <summary>
        /// Snapshot taken by UpdateHash. It starts at 0, so IsDirty reads true until UpdateHash
        /// runs, unless the current hash happens to be 0.
        /// </summary>
        internal int       structureHash    = 0;

        [XmlIgnore]
        public bool IsDirty
        {
            // GetHashCode hashes ToString, so any change that alters the text of id, attributes,
            // elements or publications makes this true; isFlat is not in that text, so changing
            // only IsFlat leaves it false.
            get { return (structureHash != GetHashCode()); }
        }

        internal void UpdateHash()
        {
            // After this, IsDirty reads false until the ToString text changes.
            structureHash = GetHashCode();
        }

		private string	   id		    = String.Empty;
		[XmlAttribute(DataType="string", AttributeName="id")]
		public string Id 
		{
			get 
			{ 
			    // A null or empty id is replaced by a GUID's hash code in lowercase hex, stored so
			    // later reads match: hash 255 gives "ff", and a negative hash such as -255 gives
			    // "ffffff01". SqlInsert and ToString read the field instead, so they see the empty
			    // string if this getter has not yet run.
			    if (id == null || id.Length == 0)
			    {
				    this.id = System.Guid.NewGuid().GetHashCode().ToString("x");
			    }
				return id; 
			}
            // Setting null or empty makes the next get produce a new id.
            set { id = value; }
		}

		private bool	   isFlat		= false;
		[XmlAttribute(DataType="boolean", AttributeName="isFlat")]
		public bool IsFlat
		{
			get { return isFlat; }
			set { isFlat = value; }
		}

        [XmlArray(ElementName="Attributes", IsNullable=false)]
        public VtdAttributeSetCollection Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }
        
        [XmlArray(ElementName="Elements", IsNullable=false)]
        public VtdElementCollection Elements
        {
            get { return elements; }
            set { elements = value; }
        }

        [XmlArray(ElementName="Publications")]
        public VtdPublicationCollection Publications
        {
            get { return publications; }
            set { publications = value; }
        }

        [XmlIgnore]
        public bool HasPublications
        {
            get
            {
                // True if the root's id list is non-empty; otherwise each top-level element is
                // checked, including its children through CheckAllPublications. The root's own
                // publications collection is not consulted.
                bool hasPubs = false;
                hasPubs = (allPublicationIds != null && allPublicationIds.Count > 0);

                VtdElement element; 
                // The !hasPubs condition ends the scan at the first element that reports
                // publications.
                for (int i=0, count=elements.Count; !hasPubs && i<count; i++)
                {
                    element = elements[i];
                    hasPubs = (element.HasPublications ||
                        element.CheckAllPublications(element.Elements, hasPubs)); 
                }
                return hasPubs;
            }

        }

        [XmlIgnore]
        public StringCollection AllPublicationIds
        {
            get 
            { 
                if (allPublicationIds == null)
                {
                    allPublicationIds = new StringCollection();
                }
                return allPublicationIds; 
            }
        }

        [XmlIgnore]
		public System.Collections.Hashtable OriginalPubOrders
		{
			get 
			{ 
				if (originalPubOrders == null)
				{
					originalPubOrders = new System.Collections.Hashtable();
				}
				return originalPubOrders; 
			}
		}
        #endregion

        #region Constructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it starts with no attribute sets.
        /// </summary>
        public VtdStructure()
		{
			elements = new VtdElementCollection(this);
			attributes = new VtdAttributeSetCollection(this);
            publications = new VtdPublicationCollection(this);
            allPublicationIds = new StringCollection();
		}


		/// <summary>
		/// Starts with exactly one attribute set, for the given language code.
		/// </summary>
		public VtdStructure(string lcid)
		{
			elements = new VtdElementCollection(this);
			attributes = new VtdAttributeSetCollection(this);
			attributes.Add(new VtdAttributeSet(lcid));
            publications = new VtdPublicationCollection(this);
            allPublicationIds = new StringCollection();
		}

		/// <summary>
		/// Adds one attribute set per code, in array order; a null array throws when Length is
		/// read.
		/// </summary>
		public VtdStructure(string[] lcids)
		{
			elements = new VtdElementCollection(this);
			attributes = new VtdAttributeSetCollection(this);
            allPublicationIds = new StringCollection();
            publications = new VtdPublicationCollection(this);
            
            for (int i = 0, count=lcids.Length; i<count; i++)
			{
				attributes.Add(new VtdAttributeSet(lcids[i]));
			}
		}
        #endregion

        #region public methods

		/// <summary>
		/// Searches depth-first and pre-order: each top-level element is compared before its
		/// subtree, and the first match wins; a null or empty id returns null without searching.
		/// </summary>
		public VtdElement GetElementById(string id)
		{
			if (id == null || id.Length == 0)
			{
				return null;
			}

			VtdElement elem;
			for (int j=0, count=elements.Count; j<count; j++)
			{
				if (elements[j].Id == id)
				{
					return elements[j];
				}
				elem = elements[j].GetElementById(id);
				if (elem != null)
				{
					return elem;
				}
			}
			return null;
		}

		/// <summary>
		/// Same walk as GetElementById, but it returns the element whose Publications contains the
		/// id, not the publication itself.
		/// </summary>
		public VtdElement GetElementByPublicationId(string id)
		{
			if (id == null || id.Length == 0)
			{
				return null;
			}

            VtdElement elem;

			for (int j=0, count=elements.Count; j<count; j++)
            {
				if (elements[j].Publications.Contains(id))
				{
					return elements[j];
				}
				elem = elements[j].GetElementByPublicationId(id);
				if (elem != null)
				{
					return elem;
				}
			}
			return null;
		}

        /// <summary>
        /// Unlike the two lookups above, there is no early return for a null or empty id; the value
        /// goes straight to each AllPublicationIds.Contains call.
        /// </summary>
        public VtdElement GetElementFromAllPublicationIds(string id)
        {
            VtdElement elem;

			for (int j=0, count=elements.Count; j<count; j++)
            {
				if (elements[j].AllPublicationIds.Contains(id))
				{
					return elements[j];
				}
				elem = elements[j].GetElementFromAllPublicationIds(id);
				if (elem != null)
				{
                    return elem;
				}
            }
            return null;
        }

		/// <summary>
		/// Adds the sets at the root first, then passes the same code array to each top-level
		/// element.
		/// </summary>
		public void AddAttributes(string[] lcids)
		{
			for (int i=0, count=lcids.Length; i<count; i++)
			{
				this.Attributes.Add(new VtdAttributeSet(lcids[i]));
			}

			for (int j=0, count=elements.Count; j<count; j++)
			{
                elements[j].AddAttributes(lcids);
			}
		}

		/// <summary>
		/// Removes by code at the root, then passes the same array to each top-level element.
		/// </summary>
		public void RemoveAttributes(string[] lcids)
		{
			for (int i=0, count=lcids.Length; i<count; i++)
			{
				this.Attributes.Remove(lcids[i]);
			}

			for (int j=0, count=elements.Count; j<count; j++)
			{
                elements[j].RemoveAttributes(lcids);
			}
		}

		public void RemoveElement(string elementId)
		{
			// An unknown id makes GetElementById return null, and the overload below then does
			// nothing.
			RemoveElement(GetElementById(elementId));
		}

		public void RemoveElement(VtdElement element)
		{
			if (element == null)
			{
				return;
			}
			
			// A null ParentElement marks a top-level element, which lives in this.elements; any
			// other element is removed from its parent's own collection.
			VtdElement parent = element.ParentElement;
			if (parent == null)
			{
				elements.Remove(element);
				return;
			}
			parent.Elements.Remove(element);
			return;
		}

		#endregion

        #region Database methods

		internal void SqlInsert(SqlCommand command)
		{
			// Writes the structure row, then one HNIM_StructureAttributes row per attribute set,
			// all through the same command, which keeps its connection and any transaction the
			// caller gave it.
			StringBuilder buf = new StringBuilder();
			buf.Append("insert into [HNIM_Structure] (");
			buf.Append(" [ID],[isFlat]) values (");
			buf.Append(" @id, @isFlat)");

			command.CommandText = buf.ToString();
			// The command is reused across statements, so parameters from earlier ones must be
			// dropped before new ones are added.
			command.Parameters.Clear();
			// The id is sent as text, as the ID column holds it, so the short hex id made by the Id
			// getter is stored as it is. This reads the field, not the getter.
			command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
			command.Parameters.Add("@isFlat", SqlDbType.Bit).Value = this.isFlat;
			command.ExecuteNonQuery();

			for (int i=0, count=this.attributes.Count; i<count; i++)
			{
				// Reads the id field, not the getter, so the owner key matches the value just
				// inserted.
				attributes[i].SqlInsert(command, this.id, "HNIM_StructureAttributes");
			}
		}

		internal void SqlUpdate(SqlCommand command, XmlNode oldXmlNode)
		{
			// Compares the current state with the XML snapshot in oldXmlNode and sends only the
			// changes: isFlat, then attribute sets to insert or update, then deleted attribute
			// sets.
			StringBuilder buf;

			// Update [isFlat] attribute if it has changed
			if (this.IsFlat.ToString().ToLower() != oldXmlNode.Attributes["isFlat"].Value)
			{
				// bool.ToString gives "True" or "False", and lowering it matches the XML boolean
				// text, so true against "true" sends no update. An old node without an isFlat
				// attribute throws when Value is read.
				buf = new StringBuilder();
				buf.Append("update [HNIM_Structure] ");
				buf.Append("set [isFlat]=@isFlat ");
				buf.Append("where [ID]=@id");

				command.CommandText = buf.ToString();
				command.Parameters.Clear();
				command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
				command.Parameters.Add("@isFlat", SqlDbType.Bit).Value = this.isFlat;
				command.ExecuteNonQuery();
			}

			// Insert/update all taxonomy structure attributes
			VtdAttributeSet attrSet;
			XmlNode oldNode;
			for (int i=0, count=this.attributes.Count; i<count; i++)
			{
				attrSet = this.attributes[i];
				// Each current set is matched to the old node by its LCID: no old node means the
				// set is new and is inserted; otherwise SqlUpdate compares it with the old node.
				oldNode = oldXmlNode.SelectSingleNode(
					String.Format("Attributes/Attribute[@lcid='{0}']", attrSet.LCID));

				if (oldNode == null)
				{
					attrSet.SqlInsert(command, this.id, "HNIM_StructureAttributes");
				}
				else
				{
					attrSet.SqlUpdate(command, oldNode, this.id, "HNIM_StructureAttributes");
				}
			}

			// Delete all taxonomy structure attributes
			XmlNodeList oldNodes = oldXmlNode.SelectNodes("Attributes/Attribute");
			string lcid;
			// Runs after the inserts and updates, and deletes only old codes that are no longer
			// present, so it never touches a row written above. Every old Attribute node must
			// carry an lcid attribute.
			for (int i=0, count=oldNodes.Count; i<count; i++)
			{
				lcid = oldNodes[i].Attributes["lcid"].Value;
				if (!this.attributes.Contains(lcid))
				{
					VtdAttributeSet.SqlDelete(command, this.id, lcid, "HNIM_StructureAttributes");
				}
			}
		}

		internal static void SqlDelete(SqlCommand command, string id)
		{
			// Deletes only the HNIM_Structure row; attribute and element rows are not touched
			// here.
			command.CommandText = "delete from [HNIM_Structure] where [ID]=@id";
			command.Parameters.Clear();
			command.Parameters.Add("@id", SqlDbType.VarChar).Value = id;
			command.ExecuteNonQuery();				
		}

		public override int GetHashCode()
		{
			// Two structures with the same ToString text get the same hash, and this is what
			// IsDirty compares.
			return this.ToString().GetHashCode();
		}

        public override string ToString()
		{
            StringBuilder buf = new StringBuilder();
			
			// Builds "[" + id + attributes + elements + publications + "]". The field id is used,
			// so the text has no id if the Id getter has not run.
			buf.Append("[");
			buf.Append(id);
            buf.Append(attributes.ToString());
			buf.Append(elements.ToString());
            buf.Append(publications.ToString());
			buf.Append("]");
			return buf.ToString();
		}

        public void LoadPublications(string connString, string pubDbProfileName, string pubDbconnString)
        {
            // Replaces only the root's publications; elements keep theirs, which
            // RemovePublications clears. A new connection is opened from connString and closed in
            // the outer finally.
            this.publications = new VtdPublicationCollection(this);    

            SqlConnection conn = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                try
                {
                    conn = new SqlConnection(connString);
                    conn.Open();

                    command = new SqlCommand();
                    command.Connection = conn;
                    // The timeout is in seconds, so four minutes for each query below.
                    command.CommandTimeout = 240;
                }
                catch(Exception ex)
                {
                    const string message = "Failed to connect to the taxonomy structure database.";
                    // The new exception carries only the message text of the original, not the
                    // original exception object.
                    throw new Exception(message + Environment.NewLine + ex.Message);
                }
                StringBuilder buf;

                // Load all publications in leaf elements in this structure into memory
                buf = new StringBuilder();
                buf.Append("select el.[ID], el.[StructureId], el.[ParentElementId], el.[PreviousElementId], el.[SortOrder], el.[PubDatabase],");
                buf.Append(" elattr.[Title], elattr.[Description], elattr.[Comment] ");
                buf.Append("from HNIM_Element as el inner join [HNIM_ElementAttributes] as elattr");
                buf.Append(" on el.[ID] = elattr.[OwnerId]");
                buf.Append(" where el.[StructureId] = @structureId");
                buf.Append(" and el.[PubDatabase] = @pubDatabase");
                buf.Append(" and el.[IsLeaf] = 1");
                // Ordering by parent, then sort order, puts each parent's rows in one ascending
                // run, which the adjustment loop below depends on.
                buf.Append(" order by el.[ParentElementId], el.[SortOrder]");

                command.CommandText = buf.ToString();
                command.Parameters.Clear();
                // Uses the id field; a null id or profile name becomes an empty string rather than
                // DBNull.
                command.Parameters.Add("@structureId", SqlDbType.NVarChar).Value = this.id ?? String.Empty;
                command.Parameters.Add("@pubDatabase", SqlDbType.NVarChar).Value = pubDbProfileName ?? String.Empty;

                reader = command.ExecuteReader();

                VtdPublicationCollection pubTempCollection = new VtdPublicationCollection();
                VtdPublication publication;
                int lastIndex = 0;
                originalPubOrders = new System.Collections.Hashtable();

                VtdAttributeSet attrSet;
                while (reader.Read())
                {
                    publication = new VtdPublication();
                    publication.Id = reader.GetString(0);
                    publication.StructureId = reader.IsDBNull(1) ? null : reader.GetString(1);
                    publication.ParentElementId = reader.IsDBNull(2) ? null : reader.GetString(2);
                    publication.ContextElementId = reader.IsDBNull(3) ? null : reader.GetString(3);                                       
                    // The values read from the database are kept before the loop below may change
                    // ContextElementId and SortOrder.
                    publication.OriginalContextElementId = publication.ContextElementId;      
                    publication.SortOrder = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
                    publication.OriginalSortOrder = publication.SortOrder; 
                    publication.PubDatabase = reader.IsDBNull(5) ? null : reader.GetString(5); 

                    publication.Published = false; // Set "Published" to false as standard

                    attrSet = new VtdAttributeSet();
                    // Each publication gets exactly one attribute set, coded "en"; a null title
                    // becomes "Undefined" and null text fields become empty.
                    attrSet.LCID = "en";
                    attrSet.Title = reader.IsDBNull(6) ? "Undefined" : reader.GetString(6);
                    attrSet.Description = reader.IsDBNull(7) ? "" : reader.GetString(7);
                    attrSet.Comment = reader.IsDBNull(8) ? "" : reader.GetString(8);
                    publication.Attributes.Add(attrSet);

                    pubTempCollection.Add(publication);

                    // Compares the new row with the previous row. Under the same parent, its sort
                    // order becomes the previous one plus 1. Example: a later parent's rows 3, 5,
                    // 9 become 0, 1, 2; if that parent's rows are the first read, they become 3,
                    // 4, 5.
                    lastIndex = pubTempCollection.Count-1;
                    if (lastIndex > 0)
                    {
                        if (pubTempCollection[lastIndex].ParentElementId == pubTempCollection[lastIndex-1].ParentElementId)
                        {
                            if ((pubTempCollection[lastIndex].SortOrder - pubTempCollection[lastIndex-1].SortOrder) != 1)
                            {
                                pubTempCollection[lastIndex].SortOrder = pubTempCollection[lastIndex-1].SortOrder + 1;
                            }
                            // When three rows in a row share a parent, and the first and third
                            // share a context that the middle row lacks, the middle row takes the
                            // third's context: contexts A, B, A become A, A, A.
                            if (lastIndex > 1 && pubTempCollection[lastIndex].ParentElementId == pubTempCollection[lastIndex-2].ParentElementId && 
                                pubTempCollection[lastIndex].ContextElementId == pubTempCollection[lastIndex-2].ContextElementId &&
                                pubTempCollection[lastIndex].ContextElementId != pubTempCollection[lastIndex-1].ContextElementId)
                            {
                                pubTempCollection[lastIndex-1].ContextElementId = pubTempCollection[lastIndex].ContextElementId;
                            }
                        }
                        else
                        {
                            // The first row under a new parent is reset to sort order 0, so each
                            // parent's run starts at 0. The first row read overall is never
                            // touched, because the check is skipped when lastIndex is 0.
                            if (pubTempCollection[lastIndex].SortOrder != 0)
                            {
                                pubTempCollection[lastIndex].SortOrder = 0;
                            }
                        }
                    }
                }
                reader.Close();

                // An empty name skips the published check below, so every publication stays
                // unpublished.
                string dbName = "";

                // Check against the database in the active profile 
                // Get the name of the database for the pubDbConnString
                SqlConnection pubDbConnection = null;
                try
                {
                    // The constructor only parses the string, and Database reports its catalog
                    // without opening a connection; a malformed string throws here and is rethrown
                    // with the message below.
                    pubDbConnection = new SqlConnection(pubDbconnString);
                    if (pubDbConnection != null)
                    {
                        dbName = pubDbConnection.Database;
                    }
                }
                catch(Exception ex)
                {
                    const string message = "Failed to connect to the publication database.";
                    throw new Exception(message + Environment.NewLine + ex.Message);
                }
                finally
                {
                    if (pubDbConnection != null)
                    {
                        pubDbConnection.Dispose();
                    }
                }

                VtdAttributeSet attrSetItem;

                if (dbName.Length > 0)
                {                    
                    buf = new StringBuilder();
                    try
                    {
                        // Doubling "]" keeps the name inside its bracketed identifier: a]b is
                        // written as [a]]b].
                        string quotedDbName = dbName.Replace("]", "]]");

                        // Find out what publications has been placed into the publications database
                        buf.Append("select el.[ID], p.[PUB_TITLE] from ");
                        buf.Append("[HNIM_Element] as el inner join ");
                        buf.Append(String.Format("[{0}].dbo.[HN_IM_JOIN] as imj", quotedDbName));
                        // Rows are matched on both element id and structure id; PubDatabase is not
                        // filtered here, but only ids already in pubTempCollection are used below.
                        buf.Append(" on el.[ID] = imj.[MENUITEM_ID] and el.[StructureId] = imj.[MENU_ID]");
                        buf.Append(" inner join ");
                        buf.Append(String.Format("[{0}].dbo.[HDS_PUBLICATION] as p", quotedDbName));
                        buf.Append(" on imj.[PUB_UNID]=p.[PUB_UNID]");
                        buf.Append(" where el.[IsLeaf] = 1 and ");
                        buf.Append("el.[StructureId] = @structureId");
                        buf.Append(" order by el.[ParentElementId], el.[SortOrder]");

                        command.CommandText = buf.ToString();
                        command.Parameters.Clear();
                        command.Parameters.Add("@structureId", SqlDbType.NVarChar).Value = this.id ?? String.Empty;

                        reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // A matching row with a non-null PUB_TITLE replaces the title and
                            // marks the publication published; a null title leaves it unpublished.
                            // If several rows match the same id, the last one sets the title.
                            if (pubTempCollection.Contains(reader.GetString(0)))
                            {
                                publication = pubTempCollection[reader.GetString(0)];
                                if (publication != null && !reader.IsDBNull(1))
                                {
                                    // Index 0 is the single "en" set added while reading the first
                                    // query.
                                    attrSetItem = publication.Attributes[0];
                                    if (attrSetItem != null)
                                    {
                                        attrSetItem.Title = reader.GetString(1);
                                    }
                                    publication.Published = true;
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        string message = "Failed to check against publications from publication database.";
                        // The SQL text is appended so the failing cross-database query can be
                        // seen.
                        throw new Exception(message + Environment.NewLine + ex.Message + Environment.NewLine +
                            command.CommandText);
                    }
                }

                // Publications are attached in read order. Those whose parent is the structure id
                // go to the root; others go to the element with that id. A publication whose
                // parent is not found is left out.
                for (int i=0, pubCount=pubTempCollection.Count; i<pubCount; i++)
                {
                    publication = pubTempCollection[i];
                    if (publication.ParentElementId == this.id)
                    {
                        // This publication only has the structure root as its parent
                        this.publications.Add(publication);
                    }
                    else
                    {
                        VtdElement parentElement = this.GetElementById(publication.ParentElementId);
                        if (parentElement != null)
                        {
                            parentElement.Publications.Add(publication);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The first reader was already closed above; this closes the second one, or
                // whichever reader is open when an exception occurs.
                if (reader != null)
                {
                    reader.Close();
                }
                if (command != null)
                {
                    command.Dispose();
                }
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears root publications and, recursively, each element's; AllPublicationIds and
        /// OriginalPubOrders are left as they are.
        /// </summary>
        public void RemovePublications()
        {
            this.publications.Clear();
            this.RemovePublicationsInElements(this.elements);
        }

        public void RemovePublicationsInElements(VtdElementCollection elements)
        {
            VtdElement element;
            // Clears each element before descending into its children, so the whole subtree is
            // emptied.
            for (int j=0, count=elements.Count; j<count; j++)
            {
                element = elements[j];
                element.Publications.Clear();
                RemovePublicationsInElements(element.Elements);
            }
        }
        #endregion
    }
    #endregion

    #region VtdStructureCollection
    /// <summary>
    /// Keyed by structure Id. The base's parameterless constructor compares keys case-insensitively
    /// and allows duplicate keys.
    /// </summary>
    public class VtdStructureCollection : NameObjectCollectionBase
    {
        public VtdStructureCollection()
        {
        }

        [XmlIgnore]
        public string[] AllIds
        {
            // Keys are returned in the order they were added.
            get { return BaseGetAllKeys(); }
        }

        public VtdStructure this[int index]
        {
            get 
            {
                // A negative index returns null; an index at or past Count still reaches BaseGet,
                // which throws.
                if (index>=0)
                {
                    return (VtdStructure)BaseGet(index);
                }
                return null;
            }
        }

        public VtdStructure  this[string id]
        {
            // Returns the first structure added under that key, or null if none.
            get { return (VtdStructure)BaseGet(id); }
        }

        public void Add(VtdStructure structure)
        {
            // Reads the Id getter, so a structure with no id is given a generated one at this
            // point.
            BaseAdd(structure.Id, structure);
        }

        public bool Contains(string id)
        {
            return (BaseGet(id) != null);
        }

        public bool Contains(VtdStructure structure)
        {
            // Reads the Id getter, so an empty id is generated and then looked up, and is found
            // only if that value was already added.
            return (BaseGet(structure.Id) != null);
        }


        public void Clear()
        {
            BaseClear();
        }

        public void Remove(VtdStructure structure)
        {
            BaseRemove(structure.Id);
        }


        public void Remove(string id)
        {
            // BaseRemove removes every entry with this key, not just the first.
            BaseRemove(id);
        }
    }
    #endregion
}
