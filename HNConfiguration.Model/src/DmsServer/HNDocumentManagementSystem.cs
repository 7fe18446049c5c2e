/*
 * Wraps the DocumentManagementSystem configuration element as an editable object with four string
 * attributes. The default constructor registers those attributes with empty defaults. The XmlNode
 * constructor chains to it, takes the enabled flag from the node name, fills attribute values from
 * the node and keeps every child as a comment or unknown-node wrapper. Clone builds a fresh
 * instance and copies state into it. check reports errors only for the publication info directory
 * and the field mapping file, and only while the element is enabled.
 */
using System;
using System.IO;
using System.Xml;
using System.Security;
using System.Security.Cryptography;

namespace HNConfiguration.Model.DmsServer
{
	public class HNDocumentManagementSystem : HNElement
	{
        public const string ElementName = "DocumentManagementSystem";
        public const string ElementPath = @"/DallemexConfiguration/DmsServer/DocumentManagementSystem";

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
		
		// DocumentManagementSystem attribute "PubInfoDirectory"
        public string PubInfoDirectory
        {
            get
            {
                // The name used here must match the one registered in the constructor, since the
                // attribute is looked up by that string.
                return attributes["PubInfoDirectory"].Value;
            }
            set
            {
                attributes["PubInfoDirectory"].Value = value;
            }
        }

        // DocumentManagementSystem attribute "FieldMappingFile"
        public string FieldMappingFile
        {
            get
            {
                return attributes["FieldMappingFile"].Value;
            }
            set
            {
                attributes["FieldMappingFile"].Value = value;
            }
        }

        // DocumentManagementSystem attribute "InternalServerName"
        public string InternalServerName
        {
            get
            {
                return attributes["InternalServerName"].Value;
            }
            set
            {
                attributes["InternalServerName"].Value = value;
            }
        }

        // DocumentManagementSystem attribute "ExternalServerName"
        public string ExternalServerName
        {
            get
            {
                return attributes["ExternalServerName"].Value;
            }
            set
            {
                attributes["ExternalServerName"].Value = value;
            }
        }

        public HNDocumentManagementSystem()
        {
            // Each attribute uses AnyPattern, which accepts any string including the empty
            // default, so the Value setter never rejects these values.
            attributes.Add(new HNAttribute("PubInfoDirectory", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("FieldMappingFile", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("InternalServerName", false, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("ExternalServerName", false, HNAttribute.PatternTypes.AnyPattern, ""));
        }

        /// <summary>
        /// Chaining to this() first means the attributes exist before LoadAttributes and the
        /// property getters refer to them by name.
        /// </summary>
        public HNDocumentManagementSystem(XmlNode cfgNode) : this()
        {
            // A null node leaves the element with only the empty defaults and no children.
            if(cfgNode == null)
                return;

            // A node whose local name starts with DisabledPrefix is still fully loaded; it is only
            // flagged, so check later skips it.
            isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);

            LoadAttributes(cfgNode);

            XmlNodeList children = cfgNode.ChildNodes;
            string subNodeName;
            // Every child is wrapped and added in document order and none is dropped; any node
            // other than a comment becomes an HNUnknownNode.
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
        public HNDocumentManagementSystem Clone()
        {
            return (Clone(true) as HNDocumentManagementSystem);
        }

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <param name="deep">true if you want a deep copy, false for a shallow copy.</param>
        /// <returns>A copy of this element.</returns>
        public override HNNode Clone(bool deep)
        {
            HNDocumentManagementSystem copy = new HNDocumentManagementSystem();

            copy.isEnabled = this.isEnabled;

            // The new instance already holds the default attributes from its constructor, so they
            // are cleared first and the copy ends up with only clones of this element's attributes
            // and their current values.
            copy.attributes.Clear();
            for(int i = 0, n = this.attributes.Count; i < n; i++)
                copy.attributes.Add(this.attributes[i].Clone());

            // With deep false the copy has the same attributes and enabled flag but no children.
            if(deep)
            {
                for(int i = 0, n = this.children.Count; i < n; i++)
                    copy.AddChild(this.children[i].Clone(deep));
            }

            return copy;
        }

        #endregion - Exposing Administrative Methods/Properties -

        #region - Handling Quality Assurance -

        protected override void check()
        {
            // Disabled elements produce no check messages at all.
            if(!isEnabled)
                return;

            string message;

            // The empty test comes first, so an unset directory gives the "not set" message rather
            // than "does not exist"; the two messages never appear together.
            if(PubInfoDirectory == "")
            {
                message = "The PubInfoDirectory is not set.";
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
            else if(!Directory.Exists(PubInfoDirectory))
            {
                message = String.Format("The PubInfoDirectory '{0}' does not exist.", PubInfoDirectory);
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
            
            // The mapping file gets the same two-step test, using File.Exists because a file is
            // expected here; InternalServerName and ExternalServerName are never checked.
            if(FieldMappingFile == "")
            {
                message = "The FieldMappingFile is not set.";
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
            else if(!File.Exists(FieldMappingFile))
            {
                message = String.Format("The FieldMappingFile '{0}' does not exist.", FieldMappingFile);
                checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
            }
        }

        #endregion - Handling Quality Assurance -
	}
}
