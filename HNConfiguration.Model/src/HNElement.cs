/*
 * Abstract base for configuration elements that form a tree, each holding a named attribute
 * collection, an ordered child collection and a set of check results. Subclass constructors read
 * an XmlNode through LoadAttributes and AddChild. FinishParsing then links every child to its
 * parent and stores a fingerprint hash built from the tag, the enabled flag, the non-empty
 * attributes and the position and Id of each child. HashChanged recomputes that fingerprint across
 * the subtree to report edits, and Write serialises the subtree and refreshes the same hash. The
 * child mutators compare XPath strings so that a node can only be attached directly below the
 * element whose path it extends.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace HNConfiguration.Model
{
	/// <summary>
	/// Diese Klasse stellt eine Konfigurationsbasis dar.
	/// </summary>
	public abstract class HNElement: HNNode
	{
		/// <summary>
		/// Prefix of the tag under which a switched-off element is stored.
		/// </summary>
		public const string DisabledPrefix = "Disabled_";
		/// <summary>
		/// Holds the same value as DisabledPrefix under a second name, so code using either name
		/// writes and recognises the same tag prefix.
		/// </summary>
		public const string DISABLEDELEMENTPREFIX = DisabledPrefix;

		#region instance variables

		/// <summary>
		/// Subclass constructors declare their known attributes here, and subclass properties read
		/// them by name.
		/// </summary>
		protected HNAttributeCollection attributes;
		/// <summary>
		/// Ordered children, comment and unknown nodes included; this order is the order in which
		/// they are written and hashed.
		/// </summary>
		protected HNNodeCollection      children;
		protected HNElementCheckInfoCollection checkInfos;

		#endregion

		#region construction and cleaning up

		internal HNElement()
		{
			this.attributes = new HNAttributeCollection();
			this.children   = new HNNodeCollection();
			// The check info collection is given this element as its owner.
			this.checkInfos = new HNElementCheckInfoCollection(this);
		}

		#endregion

		#region public properties

		/// <summary>
		/// True as soon as one child is neither a comment nor an unknown node; an element with no
		/// children, or with only those two kinds, gives false.
		/// </summary>
		public bool HasValidChildren
		{
			get
			{
				for(int c = 0, cnt = this.children.Count; c < cnt; c++)
				{
					if(!(this.children[c] is HNComment || this.children[c] is HNUnknownNode))
						return true;
				}
				return false;
			}
        }

        public void RemoveAll()
        {
            this.children.RemoveAll();
        }

		/// <summary>
		/// Replacing the collection drops the attributes the subclass constructor declared. The
		/// indexer returns null for a missing name, so subclass accessors such as Value would then
		/// fail on the missing entry.
		/// </summary>
		public HNAttributeCollection Attributes
		{
			get{ return this.attributes; }
			set{ this.attributes = value; }
		}

		public HNNode[] AllChildren
		{
			get{ return this.children.AllNodes; }
		}

		public string[] AllChildIds
		{
			get{ return this.children.AllIds; }
		}

		public HNElementCheckInfoCollection CheckInfos
		{
			get{ return this.checkInfos; }
		}

		/// <summary>
		/// Retrives the xml document of all check infos.
		/// </summary>
		public string CheckInfoXml
		{
			// The order matters: earlier results are first cleared across the enabled subtree,
			// then this element and its enabled descendants are checked, and only then are the
			// collected infos serialised into the returned string.
			get
			{
				StringBuilder sb = new StringBuilder();
				StringWriter sw = new StringWriter(sb);
				XmlTextWriter xwriter = new XmlTextWriter(sw);

				xwriter.WriteStartDocument();
				this.clearCheckInfo();
				this.check();
				this.checkChildren();
				this.checkInfos.ToXml(xwriter);

				return sb.ToString();
			}
		}

        #endregion

        #region public methods

		/// <summary>
		/// Load the attributes of the specified node.
		/// </summary>
		/// <param name="cfgNode">The XmlNode to parse.</param>
		internal void LoadAttributes(XmlNode cfgNode)
		{
			// Attributes are keyed by their local name, so any namespace prefix on the XML
			// attribute is ignored.
			XmlAttributeCollection aC = cfgNode.Attributes;
			for(int a = 0, cA = aC.Count; a < cA; a++)
			{
				String name = aC[a].LocalName;
				// Names the subclass did not declare are added as nullable with the pattern ".*",
				// while declared names keep their own nullability and pattern and only take the
				// new value. Because "&amp;" is replaced after "&lt;" and "&gt;", a value
				// "&amp;lt;" becomes "&lt;" and not "<".
				if(this.attributes[name] == null)
					this.attributes.Add
					(new HNAttribute(name, true, ".*", aC[a].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"")));
				else
					this.attributes[name].Value = aC[a].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"");
			}
		}

        /// <summary>
        /// Write the element into an xml fragment.
        /// </summary>
        internal override void Write(XmlTextWriter writer)
        {
              // The hash text is built from the same pieces as in FinishParsing and HashChanged,
              // so after a write HashChanged reports no change here until the element is edited.
              // For the tag Smtp, enabled, with Server='mail' and one child with Id id1a, the text
              // is "SmtpTrue Server='mail'0id1a".
              StringBuilder hashValue = new StringBuilder();
            hashValue.Append(this.TagName).Append(this.isEnabled);

            // A disabled element is written under "Disabled_" plus its tag, and the parsing
            // constructors use that prefix to set IsEnabled back to false.
            writer.WriteStartElement((this.isEnabled ? "" : DisabledPrefix) + this.TagName);

            HNAttribute attr = null;
            string[] atNames = this.attributes.AllAttributeNames;
            {
                for(int i = 0, cnt = atNames.Length; i < cnt; i++)
                {
                    string atName = atNames[i];
                    attr = this.attributes[atName];
                    // A nullable attribute with an empty value is neither written nor hashed, so
                    // it does not appear in the output.
                    if(!(attr.IsNullable && attr.Value == ""))
                    {
                        writer.WriteAttributeString(atName, attr.Value);
                        hashValue.Append(" ").Append(attr.Name).Append("='").Append(attr.Value).Append("'");
                    }
                }
            }

            // Each child writes its own subtree, and its position and Id enter this hash. Because
            // Ids are random per instance, replacing a child with a clone also changes the hash.
            for (int i = 0, cnt = this.children.Count; i < cnt; i++)
            {
                hashValue.Append(i).Append(this.children[i].Id);
                this.children[i].Write(writer);
            }
 
			this.hashCode = hashValue.ToString().GetHashCode();

            writer.WriteEndElement();
        }

		/// <summary>
		/// Called once the tree is built. Each child gets this element as parent before its own
		/// FinishParsing runs, and the stored hash becomes the baseline that HashChanged compares
		/// against.
		/// </summary>
		internal override void  FinishParsing()
		{
			StringBuilder hashValue = new StringBuilder();
			hashValue.Append(this.TagName).Append(this.isEnabled);

			HNAttribute attr = null;
			string[] atNames = this.attributes.AllAttributeNames;
			for(int i = 0, cnt = atNames.Length; i < cnt; i++)
			{
				attr = this.attributes[atNames[i]];
				if(!(attr.Value == "" && attr.IsNullable))
				{
					hashValue.Append(" ").Append(attr.Name).Append("='").Append(attr.Value).Append("'");
				}
			}

			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				hashValue.Append(i).Append(this.children[i].Id);
                this.children[i].parentNode = this;
                this.children[i].FinishParsing();
			}

			this.hashCode = hashValue.ToString().GetHashCode();
		}

		/// <summary>
		/// Recomputes the fingerprint without storing it. The |= operator still evaluates every
		/// child, so all descendants are visited even after a change is found. The result is true
		/// if this element or any descendant differs from its stored hash.
		/// </summary>
		internal override bool HashChanged()
		{
			bool changed = false;
			StringBuilder hashValue = new StringBuilder();
			hashValue.Append(this.TagName).Append(this.isEnabled);

			HNAttribute attr = null;
			string[] atNames = this.attributes.AllAttributeNames;
			for(int i = 0, cnt = atNames.Length; i < cnt; i++)
			{
				attr = this.attributes[atNames[i]];
				if(!(attr.Value == "" && attr.IsNullable))
				{
					hashValue.Append(" ").Append(attr.Name).Append("='").Append(attr.Value).Append("'");
				}
			}

			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				hashValue.Append(i).Append(this.children[i].Id);
				changed |= this.children[i].HashChanged();
			}

			int hValue = hashValue.ToString().GetHashCode();
			changed |= hValue != this.hashCode;

			return changed;
		}
        #endregion

        #region public methods regarding children
		/// <summary>
		/// Depth-first search in child order: each child is compared before its own subtree is
		/// searched, so the first match in document order wins. This element itself is never
		/// matched, and null is returned when no descendant has the Id.
		/// </summary>
		public HNNode SearchNode(string childId)
		{
			for(int i = 0, c = this.children.Count; i < c; i++)
			{
				HNNode child = this.children[i];

				if(child.Id == childId)
					return child;

				if(child is HNElement)
				{
					HNNode tempNode = ((HNElement)child).SearchNode(childId);
					if(tempNode != null)
						return tempNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Gives the position among direct children, looked up by Id; the other methods here treat
		/// a value above -1 as present.
		/// </summary>
		public int IndexOf(HNNode hnNode)
		{
			return this.children.IndexOf(hnNode.Id);
		}

		/// <summary>
		/// The XPath test accepts only direct children. With this path /A/B, a node at /A/B/C
		/// passes because the text after the separator, "C", holds no slash. A node at /A/B/C/D
		/// gives "C/D", with a slash at position 1, and is refused with false. Index and duplicate
		/// failures throw instead of returning false.
		/// </summary>
		public bool InsertChild(int index, HNNode hnNode)
		{
			if(!hnNode.XPath.StartsWith(this.XPath))
				return false;

			if(hnNode.XPath.Length <= this.XPath.Length || hnNode.XPath.Substring(this.XPath.Length + 1).IndexOf("/") > 0)
				return false;

			// Valid indexes run from 0 to Count-1, so with no children every index throws and
			// AddChild has to add the first child.
			if(index < 0 || index > this.children.Count-1)
				throw new System.ArgumentException("Array index out of bounds.", "index");

			if(this.children.IndexOf(hnNode.Id) > -1)
				throw new System.ArgumentException("Node is already part of the collection.", "hnNode");

			this.children.Insert(index, hnNode);
			hnNode.parentNode = this;
            return true;
		}

		public bool AddChild(HNNode hnNode)
		{
			// Comment and unknown nodes skip the path test and can be added to any element.
			if(!(hnNode is HNComment || hnNode is HNUnknownNode))
			{
				if(!hnNode.XPath.StartsWith(this.XPath))
					return false;

                if (hnNode.XPath.Length <= this.XPath.Length || hnNode.XPath.Substring(this.XPath.Length + 1).IndexOf("/") > 0)
                    return false;
			}

			// if hnNode is already part of this collection -> remove it
			if(this.children.IndexOf(hnNode.Id) > -1)
				this.children.Remove(hnNode);

			// A node that was already present is removed just above, so adding it again moves it
			// to the end instead of duplicating it.
			this.children.Add(hnNode);
			hnNode.parentNode = this;
            return true;
		}

		/// <summary>
		/// Returns false only when the path test fails; a node that is not a child still yields
		/// true. Unlike in AddChild, the path test also applies to comments and unknown nodes.
		/// </summary>
		public bool RemoveChild(HNNode hnNode)
		{
			if(!hnNode.XPath.StartsWith(this.XPath))
				return false;

			if(hnNode.XPath.Length <= this.XPath.Length || hnNode.XPath.Substring(this.XPath.Length + 1).IndexOf("/") > 0)
				return false;

			if(this.children.IndexOf(hnNode.Id) > -1)
			{
				this.children.Remove(hnNode);
				hnNode.parentNode = null;
			}

			return true;
		}

		/// <summary>
		/// Steps the child one place toward the start. With skipComments it keeps stepping while
		/// the node returned by MoveUp is a comment or unknown node, so the child jumps over such
		/// nodes. It returns false when MoveUp returns null. With moveOnlyOverSameType, if the node
		/// returned last has a different XPath, one MoveDown call reverses that step and false is
		/// returned.
		/// </summary>
		public bool MoveChildUp(string childId, bool skipComments, bool moveOnlyOverSameType)
		{
			HNNode child;

			// move child
			do
			{
				child = this.children.MoveUp(childId);
			} while(child != null && skipComments && (child is HNComment || child is HNUnknownNode));

			if(child == null)
				return false;

			if(moveOnlyOverSameType && this.children[childId].XPath != child.XPath)
			{
				this.children.MoveDown(childId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Works like MoveChildUp but toward the end of the list, reversing a step with MoveUp.
		/// </summary>
		public bool MoveChildDown(string childId, bool skipComments, bool moveOnlyOverSameType)
		{
			HNNode child;

			// move child
			do
			{
				child = this.children.MoveDown(childId);
			} while(child != null && skipComments && (child is HNComment || child is HNUnknownNode));

			if(child == null)
				return false;

			if(moveOnlyOverSameType && this.children[childId].XPath != child.XPath)
			{
				this.children.MoveUp(childId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Collects the direct comment children in child order; comments deeper in the tree are not
		/// included.
		/// </summary>
		public HNComment[] AllCommentNodes
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is HNComment)
						list.Add(this.children[i]);
				return (HNComment[])list.ToArray(typeof(HNComment));
			}
		}

		/// <summary>
		/// Goes through AddChild, so the path test is skipped and a comment that is already present
		/// moves to the end; the result is discarded.
		/// </summary>
		public void AddComment(HNComment hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// The result of RemoveChild is discarded, so a refused removal gives no signal.
		/// </summary>
		public void RemoveComment(HNComment hnElement)
		{
			RemoveChild(hnElement);
		}
        #endregion

        #region Check-Methode
		/// <summary>
		/// Each element type implements this to add its findings to CheckInfos; CheckInfoXml calls
		/// it after clearCheckInfo.
		/// </summary>
		protected abstract void check();

		/// <summary>
		/// Runs check on every enabled child element and then recurses into it. A disabled element
		/// is skipped together with its whole subtree, and comments and unknown nodes take no part.
		/// </summary>
		protected void checkChildren()
		{
			for(int i = 0, cnt = this.children.Count; i < cnt;i++)
			{
				if(this.children[i] is HNElement)
				{
					HNElement cElement = (HNElement)this.children[i];
					if(cElement.IsEnabled)
					{
						cElement.check();
						cElement.checkChildren();
					}
				}
			}
		}
		
		/// <summary>
		/// Clears this element's infos and those of its enabled descendants, following the same
		/// enabled-only walk as checkChildren so that both reach the same elements.
		/// </summary>
		protected void clearCheckInfo()
		{
			this.checkInfos.Clear();
			for(int i = 0, cnt = this.children.Count; i < cnt;i++)
			{
				if(this.children[i] is HNElement)
				{
					HNElement cElement = (HNElement)this.children[i];
					if(cElement.IsEnabled)
					{
						cElement.clearCheckInfo();
					}
				}
			}
		}
        #endregion

        #region Remove-Methoden
		/// <summary>
		/// By default removal is allowed for any path; subclasses can override this to refuse.
		/// </summary>
		public virtual bool AllowRemoveChildren(string childElementPath)
		{
			return true;
		}
        #endregion

        #region Synchronize-Methode
        /// <summary>
        /// Synchronize this element with the specified one.
        /// </summary>
        /// <param name="hnElement">The element to synchronize.</param>
        public void Synchronize(HNElement hnElement)
        {
            // synchronize element attributes
            for (int i = 0, cnt = hnElement.attributes.Count; i < cnt; i++)
            {
                // An attribute of the other element is added when IndexOf finds no match here and
                // it is not an empty nullable one. Attributes that already exist keep their
                // current values.
                HNAttribute attr = hnElement.attributes[i];
                if (Attributes.IndexOf(attr) == -1 && (attr.Value != "" || !attr.IsNullable))
                    Attributes.Add(attr);
            }

            // Only child elements are merged; comments and unknown nodes of the other element are
            // ignored.
            for (int i = 0, cnt = hnElement.children.Count; i < cnt; i++)
            {
                if(hnElement.children[i] is HNElement)
                {
	                HNElement cElement = (HNElement)hnElement.children[i];
	                bool found = false;
	                // The first child element here with the same tag name absorbs the other's
	                // child recursively. If the other element has two children with one tag and
	                // this element has one, both merge into that single child.
	                for(int e = 0, cntE = this.children.Count; e < cntE && !found; e++)
	                {
		                if(this.children[e] is HNElement)
		                {
			                HNElement eElement = (HNElement)this.children[e];
			                if(eElement.TagName == cElement.TagName)
			                {
				                eElement.Synchronize(cElement);
				                found = true;
			                }
		                }
	                }
	                // Unmatched child elements go straight into the collection without AddChild,
	                // so no path test runs and their parentNode is not set here.
	                if(!found)
		                this.children.Add(cElement);
                }
            }
        }
		#endregion
	}
}
