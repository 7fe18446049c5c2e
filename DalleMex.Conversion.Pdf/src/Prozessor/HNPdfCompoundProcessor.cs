using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Web;
using System.IO;
using System.Xml;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using log4net;

namespace DalleMex.Conversion.Pdf.Prozessor
{
  public class HNPdfCompoundProcessor
  {
    #region Properties

    /// <summary>
    /// Get and Set methods of Property
    /// </summary>
    private string inputFolderPath = "";

    public string InputFolderPath
    {
      get
      {
        return this.inputFolderPath;
      }
      set
      {
        this.inputFolderPath = value;
      }
    }

    /// <summary>
    /// Get and Set methods of Property
    /// </summary>
    private string outputFilePath = "";

    public string OutputFilePath
    {
      get
      {
        return this.outputFilePath;
      }
      set
      {
        this.outputFilePath = value;
      }
    }

    /// <summary>
    /// Get and Set methods of Property
    /// </summary>
    private string confFilePath = "";

    public string ConfFilePath
    {
      get
      {
        return this.confFilePath;
      }
      set
      {
        this.confFilePath = value;
      }
    }

    private StringBuilder errorMessage = new StringBuilder();

    /// <summary>
    /// Gets the error values for the <see cref="ErrorMessage"/> property.
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        return errorMessage.ToString();
      }
    }

    private StringBuilder warnMessage = new StringBuilder();

    /// <summary>
    /// Gets the warning values for the <see cref="WarnMessage"/> property.
    /// </summary>
    public string WarnMessage
    {
      get
      {
        return warnMessage.ToString();
      }
    }

    /// <summary>
    /// Get and Set methods of Property
    /// </summary>
    private XmlDocument configFile;

    public XmlDocument ConfigFile
    {
      get
      {
        return this.configFile;
      }
      set
      {
        this.configFile = value;
      }
    }

    /// <summary>
    /// Get and Set methods of Property
    /// </summary>
    private SortedList slPdfFiles;

    public SortedList SlPdfFiles
    {
      get
      {
        return this.slPdfFiles;
      }
      set
      {
        this.slPdfFiles = value;
      }
    }

    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private Hashtable htPageRef = new Hashtable();
    private Hashtable htOutlines = new Hashtable();
    private Hashtable outlineCollection = new Hashtable();
    #endregion

    #region Constructors

    public HNPdfCompoundProcessor()
    {
    }

    public HNPdfCompoundProcessor(string inputFolderPath, string outputFilePath, SortedList slPdfFiles)
    {
      this.inputFolderPath = inputFolderPath;
      this.outputFilePath = outputFilePath;
      this.slPdfFiles = slPdfFiles;
    }

    public HNPdfCompoundProcessor(string inputFolderPath, string outputFilePath, string confFilePath)
    {
      this.inputFolderPath = inputFolderPath;
      this.outputFilePath = outputFilePath;
      this.confFilePath = confFilePath;
      // A missing file leaves configFile null, and CreateCompoundPdf then needs SlPdfFiles to be
      // set.
      if (File.Exists(confFilePath))
      {
        configFile = new XmlDocument();
        configFile.Load(confFilePath);
      }
    }

    public HNPdfCompoundProcessor(string inputFolderPath, string outputFilePath, XmlDocument configFile)
    {
      this.inputFolderPath = inputFolderPath;
      this.outputFilePath = outputFilePath;
      this.configFile = configFile;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Merges the listed files in key order. Returns false when any file or the save failed, while
    /// outline problems only add warnings. Instance state such as htPageRef is never cleared, so
    /// each instance serves one call: a second call adds the same page keys again and Hashtable.Add
    /// throws.
    /// </summary>
    public bool CreateCompoundPdf()
    {
      //Create Compound output file
      FileStream outputfile = new FileStream(outputFilePath, FileMode.Create);
      PdfDocument outputDocument = new PdfDocument(outputfile);
      // 14 selects PDF version 1.4.
      outputDocument.Version = 14;
      // For example, "C:\out\merged.pdf" gives the title "merged".
      outputDocument.Info.Title = Path.GetFileNameWithoutExtension(Path.GetFileName(outputFilePath));
      
      #region Check input files and creat SortedList if necessary

      // A list set directly takes precedence, and the config file is read only when no list was
      // given, so one of the two must be set.
      if (slPdfFiles == null)
      {
        slPdfFiles = new SortedList();
        XmlNodeList nl = configFile.DocumentElement.SelectNodes("//fileList/file");
        foreach (XmlNode node in nl)
        {
          slPdfFiles.Add(Convert.ToInt32(node.Attributes["position"].Value), node.Attributes["pdf"].Value);
        }
      }
      #endregion

      //Create root outline
      PdfDictionary rootOutline = new PdfDictionary(outputDocument);
      rootOutline.Elements["/Type"] = new PdfName("/Outlines");
      outputDocument.Internals.AddObject(rootOutline);
      outputDocument.Internals.Catalog.Elements["/Outlines"] = rootOutline;
      string key = "";

      int numOfPages = 0;
      PdfDictionary prevOutline = null;
      //	Loop through input files and append all pages of each file to output
      for (int fileCount = 0; fileCount < slPdfFiles.Count; fileCount++)
      {
        try
        {
          // Path.Combine returns the file name unchanged when it is already an absolute path.
          // Import mode is required for AddPage to copy pages from another document.
          PdfDocument inputDocument = PdfReader.Open(Path.Combine(inputFolderPath, slPdfFiles.GetByIndex(fileCount).ToString()), PdfDocumentOpenMode.Import);
          PdfDictionary firstOutline = null;
          //Loop through pages of input document
          for (int idx = 0; idx < inputDocument.PageCount; idx++)
          {
            PdfPage page = outputDocument.AddPage(inputDocument.Pages[idx]);

            #region create page reference and add root outline

            // The key is "fileIndex_pageIndex" with both indexes 0-based, where fileIndex is the
            // position in the sorted list, not the position attribute. The value is the page's
            // index in the compound document, and ImportOutlines uses it to find the merged page
            // for a destination.
            key = fileCount + "_" + idx;
            htPageRef.Add(key, numOfPages);
            if (idx == 0)
            {
              // The file's top-level bookmark points at its first page with /XYZ 0, height, 0. PDF
              // measures y from the bottom, so a top equal to the page height targets the top-left
              // corner, and zoom 0 keeps the viewer's zoom. For an A4 page this gives /XYZ 0 842
              // 0.
              firstOutline = createOutline(page,
                                        Path.GetFileNameWithoutExtension(slPdfFiles.GetByIndex(fileCount).ToString()),
                                        "0",
                                        page.Height.Point.ToString(),
                                        "0");
              // Top-level file bookmarks are chained forward through /Next from the previous
              // file's bookmark.
              firstOutline.Elements["/Parent"] = rootOutline.Reference;
              if (prevOutline != null)
              {
                prevOutline.Elements["/Next"] = firstOutline;
              }
              // "first" is only set by the file at index 0. "last" is overwritten by each later
              // file's bookmark and by every copied entry in ImportOutlines.
              if (fileCount == 0)
              {
                htOutlines.Add("first", firstOutline);
              }
              else
              {
                htOutlines["last"] = firstOutline;
              }
            }
            numOfPages++;
            #endregion
          }

          #region import outlines
          // import outlines
          try
          {
            // Outline failures are only warnings, and the pages of this file stay in the output.
            ImportOutlines(outputDocument, inputDocument, fileCount, firstOutline);
          }
          catch (Exception ex)
          {
            warnMessage.AppendFormat("ImportOutlines for file '{0}' failed due: {1}", slPdfFiles.GetByIndex(fileCount).ToString(), ex.Message).AppendLine();
          }
          #endregion

          //Save last outline
          prevOutline = firstOutline;
        }
        catch (Exception ex)
        {
          // A file that fails is recorded as an error, which makes the method return false. Pages
          // already added from that file stay in the output.
          errorMessage.AppendFormat("File '{0}' failed due: {1}", slPdfFiles.GetByIndex(fileCount).ToString(), ex.Message).AppendLine();
        }
      }
      try
      {
        // update root outline
        rootOutline.Elements["/First"] = PdfSharp.Pdf.Advanced.PdfInternals.GetReference((PdfDictionary)htOutlines["first"]
          ); if (htOutlines.Contains("last"))
        {
          rootOutline.Elements["/Last"] =
          PdfSharp.Pdf.Advanced.PdfInternals.GetReference((PdfDictionary)htOutlines["last"]);
        }
        else
        {
          // With a single file and no imported bookmarks there is no "last", so /Last equals
          // /First.
          rootOutline.Elements["/Last"] = PdfSharp.Pdf.Advanced.PdfInternals.GetReference((PdfDictionary)htOutlines["first"]);
        }
        // /Count is the number of listed files, and a positive value means the top level is shown
        // open.
        rootOutline.Elements["/Count"] = new PdfInteger(slPdfFiles.Count);
      }
      catch{}
      try
      {
        //Set Producer to "DalleMex Compound"
        foreach (PdfObject po in outputDocument.Internals.GetAllObjects())
        {
        // Only dictionaries carrying /Creator, such as the document information dictionary, get
        // the producer. Failures while stamping are ignored so they cannot fail the merge.
        if (((PdfDictionary)po).Elements.ContainsKey("/Creator")){
          ((PdfDictionary)po).Elements["/Producer"] = new PdfString("DalleMex Compound");
          }
        }
      }
      catch{}
      //Save the document
      try
      {
        if (outputDocument != null)
        {
          //Save output file: Close writes the document to the output stream opened above
          outputDocument.Close();
          outputDocument.Dispose();
        }
      }
      catch (Exception ex)
      {
        errorMessage.AppendFormat("Saving compound PDF failed due: {0}" , ex.Message);
      }
      
      if (warnMessage.Length > 0)
      {
        log.Warn(warnMessage.ToString());
      }

      if (errorMessage.Length > 0)
      {
        log.Error(errorMessage.ToString());
        return false;
      }
      return true;
    }
    #endregion

    private PdfDictionary ImportOutlines(PdfDocument compoundPdf, PdfDocument importedPdf, int importedDocNum, PdfDictionary rootOutline)
    {
      // create a new PdfDictionary
      string outlineErrors = "";
      PdfDictionary pd = new PdfDictionary(importedPdf);
      PdfDictionary compoundoutlines = (PdfDictionary)compoundPdf.Internals.Catalog.Elements.GetObject("/Outlines");
      PdfDictionary inputoutlines = (PdfDictionary)importedPdf.Internals.Catalog.Elements.GetObject("/Outlines");
      if (inputoutlines == null)
      {
        //no outlines found
        return null;
      }

      PdfDictionary fo = (PdfDictionary)inputoutlines.Elements.GetObject("/First");
      PdfDictionary lo = (PdfDictionary)inputoutlines.Elements.GetObject("/Last");
      if (fo == null || lo == null)
      {
        //no first outline found
        return null;
      }
      int firstOutlineNum = fo.Reference.ObjectNumber;
      int lastOutlineNum = lo.Reference.ObjectNumber;
      string outlTitle = "";
      string outlX = "null";
      string outlY = "null";
      string outlZ = "null";
      PdfArray destModeArrayOutline = null;
      PdfPage pageImports = null;
      PdfDictionary outlineTemp = null;
      int pageNum = -1;
      string htKey = "";
      Hashtable ht = new Hashtable();
      outlineCollection.Clear();

      GetOutlines(fo, importedPdf);
      // outlineCollection is a Hashtable, so entries come out in no particular order. The tree
      // structure is rebuilt afterwards from ht, not from this order.
      foreach (DictionaryEntry de in outlineCollection)
      {
        PdfDictionary o = (PdfDictionary)de.Value;
        if (o != null)
        {
          destModeArrayOutline = null;
          pageImports = null;
          string destString = null;

          try
          {
            #region get title

            // /Title may be stored indirectly, in which case it is resolved in the source
            // document.
            if (o.Elements["/Title"].GetType().Name == "PdfReference")
            {
              outlTitle = importedPdf.Internals.GetObject(((PdfReference)o.Elements["/Title"]).ObjectID).ToString();
            }
            else
            {
              outlTitle = o.Elements["/Title"].ToString();
            }
            #endregion

            #region get X,Y,Z parameters or destination name
            try
            {
              if (o.Elements.ContainsKey("/Dest"))
              {
                if (o.Elements["/Dest"].GetType().Name == "PdfArray")
                {
                  destModeArrayOutline = (PdfArray)o.Elements["/Dest"];
                }
                else if (o.Elements["/Dest"].GetType().Name == "PdfString")
                {
                  destString = o.Elements["/Dest"].ToString();
                }
              }
              else if (o.Elements.ContainsKey("/A"))
              {
                // The action carries its destination in /D, either directly, as a named string, or
                // as a reference to an array.
                PdfDictionary a = null;
                if (o.Elements["/A"].GetType().Name == "PdfDictionary")
                {
                  a = (PdfDictionary)o.Elements["/A"];
                }
                else if (o.Elements["/A"].GetType().Name == "PdfReference")
                {
                  a = (PdfDictionary)importedPdf.Internals.GetObject(((PdfReference)o.Elements["/A"]).ObjectID);
                }

                if (a.Elements.ContainsKey("/D"))
                {
                  if (a.Elements["/D"].GetType().Name == "PdfArray")
                  {
                    destModeArrayOutline = (PdfArray)a.Elements["/D"];
                  }
                  else if (a.Elements["/D"].GetType().Name == "PdfString")
                  {
                    destString = a.Elements["/D"].ToString();
                  }
                  else if (a.Elements["/D"].GetType().Name == "PdfReference")
                  {
                    PdfObject destObject = importedPdf.Internals.GetObject(((PdfReference)a.Elements["/D"]).ObjectID);
                    if (destObject.GetType().Name == "PdfArray")
                    {
                      destModeArrayOutline = (PdfArray)destObject;
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              throw new Exception("Get destination /Dest or /D failed due: " + ex.Message);
            }

            // A string destination is a named destination, and it is looked up in the /Dests name
            // tree under the catalog's /Names.
            if ((destModeArrayOutline == null) && (!string.IsNullOrEmpty(destString)))
            {
              // try get array from Dest
              try
              {
                if (importedPdf.Internals.Catalog.Elements["/Names"] != null)
                {
                  PdfDictionary names = (PdfDictionary)importedPdf.Internals.GetObject(((PdfReference)importedPdf.Internals.Catalog.Elements["/Names"]).ObjectID);

                  if (names.Elements.ContainsKey("/Dests"))
                  {
                    PdfDictionary dests = (PdfDictionary)importedPdf.Internals.GetObject(((PdfReference)names.Elements["/Dests"]).ObjectID);

                    if (dests.Elements.ContainsKey("/Kids"))
                    {
                      PdfArray kids = (PdfArray)dests.Elements["/Kids"];
                      if (kids != null)
                      {
                        destModeArrayOutline = GetDestArrayFromKids(kids, destString, importedPdf);
                      }
                    }
                  }
                }
              }
              catch (Exception ex)
              {
                throw new Exception("Get array from /Names failed due: " + ex.Message);
              }
            }

            if (destModeArrayOutline != null)
            {
              bool hasXYZ = false;
              for (int i = 0; i < destModeArrayOutline.Elements.Count; i++)
              {
                if (destModeArrayOutline.Elements[i].ToString() == "/XYZ")
                {
                  hasXYZ = true;
                  break;
                }
              }
              // An /XYZ destination is [page /XYZ left top zoom], so items 2 to 4 are taken as
              // position and zoom. For example, [12 0 R /XYZ 72 720 0] gives "72", "720" and "0".
              if (hasXYZ)
              {
                outlX = destModeArrayOutline.Elements[2].ToString();
                outlY = destModeArrayOutline.Elements[3].ToString();
                outlZ = destModeArrayOutline.Elements[4].ToString();
              }
              PdfReference page = null;
              // get page number of destination Array
              if (destModeArrayOutline.Elements[0].GetType().Name == "PdfReference")
              {
                // Get the destination pagenumer  directly from reference
                page = (PdfReference)destModeArrayOutline.Elements[0];
                // Turns the page reference into a 0-based index in the source document's page
                // order.
                pageNum = GetPageNumFromRefernece(importedPdf, page);
              }
              else
              {
                // A first item that is not a reference is read as a page number.
                pageNum = Convert.ToInt32(destModeArrayOutline.Elements[0]);
              }
            }
            #endregion

            // pageNum is a 0-based page index within this source file, and the key matches the
            // "fileIndex_pageIndex" keys written in CreateCompoundPdf. A destination page that was
            // not found (-1) or was not imported has no key, so the entry gets no copy.
            htKey = importedDocNum + "_" + pageNum;

            //	Check pagenum and get corresponding compound page
            if (htPageRef.Contains(htKey))
            {
              pageImports = compoundPdf.Pages[Convert.ToInt32(htPageRef[htKey])];
            }

            if (pageImports != null)
            {
              outlineTemp = createOutline(pageImports,
                                 outlTitle,
                                 outlX,
                                 outlY,
                                 outlZ);
              htOutlines["last"] = outlineTemp;
              ht.Add(o.Reference.ObjectID, outlineTemp.Reference.ObjectID);
            }
          }
          catch (Exception e)
          {
            outlineErrors = outlineErrors + e.Message + Environment.NewLine;
          }
        }
      }

      // Entry failures are collected first so one bad bookmark does not stop the others. If any
      // entry failed, SynchronizeOutlines is not reached for this file and the method throws
      // instead.
      if (outlineErrors != "")
      {
        throw new Exception("ImportOutlines failed due: " + outlineErrors);
      }
      return SynchronizeOutlines(ht, compoundPdf, importedPdf, rootOutline);
    }

    /// <summary>
    /// Searches a /Dests name tree for destString. Leaf /Names arrays hold name/value pairs, so the
    /// value sits at a + 1 and is either a reference to a dictionary with /D or the destination
    /// array itself. Returns null when nothing matches.
    /// </summary>
    private PdfArray GetDestArrayFromKids(PdfArray kidsArray, string destString, PdfDocument importedPdf)
    {
      try
      {
        PdfArray destArray = null;

        if (kidsArray == null)
        {
          return null;
        }

        Hashtable visitedKids = new Hashtable();
        PdfArray currentKids = kidsArray;
        while (currentKids != null)
        {
          PdfArray nextKids = null;
          bool descend = false;
          for (int k = 0; k < currentKids.Elements.Count; k++)
          {
            PdfReference kidRef = (PdfReference)currentKids.Elements[k];
            PdfDictionary kd = (PdfDictionary)importedPdf.Internals.GetObject(kidRef.ObjectID);
            // At each level, the first kid that has its own /Kids is descended into and the rest
            // of that level is not searched. A match already found in an earlier leaf at that
            // level is dropped.
            if (kd.Elements.ContainsKey("/Kids"))
            {
              // A node seen twice means the tree loops back on itself, and throwing ends the walk
              // instead of cycling.
              if (visitedKids.Contains(kidRef.ObjectID))
              {
                throw new Exception("Name tree node " + kidRef.ObjectID + " is referenced more than once");
              }
              visitedKids.Add(kidRef.ObjectID, null);
              nextKids = (PdfArray)kd.Elements["/Kids"];
              descend = true;
              break;
            }

            PdfArray destNames = (PdfArray)kd.Elements["/Names"];
            for (int a = 0; a < destNames.Elements.Count; a++)
            {
              if (destNames.Elements[a].ToString() == destString)
              {
                if (destNames.Elements[a + 1].GetType().Name == "PdfReference")
                {
                  PdfDictionary page = (PdfDictionary)importedPdf.Internals.GetObject(((PdfReference)destNames.Elements[a + 1]).ObjectID);
                  destArray = (PdfArray)page.Elements["/D"];
                  break;
                }
                else if (destNames.Elements[a + 1].GetType().Name == "PdfArray")
                {
                  destArray = (PdfArray)destNames.Elements[a + 1];
                  break;
                }
                break;
              }
            }
          }
          if (!descend)
          {
            return destArray;
          }
          destArray = null;
          currentKids = nextKids;
        }
        return null;
      }
      catch (Exception ex)
      {
        throw new Exception("GetDestArrayFromKids failed due: " + ex.Message);
      }
    }

    /// <summary>
    /// Relinks the copies made by ImportOutlines. outlRef maps each source entry's object ID to its
    /// copy's ID in the compound document, and each /Prev, /Next, /Parent, /First and /Last of a
    /// source entry is translated through this map onto the copy. Returns the copy of the last
    /// top-level entry, or null if none was seen.
    /// </summary>
    private PdfDictionary SynchronizeOutlines(Hashtable outlRef, PdfDocument compoundPdf, PdfDocument importedPdf, PdfDictionary rootOutline)
    {
      PdfDictionary poeClone = null;
      PdfDictionary poe = null;
      PdfReference pRef = null;
      PdfReference parRef = null;
      PdfReference mappedRef = null;
      PdfReference pRefLast = null;
      PdfDictionary pdLast = null;

      try
      {
        int count = 0;
        foreach (DictionaryEntry de in outlRef)
        {
          poe = (PdfDictionary)importedPdf.Internals.GetObject((PdfObjectID)de.Key);
          poeClone = (PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)de.Value);

          #region Prev

          if (poe.Elements.ContainsKey("/Prev"))
          {
            pRef = (PdfReference)poe.Elements["/Prev"];
            try
            {
              mappedRef = ((PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)outlRef[pRef.ObjectID])).Reference;
            }
            catch { }
            if (mappedRef != null)
            {
              poeClone.Elements["/Prev"] = mappedRef;
            }
          }
          #endregion

          #region Next

          if (poe.Elements.ContainsKey("/Next"))
          {
            pRef = (PdfReference)poe.Elements["/Next"];
            // A /Next, /First or /Last pointing to an entry that has no copy makes outlRef return
            // null, so the cast throws. The whole relinking for this file then ends as a warning
            // in CreateCompoundPdf.
            mappedRef = ((PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)outlRef[pRef.ObjectID])).Reference;
            poeClone.Elements["/Next"] = mappedRef;
          }
          #endregion

          #region Parent

          if (poe.Elements.ContainsKey("/Parent"))
          {
            pRef = (PdfReference)poe.Elements["/Parent"];
            try
            {
              mappedRef = ((PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)outlRef[pRef.ObjectID])).Reference;
            }
            catch
            {
              // An unmapped parent is the source outline root, which is never copied, so the entry
              // is top-level and is hung under the file's bookmark. Without /Next it is the last
              // child, and without /Prev it is the first; these become the file bookmark's /Last
              // and /First below.
              mappedRef = rootOutline.Reference;
              if (!poe.Elements.ContainsKey("/Next"))
              {
                pRefLast = poeClone.Reference;
                pdLast = poeClone;
              }
              if (!poe.Elements.ContainsKey("/Prev"))
              {
                parRef = poeClone.Reference;
              }
            }
            poeClone.Elements["/Parent"] = mappedRef;
          }
          #endregion

          #region First

          if (poe.Elements.ContainsKey("/First"))
          {
            pRef = (PdfReference)poe.Elements["/First"];
            mappedRef = ((PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)outlRef[pRef.ObjectID])).Reference;
            poeClone.Elements["/First"] = mappedRef;
          }
          #endregion

          #region Last

          if (poe.Elements.ContainsKey("/Last"))
          {
            pRef = (PdfReference)poe.Elements["/Last"];
            mappedRef = ((PdfDictionary)compoundPdf.Internals.GetObject((PdfObjectID)outlRef[pRef.ObjectID])).Reference;
            poeClone.Elements["/Last"] = mappedRef;
          }
          #endregion

          #region Count

          if (poe.Elements.ContainsKey("/Count") && poe.Elements["/Count"] != PdfNull.Value)
          {
            count = Convert.ToInt32(poe.Elements["/Count"].ToString());
            // A negative /Count marks an entry as closed in a viewer, so copied entries always
            // start collapsed. For example, a source count of 3 is written as -3.
            if (count > 0)
            {
              count = -count;
            }
            poeClone.Elements["/Count"] = new PdfInteger(count);
          }
          #endregion
        }

        #region update root outline
        // The file bookmark counts every copied entry, nested ones included, and the count is
        // negated so the bookmark starts collapsed. For example, 5 copies give -5, and zero stays
        // 0.
        count = outlRef.Count;
        if (count > 0)
        {
          count = -count;
        }
        rootOutline.Elements["/Count"] = new PdfInteger(count);

        #region First

        if (parRef != null)
        {
          rootOutline.Elements["/First"] = parRef;
        }
        #endregion

        #region Last
        if (pRefLast != null)
        {
          rootOutline.Elements["/Last"] = pRefLast;
        }
        #endregion
        #endregion
        poeClone = pdLast;
      }
      catch (Exception ex)
      {
        throw new Exception("SynchronizeOutlines failed due: " + ex.Message);
      }
      return poeClone;
    }

    /// <summary>
    /// Returns the index of pageRef in the page array, or -1 when it is not one of the document's
    /// pages.
    /// </summary>
    private int GetPageNumFromRefernece(PdfDocument doc, PdfReference pageRef)
    {
      for (int i = 0; i < doc.Pages.PagesArray.Elements.Count; i++)
      {
        if ((PdfReference)doc.Pages.PagesArray.Elements[i] == pageRef)
        {
          return i;
        }
      }
      return -1;
    }

    private PdfPage GetCompoundPageFromImportedPage(PdfDocument compoundPdf, PdfPage importedPage)
    {
      for (int i = 0; i < compoundPdf.Pages.Count; i++)
      {
        if (compoundPdf.Pages[i].Contents.GetHashCode() == importedPage.Contents.GetHashCode())
        {
          return compoundPdf.Pages[i];
        }
      }
      return null;
    }

    /// <summary>
    /// x, y and z are numeric strings, or the text "null" for a PDF null, which leaves that
    /// coordinate as it is in the viewer. The entry is registered as an indirect object in the
    /// page's document so other entries can reference it.
    /// </summary>
    private PdfDictionary createOutline(PdfPage page, string title, string x, string y, string z)
    {

      PdfDictionary poe = new PdfDictionary(page.Owner);
      poe.Elements["/Title"] = new PdfString(title);
      PdfArray pDest = new PdfArray(page.Owner);
      pDest.Elements.Add(PdfInternals.GetReference(page));
      pDest.Elements.Add(new PdfName("/XYZ"));
      
      if (x == "null")
      {
        pDest.Elements.Add(PdfNull.Value);
      }
      else
      {
        pDest.Elements.Add(new PdfReal(Convert.ToDouble(x)));
      }

      if (y == "null")
      {
        pDest.Elements.Add(PdfNull.Value);
      }
      else
      {
        pDest.Elements.Add(new PdfReal(Convert.ToDouble(y)));
      }

      if (z == "null")
      {
        pDest.Elements.Add(PdfNull.Value);
      }
      else
      {
        pDest.Elements.Add(new PdfReal(Convert.ToDouble(z)));
      }
      poe.Elements["/Dest"] = pDest;
      page.Owner.Internals.AddObject(poe);
      return poe;
    }

    /// <summary>
    /// Collects every entry reachable through /First and /Next into outlineCollection, keyed by
    /// object ID. An explicit stack keeps long sibling chains from deepening the call stack. An
    /// entry reached twice makes Hashtable.Add throw, which ends the import for this file.
    /// </summary>
    private void GetOutlines(PdfDictionary dict, PdfDocument doc)
    {
      Stack<PdfDictionary> pending = new Stack<PdfDictionary>();
      pending.Push(dict);
      while (pending.Count > 0)
      {
        PdfDictionary current = pending.Pop();
        outlineCollection.Add(current.Reference.ObjectID, current);
        if (current.Elements.ContainsKey("/Next"))
        {
          pending.Push((PdfDictionary)doc.Internals.GetObject(((PdfReference)current.Elements["/Next"]).ObjectID));
        }
        if (current.Elements.ContainsKey("/First"))
        {
          pending.Push((PdfDictionary)doc.Internals.GetObject(((PdfReference)current.Elements["/First"]).ObjectID));
        }
      }
    }

  }
}
