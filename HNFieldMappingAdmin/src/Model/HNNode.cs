/*
 * Holds an XML document in memory as a tree of HNElement nodes, each with a random Id used for
 * lookup, ordering and change detection. Elements are built recursively from XmlNodes; a "__" name
 * prefix marks an element as disabled, and Write restores the prefix. Change detection hashes a
 * string made of each element's name, enabled flag, attributes, child positions and ids, and text.
 * FinishParsing sets that baseline, HashChanged compares against it, and Write resets it.
 * HNElementCollection stores children by Id and keeps their order in a separate list, and every
 * reordering goes through that list.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin.Model {
  public abstract class HNNode {
    public HNElement parentNode = null;
    public HNElement ParentNode {
      get {
	return parentNode;
      }
    }

    public readonly string Id;
    public abstract HNNodeTypes NodeType { get; }
    public abstract string XPath { get; }
    public abstract void Write(XmlTextWriter writer);
    public HNNode() {   
      // An Id is "id" followed by a hex hash of a new Guid, so the same element gets a different
      // Id each time a file is loaded.
      Id = "id" + Guid.NewGuid().ToString().GetHashCode().ToString("x");
    }
  }

  public  class HNElement : HNNode {
    public const string DisabledPrefix = "__";

    protected string name;
    public string Name {
      get {
	return name;
      }
    }

    private string xPath = "";
    public override HNNodeTypes NodeType {
      get {
	return HNNodeTypes.Element;
      }
    }
    public override string XPath {
      get {
	return xPath;
      }
    }

    protected bool isEnabled = true;
    public bool IsEnabled {
      get {
	return isEnabled;
      }
      set {
	isEnabled = value;
      }
    }

    protected HNAttributeCollection attributes;
    public HNAttributeCollection Attributes {
      get {
	return attributes;
      }
      set {
	attributes = value;
      }
    }
    
    protected HNElementCollection children;
    public HNElementCollection Children {
      get {
	return children;
      }
    }
    public HNElement[] AllChildren {
      get {
	return children.AllElements;
      }
    }
    public string[] AllChildIds {
      get {
	return children.AllIds;
      }
    }

    protected string innerText;
    public string InnerText {
      get {
	return innerText;
      }
      set {
	innerText = value == null ? "" : value;
      }
    }

    public bool HasValidChildren {
      get {
	return children.Count > 0;
      }
    }

    protected int hashCode;
    public HNElement(string name, HNElement parent) {
      parentNode = parent;
      
      this.name = name;
      // XPath is fixed here from the parent's XPath and the name, for example "/config/field"
      // under "/config". It is not updated if the element later moves to another parent.
      xPath = String.Format("{0}/{1}", parentNode == null ? "" : parentNode.xPath, this.name);

      attributes = new HNAttributeCollection();
      children = new HNElementCollection();
      innerText = "";
    }

    public HNElement(XmlNode xmlNode, HNElement parent) {
      parentNode = parent;

      // A name such as "__field" gives a disabled element named "field" whose XPath ends in
      // "/field", so enabled and disabled siblings share an XPath.
      isEnabled = !xmlNode.LocalName.StartsWith(DisabledPrefix);
      name = isEnabled ? xmlNode.LocalName : xmlNode.LocalName.Substring(DisabledPrefix.Length); 
      xPath = String.Format("{0}/{1}", parentNode == null ? "" : parentNode.xPath, name);

      attributes = new HNAttributeCollection();
      children = new HNElementCollection();

      loadAttributes(xmlNode);
      // Child elements are built recursively with this element as parent. Text and whitespace
      // nodes are concatenated into innerText in document order. Other node types, such as
      // comments, are dropped and so are not written by Write.
      XmlNodeList childNodes = xmlNode.ChildNodes;
      for (int i = 0, ic = childNodes.Count; i < ic; i++) {
	switch (childNodes[i].NodeType) {
	case XmlNodeType.Attribute:
	  break;
	case XmlNodeType.Element:
	  children.Add(new HNElement(childNodes[i], this));
	  break;
	case XmlNodeType.Text:
	case XmlNodeType.Whitespace:
	case XmlNodeType.SignificantWhitespace:
	  innerText += childNodes[i].Value;
	  break;
	default:
	  break;
	}
      }
    }

    /// <summary>
    /// Searches the subtree depth-first, this element included, and returns the first element whose
    /// Id matches, or null when none does.
    /// </summary>
    public HNElement SearchById(string childId) {
      if (childId == null) {
	return null;
      }
      if (Id == childId) {
	return this;
      }
      HNElement hnChild = null;
      for (int i = 0, c = children.Count; i < c; i++) {
	hnChild = children[i];
	if (hnChild.Id == childId) {
	  return hnChild;
	}
	hnChild = hnChild.SearchById(childId);
	if (hnChild != null) {
	  return hnChild;
	}
      }
      return null;
    }

    public HNElement[] GetAllChildrenByName(string name) {
      return children.GetAllElementsByName(name);
    }
      
    /// <summary>
    /// The copy gets a new Id and the same parent and XPath, but is not added to any child
    /// collection. Attributes are always cloned, children only when deep is true. Its baseline hash
    /// stays unset until FinishParsing or Write runs on it.
    /// </summary>
    public HNElement Clone(bool deep) {
      HNElement newElement = new HNElement(name, parentNode);
      newElement.isEnabled = isEnabled;
      newElement.innerText = innerText;
      for (int i = 0, c = attributes.Count; i < c; i++) {
	newElement.attributes.Add(attributes[i].Clone());
      }
      if (deep) {
	for (int i = 0, c = children.Count; i < c; i++) {
	  newElement.children.Add(children[i].Clone(deep));
	}
      }
      return newElement;
    }

    private void loadAttributes(XmlNode xmlNode) {
      XmlAttributeCollection xmlAttributes = xmlNode.Attributes; 
      // An attribute whose local name is already loaded, such as the same name under two prefixes,
      // overwrites the earlier value instead of adding a second entry.
      for (int i = 0, c = xmlAttributes.Count; i < c; i++) {
	string key = xmlAttributes[i].LocalName;
	if (attributes[key] == null) {
	  // Values are unescaped once more after XML parsing, so a value whose text is "&amp;lt;"
	  // comes out as "<".
	  attributes.Add(new HNAttribute(key, true, xmlAttributes[i].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"")));
	}
	else {
	  attributes[key].Value = xmlAttributes[i].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\""); 
	}
      }
    }

    /// <summary>
    /// Besides recording the baseline hash, this points each child's parentNode at this element, so
    /// it must run on the root after loading and before IsModified is read. The string built here
    /// must match the ones in HashChanged and Write, or an unchanged tree reports as modified.
    /// </summary>
    public void FinishParsing() {
      StringBuilder buffer = new StringBuilder();
      buffer.Append(name).Append(isEnabled);
      for (int i = 0, c = attributes.Count; i < c; i++) {
	HNAttribute hnAttribute = attributes[i];
	// An empty nullable attribute is left out, so it hashes the same as an absent one.
	if (hnAttribute.IsNullable && hnAttribute.Value == "") continue;
	buffer.Append(" ").Append(hnAttribute.Name).Append("='").Append(hnAttribute.Value).Append("'");
      }

      for (int i = 0, c = children.Count; i < c; i++) {
		  // Appending the position and Id means that adding, removing or reordering children
		  // changes this element's hash, even though each child keeps its own hash.
		  buffer.Append(i).Append(children[i].Id);
		  children[i].parentNode = this;
		  children[i].FinishParsing();
      }

      buffer.Append(innerText);
      hashCode = buffer.ToString().GetHashCode();
    }

    public bool HashChanged() {
      bool changed = false;

      StringBuilder buffer = new StringBuilder();

      buffer.Append(name).Append(isEnabled);
      for (int i = 0, c = attributes.Count; i < c; i++) {
	HNAttribute hnAttribute = attributes[i];
	if (hnAttribute.IsNullable && hnAttribute.Value == "") continue;
	buffer.Append(" ").Append(hnAttribute.Name).Append("='").Append(hnAttribute.Value).Append("'");
      }
      for (int i = 0, c = children.Count; i < c; i++) {
	buffer.Append(i).Append(children[i].Id);
	changed |= children[i].HashChanged();
      }

      buffer.Append(innerText);

      int newHashCode = buffer.ToString().GetHashCode();
      changed |= (newHashCode != hashCode);

      return changed;
    }

    /// <summary>
    /// Writes the element and its subtree and, as a side effect, resets hashCode to the written
    /// state, so IsModified is false after a save. Every attribute is passed to its own Write; the
    /// filter for empty nullable attributes only shapes the hash string.
    /// </summary>
    public override void Write(XmlTextWriter writer) {
      StringBuilder buffer = new StringBuilder();
      buffer.Append(name).Append(isEnabled);
      writer.WriteStartElement((isEnabled ? "" : DisabledPrefix) + name);
      for (int i = 0, c = attributes.Count; i < c; i++) {
	HNAttribute hnAttribute = attributes[i];
	if (!hnAttribute.IsNullable || hnAttribute.Value != "") {
	  buffer.Append(" ").Append(hnAttribute.Name).Append("='").Append(hnAttribute.Value).Append("'");
	}
	hnAttribute.Write(writer);
      }
      for (int i = 0, c = children.Count; i < c; i++) {
	buffer.Append(i).Append(children[i].Id);
	children[i].Write(writer);
      }

      buffer.Append(innerText);
      if (innerText != "") {
	writer.WriteString(innerText);
      }
      hashCode = buffer.ToString().GetHashCode();

      writer.WriteEndElement();
    }

    public int IndexOf(HNElement hnElement) {
      return children.IndexOf(hnElement.Id);
    }

    /// <summary>
    /// Accepts only elements whose XPath is exactly one level below this one and returns false
    /// otherwise: under "/a/b", "/a/b/c" is accepted and "/a/b/c/d" rejected. index must be an
    /// existing position, 0 to Count-1, so this method cannot append; AddChild does that.
    /// </summary>
    public bool InsertChild(int index, HNElement hnElement) {
      if (!hnElement.XPath.StartsWith(XPath)) {
	return false;
      }
      if (hnElement.XPath.Length <= XPath.Length || hnElement.XPath.Substring(XPath.Length + 1).IndexOf("/") > 0) {
	return false;
      }
      if (index < 0 || children.Count-1 < index) {
	throw new ArgumentException("Array index out of bounds.", "index");
      }
      if (children.IndexOf(hnElement.Id) > -1) {
	throw new ArgumentException("Node is already part of the collection.", "hnNode");
      }
      children.Insert(index, hnElement);
      hnElement.parentNode = this;
      return true;
    }

    public bool AddChild(HNElement hnElement) {
      if (!hnElement.xPath.StartsWith(xPath)) {
	return false;
      }
      if (hnElement.xPath.Length <= xPath.Length || hnElement.xPath.Substring(xPath.Length + 1).IndexOf("/") > 0) {
	return false;
      }
      // An element that is already a child is removed and re-added, so calling this on an existing
      // child moves it to the end.
      if (children.IndexOf(hnElement.Id) > -1) {
	children.Remove(hnElement);
      }
      children.Add(hnElement);
      hnElement.parentNode = this;
      return true;
    }

    public bool RemoveChild(HNElement hnElement) {
      if (!hnElement.XPath.StartsWith(XPath)) {
	return false;
      }
      if (hnElement.XPath.Length <= XPath.Length || hnElement.XPath.Substring(XPath.Length + 1).IndexOf("/") > 0) {
	return false;
      }
      // Returns true whenever the level check passes, whether or not the element was a child.
      if (children.IndexOf(hnElement.Id) > -1) { 
	children.Remove(hnElement);
	hnElement.parentNode = null;
      }
      return true;
    }
    
    /// <summary>
    /// Returns false only when the element is not a child. An index past the end is clamped to the
    /// last position.
    /// </summary>
    public bool MoveChildTo(HNElement hnElement, int index) {
      HNElement movedToIndexChild = children.MoveTo(hnElement.Id, index);
      if (movedToIndexChild == null) {
	return false;
      }
      return true;
    }

    public bool MoveChildUp(HNElement hnElement, bool moveOnlyOverSameType) {
      HNElement movedChild = children.MoveUp(hnElement.Id);
      if (movedChild == null) {
	return false;
      }
      // With moveOnlyOverSameType, a swap with a neighbour of a different XPath, such as a "field"
      // stepping over a "group", is undone by the opposite move and reported as false.
      if (moveOnlyOverSameType && hnElement.xPath != movedChild.xPath) {
	children.MoveDown(hnElement.Id);
	return false;
      }
      return true;
    }

    public bool MoveChildDown(HNElement hnElement, bool moveOnlyOverSameType) {
      HNElement movedChild = children.MoveDown(hnElement.Id);
      if (movedChild == null) {
	return false;
      }
      if (moveOnlyOverSameType && hnElement.xPath != movedChild.xPath) {
	children.MoveUp(hnElement.Id);
	return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Lookup by Id lives in the base name/object store, while the ids list alone defines the order.
  /// Moves change only the list; every add and remove updates both, so they stay in step.
  /// </summary>
  public class HNElementCollection : NameObjectCollectionBase {
    private StringCollection ids = new StringCollection();
    public HNElementCollection() {
    }

    /// <summary>
    /// Positions are resolved through ids, so this indexer follows the current order after moves,
    /// not the order in which elements were added.
    /// </summary>
    public HNElement this[int index] {
      get {
	return (HNElement) BaseGet(ids[index]);
      }
    }
    public HNElement this[string id] {
      get {
	return (HNElement) BaseGet(id);
      }
    }

    public string[] AllIds {
      get {
	string[] allIds = new string[ids.Count];
	ids.CopyTo(allIds, 0); 
	return allIds;
      }
    }
    
    public HNElement[] AllElements {
      get {
	HNElement[] allElements = new HNElement[Count];
	for (int i = 0, c = Count; i < c; i++) {
	  allElements[i] = (HNElement) BaseGet(ids[i]);
	}
	return allElements;
      }
    }

    public HNElement[] GetAllElementsByName(string name) {
      System.Collections.ArrayList list = new System.Collections.ArrayList();
      HNElement hnElement; 
      for (int i = 0, c = Count; i < c; i++) {
	hnElement = (HNElement) BaseGet(ids[i]);
	if (hnElement.Name == name) list.Add(hnElement);
      }
      HNElement[] allElements = new HNElement[list.Count];
      list.CopyTo(allElements);
      return allElements;
    }
    
    public void Insert(int index, HNElement hnElement) {
      ids.Insert(index, hnElement.Id);
      BaseAdd(hnElement.Id, hnElement);
    }

    public void Add(HNElement hnElement) {    
      ids.Add(hnElement.Id);
      BaseAdd(hnElement.Id, hnElement);
    }
    
    public int IndexOf(string id) {
      return ids.IndexOf(id);
    }

    /// <summary>
    /// Returns the element that held the target position before the move. With ids [a,b,c],
    /// MoveTo("a", 5) clamps index to 2, returns c and leaves [b,c,a].
    /// </summary>
    public HNElement MoveTo(string id, int index) {
      int idIndex = ids.IndexOf(id);
      // An id that is not in the collection cannot be moved.
      if (idIndex < 0) {
	return null;
      }
      if (index >= Count) {
	index = Count-1;
      }
      HNElement movedToIndex = (HNElement) BaseGet(ids[index]);
      ids.RemoveAt(idIndex);
      ids.Insert(index, id);
      return movedToIndex;
    }

    public HNElement MoveUp(string id) {
      int idIndex = ids.IndexOf(id);
      // An idIndex below 1 covers both an unknown id (-1) and the first position (0), neither of
      // which can move up. The returned element is the neighbour that moved down.
      if (idIndex < 1) {
	return null;
      }
      HNElement movedDown = (HNElement) BaseGet(ids[idIndex-1]); 
      ids[idIndex] = ids[idIndex-1];
      ids[idIndex-1] = id;
      return movedDown;
    }
    
    public HNElement MoveDown(string id) {
      int idIndex = ids.IndexOf(id);
      // Count-2 < idIndex rejects the last position: with three ids, index 2 gives 1 < 2, so null
      // is returned.
      if (idIndex < 0 || Count-2 < idIndex) {
	return null;
      }
      HNElement movedUp = (HNElement) BaseGet(ids[idIndex+1]); 
      ids[idIndex] = ids[idIndex+1];
      ids[idIndex+1] = id;
      return movedUp;
    }

    public void Remove(int index) {
      string id = ids[index];
      ids.RemoveAt(index);
      BaseRemove(id);
    }
    
    public void Remove(string id) {
      ids.Remove(id);
      BaseRemove(id);
    }
    
    public void Remove(HNElement hnElement) {
      ids.Remove(hnElement.Id);
      BaseRemove(hnElement.Id);
    }
  }
}
