// Plain stand-in for the SharePoint object model (see SPSite.cs): item event receivers and feature receivers,
// and the host's side of them (registering a receiver on a list, activating a feature).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>host: the item events the stand-in raises.</summary>
    public enum SPEventReceiverType { ItemAdded, ItemUpdated, ItemDeleting }

    /// <summary>host: a receiver class registered on a list.</summary>
    public class SPEventReceiverDefinition
    {
        public SPEventReceiverType Type { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
    }

    /// <summary>host</summary>
    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        private readonly List<SPEventReceiverDefinition> definitions;

        internal SPEventReceiverDefinitionCollection(List<SPEventReceiverDefinition> definitions) { this.definitions = definitions; }

        public IEnumerator GetEnumerator() { return definitions.GetEnumerator(); }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            definitions.Add(new SPEventReceiverDefinition { Type = receiverType, Assembly = assembly, Class = className });
        }
    }

    public class SPItemEventReceiver
    {
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemCheckedIn(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ContextEvent(SPItemEventProperties properties) { }
    }

    public class SPItemEventDataCollection
    {
        private readonly Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }

    /// <summary>The web, list and item a context menu action was chosen on.</summary>
    public class SPEventContext
    {
        public Guid ContextId { get; set; }
        public Guid ContextCollectionId { get; set; }
        public Guid ContextObjectId { get; set; }
    }

    public class SPItemEventProperties
    {
        internal SPItemEventProperties(SPWeb web, SPList list, SPListItem item)
        {
            SiteId = web.site.ID;
            WebUrl = web.Url;
            RelativeWebUrl = web.ServerRelativeUrl;
            ListId = list.ID;
            ListItemId = item.ID;
            ListItem = item;
            AfterUrl = item.Url;
            BeforeUrl = item.Url;
            AfterProperties = new SPItemEventDataCollection();
            BeforeProperties = new SPItemEventDataCollection();
        }

        public Guid SiteId { get; private set; }
        public string WebUrl { get; private set; }
        public string RelativeWebUrl { get; private set; }
        public Guid ListId { get; private set; }
        public int ListItemId { get; private set; }
        public SPListItem ListItem { get; private set; }
        public string AfterUrl { get; private set; }
        public string BeforeUrl { get; private set; }
        public string ReceiverData { get; private set; }
        public string ErrorMessage { get; set; }
        public SPItemEventDataCollection AfterProperties { get; private set; }
        public SPItemEventDataCollection BeforeProperties { get; private set; }
        public SPEventContext Context { get; private set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    public class SPFeaturePropertyCollection : IEnumerable
    {
        private readonly List<SPFeatureProperty> properties = new List<SPFeatureProperty>();

        public SPFeatureProperty this[string name]
        {
            get { return properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator GetEnumerator() { return properties.GetEnumerator(); }

        /// <summary>host</summary>
        public void Add(SPFeatureProperty property)
        {
            properties.Add(property);
        }
    }

    /// <summary>What a feature's folder under TEMPLATE\FEATURES declares: its name, receiver class and properties.</summary>
    public partial class SPFeatureDefinition
    {
        public SPFeatureDefinition()
        {
            Properties = new SPFeaturePropertyCollection();
        }

        public string DisplayName { get; set; }
        /// <summary>host</summary>
        public string ReceiverAssembly { get; set; }
        /// <summary>host</summary>
        public string ReceiverClass { get; set; }
        /// <summary>host</summary>
        public SPFeaturePropertyCollection Properties { get; private set; }
    }

    public class SPFeature
    {
        internal SPFeature(object parent, SPFeatureDefinition definition)
        {
            Parent = parent;
            Definition = definition;
        }

        /// <summary>The SPSite or SPWeb the feature is activated on.</summary>
        public object Parent { get; private set; }
        public SPFeatureDefinition Definition { get; private set; }
        public SPFeaturePropertyCollection Properties { get { return Definition.Properties; } }
    }

    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
        public SPFeatureDefinition Definition { get { return Feature.Definition; } }
    }

    /// <summary>host: activating a feature runs its receiver's FeatureActivated, removing it FeatureDeactivating.</summary>
    public partial class SPFeatureCollection
    {
        private readonly object parent;
        private readonly List<SPFeatureDefinition> active;

        internal SPFeatureCollection(object parent, List<SPFeatureDefinition> active)
        {
            this.parent = parent;
            this.active = active;
        }

        public int Count { get { return active.Count; } }

        public SPFeature Add(SPFeatureDefinition definition)
        {
            if (active.Contains(definition)) throw new SPException("The feature " + definition.DisplayName + " is already activated.");
            active.Add(definition);
            SPFeature feature = new SPFeature(parent, definition);
            receiver(definition).FeatureActivated(new SPFeatureReceiverProperties(feature));
            return feature;
        }

        public void Remove(SPFeatureDefinition definition)
        {
            if (!active.Contains(definition)) throw new SPException("The feature " + definition.DisplayName + " is not activated.");
            receiver(definition).FeatureDeactivating(new SPFeatureReceiverProperties(new SPFeature(parent, definition)));
            active.Remove(definition);
        }

        private static SPFeatureReceiver receiver(SPFeatureDefinition definition)
        {
            return (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(definition.ReceiverClass + ", " + definition.ReceiverAssembly, true));
        }
    }
}
