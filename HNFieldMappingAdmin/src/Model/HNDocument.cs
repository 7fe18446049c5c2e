/*
 * Loads one field mapping XML file into an HNElement tree, reports whether the tree changed since
 * it was loaded or last saved, and writes it back. The constructor parses the file and then calls
 * FinishParsing, which records each element's baseline hash. IsModified compares against that
 * baseline, and Save and SaveAs refresh it, because HNElement.Write recomputes each hash as it
 * writes. Each I/O method sets errorMessage before every step, so a failure is rethrown with a
 * message naming the failed step and with the original error as inner exception.
 */
using System;
using System.IO;
using System.Xml;

namespace HNFieldMappingAdmin.Model {
  public class HNDocument {
    private string filePath;
    
    public string FilePath {
      get {
	return filePath;
      }
    }

    private string fileType;
    public string FileType {
      get {
	return fileType;
      }
    }

    private HNElement rootElement;
    public HNElement RootElement {
      get {
	return rootElement;
      }
    }

    public bool IsModified {
      get {
	return rootElement.HashChanged();
      }
    }

    public HNDocument(string filePath, string fileType) {
      this.filePath = filePath;
      this.fileType = fileType;

      if (!File.Exists(this.filePath)) {
	throw new Exception(String.Format("Field mapping file '{0}' does not exist.", this.filePath));
      }

      string errorMessage = "";
      FileStream fsFile = null;
      try {
	XmlDocument xmlDoc = new XmlDocument();

	errorMessage = String.Format("Couldn't access field mapping file '{0}'.", this.filePath); 
	// ReadWrite sharing lets the file be opened even while another process has it open for
	// writing.
	fsFile = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

	errorMessage = String.Format("Couldn't load field mapping file '{0}'.", this.filePath);
	xmlDoc.Load(fsFile);

	errorMessage = String.Format("Failed to read nodes in file '{0}'.", this.filePath);
	rootElement = new HNElement(xmlDoc.DocumentElement, null);
	rootElement.FinishParsing();
      }
      catch (Exception e) {
	throw new Exception(errorMessage, e);
      }
      finally {
	if (fsFile != null) { 
	  fsFile.Close();
	}
      }
    }

    public void Save() {
      string errorMessage = "";
      FileStream fsFile = null;
      FileInfo fileInfo = null;
      FileAttributes fileAttributes = FileAttributes.Normal;
      try {
	fileInfo = new FileInfo(filePath);
	fileAttributes = fileInfo.Attributes;
	// Hidden and read-only files cannot be opened with FileMode.Create. Both flags are cleared
	// here, and the original attributes are restored in finally.
	if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
	  fileInfo.Attributes -= FileAttributes.Hidden;
	}
	if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
	  fileInfo.Attributes -= FileAttributes.ReadOnly;
	}

	errorMessage = String.Format("Couldn't access field mapping file '{0}'.", filePath); 
	fsFile = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);

	errorMessage = String.Format("Couldn't save field mapping file '{0}'.", filePath);
	XmlTextWriter xmlWriter = new XmlTextWriter(fsFile, System.Text.Encoding.UTF8);
	xmlWriter.Formatting = Formatting.Indented;
	xmlWriter.Indentation = 1;
	xmlWriter.IndentChar = ' ';
	xmlWriter.WriteStartDocument();      
	rootElement.Write(xmlWriter);
	// Closing the writer also closes fsFile, and clearing the reference keeps finally from closing
	// it a second time.
	xmlWriter.Close();

	fsFile = null;
      }
      catch (Exception e) {
	throw new Exception(errorMessage, e);
      }
      finally {
	if (fsFile != null) { 
	  fsFile.Close();
	}

	// Restoring the attributes is best effort: a failure here is swallowed so that it cannot
	// replace the outcome of the save.
	try { 
	  if (fileInfo != null) {
	    fileInfo.Attributes = fileAttributes; 
	  }
	}
	catch {}
      }
    }

    public void SaveAs(string saveAsFileName, bool overrideExistingFile) {
      string errorMessage = "";
      FileStream fsFile = null;
      try {
	// The check throws a placeholder exception, and the catch wraps it with errorMessage, so the
	// caller sees "You have to specify an absolute path." as the message.
	errorMessage = "You have to specify an absolute path.";
	if (!Path.IsPathRooted(saveAsFileName)) {
	  throw new Exception("Invalid path.");
	}

	errorMessage = "File already exists.";
	if (File.Exists(saveAsFileName) && !overrideExistingFile) {
	  throw new Exception("Invalid path.");
	}

	errorMessage = String.Format("Couldn't access configuration file '{0}'.", saveAsFileName); 
	// Without override, CreateNew still fails if the file appears between the existence check and
	// this call. The document keeps its original FilePath, so a later Save writes to the original
	// file.
	if (overrideExistingFile) {
	  fsFile = new FileStream(saveAsFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
	}
	else {
	  fsFile = new FileStream(saveAsFileName, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
	}

	errorMessage = String.Format("Couldn't save configuration file '{0}'.", saveAsFileName);
	XmlTextWriter xmlWriter = new XmlTextWriter(fsFile, System.Text.Encoding.UTF8);
	xmlWriter.Formatting = Formatting.Indented;
	xmlWriter.Indentation = 1;
	xmlWriter.IndentChar = ' ';
	xmlWriter.WriteStartDocument();      
	rootElement.Write(xmlWriter);
	xmlWriter.Close();

	fsFile = null;
      }
      catch (Exception e) {
	throw new Exception(errorMessage, e);
      }
      finally {
	if (fsFile != null) { 
	  fsFile.Close();
	}
      }
    }

    public HNElement SearchById(string childId) {
      if (childId == null || childId == "") {
	return null;
      }
      return rootElement.SearchById(childId);
    }
  }
}
