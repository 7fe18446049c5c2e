/*
 * Models a taxonomy tree in memory as elements that hold child elements, per-language attribute
 * sets and publications, and saves them to XML and to SQL Server tables. Each collection keeps a
 * list of ids at the same positions as its items, so lookups by id work. Whenever an element is
 * added, inserted, replaced or removed, the collection rewrites the parent, structure,
 * previous/next ids and sort order of the affected siblings, so those siblings form a doubly
 * linked chain that is mirrored in table columns. Elements and publications write themselves
 * through a SqlCommand the caller passes in: SqlInsert adds rows, and SqlUpdate compares against
 * the old XML node, updates only on a difference, and then syncs attribute sets by lcid.
 * Publications share the element table, where they are written with IsLeaf true and elements with
 * IsLeaf false.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace DalleMex.Taxonomy.Data
{
	#region VtdElement
	/// <summary>
	/// Serialized under the XML type name "Element"; a tree node whose children, attribute sets and
	/// publications are kept in owner-aware collections.
	/// </summary>
	[XmlType(TypeName="Element")]
	public class VtdElement
	{
		private string id;

		/// <summary>
		/// Not serialized; the owning collection sets it when the element is added, inserted or
		/// assigned, and GetBreadcrump walks it upward.
		/// </summary>
		VtdElement parentElement;
		private string structureId;
		private string nextElementId;
		private string previousElementId;
		private string parentElementId;
		/// <summary>
		/// Stays -1 until a collection assigns the element's position among its siblings.
		/// </summary>
		private int sortOrder = -1;
		/// <summary>
		/// Carried only as a string for XML; SqlInsert writes false to the IsLeaf column whatever
		/// this holds.
		/// </summary>
		private string isLeaf;
		private VtdAttributeSetCollection attributes;
		private VtdElementCollection elements;
		private VtdPublicationCollection publications;

		/// <summary>
		/// Not serialized; created empty on first read of AllPublicationIds, then read by
		/// HasPublications and GetElementFromAllPublicationIds.
		/// </summary>
		private StringCollection allPublicationIds;

		#region Properties
		[XmlAttribute(DataType="string", AttributeName="id")]
		public string Id
		{
			get 
			{
                if (id == null || id.Length == 0)
                {
                    // The id is created lazily on first read, so an element with no id gets one
                    // the first time anything reads Id (serializing, Add, Insert). Its value is
                    // a new Guid in 32 hex digits, so each element gets an id of its own.
                    id = Guid.NewGuid().ToString("n");
                }

				return id;
			}
			set {id= value;}
		}


        [XmlIgnore]
        public VtdElement ParentElement
		{
			get {return parentElement;}
			set {parentElement= value;}
		}

		[XmlAttribute(DataType="string", AttributeName="structureid")]
		public string StructureId
		{
			get {return structureId;}
			set {structureId= value;}
		}

		[XmlAttribute(DataType="string", AttributeName="nextelementid")]
		public string NextElementId
		{
			get {return nextElementId;}
			set {nextElementId= value;}
		}

		[XmlAttribute(DataType="string", AttributeName="previouselementid")]
		public string PreviousElementId
		{
			get {return previousElementId;}
			set {previousElementId= value;}
		}

		[XmlAttribute(DataType="string", AttributeName="parentelementid")]
		public string ParentElementId
		{
			get {return parentElementId;}
			set {parentElementId= value;}
		}

		[XmlAttribute(DataType="int", AttributeName="sortorder")]
		public int SortOrder
		{
			get {return sortOrder;}
			set {sortOrder = value;}
		}

		[XmlAttribute(DataType="string", AttributeName="isleaf")]
        public string IsLeaf
		{
			get {return isLeaf;}
			set {isLeaf = value;}
		}

		[XmlArray (ElementName = "Attributes", IsNullable = false)]
		public VtdAttributeSetCollection Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

        [XmlArray(ElementName = "Elements", IsNullable = false)]
        public VtdElementCollection Elements
		{
			get { return this.elements; }
			set { this.elements = value; }
		}

		[XmlArray(ElementName = "Publications")]
		public VtdPublicationCollection Publications
		{
			get { return this.publications; }
			set { this.publications = value; }
		}


        [XmlIgnore]
		public StringCollection AllPublicationIds
		{
			get 
			{
				if(allPublicationIds == null)
				{
					allPublicationIds = new StringCollection();
				}
				return allPublicationIds;
			}
		}

        [XmlIgnore]
		public bool HasPublications
		{
			// Does not create the list, so an element whose AllPublicationIds was never read
			// reports false.
			get {return allPublicationIds != null && allPublicationIds.Count > 0;}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Each collection gets this element as owner, so children added later get their parent id,
		/// parent reference and structure id from it.
		/// </summary>
		public VtdElement()
		{
			this.elements = new VtdElementCollection(this);
			this.attributes = new VtdAttributeSetCollection(this);
			this.publications = new VtdPublicationCollection(this);
		}

		/// <summary>
		/// Starts with exactly one attribute set, for the given lcid.
		/// </summary>
		public VtdElement(string lcid)
		{
			this.elements = new VtdElementCollection(this);
			this.attributes = new VtdAttributeSetCollection(this);
			this.attributes.Add(new VtdAttributeSet(lcid));
			this.publications = new VtdPublicationCollection(this);
		}

		/// <summary>
		/// Adds one attribute set per lcid, in array order.
		/// </summary>
		public VtdElement(string[] lcids)
		{
			this.elements = new VtdElementCollection(this);
			this.attributes = new VtdAttributeSetCollection(this);
			this.publications = new VtdPublicationCollection(this);
			for(int i = 0; i < lcids.Length; i++)
			{
				this.attributes.Add(new VtdAttributeSet(lcids[i]));
			}
		}
		#endregion

		#region Methods

        /// <summary>
        /// Walks the subtree depth first, adding a set for each lcid here and then in every
        /// descendant. For example, lcids {"en","de"} on an element with two childless children
        /// adds 6 sets.
        /// </summary>
        internal void AddAttributes(string[] lcids)
		{
			for(int i = 0; i < lcids.Length; i++)
			{
				this.Attributes.Add(new VtdAttributeSet(lcids[i]));
			}

			for(int i = 0; i < elements.Count; i++)
			{
				elements[i].AddAttributes(lcids);
			}
		}

		/// <summary>
		/// Mirrors AddAttributes, removing each lcid's set from this element and every descendant.
		/// </summary>
		public void RemoveAttributes(string[] lcids)
		{
			for(int i = 0; i < lcids.Length; i++)
			{
				this.Attributes.Remove(lcids[i]);
			}

			for(int i = 0; i < elements.Count; i++)
			{
				elements[i].RemoveAttributes(lcids);
			}
		}

        /// <summary>
        /// Depth-first pre-order search of the descendants only; this element's own id is never
        /// compared. Returns the first match, or null.
        /// </summary>
        internal VtdElement GetElementById(string id)
		{
			for(int i = 0, count = elements.Count; i < count; i++)
			{
				if(elements[i].Id == id) return elements[i];

				VtdElement element = elements[i].GetElementById(id);
				if(element != null) return element;
			}
			return null;
		}

		/// <summary>
		/// Finds the VtdElement the identified publication belongs to (All elements and all publications are returned)
		/// </summary>
        internal VtdElement GetElementByPublicationId(string id)
		{
			// Matches through Publications.Contains, which checks the collection's id list rather
			// than the publication objects.
			for(int i = 0, count = elements.Count; i < count; i++)
			{
				if(elements[i].Publications.Contains(id)) return elements[i];

				VtdElement element = elements[i].GetElementByPublicationId(id);
				if(element != null) return element;
			}
			return null;
		}

		/// <summary>
		/// Finds the VtdElement the identified publication belongs to (All elements and all fully loaded publications are returned)
		/// </summary>
        internal VtdElement GetElementFromAllPublicationIds(string id)
		{
			// Same walk as GetElementByPublicationId, but it tests each child's AllPublicationIds,
			// which creates an empty list on any child that had none.
			for(int i = 0, count = elements.Count; i < count; i++)
			{
				if(elements[i].AllPublicationIds.Contains(id)) return elements[i];

				VtdElement element = elements[i].GetElementFromAllPublicationIds(id);
				if(element != null) return element;
			}
			return null;
		}

        #region Sql commands
        /// <summary>
        /// Runs on the caller's command, so the connection and any transaction come from the
        /// caller. Parameters are cleared and the command is reused for each attribute set row. The
        /// id field is read directly, so the Id getter's lazy id is not created here; collections
        /// read Id on Add and Insert, which fills it beforehand.
        /// </summary>
        internal void SqlInsert(SqlCommand command)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("insert into [HNIM_Element] (");
			sb.Append(" [ID],[StructureId],[NextElementId],[PreviousElementId],[ParentElementId],[SortOrder], [IsLeaf]) values (");
			sb.Append(" @id, @structureid, @nextelementid, @previouselementid, @parentelementid, @sortorder, @isleaf)");

			command.CommandText = sb.ToString();
			command.Parameters.Clear();

			command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
			command.Parameters.Add("@structureid", SqlDbType.VarChar).Value = this.structureId;
			// A null parameter Value would leave the parameter unsupplied, so missing sibling and
			// parent links are sent as DBNull and stored as NULL.
			command.Parameters.Add("@nextelementid", SqlDbType.VarChar).Value = (this.nextElementId == null) ? Convert.DBNull : this.nextElementId;
			command.Parameters.Add("@previouselementid", SqlDbType.VarChar).Value = (this.previousElementId == null) ? Convert.DBNull : this.previousElementId;
			command.Parameters.Add("@parentelementid", SqlDbType.VarChar).Value = (this.parentElementId == null) ? Convert.DBNull : this.parentElementId;
			command.Parameters.Add("@sortorder", SqlDbType.Int).Value = this.sortOrder;
			// Elements are always stored as non-leaves; publications write true to the same
			// column.
			command.Parameters.Add("@isleaf", SqlDbType.Bit).Value = new System.Data.SqlTypes.SqlBoolean(false);
			command.ExecuteNonQuery();

			// Attribute sets
			for(int i = 0, count = this.attributes.Count; i < count; i++)
			{
				this.attributes[i].SqlInsert(command, this.id, "HNIM_ElementAttributes");
			}
		}

        /// <summary>
        /// oldXmlNode is this element's earlier XML form, whose attribute names match the
        /// XmlAttribute names above. structureid and sortorder are read without a null check, so
        /// the old node must have them. Fields are checked one at a time until a difference is
        /// found.
        /// </summary>
        internal void SqlUpdate(SqlCommand command, XmlNode oldXmlNode)
		{
			bool elementChanged = 
				(this.structureId != oldXmlNode.Attributes["structureid"].Value);

			if(!elementChanged)
				elementChanged = (this.sortOrder.ToString() != oldXmlNode.Attributes["sortorder"].Value);

			if(!elementChanged)
			{
				XmlNode oldNode = oldXmlNode.Attributes["parentelementid"];
				// The XML serializer leaves out null string attributes, so a missing attribute
				// stands for null: it counts as a change only if the new value is not null.
				elementChanged = (oldNode == null) ? (this.parentElementId != null) : (this.parentElementId != oldNode.Value);
			}
			if(!elementChanged)
			{
				XmlNode oldNode = oldXmlNode.Attributes["previouselementid"];
				elementChanged = (oldNode == null) ? (this.previousElementId != null) : (this.previousElementId != oldNode.Value);
			}
			if(!elementChanged)
			{
				XmlNode oldNode = oldXmlNode.Attributes["nextelementid"];
				elementChanged = (oldNode == null) ? (this.nextElementId != null) : (this.nextElementId != oldNode.Value);
			}

			// The UPDATE runs only when a tracked field differs. IsLeaf is not part of it, and
			// attribute sets are synced below either way.
			if(elementChanged)
			{
				// Element data
				StringBuilder sb = new StringBuilder();

				sb.Append("update [HNIM_Element] ");
				sb.Append("set [StructureId]=@structureId, [NextElementId]=@nextElementId, [PreviousElementId]=@previousElementId, [ParentElementId]=@parentElementId, [SortOrder]=@sortOrder ");
				sb.Append("where [ID]=@id");
	
				command.CommandText = sb.ToString();
				command.Parameters.Clear();

				command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
				command.Parameters.Add("@structureId", SqlDbType.VarChar).Value = this.structureId;
				command.Parameters.Add("@nextElementId", SqlDbType.VarChar).Value = (this.nextElementId == null) ? Convert.DBNull : this.nextElementId;
				command.Parameters.Add("@previousElementId", SqlDbType.VarChar).Value = (this.previousElementId == null) ? Convert.DBNull : this.previousElementId;
				command.Parameters.Add("@parentElementId", SqlDbType.VarChar).Value = (this.parentElementId == null) ? Convert.DBNull : this.parentElementId;
				command.Parameters.Add("@sortOrder", SqlDbType.Int).Value = this.sortOrder;

				command.ExecuteNonQuery();
			}

			// Attribute sets
			for(int aIndex = 0, aCount = this.attributes.Count; aIndex < aCount; aIndex++)
			{
				VtdAttributeSet vas = this.attributes[aIndex];

				// Finds the old set with the same lcid. If there is none, the language is new for
				// this element and its row is inserted.
				XmlNode oldAttrNode = oldXmlNode.SelectSingleNode(string.Format("Attributes/Attribute[@lcid='{0}']", vas.LCID));

				if(oldAttrNode == null)
				{
					vas.SqlInsert(command, this.id, "HNIM_ElementAttributes");
				}
				else
				{
					vas.SqlUpdate(command, oldAttrNode, this.id, "HNIM_ElementAttributes");
				}
			}

			//check for deleted attribute set. We only delete sets. If the user wants to delete an attribute he can do so in the application.
			XmlNodeList attrNodeList = oldXmlNode.SelectNodes("Attributes/Attribute");
			for(int aIndex = 0, aCount = attrNodeList.Count; aIndex < aCount; aIndex++)
			{
				string attrLcid = attrNodeList[aIndex].Attributes["lcid"].Value;

				// Any lcid in the old XML that this element no longer holds has its attribute row
				// deleted.
				if(!attributes.Contains(attrLcid))
				{	// delete the attribute set
					VtdAttributeSet.SqlDelete(command, this.id, attrLcid, "HNIM_ElementAttributes");
				}
			}
		}

		/// <summary>
		/// Deletes only the element row by ID; attribute rows and child elements are not touched by
		/// this statement.
		/// </summary>
		internal static void SqlDelete(SqlCommand command, string id)
		{
			command.CommandText = "delete from [HNIM_Element] where [ID]=@id";
			command.Parameters.Clear();

			command.Parameters.Add("@id", SqlDbType.VarChar).Value = id;
			command.ExecuteNonQuery();
		}
        #endregion

		/// <summary>
		/// Builds the path from the root down to this element by prepending each ancestor's title
		/// for lcid. For example, root "A", child "B" and this element "C" with separator " &gt; "
		/// give "A &gt; B &gt; C". Every ancestor must have a set for lcid.
		/// </summary>
		public string GetBreadcrump(string lcid, string separator)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(attributes[lcid].Title);

			VtdElement element = this.parentElement;
			
			while(element != null)
			{
				sb.Insert(0, separator);
				sb.Insert(0, element.attributes[lcid].Title);
				element = element.parentElement;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes a bracketed dump of the fields, followed by the nested dumps of attribute sets,
		/// children and publications.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("[");
			sb.Append(id).Append(",").Append(structureId).Append(",").Append(nextElementId).Append(",").Append(previousElementId).Append(",").Append(parentElementId).Append(",").Append(sortOrder);

			sb.Append(attributes.ToString());
			sb.Append(elements.ToString());
			sb.Append(publications.ToString());

			sb.Append("]");
			return sb.ToString();

		}


		/// <summary>
		/// Returns true if found is already set or if any of the elements or their descendants has publications
		/// </summary>
		public bool CheckAllPublications(VtdElementCollection elements, bool found)
		{
			// The loop condition stops as soon as found is true, so the search ends at the first
			// element in the given tree that has publications. This instance is only the call
			// target; the elements argument decides what is searched.
			for(int i = 0, count = elements.Count; !found && i < count; i++)
			{
				VtdElement element = elements[i];
				found = element.HasPublications || this.CheckAllPublications(element.elements, found);
			}

			return found;
		}

		#endregion
	}
	#endregion

	#region VtdElementCollection
    /// <summary>
    /// Provides a list-oriented representation of VtdElement items
    /// </summary>
    public class VtdElementCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Holds each item's Id at the same index as the item in List; every mutator below changes
		/// both lists together.
		/// </summary>
		private System.Collections.Specialized.StringCollection ids;
		/// <summary>
		/// A VtdElement, a VtdStructure or null; the type decides how parent and structure ids are
		/// assigned.
		/// </summary>
		private object owner;

		#region Properties
		[System.Xml.Serialization.XmlIgnoreAttribute]
		public string[] AllIds
		{
			get 
			{
				// Returns a copy, so changing the array does not affect the collection.
				string[] arr = new string[ids.Count];
				ids.CopyTo(arr, 0);
				return arr;
			}
		}

		[XmlIgnore]
		public object Owner
		{
			get{return owner;}
		}

		public VtdElement this[int index]
		{
			get { return (VtdElement)base.List[index]; }
			set 
			{
				// When the new element has the same Id as the current one, only the object is
				// swapped and no links or ids change.
				if(((VtdElement)base.List[index]).Id == value.Id)
				{	// No reordering of elements required
					base.List[index] = value;
					return;
				}

				// Neighbours are read before the swap. For example, setting x at index 1 of
				// [a,b,c] gives a.Next=x, x.Prev=a, x.Next=c, c.Prev=x and x.SortOrder=1; the
				// replaced element keeps its old link values.
				VtdElement currentPre = (index > 0) ? this[index-1] : null;
				VtdElement currentPost = (index < base.Count -1) ? this[index+1] : null;

				ids[index] = value.Id;
				base.List[index] = value;

				// Exact type match, so a subclass of either owner type falls through both branches
				// and gets no parent or structure ids.
				if(owner.GetType() == typeof(VtdElement))
				{
					value.ParentElementId = ((VtdElement)owner).Id;
					value.ParentElement = (VtdElement)owner;
					value.StructureId = ((VtdElement)owner).StructureId;
				}
				else if(owner.GetType() == typeof(VtdStructure))
				{
					value.ParentElementId = null;
					value.ParentElement = null;
					value.StructureId = ((VtdStructure)owner).Id;
				}

				if(currentPre != null)
				{
					currentPre.NextElementId = value.Id;
					value.PreviousElementId = currentPre.Id;
				}
				if(currentPost != null)
				{
					value.NextElementId = currentPost.Id;
					currentPost.PreviousElementId = value.Id;
				}

				value.SortOrder = index;
			}
		}

        public VtdElement this[string id]
		{
			// An unknown id gives IndexOf -1, and List[-1] throws ArgumentOutOfRangeException.
			get { return this[ids.IndexOf(id)]; }
		}

		#endregion

		#region Constructors
        public VtdElementCollection()
		{
			ids = new System.Collections.Specialized.StringCollection();
		}

		public VtdElementCollection(object owner)
		{
			this.owner = owner;
			ids = new System.Collections.Specialized.StringCollection();
		}		
		#endregion

		#region Methods
		public void Add(VtdElement element)
		{
			// The current last item is captured before adding, because it becomes the new
			// element's previous sibling.
			VtdElement prevElement = (base.Count > 0) ? this[base.Count-1] : null;

			ids.Add(element.Id);
			base.List.Add(element);

			// Without an owner only the two lists change; no parent, structure, sort or link
			// fields are set.
			if(owner == null) return;

            // Required to get code comsistency if using constructor
			if(owner.GetType() == typeof(VtdElement))
			{
				element.ParentElementId = ((VtdElement)owner).Id;
				element.ParentElement = (VtdElement)owner;
				element.StructureId = ((VtdElement)owner).StructureId;
			}
			else if(owner.GetType() == typeof(VtdStructure))
			{
				element.ParentElementId = null;
				element.ParentElement = null;
				element.StructureId = ((VtdStructure)owner).Id;
			}

			// The new position: after adding to two items, Count is 3 and SortOrder becomes 2.
			element.SortOrder = base.Count-1;

			if(prevElement != null)
			{
				prevElement.NextElementId = element.Id;
				element.PreviousElementId = prevElement.Id;
			}
			else
			{
				// The first item in the chain has no previous sibling. The new element's
				// NextElementId is not changed by Add.
				element.PreviousElementId = null;
			}
		}

		public void Clear()
		{
			// Both lists are emptied; the removed elements keep their own link and sort fields.
			ids.Clear();
			base.List.Clear();
		}

		public bool Contains(string id)
		{
			return ids.Contains(id);
		}

		public bool Contains(VtdElement element)
		{
			// Matches by Id, while IndexOf(VtdElement) below looks for the object itself in List.
			return ids.Contains(element.Id);
		}

		public int IndexOf(string id)
		{
			return ids.IndexOf(id);
		}

		public int IndexOf(VtdElement element)
		{
			return base.List.IndexOf(element);
		}

		public void Insert(int index, VtdElement element)
		{
			// Neighbours are taken before inserting. An index equal to Count appends, with no
			// following element.
			VtdElement currentPreElement = (index > 0) ? this[index-1] : null;
			VtdElement currentPostElement = (index < base.List.Count) ? this[index] : null;

			// Reading element.Id here creates the id if it is still empty, so the id list and the
			// element agree.
			ids.Insert(index, element.Id);
			base.List.Insert(index, element);

			// Unlike Add, this reads owner.GetType() without a null check, so the collection must
			// have been created with an owner.
			if(owner.GetType() == typeof(VtdElement))
			{
				element.ParentElementId = ((VtdElement)owner).Id;
				element.ParentElement = (VtdElement)owner;
				element.StructureId = ((VtdElement)owner).StructureId;
			}
			else if(owner.GetType() == typeof(VtdStructure))
			{
				element.ParentElementId = null;
				element.ParentElement = null;
				element.StructureId = ((VtdStructure)owner).Id;
			}

			// For example, inserting x at 1 into [a,b] gives a.Next=x, x.Prev=a, x.Next=b and
			// b.Prev=x.
			if(currentPreElement != null)
			{
				currentPreElement.NextElementId = element.Id;
				element.PreviousElementId = currentPreElement.Id;
			}
			else
			{
				element.PreviousElementId = null;
			}
			if(currentPostElement != null)
			{
				element.NextElementId = currentPostElement.Id;
				currentPostElement.PreviousElementId = element.Id;
			}
			else
			{
				element.NextElementId = null;
			}

			// Every item from the insertion point on moves up one place, so the sort orders are
			// renumbered from index; in that example x=1 and b=2.
			for(int i = index, count = base.List.Count; i < count; i++)
			{
				this[i].SortOrder = i;
			}
		}

		public VtdElement RemoveAt(int index)
		{
			// Remove(id) passes -1 for an unknown id, which ends here and returns null.
			if(index < 0) return null;

			VtdElement element = this[index];

			VtdElement currentPreElement = (index > 0) ? this[index-1] : null;
			VtdElement currentPostElement = (index < base.Count-1) ? this[index+1] : null;

			ids.RemoveAt(index);
			base.List.RemoveAt(index);

			// The neighbours are joined across the gap. For example, removing b from [a,b,c] gives
			// a.Next=c and c.Prev=a. The removed element keeps its own links.
			if(currentPreElement != null) currentPreElement.NextElementId = (currentPostElement != null) ? currentPostElement.Id : null;
			if(currentPostElement != null) currentPostElement.PreviousElementId = (currentPreElement != null) ? currentPreElement.Id : null;

			// Items after the gap move down one place; in that example c.SortOrder becomes 1.
			for(int i = index, count = base.List.Count; i < count; i++)
			{
				this[i].SortOrder = i;
			}

			return element;
		}

		public VtdElement Remove(string id)
		{
			return RemoveAt(ids.IndexOf(id));
		}

		public VtdElement Remove(VtdElement element)
		{
			return RemoveAt(ids.IndexOf(element.Id));
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("[");

			for(int i = 0, count = base.List.Count; i < count; i++)
			{
				sb.Append(base.List[i].ToString());
			}

			sb.Append("]");
			return sb.ToString();
		}

		#endregion
	}
	#endregion

	#region VtdPublication
	/// <summary>
	/// A publication under an element, stored as a row of the element table. Its context element id
	/// goes into the PreviousElementId column.
	/// </summary>
	[XmlType(TypeName="Publication")]
	public class VtdPublication
	{
		private string id;
		private string structureId;
		private string parentElementId;
		private string contextElementId;
		/// <summary>
		/// Together with originalSortOrder, the value from before any move; SqlUpdate compares the
		/// current values against these originals.
		/// </summary>
		private string originalContextElementId;
		private int sortOrder;
		private int originalSortOrder;
		/// <summary>
		/// Saved to the PubDatabase column, or NULL when null.
		/// </summary>
		private string pubDatabase;

		#region Properties
		[XmlAttribute(DataType="string", AttributeName="id")]
		public string Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		[XmlAttribute(DataType="string", AttributeName="structureid")]
		public string StructureId
		{
			get { return this.structureId; }
			set { this.structureId = value; }
		}

		[XmlAttribute(DataType="string", AttributeName="parentelementid")]
		public string ParentElementId
		{
			get { return this.parentElementId; }
			set { this.parentElementId = value; }
		}

		[XmlAttribute(DataType="string", AttributeName="contextlementid")]
		public string ContextElementId
		{
			get { return this.contextElementId; }
			set { this.contextElementId = value; }
		}

		[XmlAttribute(DataType="string", AttributeName="originalcontextlementid")]
		public string OriginalContextElementId
		{
			get { return this.originalContextElementId; }
			set { this.originalContextElementId = value; }
		}

		[XmlAttribute(DataType="int", AttributeName="sortorder")]
		public int SortOrder
		{
			get { return this.sortOrder; }
			set { this.sortOrder = value; }
		}

		[XmlAttribute(DataType="int", AttributeName="originalsortorder")]
		public int OriginalSortOrder
		{
			get { return originalSortOrder; }
			set { originalSortOrder = value; }
		}


		[XmlAttribute(DataType="string", AttributeName="pubdb")]
		public string PubDatabase
		{
			get { return this.pubDatabase; }
			set { this.pubDatabase = value; }
		}

		[XmlIgnore]
		public bool Published
		{
			get { return this.published; }
			set { this.published = value; }
		}

		private bool published = false;

		[XmlArray (ElementName = "Attributes", IsNullable = false)]
		public VtdAttributeSetCollection Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		private VtdAttributeSetCollection attributes;
		#endregion

		#region Constructors
		/// <summary>
		/// Starts with an empty attribute collection owned by this publication and no sibling
		/// links.
		/// </summary>
		public VtdPublication()
		{
			this.attributes = new VtdAttributeSetCollection(this);
		}

		#endregion

		#region Methods
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("[");
			sb.Append(id).Append(",").Append(structureId).Append(",").Append(contextElementId).Append(",").Append(parentElementId).Append(",").Append(sortOrder).Append(",").Append(pubDatabase);

			sb.Append("]");
			return sb.ToString();

		}


        #region Sql commands
        /// <summary>
        /// No NextElementId is written, and IsLeaf is stored as true to tell publication rows from
        /// element rows.
        /// </summary>
        internal void SqlInsert(SqlCommand command)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("insert into [HNIM_Element] (");
			sb.Append(" [ID],[StructureId],[PreviousElementId],[ParentElementId],[SortOrder], [IsLeaf], [PubDatabase]) values (");
			sb.Append(" @id, @structureid, @previouselementid, @parentelementid, @sortorder, @isleaf, @pubdb)");

			command.CommandText = sb.ToString();
			command.Parameters.Clear();

			command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
			command.Parameters.Add("@structureid", SqlDbType.VarChar).Value = this.structureId;
			// The context element id is stored in the PreviousElementId column.
			command.Parameters.Add("@previouselementid", SqlDbType.VarChar).Value = (this.contextElementId == null) ? Convert.DBNull : this.contextElementId;
			command.Parameters.Add("@parentelementid", SqlDbType.VarChar).Value = (this.parentElementId == null) ? Convert.DBNull : this.parentElementId;
			command.Parameters.Add("@sortorder", SqlDbType.Int).Value = this.sortOrder;
			command.Parameters.Add("@isleaf", SqlDbType.Bit).Value = new System.Data.SqlTypes.SqlBoolean(true);
			// A null pubDatabase is sent as DBNull.
			command.Parameters.Add("@pubdb", SqlDbType.VarChar).Value = (this.pubDatabase == null) ? Convert.DBNull : this.pubDatabase;
			command.ExecuteNonQuery();

			// Attribute sets
			for(int i = 0, count = this.attributes.Count; i < count; i++)
			{
				this.attributes[i].SqlInsert(command, this.id, "HNIM_ElementAttributes");
			}
		}

		/// <summary>
		/// Like VtdElement.SqlUpdate, but it also compares in-memory originals, and in the old XML
		/// it reads the attribute spelled "contextlementid". For example, sortOrder 2 with original
		/// 2 and stored "2", but a new context element, still leads to an UPDATE.
		/// </summary>
		internal void SqlUpdate(SqlCommand command, XmlNode oldXmlNode)
		{
			bool elementChanged = 
				(this.structureId != oldXmlNode.Attributes["structureid"].Value);

			if(!elementChanged)
				elementChanged = (this.sortOrder.ToString() != oldXmlNode.Attributes["sortorder"].Value);

			if(!elementChanged)
				elementChanged = (this.sortOrder.ToString() != this.originalSortOrder.ToString());

			if(!elementChanged)
				elementChanged = (this.contextElementId != this.originalContextElementId);
	
			if(!elementChanged)
			{
				XmlNode oldNode = oldXmlNode.Attributes["parentelementid"];
				elementChanged = (oldNode == null) ? (this.parentElementId != null) : (this.parentElementId != oldNode.Value);
			}
			if(!elementChanged)
			{
				XmlNode oldNode = oldXmlNode.Attributes["contextlementid"];
				elementChanged = (oldNode == null) ? (this.contextElementId != null) : (this.contextElementId != oldNode.Value);
			}

			if(elementChanged)
			{
				// Element data
				StringBuilder sb = new StringBuilder();

				sb.Append("update [HNIM_Element] ");
				// PubDatabase is rewritten with the other fields, but a change only to pubDatabase
				// is not one of the checks above.
				sb.Append("set [StructureId]=@structureId, [PreviousElementId]=@contextElementId, [ParentElementId]=@parentElementId, [SortOrder]=@sortOrder, [PubDatabase]=@pubdb ");
				sb.Append("where [ID]=@id");
	
				command.CommandText = sb.ToString();
				command.Parameters.Clear();

				command.Parameters.Add("@id", SqlDbType.VarChar).Value = this.id;
				command.Parameters.Add("@structureId", SqlDbType.VarChar).Value = this.structureId;
				command.Parameters.Add("@contextElementId", SqlDbType.VarChar).Value = (this.contextElementId == null) ? Convert.DBNull : this.contextElementId;
				command.Parameters.Add("@parentElementId", SqlDbType.VarChar).Value = (this.parentElementId == null) ? Convert.DBNull : this.parentElementId;
				command.Parameters.Add("@sortOrder", SqlDbType.Int).Value = this.sortOrder;
				command.Parameters.Add("@pubdb", SqlDbType.VarChar).Value = (this.pubDatabase == null) ? Convert.DBNull : this.pubDatabase;

				command.ExecuteNonQuery();
			}

			// Attribute sets
			for(int aIndex = 0, aCount = this.attributes.Count; aIndex < aCount; aIndex++)
			{
				VtdAttributeSet vas = this.attributes[aIndex];

				XmlNode oldAttrNode = oldXmlNode.SelectSingleNode(string.Format("Attributes/Attribute[@lcid='{0}']", vas.LCID));

				if(oldAttrNode == null)
				{
					vas.SqlInsert(command, this.id, "HNIM_ElementAttributes");
				}
				else
				{
					vas.SqlUpdate(command, oldAttrNode, this.id, "HNIM_ElementAttributes");
				}
			}

			//check for deleted attribute set. We only delete sets. If the user wants to delete an attribute he can do so in the application.
			XmlNodeList attrNodeList = oldXmlNode.SelectNodes("Attributes/Attribute");
			for(int aIndex = 0, aCount = attrNodeList.Count; aIndex < aCount; aIndex++)
			{
				string attrLcid = attrNodeList[aIndex].Attributes["lcid"].Value;

				if(!attributes.Contains(attrLcid))
				{	// delete the attribute set
					VtdAttributeSet.SqlDelete(command, this.id, attrLcid, "HNIM_ElementAttributes");
				}
			}
		}

        /// <summary>
        /// Opens its own connection and ReadCommitted transaction, separate from any command the
        /// caller holds. An empty pubDatabase or pubTitle skips that statement, so passing both
        /// empty commits nothing.
        /// </summary>
        public static void SqlUpdate(string connString, string leafId, string pubTitle, string pubDatabase)
		{
			SqlConnection conn = null;
			SqlCommand command = null;
			SqlTransaction transaction = null;
			try
			{
				conn = new SqlConnection(connString);
				conn.Open();

				transaction = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

				command = new SqlCommand();
				command.Connection = conn;
				command.Transaction = transaction;
				// Four minutes per statement instead of the default 30 seconds.
				command.CommandTimeout = 240; // 4 minutes - default Value is 30 as per .Net Docs on Connection Timeout Property
			
				// Element data
				StringBuilder sb = new StringBuilder();

				// A null argument throws here, inside the try, so it is rolled back and reported
				// like any other failure.
				if(pubDatabase.Length > 0)
				{
					sb.Append("update [HNIM_Element] ");
					sb.Append("set [PubDatabase]=@pubdb ");
					sb.Append("where [ID]=@id");
	
					command.CommandText = sb.ToString();
					command.Parameters.Clear();

					command.Parameters.Add("@pubdb", SqlDbType.VarChar).Value = pubDatabase;
					command.Parameters.Add("@id", SqlDbType.VarChar).Value = leafId;

					command.ExecuteNonQuery();
				}

				if(pubTitle.Length > 0)
				{
					sb = new StringBuilder();
					sb.Append("update [HNIM_ElementAttributes] ");
					sb.Append("set [Title]=@title ");
					sb.Append("where [OwnerId]=@ownerId and [Lcid]=@lcid");
	
					command.CommandText = sb.ToString();
					command.Parameters.Clear();

					command.Parameters.Add("@ownerId", SqlDbType.VarChar).Value = leafId;
					// Only the English title row is changed; other language rows of the leaf stay
					// as they were.
					command.Parameters.Add("@lcid", SqlDbType.VarChar).Value = "en";
					command.Parameters.Add("@title", SqlDbType.VarChar).Value = pubTitle;

					command.ExecuteNonQuery();
				}

				transaction.Commit();
			}
			catch(Exception ex)
			{
				// Both statements are undone together. The exception thrown after it carries only
				// the original message, not the original exception as inner.
				if(transaction != null) transaction.Rollback();

				throw new Exception("Failed to connect to the structure database." + Environment.NewLine + ex.Message);
			}
			finally
			{
				// Runs on success and on failure; disposing the connection also closes it.
				if(command != null) command.Dispose();
				if(conn != null) conn.Dispose();
			} // try..catch..finally
		}
 
		/// <summary>
		/// Deletes the publication's row from the element table by ID; its attribute rows are not
		/// touched here.
		/// </summary>
		internal static void SqlDelete(SqlCommand command, string id)
		{
			command.CommandText = "delete from [HNIM_Element] where [ID]=@id";
			command.Parameters.Clear();

			command.Parameters.Add("@id", SqlDbType.VarChar).Value = id;
			command.ExecuteNonQuery();
		}
        #endregion

		#endregion
	}
	#endregion

	#region VtdPublicationCollection
	/// <summary>
	/// Keeps an id list in step with the items like the element collection, but keeps no
	/// previous/next links and has no setter by index.
	/// </summary>
	public class VtdPublicationCollection : System.Collections.CollectionBase
	{
		private System.Collections.Specialized.StringCollection ids;
		private object owner;

		#region Properties
		[XmlIgnore]
		public object Owner
		{
			get{return owner;}
		}

		public VtdPublication this[int index]
		{
			get { return (VtdPublication)base.List[index]; }
		}

		public VtdPublication this[string id]
		{
			get { return this[ids.IndexOf(id)]; }
		}

		#endregion

		#region Constructors
		public VtdPublicationCollection()
		{
			ids = new System.Collections.Specialized.StringCollection();
		}

		public VtdPublicationCollection(object owner)
		{
			this.owner = owner;
			ids = new System.Collections.Specialized.StringCollection();
		}		
		#endregion

		#region Methods

		public void Add(VtdPublication publication)
		{
			// This overload only stores the item; parent, structure, context and sort order keep
			// whatever the publication already had.
			ids.Add(publication.Id);
			base.List.Add(publication);
		}

		public void Add(VtdPublication publication, string contextElementId)
		{
			ids.Add(publication.Id);
			base.List.Add(publication);

			if(owner == null) return;

			// Under an element, ParentElementId is the element's id; under a structure, both
			// ParentElementId and StructureId become the structure id, not null as for elements.
			if(owner.GetType() == typeof(VtdElement))
			{
				publication.ParentElementId = ((VtdElement)owner).Id;
				publication.StructureId = ((VtdElement)owner).StructureId;
				publication.ContextElementId = contextElementId;
			}
			else if(owner.GetType() == typeof(VtdStructure))
			{
				publication.ParentElementId = ((VtdStructure)owner).Id;
				publication.StructureId = ((VtdStructure)owner).Id;
				publication.ContextElementId = contextElementId;
			}
			// Position after adding, for example 0 for the first publication.
			publication.SortOrder = base.Count-1;
		}

		public bool Contains(string id)
		{
			return ids.Contains(id);
		}

		public bool Contains(VtdPublication publication)
		{
			return ids.Contains(publication.Id);
		}

		public int IndexOf(string id)
		{
			return ids.IndexOf(id);
		}

		public int IndexOf(VtdPublication publication)
		{
			return base.List.IndexOf(publication);
		}

		public void Insert(int index, VtdPublication publication, string contextElementId)
		{
			// -1 or any index past the end appends; for example index 7 with 3 items becomes 3.
			if(index == -1 || index > base.Count) index = base.Count;

			ids.Insert(index, publication.Id);
			base.List.Insert(index, publication);

			// Reads owner.GetType() without a null check, so Insert needs an owned collection.
			if(owner.GetType() == typeof(VtdElement))
			{
				publication.ParentElementId = ((VtdElement)owner).Id;
				publication.StructureId = ((VtdElement)owner).StructureId;
				publication.ContextElementId = contextElementId;
			}
			else if(owner.GetType() == typeof(VtdStructure))
			{
				publication.ParentElementId = ((VtdStructure)owner).Id;
				publication.StructureId = ((VtdStructure)owner).Id;
				publication.ContextElementId = contextElementId;
			}

            // Renumbers from the insertion point on, so later publications move up one.
            for (int i = index, count = base.List.Count; i < count; i++)
			{
				this[i].SortOrder = i;
			}
		}

		public void Clear()
		{
			ids.Clear();
			base.List.Clear();
		}

		public VtdPublication RemoveAt(int index)
		{
			// Out-of-range indexes, including -1 from an unknown id in Remove, return null instead
			// of throwing.
			if(index < 0 || index >= base.Count) return null;

			VtdPublication publication = this[index];
			ids.RemoveAt(index);
			base.List.RemoveAt(index);

			// Later publications close the gap; for example, after removing index 0 of three
			// items, the remaining ones get sort orders 0 and 1.
			for(int i = index, count = base.List.Count; i < count; i++)
			{
				this[i].SortOrder = i;
			}

			return publication;
		}

		public VtdPublication Remove(string id)
		{
			return RemoveAt(ids.IndexOf(id));
		}

		public VtdPublication Remove(VtdPublication publication)
		{
			return RemoveAt(ids.IndexOf(publication.Id));
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("[");

			for(int i = 0, count = base.List.Count; i < count; i++)
			{
				sb.Append(base.List[i].ToString());
			}

			sb.Append("]");
			return sb.ToString();
		}
		#endregion
	}
	#endregion
}
