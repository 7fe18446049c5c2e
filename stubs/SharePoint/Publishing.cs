// Plain stand-in for the SharePoint object model (see SPSite.cs): the publishing types the setup (DalleMex.Setup.PlugIn) calls.
// A web is a publishing web when it has a "Pages" library; pages are its files. The stand-in has no page layouts.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Publishing
{
    public enum NodeTypes { None, Area, Page, List, ListItem, PageLayout, AuthoredLink, AuthoredLinkPlain, AuthoredLinkToPage, AuthoredLinkToWeb, Heading, Custom, Default }

    public class PageLayout
    {
        internal PageLayout() { }
        public string Name { get; internal set; }
    }

    public class PublishingWeb
    {
        private readonly SPWeb web;

        private PublishingWeb(SPWeb web) { this.web = web; }

        public static bool IsPublishingWeb(SPWeb web)
        {
            return web.lists.Exists(l => l.Title == GetPagesListName(web));
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            if (!IsPublishingWeb(web)) throw new ArgumentException("The web " + web.Url + " is not a publishing web.");
            return new PublishingWeb(web);
        }

        public static string GetPagesListName(SPWeb web)
        {
            return "Pages";
        }

        public SPList PagesList { get { return web.Lists[GetPagesListName(web)]; } }

        public PublishingPageCollection GetPublishingPages()
        {
            return new PublishingPageCollection(PagesList);
        }

        public PageLayout[] GetAvailablePageLayouts(SPContentTypeId associatedContentTypeId)
        {
            return new PageLayout[0];
        }
    }

    public class PublishingPageCollection
    {
        private readonly SPList pages;
        private readonly List<PublishingPage> found = new List<PublishingPage>();

        internal PublishingPageCollection(SPList pages)
        {
            this.pages = pages;
            foreach (SPFile file in pages.RootFolder.files) found.Add(new PublishingPage(file));
        }

        public int Count { get { return found.Count; } }
        public PublishingPage this[int index] { get { return found[index]; } }

        public PublishingPage Add(string name, PageLayout layout)
        {
            PublishingPage page = new PublishingPage(pages.RootFolder.Files.Add(name, new byte[0]));
            found.Add(page);
            return page;
        }
    }

    public class PublishingPage
    {
        private readonly SPFile file;

        internal PublishingPage(SPFile file) { this.file = file; }

        public string Name { get { return file.Name; } }
        public SPListItem ListItem { get { return file.Item; } }
        public SPFieldCollection Fields { get { return file.Item.Fields; } }
        public string Title { get { return (string)file.Item["Title"]; } set { file.Item["Title"] = value; } }
        public string Description { get; set; }

        public void CheckOut() { file.CheckOut(); }
        public void CheckIn(string comment) { file.CheckIn(comment); }
    }
}
