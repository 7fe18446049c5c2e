/*
 * Keeps one SharePoint list item in memory and sends its changes through a Tools helper built from
 * the site and web URLs. Field values live in a hashtable. Writes made through either indexer are
 * also copied into a changed-fields table. The owning list is looked up on first use and supplies
 * the field schema. Update first updates the list when the schema has new fields, then updates the
 * item; Delete hands the item to the same helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace DalleMex.Publisher.SharePoint.Utilities
{
    public class HnSPListItem
    {     
        #region Variabeles

            /// <summary>
            /// Assigned in the constructor; the Credentials and Proxy setters and every method here
            /// dereference it.
            /// </summary>
            private Tools tools = null;
            /// <summary>
            /// Built in the constructor with the default credentials and a proxy that is still null
            /// at that point, since no setter can run before construction ends.
            /// </summary>
            private ListService.Lists listService;
            public Dictionary<string, object> Properties;

            private ICredentials credentials;            
            private WebProxy proxy;

            /// <summary>
            /// The setter copies the value into tools, so later Tools calls use it; listService
            /// keeps whatever it was given in the constructor.
            /// </summary>
            public ICredentials Credentials
            {
                get { return credentials; }
                set
                {
                    credentials = value;
                    tools.Credentials = credentials;
                }
            }

            public WebProxy Proxy
            {
                get { return proxy; }
                set
                {
                    proxy = value;
                    tools.Proxy = value;
                }
            }

            private string name = "";
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private string siteUrl = "";
            public string SiteUrl
            {
                get { return siteUrl; }
                set { siteUrl = value; }
            }

            private string webUrl = "";
            public string WebUrl
            {
                get { return webUrl; }
                set { webUrl = value; }
            }

            private string url = "";
            public string Url
            {
                get { return url; }
                set { url = value; }
            }

            private string absUrl = "";
            /// <summary>
            /// The getter rebuilds the URL on each read and overwrites the stored value, so a value
            /// given to the setter does not survive the next read.
            /// </summary>
            public string AbsUrl
            {
                get 
                {
                    if (webUrl.Trim() != "")
                        absUrl = siteUrl.Trim('/') + "/" + webUrl.Trim('/') + "/" + libraryPath.Trim('/');
                    else
                        absUrl = siteUrl.Trim('/') + "/" + libraryPath.Trim('/');
                    
                    // A blank folder path adds no segment, so an item at the library root gets no
                    // empty "//" segment.
                    if (folderPath.Trim().Length > 0)
                        absUrl = absUrl + "/" + folderPath.Trim('/');
                    
                    absUrl = absUrl + "/" + name.Trim('/');
                    
                    return absUrl;

                }
                set { absUrl = value; }
            }

            private Guid id = Guid.Empty;
            public Guid ID
            {
                get { return id; }
                set { id = value; }
            }

            private string spId = "";
            public string SPID
            {
                get { return spId; }
                set { spId = value; }
            }

            private string folderPath = "";
            public string FolderPath
            {
                get { return folderPath; }
                set { folderPath = value; }
            }

            private string libraryPath = "";
            public string LibraryPath
            {
                get { return libraryPath; }
                set { libraryPath = value; }
            }            

            private HnSPFile hnSpFile;
            public HnSPFile HnSPFile
            {
                get { return hnSpFile; }
                set { hnSpFile = value; }
            }

            private HnSPList hnSpList;
            public HnSPList List
            {
                get
                {
                    // The lookup runs only while no list is cached; after the first non-null
                    // result, the list stays cached until the setter replaces it.
                    if (hnSpList == null)
                        hnSpList = tools.GetListByUrl(siteUrl, webUrl, libraryPath);

                    return hnSpList;
                }
                set { hnSpList = value; }
            }

            private Hashtable changedFields = new Hashtable();
            public Hashtable ChangedFields
            {
                get { return changedFields; }
            }

            private HnSPFieldCollection fields = new HnSPFieldCollection();
            public HnSPFieldCollection Fields
            {
                // Reading Fields goes through List, so it can trigger the remote list lookup.
                get { return List.Fields; }
            }

            /// <summary>
            /// Keyed by field name. Hashtable enumeration order is unspecified, so the positional
            /// indexer does not follow insertion order.
            /// </summary>
            private Hashtable itemFields = new Hashtable();

            public object this[int index]
            {
                get
                {
                    // Walks the entries, counting up to index. An index that is negative or past
                    // the end yields null instead of an error.
                    int i = 0;
                    object retObj = null;
                    foreach (DictionaryEntry entry in itemFields)
                    {
                        if (index == i)
                        {
                            retObj = entry.Value;
                            break;
                        }
                        i = i + 1;
                    }
                    return retObj;
                }
                set
                {
                    object objKey = null;
                    int i = 0;
                    foreach (DictionaryEntry entry in itemFields)
                    {
                        if (index == i)
                        {
                            objKey = entry.Key;
                            break;
                        }
                        i = i + 1;
                    }

                    // The setter can only replace an existing entry at that position; it never
                    // adds one, so a missing position throws.
                    if (objKey != null)
                    {
                        itemFields[objKey] = value;
                        changedFields[objKey] = value;
                    }
                    else
                    {
                        throw new Exception("The value with index [" + index + "] does not exist");
                    }

                }
            }

            public object this[string fieldName]
            {
                get
                {
                    object retObj = null;
                    foreach (DictionaryEntry entry in itemFields)
                    {
                        // Keys are compared through ToString(), so keys added as other types by
                        // SetItemField are still found by name. A missing name returns null.
                        if (entry.Key.ToString() == fieldName)
                        {
                            retObj = entry.Value;
                            break;
                        }
                    }
                    return retObj;
                }
                set
                {
                    // Adds the name on first write and replaces it later. Either way the value is
                    // recorded in changedFields so it can be picked up as a change.
                    if (!itemFields.ContainsKey(fieldName))
                    {
                        itemFields.Add(fieldName, value);
                    }
                    else
                    {
                        itemFields[fieldName] = value;
                    }


                    changedFields[fieldName] = value;
                }
            }
            #endregion

            #region ListItem Constructor                        
            /// <summary>
            /// ListItem Constructor
            /// </summary>
            /// <param name="siteUrl">SharePoint SiteUrl</param>
            /// <param name="webUrl">SharePoint WebUrl</param>
            /// <param name="libraryPath">SharePoint LibraryUrl</param>
            /// <param name="folderPath">SharePoint FolderPath</param>
            public HnSPListItem(string siteUrl, string webUrl, string libraryPath, string folderPath)
            {                                                
                this.siteUrl = siteUrl;
                this.webUrl = webUrl;
                this.libraryPath = libraryPath;
                this.folderPath = folderPath;

                // Only the field is set here, not the property, so tools does not get these
                // credentials until the Credentials setter or Update runs.
                credentials = CredentialCache.DefaultCredentials;

                listService = new ListService.Lists();
                listService.Credentials = credentials;
                listService.Proxy = proxy;

                // Tools is bound to the site and web URLs given here. Changing SiteUrl or WebUrl
                // later does not rebuild it.
                tools = new Tools(this.siteUrl, this.webUrl);

            }
            #endregion

            #region ListItem Methods
            /// <summary>
            /// Method to delete the listItem
            /// </summary>                    
            public void Delete()
            {
                // Passes the item itself, so the helper can read its identifiers and paths.
                tools.DeleteListItem(libraryPath, folderPath, this);
            }

            /// <summary>
            /// Update the listitem
            /// </summary>                    
            public void Update()
            {
                // Pushes the current credentials and proxy on each call. Without this, the
                // defaults set in the constructor would never reach tools unless the setters had
                // been used.
                tools.Credentials = credentials;
                tools.Proxy = proxy;
                // Reading Fields may fetch the list first. Schema changes go out before the item
                // update so that values for new fields have columns to land in.
                if (Fields.NewFields.Count > 0)
                {
                    tools.UpdateList(libraryPath, this);
                }

                tools.UpdateListItem(libraryPath, folderPath, this);
            }

            public void UpdateOverwriteVersion()
            {                
            }

            /// <summary>
            /// SetItemField
            /// </summary>                        
            public void SetItemField(object key, object value)
            {
                // Unlike the indexers, this writes only itemFields and does not record the value
                // in changedFields.
                itemFields[key] = value;
            }
            #endregion
    }
}
