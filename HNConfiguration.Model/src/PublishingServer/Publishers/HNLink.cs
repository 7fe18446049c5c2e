/*
 * Wraps a Link element found under a publisher's construction rules and exposes four free-text
 * attributes. Construction, loading from an XmlNode and cloning follow the same sequence as the
 * other elements. Defaults are registered first; then the enabled flag and attribute values come
 * from the node, and each child becomes a comment or unknown-node wrapper. check reports nothing.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Xml;


namespace HNConfiguration.Model.PublishingServer.Publishers
{
	public class HNLink : HNElement
	{
        public const string ElementName = "Link";
        /// <summary>
        /// Absolute path of the element, nested below Publisher, ConstructionRules and
        /// TransformedLinkExternal.
        /// </summary>
        public const string ElementPath = @"/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedLinkExternal/Link";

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

        // Link attribute "Type"
        public string Type
        {
            get
            {
                return attributes["Type"].Value;
            }
            set
            {
                attributes["Type"].Value = value;
            }
        }

        // Link attribute "Rule"
        public string Rule
        {
            get
            {
                return attributes["Rule"].Value;
            }
            set
            {
                attributes["Rule"].Value = value;
            }
        }

        // Link attribute "Connection"
        public string Connection
        {
            get
            {
                return attributes["Connection"].Value;
            }
            set
            {
                attributes["Connection"].Value = value;
            }
        }

        // Link attribute "SearchCondition"
        public string SearchCondition
        {
            get
            {
                return attributes["SearchCondition"].Value;
            }
            set
            {
                attributes["SearchCondition"].Value = value;
            }
        }

        public HNLink() : base()
        {
            // All four use AnyPattern, so every value including empty is accepted; the IsNullable
            // flag passed second is stored on the attribute, but the Value setter only tests the
            // pattern.
            attributes.Add(new HNAttribute("Type", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("Rule", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("Connection", true, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("SearchCondition", true, HNAttribute.PatternTypes.AnyPattern, ""));
        }

        /// <summary>
        /// Chains to this() so the four attributes exist before LoadAttributes fills them from the
        /// node.
        /// </summary>
        public HNLink(XmlNode cfgNode) : this()
        {
            // With a null node the link keeps empty attribute values and no children.
            if(cfgNode == null)
                return;

            isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);

            LoadAttributes(cfgNode);

            XmlNodeList children = cfgNode.ChildNodes;
            string subNodeName;
            // Each child node is wrapped and kept in its original order; none is treated as a
            // Link-specific element.
            for(int i = 0, n = children.Count; i < n; i++)
            {
                subNodeName = children[i].LocalName;
                switch(subNodeName)
                {
                    case "#comment":
                        AddChild(new HNComment(children[i]));
                        break;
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
        public HNLink Clone()
        {
            return (Clone(true) as HNLink);
        }

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <param name="deep">true if you want a deep copy, false for a shallow copy.</param>
        /// <returns>A copy of this element.</returns>
        public override HNNode Clone(bool deep)
        {
            HNLink copy = new HNLink();

            copy.isEnabled = this.isEnabled;

            // The fresh copy's default attributes are removed first, so only clones of this
            // element's attributes, with their current values, remain.
            copy.attributes.Clear();
            for(int i = 0, n = this.attributes.Count; i < n; i++)
                copy.attributes.Add(this.attributes[i].Clone());

            // Children are cloned recursively with the same deep flag; with false the copy has
            // none.
            if(deep)
            {
                for(int i = 0, n = this.children.Count; i < n; i++)
                    copy.AddChild(this.children[i].Clone(deep));
            }

            return copy;
        }

        #endregion - Exposing Administrative Methods/Properties -

        #region - Handling Quality Assurance -

        /// <summary>
        /// No check messages are produced for a link, enabled or not.
        /// </summary>
        protected override void check()
        {
        }

        #endregion - Handling Quality Assurance -
	}
}
