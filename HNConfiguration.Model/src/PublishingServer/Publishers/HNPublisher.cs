using System;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	/// <summary>
	/// Typed view of one Publisher element; its four attributes accept any text, and problems are
	/// reported by check rather than refused on assignment.
	/// </summary>
	public class HNPublisher : HNElement
	{
        public const string ElementName = "Publisher";
        public const string ElementPath = @"/DallemexConfiguration/PublishingServer/Publishers/Publisher";

        public override string TagName
        {
            get
            {
                return ElementName;
            }
        }

        public override string XPath
        {
            get
            {
                return ElementPath;
            }
        }

		#region - Exposing Administrative Methods/Properties -

        // Publisher attribute "Name"
        public string Name
        {
            get
            {
                return attributes["Name"].Value;
            }
            set
            {
                attributes["Name"].Value = value;
            }
        }

        // Publisher attribute "DatabaseType"
        public string DatabaseType
        {
            get
            {
                return attributes["DatabaseType"].Value;
            }
            set
            {
                attributes["DatabaseType"].Value = value;
            }
        }

        // Publisher attribute "ClassName"
        public string ClassName
        {
            get
            {
                return attributes["ClassName"].Value;
            }
            set
            {
                attributes["ClassName"].Value = value;
            }
        }

        // Publisher attribute "AssemblyFile"
        public string AssemblyFile
        {
            get
            {
                return attributes["AssemblyFile"].Value;
            }
            set
            {
                attributes["AssemblyFile"].Value = value;
            }
        }

        /// <summary>
        /// The attribute order set here is the order the copy in Clone keeps, since Clone rebuilds
        /// the list from this element's own attributes.
        /// </summary>
        public HNPublisher() : base()
        {
            attributes.Add(new HNAttribute("Name", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("DatabaseType", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("ClassName", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("AssemblyFile", false, HNAttribute.PatternTypes.AnyPattern, ""));
        }

        /// <summary>
        /// A null node leaves a default publisher that counts as enabled, with all four attributes
        /// empty.
        /// </summary>
        public HNPublisher(XmlNode cfgNode) : this()
        {
            if(cfgNode == null)
                return;

            // A "Disabled_" prefix on the tag marks a commented-out element; it is still loaded in
            // full so it can be re-enabled later without losing data.
            isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);

            // Attributes are loaded before the children so that the declared attributes already
            // exist to receive the values.
            LoadAttributes(cfgNode);

            XmlNodeList children = cfgNode.ChildNodes;
            string subNodeName;
            for(int i = 0, n = children.Count; i < n; i++)
            {
                subNodeName = children[i].LocalName;
                switch(subNodeName)
                {
                    case "#comment":
                        AddChild(new HNComment(children[i]));
                        break;
                    // Both the live and the disabled tag map to the same type; the type reads its
                    // own prefix to set isEnabled.
                    case "ConstructionRules":
                    case "Disabled_ConstructionRules":
                        AddChild(new HNConstructionRules(children[i]));
                        break;
                    // Unrecognised children are kept as unknown nodes instead of being dropped, so
                    // that they survive a save.
                    default:
                        AddChild(new HNUnknownNode(children[i]));
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a deep copy of this element.
        /// </summary>
        /// <returns>A deep copy of this element.</returns>
        public HNPublisher Clone()
        {
            return (Clone(true) as HNPublisher);
        }

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <param name="deep">true if you want a deep copy, false for a shallow copy.</param>
        /// <returns>A copy of this element.</returns>
        public override HNNode Clone(bool deep)
        {
            // The copy first gets the constructor defaults and then has them cleared, so that
            // attributes loaded from XML are carried over as well.
            HNPublisher copy = new HNPublisher();

            copy.isEnabled = this.isEnabled;

            copy.attributes.Clear();
            for(int i = 0, n = this.attributes.Count; i < n; i++)
                copy.attributes.Add(this.attributes[i].Clone());

            // A shallow copy has the same attributes and enabled state but no children.
            if(deep)
            {
                for(int i = 0, n = this.children.Count; i < n; i++)
                    copy.AddChild(this.children[i].Clone(deep));
            }

            return copy;
        }

        /// <summary>
        /// Returns all child elements named ConstructionRules.
        /// </summary>
        /// <returns>All child elements named ConstructionRules.</returns>
        public HNConstructionRules[] AllConstructionRulesElements
        {
            get
            {
                ArrayList collection = new ArrayList();

                for(int i = 0, n = children.Count; i < n; i++)
                {
                    // Comments and unknown nodes are skipped; only real ConstructionRules children
                    // are returned, disabled ones included.
                    if(children[i] is HNConstructionRules)
                        collection.Add(children[i]);
                }

                return collection.ToArray(typeof(HNConstructionRules)) as HNConstructionRules[];
            }
        }

        /// <summary>
        /// Inserts a HNConstructionRules element to this element at the specified position.
        /// </summary>
        /// <param name="index">The zero-based index at which the HNConstructionRules element should be inserted.</param>
        /// <param name="hnElement">A reference to the HNConstructionRules element.</param>
        public void Insert(int index, HNConstructionRules hnElement)
        {
            InsertChild(index, hnElement);
        }

        /// <summary>
        /// Adds a given HNConstructionRules element to the end this element's child element collection.
        /// </summary>
        /// <param name="hnElement">A reference to the HNConstructionRules element.</param>
        public void Add(HNConstructionRules hnElement)
        {
            AddChild(hnElement);
        }

        /// <summary>
        /// Removes a given HNConstructionRules element from this element's child element collection.
        /// </summary>
        /// <param name="hnElement">A reference to the HNConstructionRules element.</param>
        public void Remove(HNConstructionRules hnElement)
        {
            RemoveChild(hnElement);
        }

        #endregion - Exposing Administrative Methods/Properties -

        #region - Handling Quality Assurance -

        /// <summary>
        /// Disabled publishers are not checked at all, so a missing assembly on a disabled entry
        /// gives no error.
        /// </summary>
        protected override void check()
        {
            if(!isEnabled)
                return;

            string message;

            // An empty path and a path that does not exist are reported separately; File.Exists is
            // only called when a path is set.
            if(this.AssemblyFile == "")
            {
                message = "The AssemblyFile is not set. A publication error may occur.";
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
            else if(!File.Exists(this.AssemblyFile))
            {
                message = String.Format("The AssemblyFile '{0}' does not exist. A publication error may occur.", this.AssemblyFile);
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
        }

        #endregion - Handling Quality Assurance -
	}
}
