// Plain stand-in for the SharePoint object model (see SPSite.cs): the navigation bars of a web.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        internal SPNavigation()
        {
            TopNavigationBar = new SPNavigationNodeCollection(this, null);
        }

        /// <summary>Whether the web shows its parent's top navigation bar instead of its own.</summary>
        public bool UseShared { get; set; }
        public SPNavigationNodeCollection TopNavigationBar { get; private set; }
    }

    public class SPNavigationNodeCollection : IEnumerable
    {
        private readonly SPNavigation navigation;
        private readonly SPNavigationNode owner;
        internal readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();

        internal SPNavigationNodeCollection(SPNavigation navigation, SPNavigationNode owner)
        {
            this.navigation = navigation;
            this.owner = owner;
        }

        internal SPNavigation Navigation { get { return navigation ?? owner.Navigation; } }

        public int Count { get { return nodes.Count; } }
        public SPNavigationNode this[int index] { get { return nodes[index]; } }
        public IEnumerator GetEnumerator() { return nodes.GetEnumerator(); }

        public SPNavigationNode AddAsFirst(SPNavigationNode node)
        {
            return add(0, node);
        }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            return add(nodes.Count, node);
        }

        private SPNavigationNode add(int index, SPNavigationNode node)
        {
            if (node.parentCollection != null) throw new InvalidOperationException("The node " + node.Title + " is already in a navigation bar.");
            nodes.Insert(index, node);
            node.parentCollection = this;
            return node;
        }

        /// <summary>Deletes the node of this collection with the title and URL of the node given.</summary>
        public void Delete(SPNavigationNode node)
        {
            SPNavigationNode found = nodes.Find(n => n == node || (n.Title == node.Title && string.Equals(n.Url, node.Url, StringComparison.OrdinalIgnoreCase)));
            if (found == null) throw new ArgumentException("There is no navigation node " + node.Title + " (" + node.Url + ") here.");
            found.Delete();
        }
    }

    public partial class SPNavigationNode
    {
        internal SPNavigationNodeCollection parentCollection;

        public SPNavigationNode(string title, string url) : this(title, url, false) { }

        /// <summary>An external URL is kept as written rather than taken as a page of the site.</summary>
        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
            Children = new SPNavigationNodeCollection(null, this);
        }

        public string Title { get; private set; }
        public string Url { get; set; }
        public SPNavigationNodeCollection Children { get; private set; }

        /// <summary>The navigation the node belongs to; null until it is added to one.</summary>
        public SPNavigation Navigation { get { return parentCollection == null ? null : parentCollection.Navigation; } }

        public void Delete()
        {
            if (parentCollection == null) throw new InvalidOperationException("The node " + Title + " is in no navigation bar.");
            parentCollection.nodes.Remove(this);
            parentCollection = null;
        }
    }
}
