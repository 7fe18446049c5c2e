/*
 * Wraps the BrokenLink element of the publishing server configuration with nine string attributes,
 * several of them constrained by regular expressions. The default constructor registers the
 * attributes with their patterns and defaults. The XmlNode constructor chains to it, sets the
 * enabled flag from the node name, loads attribute values and wraps each child as a comment or
 * unknown node. Clone copies attributes and the flag into a fresh instance, and copies children
 * only when deep. check adds no messages, so validation here rests entirely on the patterns each
 * attribute's Value setter enforces.
 */
using System;
using System.Xml;
using System.Security;
using System.Security.Cryptography;

namespace HNConfiguration.Model.PublishingServer
{
	public class HNBrokenLink : HNElement
	{
        public const string ResponsibleServiceNames = "HN_BLService";
        public const string ElementName = "BrokenLink";
        public const string ElementPath = @"/DallemexConfiguration/PublishingServer/BrokenLink";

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
		
		// BrokenLink attribute "EventLogName"
        public string EventLogName
        {
            get
            {
                // The name must match the one registered in the constructor.
                return attributes["EventLogName"].Value;
            }
            set
            {
                attributes["EventLogName"].Value = value;
            }
        }

        // BrokenLink attribute "EventLogLevel"
        public string EventLogLevel
        {
            get
            {
                return attributes["EventLogLevel"].Value;
            }
            set
            {
                attributes["EventLogLevel"].Value = value;
            }
        }

        // BrokenLink attribute "ServiceSchedule"
        public string ServiceSchedule
        {
            get
            {
                return attributes["ServiceSchedule"].Value;
            }
            set
            {
                attributes["ServiceSchedule"].Value = value;
            }
        }

        // BrokenLink attribute "ServiceStartTime"
        public string ServiceStartTime
        {
            get
            {
                return attributes["ServiceStartTime"].Value;
            }
            set
            {
                attributes["ServiceStartTime"].Value = value;
            }
        }

        // BrokenLink attribute "CheckExternalLinks"
        public string CheckExternalLinks
        {
            get
            {
                return attributes["CheckExternalLinks"].Value;
            }
            set
            {
                attributes["CheckExternalLinks"].Value = value;
            }
        }

        // BrokenLink attribute "CheckOutsideLinks"
        public string CheckOutsideLinks
        {
            get
            {
                return attributes["CheckOutsideLinks"].Value;
            }
            set
            {
                attributes["CheckOutsideLinks"].Value = value;
            }
        }

        // BrokenLink attribute "OutsideLinkTimeout"
        public string OutsideLinkTimeout
        {
            get
            {
                return attributes["OutsideLinkTimeout"].Value;
            }
            set
            {
                attributes["OutsideLinkTimeout"].Value = value;
            }
        }

        // BrokenLink attribute "HttpUrlBrokenLink"
        public string HttpUrlBrokenLink
        {
            get
            {
                return attributes["HttpUrlBrokenLink"].Value;
            }
            set
            {
                attributes["HttpUrlBrokenLink"].Value = value;
            }
        }

        // BrokenLink attribute "SendErrorMailTo"
        public string SendErrorMailTo
        {
            get
            {
                return attributes["SendErrorMailTo"].Value;
            }
            set
            {
                attributes["SendErrorMailTo"].Value = value;
            }
        }

        public HNBrokenLink()
        {
            attributes.Add(new HNAttribute("EventLogName", true, HNAttribute.PatternTypes.AnyPattern, ""));
            // Accepts empty or digits only, such as "3"; a sign or a letter is rejected.
            attributes.Add(new HNAttribute("EventLogLevel", true, HNAttribute.PatternTypes.OptionalNonNegativeIntegerPattern, ""));
            // Accepts only the lowercase words weekly or daily; empty does not match, so the
            // default must be one of them.
            attributes.Add(new HNAttribute("ServiceSchedule", false, "(weekly|daily)", "weekly"));
            // Accepts an optional lowercase weekday followed by one space, then a 24-hour time
            // with seconds: "monday 23:59:59" and "07:30:00" pass. "24:00:00" fails because the
            // hour must be 00 to 23, and "Sunday 00:00:00" fails on the capital letter.
            attributes.Add(new HNAttribute("ServiceStartTime", false, "(sunday |monday |tuesday |wednesday |thursday |friday |saturday )?((0[0-9])|(1[0-9])|(2[0-3])):([0-5][0-9]):([0-5][0-9])", "sunday 00:00:00"));
            // Accepts empty, or true or false in lowercase only.
            attributes.Add(new HNAttribute("CheckExternalLinks", true, HNAttribute.PatternTypes.OptionalBooleanPattern, "false"));
            attributes.Add(new HNAttribute("CheckOutsideLinks", true, HNAttribute.PatternTypes.OptionalBooleanPattern, "false"));
            // Accepts empty or a positive integer without a leading zero: "10000" passes, while
            // "0" and "010" do not.
            attributes.Add(new HNAttribute("OutsideLinkTimeout", true, HNAttribute.PatternTypes.OptionalPositiveIntegerPattern, "10000"));
            // The last two accept any text, including empty.
            attributes.Add(new HNAttribute("HttpUrlBrokenLink", true, HNAttribute.PatternTypes.AnyPattern, ""));
            attributes.Add(new HNAttribute("SendErrorMailTo", true, HNAttribute.PatternTypes.AnyPattern, ""));
        }

        /// <summary>
        /// this() must run first so that LoadAttributes finds the registered attributes and their
        /// patterns.
        /// </summary>
        public HNBrokenLink(XmlNode cfgNode) : this()
        {
            // A null node leaves the element with the constructor defaults and no children.
            if(cfgNode == null)
                return;

            // The enabled flag is taken only from the node name; the node is loaded either way.
            isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);

            LoadAttributes(cfgNode);

            XmlNodeList children = cfgNode.ChildNodes;
            string subNodeName;
            // Every child is kept in document order as either an HNComment or an HNUnknownNode.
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
        public HNBrokenLink Clone()
        {
            return (Clone(true) as HNBrokenLink);
        }

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <param name="deep">true if you want a deep copy, false for a shallow copy.</param>
        /// <returns>A copy of this element.</returns>
        public override HNNode Clone(bool deep)
        {
            HNBrokenLink copy = new HNBrokenLink();

            copy.isEnabled = this.isEnabled;

            // Clearing drops the defaults added by the new instance's constructor, so each
            // attribute in the copy is a clone carrying this element's current value.
            copy.attributes.Clear();
            for(int i = 0, n = this.attributes.Count; i < n; i++)
                copy.attributes.Add(this.attributes[i].Clone());

            // A shallow copy has no children at all.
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
        /// Adds no check messages, even when enabled.
        /// </summary>
        protected override void check()
        {
        }

        #endregion - Handling Quality Assurance -
    }
}
