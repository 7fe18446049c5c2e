/*
 * Turns a SharePoint list view, located by URL, into a HnListViewUtil model holding list metadata,
 * field descriptions, per-item row values and distinct group keys. GetViewByUrl tries the current
 * request's web first; failing that, it finds the site and web by trimming the URL one path
 * segment at a time through GetSiteForItemUrl, GetWebForItemUrl, GetRelativeUrl and ShortenUrl.
 * GenerateListViewObjectModel reads the view's fields, runs the view's query, and passes each raw
 * item value to GetSPListItemValueParts, which splits SharePoint's ";#"-joined values into ordered
 * parts by field type. The static groupStyleVal is shared by every call and copied into each model
 * that is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Xml;
using System.Globalization;
using System.Web;
using System.IO;

namespace DalleMex.Wcms.ListView.Core
{
    /// <summary>
    /// All members are static; apart from groupStyleVal, no state is kept between calls.
    /// </summary>
    public class HnSPListUtil
    {
        /// <summary>
        /// Shared by the whole application domain and empty by default. The one-argument
        /// GenerateListViewObjectModel copies it into GroupStyle, so changing it affects every
        /// model built later that is not given its own style.
        /// </summary>
        public static string groupStyleVal="";
        /// <summary>
        /// Returns a view based on a specified view URL
        /// </summary>
        /// <param name="viewUrl">url to the ListView web part or view</param>
        /// <param name="context">Web Context to search for view</param>
        /// <returns>SPView</returns>
        public static SPView GetViewByUrl(string viewUrl, HttpContext context)
        {
            SPView view = null;
            // With no HttpContext the context-web lookup is skipped, and only the URL-based lookup
            // below is tried.
            if (context != null)
            {
                // see if we can find the view based on the site context
                try
                {
                    // GetViewFromUrl throws ArgumentException or SPException when the URL does not
                    // name a view in this web. Both are swallowed so that view stays null and the
                    // fallback runs.
                    view = SPControl.GetContextWeb(context).GetViewFromUrl(viewUrl);
                }
                catch (ArgumentException) { }
                catch (SPException) { }
            }

            // GetWebForItemUrl opens the site collection from the URL itself, so a view outside
            // the current site collection can still be found.
            if (view == null)
            {
                // if we couldn't find the url in this site collection, try a different approach
                // of opening the site and getting the view
                SPWeb web = GetWebForItemUrl(viewUrl);

                // A null web means no site or web could be opened for any prefix of the URL, so
                // view stays null.
                if (web != null)
                {
                    try
                    {
                        view = web.GetViewFromUrl(viewUrl);
                    }
                    catch (ArgumentException) { }
                    catch (SPException) { }
                }
            }
            // Null when neither lookup found the view. GenerateListViewObjectModel dereferences
            // its argument at once, so callers must check for null first.
            return view;
        }
        public static HnListViewUtil GenerateListViewObjectModel(SPView view,String groupStyle)
        {
            // Order matters: the inner overload sets GroupStyle from groupStyleVal, and the next
            // line replaces it with the caller's value.
            HnListViewUtil viewUtil = GenerateListViewObjectModel(view);
            viewUtil.GroupStyle = groupStyle;
            return viewUtil;
        }
        /// <summary>
        /// Generates object model for a SharePoint List View
        /// </summary>
        /// <param name="view">SPView</param>
        /// <returns>An object model for the template as a LViewUtil object</returns>
        public static HnListViewUtil GenerateListViewObjectModel(SPView view)
        {
            // List and view metadata are filled first, then Fields, then Rows and Groups. The row
            // loop relies on Fields already being complete.
            HnListViewUtil viewUtil = new HnListViewUtil();
                SPList parentList = view.ParentList;
                // view.Url is relative to the web, so joining it to the web URL with "/" gives the
                // full address of the view page.
                viewUtil.AbsoluteUrl = parentList.ParentWeb.Url + @"/" + view.Url;
                viewUtil.BaseType = parentList.BaseType;
                viewUtil.DisplayName = parentList.Title;
                    
                viewUtil.ListID = parentList.ID.ToString();
                // SPView.RowLimit is unsigned, and Convert.ToInt32 throws OverflowException for
                // values above int.MaxValue.
                viewUtil.RowLimit = Convert.ToInt32(view.RowLimit);
                viewUtil.ItemsPaged = view.Paged;
                    
                viewUtil.SiteUrl = parentList.ParentWeb.Url + @"/";
                viewUtil.ViewID = view.ID.ToString();
                // These are the list's own display, new and edit form addresses, taken from its
                // Forms collection by page type.
                viewUtil.DisplayFormUrl = parentList.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url;
                viewUtil.NewFormUrl = parentList.Forms[PAGETYPE.PAGE_NEWFORM].Url;
                viewUtil.EditFormUrl = parentList.Forms[PAGETYPE.PAGE_EDITFORM].Url;
                viewUtil.GroupStyle = groupStyleVal;
                // RootUrl always ends with "/", unlike AbsoluteUrl, so a file or folder name can
                // be appended directly.
                viewUtil.RootUrl = parentList.ParentWeb.Url + @"/" + parentList.RootFolder.Url + "/";
                // Fields are added in the view's column order. The later loops index Fields by
                // position, and RowValues follows the same order.
                foreach (string viewFieldName in view.ViewFields)
                {
                    SPField spField = parentList.Fields.GetFieldByInternalName(viewFieldName);

                    HnLViewField lViewField = new HnLViewField();
                        lViewField.DisplayName = spField.Title;
                        lViewField.Name = viewFieldName;

                        // assign the field type
                        lViewField.FieldType = spField.TypeAsString;
                        lViewField.LinkToItem = false;

                        // Computed fields are retyped here so that GetSPListItemValueParts picks a
                        // matching case. Title becomes Text, URLwMenu becomes URL (handled by the
                        // default branch), LinkFilename becomes FILE and LinkCheckedOutTitle
                        // becomes User, while DocIcon and Edit get their own types. LinkTitle and
                        // LinkTitleNoMenu stay Computed and only set LinkToItem; unlisted computed
                        // fields also stay Computed and fall to the default branch.
                        if (spField.TypeAsString.Equals("Computed"))
                        {
                            switch (spField.InternalName.ToUpper())
                            {
                                    case "TITLE":
                                        lViewField.FieldType = "Text";
                                        lViewField.LinkToItem = true;
                                        break;
                                    case "URLWMENU":
                                        lViewField.FieldType = "URL";
                                        break;
                                    case "LINKTITLENOMENU":
                                        lViewField.LinkToItem = true;
                                        break;
                                    case "LINKTITLE":
                                        lViewField.LinkToItem = true;
                                        break;
                                    case "LINKFILENAME":
                                        lViewField.FieldType = "FILE";
                                        lViewField.LinkToItem = true;
                                        break;
                                    case "LINKCHECKEDOUTTITLE":
                                        lViewField.FieldType = "User";
                                        break;
                                    case "DOCICON":
                                        lViewField.FieldType = "DOCICON";
                                        lViewField.LinkToItem = true;
                                        break;
                                    case "EDIT":
                                        lViewField.FieldType = "EDIT";
                                        break;
                            }
                        }

                        // Applied after the switch, so this field is treated as a date whatever
                        // its declared type.
                        if (spField.InternalName.ToUpper() == "LAST_X0020_MODIFIED")
                        {
                            lViewField.FieldType = "DateTime";
                        }

                        lViewField.Hidden = spField.Hidden;

                        viewUtil.Fields.Add(lViewField);
                }
                // let's retrieve the rowvalues and place them into the object model
                {
                    // The view's Query CAML is a fragment with no single root, so it is wrapped in
                    // a Query element before it is parsed and searched.
                    XmlDocument viewXML = new XmlDocument();
                    XmlNode viewQueryXmlNode = viewXML.CreateElement("Query");
                    viewQueryXmlNode.InnerXml = view.Query;

                    // Only the first GroupBy element and its first child's Name attribute are
                    // read, so a second grouping level has no effect here.
                    XmlNode groupBy = viewQueryXmlNode.SelectSingleNode("//GroupBy");
                    // An empty name means the view does not group; the row and group steps below
                    // test it with Trim() != "".
                    string fieldName = "";
                    if (groupBy != null)
                    {
                        fieldName = groupBy.FirstChild.Attributes["Name"].Value;
                    }

            
                    // The query reuses the view's filter, sort and field list, so the returned
                    // items match what the view shows.
                    SPQuery spQuery = new SPQuery();
                    spQuery.Query = view.Query;
                    spQuery.ViewFields = view.ViewFields.SchemaXml;
                    spQuery.ViewXml = view.SchemaXml;
                    SPListItemCollection listItems = parentList.GetItems(spQuery);
                        //' go through the fields, get their values, and add to the rows collection
                        //' note this implementation assumes that all of the fields exist for all rows

                    int viewFieldCount = viewUtil.Fields.Count;


                    foreach(SPListItem item in listItems)
                    {
                        // Assumes the ID value is a boxed int; the cast throws otherwise.
                        int itemId = (int)item["ID"];

                        HnLViewRow lViewRow = new HnLViewRow();
                            lViewRow.Id = itemId;
                            Guid guidItem = item.UniqueId;
                            // Fetches the same item again from the collection by UniqueId. The
                            // group-by value is read from this copy, and the ID checks below
                            // compare the two.
                            SPListItem itemFullList=listItems[guidItem];
                            // One row value is added per field in Fields order, so RowValues[i]
                            // describes Fields[i].
                            for (int viewFieldIdx = 0; viewFieldIdx < viewFieldCount; viewFieldIdx++)
                            {
                                HnLViewField lViewField = viewUtil.Fields[viewFieldIdx];
                                    string viewFieldName = lViewField.Name;
                                    string fieldType = lViewField.FieldType;

                                    HnLViewRowValue lViewRowValue = new HnLViewRowValue(viewFieldName);
                                    // The SPField is looked up again by internal name because
                                    // GetSPListItemValueParts needs it for Lookup and DocIcon
                                    // values.
                                    HnLViewRowValuePartCollection listItemValues = HnSPListUtil.GetSPListItemValueParts(view, lViewField,
                                                                         parentList.Fields.GetFieldByInternalName(lViewField.Name),
                                                                         itemId,
                                                                         item[lViewField.Name]);

                                    // assign the rowvalues to the row
                                    lViewRowValue.Parts = listItemValues;
                                    lViewRow.RowValues.Add(lViewRowValue);

                                    // Recomputed on every field pass with the same result. Items
                                    // without a file, such as plain list items, get an empty
                                    // string.
                                    if (item != null && item.File != null)
                                    {
                                        lViewRow.FileUrl = item.Web.Url + "/" + item.File.Url;
                                    }
                                    else
                                    {
                                        lViewRow.FileUrl = "";
                                    }
                                    // The group key does not depend on the current field, so each
                                    // pass writes the same value. It is set only when the view
                                    // groups and the item contains the group-by field.
                                    if (itemFullList.ID == item.ID && fieldName.Trim() != "" && itemFullList.Fields.ContainsField(fieldName))
                                    {
                                        String fieldValue = Convert.ToString(itemFullList[fieldName]);
                                        String fieldTypeAsString = itemFullList.Fields.GetFieldByInternalName(fieldName).TypeAsString;
                                        // Calculated values arrive as "type;#value", and splitting
                                        // on '#' yields "type;" and the value. For "string;#North"
                                        // the pieces are "string;" and "North", so GroupBy becomes
                                        // "North".
                                        if (fieldTypeAsString.Equals("Calculated") && fieldValue != "")
                                        {
                                            string value = fieldValue.Split(new Char[] { '#' })[1];
                                            // A datetime result is reduced to yyyy-MM-dd, so all
                                            // items on the same day share one group key whatever
                                            // their time.
                                            if (fieldValue.Split(new Char[] { '#' })[0].IndexOf("datetime") > -1)
                                            {
                                                DateTime dateValue = Convert.ToDateTime(value);
                                                lViewRow.GroupBy = dateValue.ToString("yyyy-MM-dd");
                                            }
                                            else
                                            {
                                                lViewRow.GroupBy = value;
                                            }
                                        }
                                        else
                                        {
                                            // Other field types use the value's string form as the
                                            // key, so a lookup or user value keeps its "id;#text"
                                            // form.
                                            lViewRow.GroupBy = fieldValue;
                                        }
                                    }
                            }

                        viewUtil.Rows.Add(lViewRow);
                        // A candidate group is built for every item and kept only if its key is
                        // new.
                        HnLViewGroup group = new HnLViewGroup();
                        group.BeginGroup = true;

                        // Same key computation as in the row loop, but written into the group
                        // instead of the row.
                        for (int viewFieldIdx = 0; viewFieldIdx < viewFieldCount; viewFieldIdx++)
                        {
                            HnLViewField lViewField = viewUtil.Fields[viewFieldIdx];
 
                            if (itemFullList.ID == item.ID && fieldName.Trim() != "" && itemFullList.Fields.ContainsField(fieldName))
                            {
                                String fieldValue = Convert.ToString(itemFullList[fieldName]);
                                String fieldTypeAsString = itemFullList.Fields.GetFieldByInternalName(fieldName).TypeAsString;
                                if (fieldTypeAsString.Equals("Calculated") && fieldValue != "")
                                {
                                    string value = fieldValue.Split(new Char[] { '#' })[1];
                                    if (fieldValue.Split(new Char[] { '#' })[0].IndexOf("datetime") > -1)
                                    {
                                        DateTime dateValue = Convert.ToDateTime(value);
                                        group.GroupBy = dateValue.ToString("yyyy-MM-dd");
                                    }
                                    else
                                    {
                                        group.GroupBy = value;
                                    }
                                }
                                else
                                {
                                    group.GroupBy = fieldValue;
                                }
                            }
                               

                        }
                        // A linear scan over existing groups, so Groups holds each distinct key
                        // once, in the order it first appears in the query results.
                        bool groupExists = false;

                        foreach (HnLViewGroup s in viewUtil.Groups)
                        {
                            if (s.GroupBy == group.GroupBy)
                            {
                                groupExists = true;
                                break;
                            }
                            
                           
                        }
                        if (!groupExists)
                        {
                            viewUtil.Groups.Add(group);
                        }
                        
                    }
                }
            return viewUtil;
        }

        /// <summary>
        /// Builds the parts for one cell, and part order depends on the field type. The display
        /// text usually comes first; Lookup may add the target list's display form URL and then the
        /// lookup ID, User adds the user ID, and EDIT produces no parts.
        /// </summary>
        private static HnLViewRowValuePartCollection GetSPListItemValueParts(SPView view, HnLViewField listViewField, SPField field,
                                                      int itemId, Object fieldValue)
        {
            // create the return object for this function
            HnLViewRowValuePartCollection lViewRowValueParts = new HnLViewRowValuePartCollection();
            switch (listViewField.FieldType)
            {
                    // Keeps the text after the first ";#". For "float;#3.5" the delimiter is at
                    // index 5, so Substring(7) gives "3.5".
                    case "Calculated":
                        string calcFieldValue = (string)fieldValue;
                        int delimIndex = calcFieldValue.IndexOf(";#");
                        lViewRowValueParts.Add(new HnLViewRowValuePart(calcFieldValue.Substring(delimIndex + 2)));
                        //nothing to do here other than echo the value

                        break;
                    case "Lookup":
                        // A single empty part is added for an unset lookup instead of leaving the
                        // cell with no parts.
                        if (fieldValue == null)
                        {
                            lViewRowValueParts.Add(new HnLViewRowValuePart());
                        }
                        else
                        {
                            string lookupFieldValue = (string)fieldValue;
                            string lookupFieldValueKey = string.Empty;

                            // if the string includes a L;#, or likely index, then we convert to that
                            //  index and then add the value
                            int lookupIdIndex = lookupFieldValue.IndexOf(";#");
                            // For example, "12;#Apples" gives the key "12" and the display text
                            // "Apples".
                            if (lookupIdIndex >= 0)
                            {
                                lookupFieldValueKey = lookupFieldValue.Substring(0, lookupIdIndex);
                                lookupFieldValue = lookupFieldValue.Substring(lookupIdIndex + 2);

                                // let's also add it as the display value
                                lViewRowValueParts.Add(new HnLViewRowValuePart(lookupFieldValue));

                                // if it's a lookup field, check to see if we can link back to the target list
                                Guid lookupList = new Guid(((SPFieldLookup)field).LookupList);

                                // The link parts are added only if the lookup list opens in the
                                // view's web. Any failure is swallowed, leaving just the display
                                // part, so callers cannot count on three parts.
                                try
                                {
                                    //The lookup list with all definlitions in it
                                    SPList lookupListDef = view.ParentList.ParentWeb.Lists[lookupList];
                                    lViewRowValueParts.Add(new HnLViewRowValuePart(lookupListDef.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url));
                                    lViewRowValueParts.Add(new HnLViewRowValuePart(lookupFieldValueKey));
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Without ";#" the whole value is the display text, and no link
                                // parts are added.
                                lViewRowValueParts.Add(new HnLViewRowValuePart(lookupFieldValue));
                            }
                        }
                    
                        break;
                    case "Counter":
                        // Unboxes an Int32, so a null or differently typed value throws.
                        lViewRowValueParts.Add(new HnLViewRowValuePart(string.Format("{0}", ((Int32)fieldValue))));
                        break;
                    case "Number":
                        // Formatting uses the current culture, so decimal separators follow the
                        // thread's culture.
                        lViewRowValueParts.Add(new HnLViewRowValuePart(string.Format("{0}", fieldValue)));
                        break;
                    case "DateTime":
                        DateTime fieldValueDateTime;
                        if (fieldValue == null)
                        {
                            lViewRowValueParts.Add(new HnLViewRowValuePart());
                            break;
                        }

                        try
                        {
                            // String values are parsed with the UI culture. If the value is not a
                            // string, the cast throws and the catch unboxes it as a DateTime
                            // instead.
                            fieldValueDateTime = DateTime.Parse((string)fieldValue, CultureInfo.CurrentUICulture);
                        }
                        catch (Exception)
                        {
                            fieldValueDateTime = (DateTime)fieldValue;
                        }

                        // {0:d} is the current culture's short date pattern, so the time of day is
                        // dropped.
                        lViewRowValueParts.Add(new HnLViewRowValuePart(string.Format("{0:d}", fieldValueDateTime)));
                        break;
                    case "Boolean":
                        // A null Boolean is shown as False rather than left empty.
                        bool fieldValueBoolean = (fieldValue == null) ? false : (bool)fieldValue;
                        lViewRowValueParts.Add(new HnLViewRowValuePart(string.Format("{0}", fieldValueBoolean)));
                        break;
                    case "User":
                        // first add the field value
                        if (fieldValue == null)
                        {
                            lViewRowValueParts.Add(new HnLViewRowValuePart());
                        }
                        else
                        {
                            string userFieldValue = (string)fieldValue;
                            string userFieldValueIndex = string.Empty;

                            //' get the index, if it exists
                            int userFieldIdIndex = userFieldValue.IndexOf(";#");
                            // For example, "7;#Reviewer" gives the parts "Reviewer" then "7": the
                            // display text first, then the user ID.
                            if (userFieldIdIndex >= 0)
                            {
                                userFieldValueIndex = userFieldValue.Substring(0, userFieldIdIndex);
                                userFieldValue = userFieldValue.Substring(userFieldIdIndex + 2);

                                // 'add the parts into the rowvaluepart collection
                                lViewRowValueParts.Add(new HnLViewRowValuePart(userFieldValue));
                                lViewRowValueParts.Add(new HnLViewRowValuePart(userFieldValueIndex));
                            }
                            else
                            {
                                lViewRowValueParts.Add(new HnLViewRowValuePart(userFieldValue));
                            }
                        }

                        break;
                    case "FILE":
                        lViewRowValueParts.Add(new HnLViewRowValuePart((string)fieldValue));
                        break;
                    case "DOCICON":
                        // The field value is appended to a made-up file name, so MapToIcon picks
                        // the icon by treating that value as the file extension.
                        string docIconHtml = Microsoft.SharePoint.Utilities.SPUtility.MapToIcon(field.ParentList.ParentWeb, "MapToIcon." + (string)fieldValue, "");
                        lViewRowValueParts.Add(new HnLViewRowValuePart(docIconHtml));
                        break;
                    case "Attachments":
                        // ToString on a null value throws NullReferenceException.
                        lViewRowValueParts.Add(new HnLViewRowValuePart(fieldValue.ToString()));
                        break;
                    case "EDIT":
                        // No parts are added, so the returned collection is empty.
                        break;
                        
                    default:
                        string fieldValueString;
                        try
                        {
                            // A null value becomes an empty string.
                            fieldValueString = fieldValue != null ? Convert.ToString(fieldValue) : string.Empty;
                        }
                        catch (NullReferenceException)
                        {
                            fieldValueString = string.Empty;
                        }
                        // URL field values arrive as "url, description". Only values where "://"
                        // appears after the first character are split: the text is cut at the
                        // first comma, and two characters (the comma and the space) are skipped.
                        // "<address>, Home" yields "<address>" and "Home".
                        if (fieldValueString.IndexOf("://") > 0)
                        {
                            int indexofComma = fieldValueString.IndexOf(",");
                            if (indexofComma > 0)
                            {
                                lViewRowValueParts.Add(new HnLViewRowValuePart(fieldValueString.Substring(0, indexofComma)));
                                lViewRowValueParts.Add(new HnLViewRowValuePart(fieldValueString.Substring(indexofComma + 2)));
                            }
                            else
                            {
                                lViewRowValueParts.Add(new HnLViewRowValuePart(fieldValueString));
                            }
                        }
                        else
                        {
                            lViewRowValueParts.Add(new HnLViewRowValuePart(fieldValueString));
                        }
                    break;
            }
            return lViewRowValueParts;
        }


        /// <summary>
        /// Drops the last segment after '/' or '\': "/a/b" gives "/a", "/a" gives "/", "/" gives
        /// "", and "abc" gives "". Each call on a non-empty string returns a shorter one, so the
        /// retry loops that stop at length zero come to an end.
        /// </summary>
        private static string ShortenUrl(string url)
        {  // this will cut away the segment after the last forward or backslash

            char[] delim = new char[2];
            delim[0] = '/';
            delim[1] = '\\';
            int lastSeparatorIndex = url.LastIndexOfAny(delim);
            if (lastSeparatorIndex > 0)
            {// this is a valid string
                return url.Substring(0, lastSeparatorIndex);
            }
            else if (lastSeparatorIndex == 0 && url.Length != 1)
            {  // change to the root
                return "/";
            }
            else
            {
                return "";
            }
        }

        private static string GetRelativeUrl(string fullUrl)
        {  // gets the relative url from a full url.

            string url = fullUrl;
            if (fullUrl.ToLower().StartsWith("http"))
            {  // this should defitively be cut by 8 ('http://' should always be 7
                // and after that we should search for the next forward flash.
                int i = url.Substring(8).IndexOf("/");
                // if 'i' is equal to -1 there was no more forward flash and
                // we assume that this is a call against the root
                if (i >= 0)
                {// we have found a forward flash
                    // i is counted from index 8, so adding 8 turns it back into a position in the
                    // full URL.
                    url = url.Substring(i + 8);
                }
                else
                { // call it root because there is no more forward flash
                    url = "/";
                }
            }

            return url;

        }

        public static SPWeb GetWebForItemUrl(String itemUrl, SPSite thisSite)
        { // gets a web that seems to correspond to the item's url.

            SPWeb oWebToAdd = null;

            // AllWebs is indexed by relative URL, so the scheme and host are removed first.
            string webUrl = GetRelativeUrl(itemUrl);
            // Try and find the correct SPWeb by dynamically shortening the relative URL
            // Go through AllWebs to find web with URL
            while (oWebToAdd == null && webUrl.Length > 0)
            {
                try
                {
                    oWebToAdd = thisSite.AllWebs[webUrl];
                    // Reading Url forces the web to load, and a failure here is caught below like
                    // a failed lookup.
                    string webTest = oWebToAdd.Url; // Check the web loads - if specified URL is a file, this will throw error
                }
                catch (SPException)
                {  // Tidy loop up to get valid URL
                    // Each failure drops one trailing segment: "/sites/a/Lists/T/AllItems.aspx"
                    // retries as "/sites/a/Lists/T", then "/sites/a/Lists", and so on until a web
                    // opens or the string is empty, which returns null. Exception types not caught
                    // here leave the loop.
                    webUrl = ShortenUrl(webUrl);
                    oWebToAdd = null;
                }
                catch (ArgumentException)
                {
                    webUrl = ShortenUrl(webUrl);
                    oWebToAdd = null;
                }
                catch (System.IO.FileNotFoundException)
                {
                    webUrl = ShortenUrl(webUrl);
                    oWebToAdd = null;
                }
            }
            return oWebToAdd;
        }

        public static SPWeb GetWebForItemUrl(String itemUrl)
        {
            SPWeb oWeb = null;
            // The web is searched only inside the site collection resolved from the same URL, and
            // null is returned if no site could be opened.
            SPSite oSite = HnSPListUtil.GetSiteForItemUrl(itemUrl);
            if (oSite != null)
            {
                oWeb = HnSPListUtil.GetWebForItemUrl(itemUrl, oSite);
            }
            return oWeb;
        }

        public static SPSite GetSiteForItemUrl(string fullItemUrl)
        { // gets a site that seems to correspond to the item's url.

            // Tries new SPSite on the full URL, then on each shorter prefix from ShortenUrl, until
            // one succeeds; null is returned when the string runs out. Only UriFormatException,
            // SPException and ArgumentException trigger a retry, and any other exception escapes.
            // The returned SPSite is a new disposable object handed to the caller.
            SPSite oSite = null;
            // Set matching site to full item URL
            String siteUrl = fullItemUrl;

            // Try and find the correct SPSite by dynamically shortening the site URL
            while (oSite == null && siteUrl.Length > 0)
            {
                try
                {
                    // Create a new SPSite based on the URL
                    oSite = new SPSite(siteUrl);
                }
                catch (UriFormatException){
                    siteUrl = ShortenUrl(siteUrl);
                }
                catch (SPException)
                {  // Tidy loop up to get valid URL and try again
                    siteUrl = ShortenUrl(siteUrl);
                }
                catch (ArgumentException)
                {
                    siteUrl = ShortenUrl(siteUrl);
                }
            }

            return oSite;
        }

        public static SPView GetViewForUrl(string viewUrl, SPSite site)
        {
            // Tries every web in the collection in order and stops at the first whose
            // GetViewFromUrl succeeds, returning null if none does. Webs that fail are disposed at
            // once; the web that yields the view is not disposed here.
            SPView view = null;

            // get the view in this site collection by looping through the possibilities of webs
            // iterating through every web in the site collection. I know, it's crazy!
            foreach(SPWeb web in site.AllWebs)
            {
                try
                {
                    view = web.GetViewFromUrl(viewUrl);
                    break;
                }
                catch (ArgumentException) { web.Dispose(); }
                catch (SPException) { web.Dispose(); }
            }

            return view;
        }
    }
}
