/*
 * Describes field mapping files by path and type, and gathers them in a collection keyed by file
 * path. AddFscFolderFiles walks a folder tree depth-first and adds each *.xml file as type "FSC",
 * adding a folder's own files before those of its subfolders. A null or missing folder adds
 * nothing.
 */
using System;
using System.IO;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin {
  public class HNFieldMappingFileInfo {
    public readonly string FilePath;
    public readonly string FileType;

    public HNFieldMappingFileInfo(string filePath, string fileType) {
      FilePath = filePath;
      FileType = fileType;
    }

    public static void AddFscFolderFiles(DirectoryInfo directory, HNFieldMappingFileInfoCollection hnFieldMappingFileInfos) {
      if (directory == null) { 
	return;
      }
      if (!directory.Exists) {
	return;
      }
      FileInfo[] fscFiles = directory.GetFiles("*.xml");
      for (int i = 0, c = fscFiles.Length; i < c; i++) {
	hnFieldMappingFileInfos.Add(new HNFieldMappingFileInfo(fscFiles[i].FullName, "FSC"));
      }
      DirectoryInfo[] subFolders = directory.GetDirectories();
      for (int i = 0, c = subFolders.Length; i < c; i++) {
	AddFscFolderFiles(subFolders[i], hnFieldMappingFileInfos);
      }
    }
  }

  public class HNFieldMappingFileInfoCollection : NameObjectCollectionBase {
    public HNFieldMappingFileInfoCollection() {
    }

    /// <summary>
    /// Positional access follows the order in which entries were added.
    /// </summary>
    public HNFieldMappingFileInfo this[int index] {
      get {
	return (HNFieldMappingFileInfo) BaseGet(index);
      }
    }

    /// <summary>
    /// The setter stores the value under its own FilePath. When the given key differs, the entry
    /// under the old key is removed first, so assigning a renamed info replaces the old entry
    /// instead of keeping both.
    /// </summary>
    public HNFieldMappingFileInfo this[string filePath] {
      get {
	return (HNFieldMappingFileInfo) BaseGet(filePath);
      }
      set {
	if (filePath != value.FilePath) {
	  BaseRemove(filePath);
	}
	BaseSet(value.FilePath, value);
      }
    }

    /// <summary>
    /// Despite their names, these two return the stored file paths and file infos.
    /// </summary>
    public String[] AllAttributeNames {
      get {
	return BaseGetAllKeys();
      }
    }
    
    public HNFieldMappingFileInfo[] AllAttributes {
      get {
	return (HNFieldMappingFileInfo[]) BaseGetAllValues(typeof(HNFieldMappingFileInfo));
      }
    }

    public void Add(HNFieldMappingFileInfo hnFieldMappingFile) {
      BaseAdd(hnFieldMappingFile.FilePath, hnFieldMappingFile);
    }
    
    public void AddRange(HNFieldMappingFileInfo[] hnFieldMappingFiles) {
      for (int i = 0, c = hnFieldMappingFiles.Length; i < c; i++) { 
	BaseAdd(hnFieldMappingFiles[i].FilePath, hnFieldMappingFiles[i]);
      }
    }

    public void Clear() {
      BaseClear();
    }
    
    public void Remove(int index) {
      BaseRemoveAt(index);
    }
    
    public void Remove(string filePath) {
      BaseRemove(filePath);
    }

    public void Remove(HNFieldMappingFileInfo hnFieldMappingFile) {
      BaseRemove(hnFieldMappingFile.FilePath);
    }
  }
}
