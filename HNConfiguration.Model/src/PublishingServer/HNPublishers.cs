using System;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Collections;

using HNConfiguration.Model.PublishingServer.Publishers;

namespace HNConfiguration.Model.PublishingServer
{
	/// <summary>
	/// Container for the Publisher elements; it has no attributes of its own.
	/// </summary>
	public class HNPublishers : HNElement
	{
        public const string ElementName = "Publishers";
        public const string ElementPath = @"/DallemexConfiguration/PublishingServer/Publishers";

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

        public HNPublishers() : base()
        {
        }

        /// <summary>
        /// This element does not call LoadAttributes, so any attributes on the Publishers tag are
        /// not read.
        /// </summary>
        public HNPublishers(XmlNode cfgNode) : this()
        {
            if(cfgNode == null)
                return;

            isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);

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
                    // Disabled publishers are built as HNPublisher too, so AllPublisherElements
                    // returns them alongside the enabled ones.
                    case "Publisher":
                    case "Disabled_Publisher":
                        AddChild(new HNConfiguration.Model.PublishingServer.Publishers.HNPublisher(children[i]));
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
        public HNPublishers Clone()
        {
            return (Clone(true) as HNPublishers);
        }

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <param name="deep">true if you want a deep copy, false for a shallow copy.</param>
        /// <returns>A copy of this element.</returns>
        public override HNNode Clone(bool deep)
        {
            HNPublishers copy = new HNPublishers();

            copy.isEnabled = this.isEnabled;

            // The attribute list is expected to be empty here; it is cleared anyway so the copy
            // matches the source exactly.
            copy.attributes.Clear();
            for(int i = 0, n = this.attributes.Count; i < n; i++)
                copy.attributes.Add(this.attributes[i].Clone());

            if(deep)
            {
                for(int i = 0, n = this.children.Count; i < n; i++)
                    copy.AddChild(this.children[i].Clone(deep));
            }

            return copy;
        }

        /// <summary>
        /// Returns all child elements named Publisher.
        /// </summary>
        /// <returns>All child elements named Publisher.</returns>
        public HNConfiguration.Model.PublishingServer.Publishers.HNPublisher[] AllPublisherElements
        {
            get
            {
                ArrayList collection = new ArrayList();

                for(int i = 0, n = children.Count; i < n; i++)
                {
                    if(children[i] is HNConfiguration.Model.PublishingServer.Publishers.HNPublisher)
                        collection.Add(children[i]);
                }

                return collection.ToArray(typeof(HNConfiguration.Model.PublishingServer.Publishers.HNPublisher)) as HNConfiguration.Model.PublishingServer.Publishers.HNPublisher[];
            }
        }

        /// <summary>
        /// Inserts a HNPublisher element to this element at the specified position.
        /// </summary>
        /// <param name="index">The zero-based index at which the HNPublisher element should be inserted.</param>
        /// <param name="hnElement">A reference to the HNPublisher element.</param>
        public void Insert(int index, HNConfiguration.Model.PublishingServer.Publishers.HNPublisher hnElement)
        {
            InsertChild(index, hnElement);
        }

        /// <summary>
        /// Adds a given HNPublisher element to the end this element's child element collection.
        /// </summary>
        /// <param name="hnElement">A reference to the HNPublisher element.</param>
        public void Add(HNConfiguration.Model.PublishingServer.Publishers.HNPublisher hnElement)
        {
            AddChild(hnElement);
        }

        /// <summary>
        /// Removes a given HNPublisher element from this element's child element collection.
        /// </summary>
        /// <param name="hnElement">A reference to the HNPublisher element.</param>
        public void Remove(HNConfiguration.Model.PublishingServer.Publishers.HNPublisher hnElement)
        {
            RemoveChild(hnElement);
        }

        #endregion - Exposing Administrative Methods/Properties -

        #region - Handling Quality Assurance -

        /// <summary>
        /// The container itself adds nothing to check; problems come from the individual
        /// publishers.
        /// </summary>
        protected override void check()
        {
        }

        #endregion - Handling Quality Assurance -
	}
}
