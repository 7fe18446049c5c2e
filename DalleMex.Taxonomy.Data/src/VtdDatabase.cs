/*
 * Holds a taxonomy in memory: structures, nested non-leaf elements, per-language attribute sets
 * and leaf ids recorded as publications. It loads this from SQL Server tables and writes changes
 * back. Load reads each table in a separate query, links elements into trees by parent id, and
 * then stores an XML snapshot of the whole object graph. Save compares the current objects against
 * that snapshot: it inserts new ones, updates existing ones and deletes snapshot entries no longer
 * in memory, all in one transaction. So Load or setDatabaseXml must run before Save, and IsDirty
 * checks against the same snapshot.
 */
namespace DalleMex.Taxonomy.Data {
  using System;
  using System.Collections;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Data;
  using System.Data.SqlClient;
  using System.IO;
  using System.Xml;
  using System.Xml.Serialization;

  /// <summary>
  /// One language's title, description and comment for an owner, keyed by lcid. The fields start as
  /// empty strings, so the Description and Comment child elements are written even when unset.
  /// </summary>
  [XmlTypeAttribute(TypeName="Attribute")]
  public class VtdAttributeSet {
    [XmlAttributeAttribute(DataType="string", AttributeName="lcid")]
    public string LCID {
      get {
        return this.lcid;
      }
      set {
        this.lcid = value;
      }
    }
    private string lcid = "";
    [XmlAttributeAttribute(DataType="string", AttributeName="title")]
    public string Title {
      get {
        return this.title;
      }
      set {
        this.title = value;
      }
    }
    private string title = "";
    [XmlElementAttribute(ElementName="Description", IsNullable=false)]
    public string Description {
      get {
        return this.description;
      }
      set {
        this.description = value;
      }
    }
    private string description = "";
    [XmlElementAttribute(ElementName="Comment", IsNullable=false)]
    public string Comment {
      get {
        return this.comment;
      }
      set {
        this.comment = value;
      }
    }
    private string comment = "";
    public VtdAttributeSet() {
    }
    public VtdAttributeSet(string lcid) {
      this.lcid = lcid;
    }
    /// <summary>
    /// Inserts one row for this language into tableName, keyed by ownerId and lcid. The table name
    /// goes into the SQL text in brackets and every value is a parameter. Parameters are cleared
    /// first because the same command is reused across calls.
    /// </summary>
    internal void SqlInsert(SqlCommand command, string ownerId, string tableName) {
      System.Text.StringBuilder sql = new System.Text.StringBuilder();
      sql.Append("insert into [").Append(tableName).Append("] (");
      sql.Append(" [OwnerId]");
      sql.Append(",[Lcid]");
      sql.Append(",[Title]");
      sql.Append(",[Description]");
      sql.Append(",[Comment]");
      sql.Append(") values (");
      sql.Append(" @ownerId");
      sql.Append(", @lcid");
      sql.Append(", @title");
      sql.Append(", @Description");
      sql.Append(", @Comment");
      sql.Append(")");
      command.CommandText = sql.ToString();
      command.Parameters.Clear();
      command.Parameters.Add("@ownerId", SqlDbType.VarChar).Value = ownerId;
      command.Parameters.Add("@lcid", SqlDbType.VarChar).Value = this.lcid;
      command.Parameters.Add("@title", SqlDbType.VarChar).Value = this.title;
      command.Parameters.Add("@Description", SqlDbType.VarChar).Value = this.description;
      command.Parameters.Add("@Comment", SqlDbType.VarChar).Value = this.comment;
      command.ExecuteNonQuery();
    }
    /// <summary>
    /// Writes only when title, description or comment differ from the snapshot node. Lcid is not
    /// compared because it and ownerId select the row. oldXmlNode must have a title attribute and
    /// Description and Comment children, or a NullReferenceException is thrown. Example: if only
    /// Comment changed from "" to "x", one update rewrites all three columns.
    /// </summary>
    internal void SqlUpdate(SqlCommand command, XmlNode oldXmlNode, string ownerId, string tableName) {
      bool isUnchanged = true;
      isUnchanged = (isUnchanged && this.title == oldXmlNode.Attributes["title"].Value);
      isUnchanged = (isUnchanged && this.description == oldXmlNode.SelectSingleNode("Description").InnerText);
      isUnchanged = (isUnchanged && this.comment == oldXmlNode.SelectSingleNode("Comment").InnerText);
      if (!isUnchanged) {
        System.Text.StringBuilder sql = new System.Text.StringBuilder();
        sql.Append("update [").Append(tableName).Append("] ");
        sql.Append("set [Title]=@title, ");
        sql.Append("[Description]=@Description, ");
        sql.Append("[Comment]=@Comment ");
        sql.Append("where [OwnerId]=@ownerId and ");
        sql.Append("[Lcid]=@lcid");
        command.CommandText = sql.ToString();
        command.Parameters.Clear();
        command.Parameters.Add("@ownerId", SqlDbType.VarChar).Value = ownerId;
        command.Parameters.Add("@lcid", SqlDbType.VarChar).Value = this.lcid;
        command.Parameters.Add("@title", SqlDbType.VarChar).Value = this.title;
        command.Parameters.Add("@Description", SqlDbType.NText).Value = this.description;
        command.Parameters.Add("@Comment", SqlDbType.NText).Value = this.comment;
        command.ExecuteNonQuery();
      }
    }
    /// <summary>
    /// Needs only the key, so it is static. It removes the row for ownerId and lcid from tableName.
    /// </summary>
    internal static void SqlDelete(SqlCommand command, string ownerId, string lcid, string tableName) {
      command.CommandText = string.Format("delete from [{0}] where [OwnerId]=@ownerId and [Lcid]=@lcid", tableName);
      command.Parameters.Clear();
      command.Parameters.Add("@ownerId", SqlDbType.VarChar).Value = ownerId;
      command.Parameters.Add("@lcid", SqlDbType.VarChar).Value = lcid;
      command.ExecuteNonQuery();
    }
    /// <summary>
    /// Copies all four fields. Strings are immutable, so later changes to the clone never show in
    /// the source.
    /// </summary>
    public VtdAttributeSet Clone() {
      VtdAttributeSet clone = new VtdAttributeSet();
      clone.lcid = lcid;
      clone.title = this.title;
      clone.description = this.description;
      clone.comment = this.comment;
      return clone;
    }
    /// <summary>
    /// Formats as [lcid,title,description,comment], e.g. [a,T,D,C]. Commas inside values are not
    /// escaped.
    /// </summary>
    public override string ToString() {
      System.Text.StringBuilder toString = new System.Text.StringBuilder();
      toString.Append("[").Append(lcid).Append(",");
      toString.Append(title).Append(",");
      toString.Append(description).Append(",");
      toString.Append(comment).Append("]");
      return toString.ToString();
    }
  }

  /// <summary>
  /// Attribute sets of one owner, keyed by LCID. NameObjectCollectionBase keeps duplicate keys, so
  /// adding a second set with the same LCID keeps both, and lookups by lcid return the first.
  /// </summary>
  public class VtdAttributeSetCollection : NameObjectCollectionBase {
    /// <summary>
    /// Set only by the owner constructor and not serialized.
    /// </summary>
    private object owner;
    [XmlIgnoreAttribute()]
    public object Owner {
      get {
        return owner;
      }
    }
    [XmlIgnoreAttribute()]
    public string[] AllLcids {
      get {
        return this.BaseGetAllKeys();
      }
    }
    [XmlIgnoreAttribute()]
    public VtdAttributeSet[] AllAttributes {
      get {
        return (VtdAttributeSet[])this.BaseGetAllValues(typeof(VtdAttributeSet));
      }
    }
    public VtdAttributeSet this[string lcid] {
      get {
        return (VtdAttributeSet)BaseGet(lcid);
      }
    }
    public VtdAttributeSet this[int index] {
      get {
        return (VtdAttributeSet)BaseGet(index);
      }
    }
    public VtdAttributeSetCollection() {
    }
    public VtdAttributeSetCollection(object owner) {
      this.owner = owner;
    }
    public void Add(VtdAttributeSet attributes) {
      this.BaseAdd(attributes.LCID, attributes);
    }
    public void Clear() {
      this.BaseClear();
    }
    /// <summary>
    /// A missing key gives null from BaseGet, which reads as false.
    /// </summary>
    public bool Contains(string lcid) {
      return (this.BaseGet(lcid) != null);
    }
    public bool Contains(VtdAttributeSet attributes) {
      return (this.BaseGet(attributes.LCID) != null);
    }
    /// <summary>
    /// BaseRemove drops every entry with this key, duplicates included.
    /// </summary>
    public void Remove(string lcid) {
      this.BaseRemove(lcid);
    }
    public void Remove(VtdAttributeSet attributes) {
      this.BaseRemove(attributes.LCID);
    }
    /// <summary>
    /// Negative indexes are ignored. An index at or past Count throws from BaseRemoveAt.
    /// </summary>
    public void RemoveAt(int index) {
      if (index < 0) {
        return;
      }
      this.BaseRemoveAt(index);
    }
    /// <summary>
    /// Joins each set's own bracketed form with no separator, e.g. [[a,T,D,C][b,T,D,C]].
    /// </summary>
    public override string ToString() {
      System.Text.StringBuilder toString = new System.Text.StringBuilder();
      toString.Append("[");
      int i = 0, c = Count;
      while (i < c) {
        toString.Append(BaseGet(i).ToString());
        i++;
      }
      toString.Append("]");
      return toString.ToString();
    }
  }

  [XmlTypeAttribute(TypeName="Database")]
  public class VtdDatabase {
    [XmlIgnoreAttribute()]
    public string ConnectionString {
      get {
        return connectionString;
      }
      set {
        connectionString = value;
      }
    }
    string connectionString = null;
    [XmlIgnoreAttribute()]
    public string DatabaseXml {
      get {
        return databaseXml;
      }
    }
    /// <summary>
    /// Serializes the object again and compares the string's hash with the one stored by
    /// setDatabaseXml. If serialization throws, the error is swallowed and the empty string's hash
    /// is compared instead.
    /// </summary>
    [XmlIgnoreAttribute()]
    public bool IsDirty {
      get {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        try {
          XmlSerializer ser = new XmlSerializer(this.GetType());
          ser.Serialize(new StringWriter(sb), this);
        } catch {}
        return (this.databaseXmlHash != sb.ToString().GetHashCode());
      }
    }
    /// <summary>
    /// Hash of databaseXml, so IsDirty compares one int instead of the full string. It stays 0
    /// until a snapshot is taken.
    /// </summary>
    int databaseXmlHash = 0;
    /// <summary>
    /// XML snapshot from the last Load or Save. Save diffs against it, so it must not be null when
    /// Save runs.
    /// </summary>
    string databaseXml = null;
    private VtdStructureCollection structures;
    [XmlArrayAttribute(ElementName="Structures", IsNullable=true)]
    public VtdStructureCollection Structures {
      get {
        return structures;
      }
      set {
        this.structures = value;
      }
    }
    public VtdDatabase() {
      this.structures = new VtdStructureCollection();
    }
    public VtdDatabase(string connectionString) {
      this.connectionString = connectionString;
      this.structures = new VtdStructureCollection();
    }
    /// <summary>
    /// Replaces the in-memory structures with the database contents. One command on one connection
    /// serves every query, so each reader is closed before the next ExecuteReader. Columns read
    /// with GetString must not be null, or the load fails.
    /// </summary>
    public void Load() {
      SqlConnection cn = null;
      try {
        SqlCommand c = null;
        try {
          cn = new SqlConnection(this.connectionString);
          cn.Open();
          c = new SqlCommand();
          c.Connection = cn;
          c.CommandTimeout = 240;
        } catch (Exception e) {
          if (cn != null) {
            cn.Dispose();
          }
          throw new Exception("Failed to connect to the database." + Environment.NewLine + e.Message);
        }
        // Cleared only after the connection opens, so a connection failure leaves the previous
        // contents in place.
        structures.Clear();

        try {
          SqlDataReader r;
          System.Text.StringBuilder sql = new System.Text.StringBuilder();
          sql.Append("select [ID], [isFlat] from [HNIM_Structure]");
          c.CommandText = sql.ToString();
          r =  c.ExecuteReader();
          while (r.Read()) {
            VtdStructure structure = new VtdStructure();
            structure.Id = r.GetString(0);
            structure.IsFlat = r.GetBoolean(1);
            structures.Add(structure);
          }
          r.Close();
          sql = new System.Text.StringBuilder();
          sql.Append("select [OwnerId], [Lcid], [Title], [Description], [Comment] from [HNIM_StructureAttributes] order by [Lcid]");
          c.CommandText = sql.ToString();
          r =  c.ExecuteReader();
          while (r.Read()) {
            VtdAttributeSet attributes = new VtdAttributeSet(r.GetString(1));
            attributes.Title = r.GetString(2);
            attributes.Description = r.GetString(3);
            attributes.Comment = r.GetString(4);
            // Attaches each row to the structure found through the structures indexer by the row's
            // OwnerId.
            structures[r.GetString(0)].Attributes.Add(attributes);
          }
          r.Close();
          NameValueCollection pidToIds = new NameValueCollection();
          VtdElementCollection allElements = new VtdElementCollection();
          sql = new System.Text.StringBuilder();
          // Top-level elements have no parent, so isnull puts their structure id in its place.
          // Ordering by pid and then SortOrder makes pidToIds list each parent's children in sort
          // order, because NameValueCollection keeps values in insertion order. Leaves are left
          // out here and read later as publication ids.
          sql.Append("select [ID], [StructureId], isnull([ParentElementId], [StructureId]) as pid, [SortOrder] from [HNIM_Element] where [IsLeaf] = 0 order by pid, [SortOrder]");
          c.CommandText = sql.ToString();
          r =  c.ExecuteReader();
          while (r.Read()) {
            string pid = r.GetString(2);
            string id = r.GetString(0);
            VtdElement elementNode = new VtdElement();
            elementNode.Id = id;
            elementNode.StructureId = r.GetString(1);
            allElements.Add(elementNode);
            // Each parent id holds all its child ids. For example, rows (E1,S1), (E2,S1), (E3,E1)
            // give S1 -> E1,E2 and E1 -> E3.
            pidToIds.Add(pid, id);
          }
          r.Close();
          sql = new System.Text.StringBuilder();
          sql.Append("select [OwnerId], [Lcid], [Title], [Description], [Comment] from [HNIM_ElementAttributes] order by [Lcid]");
          c.CommandText = sql.ToString();
          string lastId = "";
          r = c.ExecuteReader();
          while (r.Read()) {
            lastId = r.GetString(0);
            VtdAttributeSet attributes = new VtdAttributeSet(r.GetString(1));
            attributes.Title = r.GetString(2);
            attributes.Description = r.GetString(3);
            attributes.Comment = r.GetString(4);
            // Skips rows whose owner is not a loaded non-leaf element, such as leaf ids.
            if (allElements.Contains(lastId)) {
              allElements[lastId].Attributes.Add(attributes);
            }
          }
          r.Close();
          // Linking runs after all attributes are read, so each element already carries its
          // attribute sets when it is placed in the tree.
          int i = 0, icount = structures.Count;
          while (i < icount) {
            addChildren(structures[i], pidToIds, allElements);
            i++;
          }

          i = 0; icount = structures.Count;
          while (i < icount) {
            VtdStructure structure = structures[i];
            // Leaf children of each structure, and below of each non-leaf element, are stored as
            // publication ids. One query runs per owner.
            c.CommandText = "select [ID] from [HNIM_Element] where [ParentElementId] = @parentId and [IsLeaf] = 1";
            c.Parameters.Clear();
            c.Parameters.Add("@parentId", SqlDbType.VarChar).Value = structure.Id;
            r = c.ExecuteReader();
            while (r.Read()) {
              structure.AllPublicationIds.Add(r.GetString(0));
            }
            r.Close();
            i++;
          }
          i = 0; icount = allElements.Count;
          while (i < icount) {
            VtdElement element = allElements[i];
            c.CommandText = "select [ID] from [HNIM_Element] where [ParentElementId] = @parentId and [IsLeaf] = 1";
            c.Parameters.Clear();
            c.Parameters.Add("@parentId", SqlDbType.VarChar).Value = element.Id;
            r = c.ExecuteReader();
            while (r.Read()) {
              element.AllPublicationIds.Add(r.GetString(0));
            }
            r.Close();
            i++;
          }
          // The snapshot is taken last, so it reflects the fully linked tree.
          this.setDatabaseXml();
        } catch (Exception e) {
          throw new Exception("Failed to load structures." + Environment.NewLine + e.Message);
        }
      } catch (Exception e) {
        // Rethrows any error from connecting or loading. The finally block disposes the connection
        // either way.
        throw e;
      } finally {
        if (cn != null) {
          cn.Dispose();
        }
      }
    }
    /// <summary>
    /// Links a structure's top-level elements. Their parent fields are null because they hang
    /// directly off the structure, not off another element. Each child's subtree is built before
    /// the child is added.
    /// </summary>
    private void addChildren(VtdStructure parent, NameValueCollection pidToIds, VtdElementCollection allElements) {
      string[] childIds = pidToIds.GetValues(parent.Id);
      if (childIds == null) {
        return;
      }
      var j = 0; var jcount = childIds.Length;
      while (j < jcount) {
        var childId = childIds[j];
        var childElement = allElements[childId];
        childElement.ParentElement = null;
        childElement.ParentElementId = null;
        this.addChildren(childElement, pidToIds, allElements);
        parent.Elements.Add(childElement);
        j++;
      }
    }
    /// <summary>
    /// Works like the structure overload, but children point back to this parent and its id. Each
    /// call goes one level deeper through pidToIds, so recursion depth equals tree depth.
    /// </summary>
    private void addChildren(VtdElement parent, NameValueCollection pidToIds, VtdElementCollection allElements) {
      string[] childIds = pidToIds.GetValues(parent.Id);
      if (childIds == null) {
        return;
      }
      var j = 0; var jcount = childIds.Length;
      while (j < jcount) {
        var childId = childIds[j];
        var childElement = allElements[childId];
        childElement.ParentElement = parent;
        childElement.ParentElementId = parent.Id;
        this.addChildren(childElement, pidToIds, allElements);
        parent.Elements.Add(childElement);
        j++;
      }
    }
    /// <summary>
    /// Writes the in-memory state back in one ReadCommitted transaction, comparing it against
    /// databaseXml. LoadXml throws if no snapshot exists yet. Structures go first, then elements,
    /// then publications; each runs insert-or-update and then deletes snapshot ids no longer
    /// present. On success the snapshot is refreshed, so later saves and IsDirty start from the
    /// saved state.
    /// </summary>
    public void Save() {
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(this.databaseXml);
      SqlConnection cn = null; SqlTransaction t = null;
      try {
        SqlCommand c = null;
        try {
          cn = new SqlConnection(this.connectionString);
          cn.Open();
          t = cn.BeginTransaction(IsolationLevel.ReadCommitted);
          c = new SqlCommand();
          c.Connection = cn;
          c.Transaction = t;
          c.CommandTimeout = 240;
        } catch (Exception e) {
          if (cn != null) {
            cn.Dispose();
          }
          throw new Exception("Failed to connect to the database." + Environment.NewLine + e.Message);
        }
        Hashtable elementsHash = new Hashtable();
        Hashtable publicationsHash = new Hashtable();
        VtdStructure structure; XmlNode oldXml; int i = 0, icount = structures.Count;
        XmlNodeList xmlNodes; string id;
        while (i < icount) {
          structure = structures[i];
          // The structure id is placed inside the XPath in quotes. No matching node means the
          // structure is new.
          oldXml = xmlDoc.SelectSingleNode(string.Format("//Structures/Structure[@id='{0}']", structure.Id));
          if (oldXml == null) {
            structure.SqlInsert(c);
          } else {
            structure.SqlUpdate(c, oldXml);
          }
          // Flattens every element and publication under the structure into tables keyed by id.
          // Hashtable.Add throws on a repeated id, which rolls back the whole save.
          this.collectAllElements(structure.Elements, elementsHash);
          this.collectAllPublications(structure.Elements, publicationsHash);
          this.collectAllPublications(structure, publicationsHash);
          i++;
        }
        // Deletes any snapshot structure whose id is gone from memory.
        xmlNodes = xmlDoc.SelectNodes("//Structures/Structure");
        i = 0; var iLen = xmlNodes.Count;
        while (i < iLen) {
          id = xmlNodes[i].Attributes["id"].Value;
          if (!structures.Contains(id)) {
            VtdStructure.SqlDelete(c, id);
          }
          i++;
        }
        VtdElement element;
        // Hashtable order is unspecified, so elements are inserted or updated in no set order
        // relative to their parents.
        IDictionaryEnumerator ie = elementsHash.GetEnumerator();
        while (ie.MoveNext()) {
          element = (VtdElement)ie.Value;
          oldXml = xmlDoc.SelectSingleNode(string.Format("//Elements/Element[@id='{0}']", element.Id));
          if (oldXml == null) {
            element.SqlInsert(c);
          } else {
            element.SqlUpdate(c, oldXml);
          }
        }
        // '//' matches Elements/Element nodes at any depth of the snapshot, not only at the top.
        xmlNodes = xmlDoc.SelectNodes("//Elements/Element");
        i = 0; iLen = xmlNodes.Count;
        while (i < iLen) {
          id = xmlNodes[i].Attributes["id"].Value;
          if (!elementsHash.ContainsKey(id)) {
            VtdElement.SqlDelete(c, id);
          }
          i++;
        }
        ie = publicationsHash.GetEnumerator();
        while (ie.MoveNext()) {
          VtdPublication publication = (VtdPublication)ie.Value;
          oldXml = xmlDoc.SelectSingleNode(string.Format("//Publications/Publication[@id='{0}']", publication.Id));
          if (oldXml == null) {
            publication.SqlInsert(c);
          } else {
            publication.SqlUpdate(c, oldXml);
          }
        }
        xmlNodes = xmlDoc.SelectNodes("//Publications/Publication");
        i = 0; iLen = xmlNodes.Count;
        while (i < iLen) {
          id = xmlNodes[i].Attributes["id"].Value;
          if (!publicationsHash.ContainsKey(id)) {
            VtdPublication.SqlDelete(c, id);
          }
          i++;
        }
        t.Commit();
      } catch (Exception e) {
        if (t != null) {
          t.Rollback();
        }
        throw e;
      } finally {
        if (cn != null) {
          cn.Dispose();
        }
      }
      this.setDatabaseXml();
    }
    /// <summary>
    /// Depth-first walk that adds each element and all its descendants, keyed by id.
    /// </summary>
    private void collectAllElements(VtdElementCollection elements, Hashtable elementsHash) {
      VtdElement element;
      var k = 0; var kcount = elements.Count;
      while (k < kcount) {
        element = elements[k];
        elementsHash.Add(element.Id, element);
        this.collectAllElements(element.Elements, elementsHash);
        k++;
      }
    }
    /// <summary>
    /// Adds only the structure's own publications. Those under elements come from the other
    /// overload.
    /// </summary>
    private void collectAllPublications(VtdStructure structure, Hashtable publicationsHash) {
      VtdPublication publication;
      var k = 0; var kcount = structure.Publications.Count;
      while (k < kcount) {
        publication = structure.Publications[k];
        publicationsHash.Add(publication.Id, publication);
        k++;
      }
    }
    /// <summary>
    /// Adds each element's publications, then recurses into its child elements.
    /// </summary>
    private void collectAllPublications(VtdElementCollection elements, Hashtable publicationsHash) {
      VtdElement element; VtdPublication publication;
      var i = 0; var icount = elements.Count;
      while (i < icount) {
        element = elements[i];
        var k = 0; var kcount = element.Publications.Count;
        while (k < kcount) {
          publication = element.Publications[k];
          publicationsHash.Add(publication.Id, publication);
          k++;
        }
        this.collectAllPublications(element.Elements, publicationsHash);
        i++;
      }
    }
    /// <summary>
    /// Serializes the whole object into a string and stores it and its hash as the baseline for
    /// Save and IsDirty. Then each structure refreshes its own hash. Being public, it lets callers
    /// set a baseline without loading.
    /// </summary>
    public void setDatabaseXml() {
      try {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        XmlSerializer ser = new XmlSerializer(this.GetType());
        ser.Serialize(new StringWriter(sb), this);
        this.databaseXml = sb.ToString();
        this.databaseXmlHash = this.databaseXml.GetHashCode();
        int i = 0, icount = structures.Count;
        while (i < icount) {
          structures[i].UpdateHash();
          i++;
        }
      } catch (Exception e) {
        throw new Exception("Failed to create database xml." + Environment.NewLine + e.Message, e);
      }
    }
    /// <summary>
    /// Searches structures in order and returns the first match. A null or empty id returns null
    /// without searching.
    /// </summary>
    public VtdElement GetElementById(string id) {
      if (id == null || id.Length == 0) {
        return null;
      }
      VtdElement element;
      int i = 0, icount = structures.Count;
      while (i < icount) {
        element = structures[i].GetElementById(id);
        if (element != null) {
          return element;
        }
        i++;
      }
      return null;
    }
    /// <summary>
    /// Maps each structure id to its title in lcid and leaves out structures without that language.
    /// For example, if S1 has lcid a and S2 does not, asking for a yields only S1.
    /// </summary>
    public NameValueCollection GetAvailableStructureTitles(string lcid) {
      var i = 0; var iLen = structures.Count;
      NameValueCollection titles = new NameValueCollection();
      VtdStructure structure;
      while (i < iLen) {
        structure = structures[i];
        if (structure.Attributes.Contains(lcid)) {
          titles.Add(structure.Id, structure.Attributes[lcid].Title);
        }
        i++;
      }
      return titles;
    }
  }
}
