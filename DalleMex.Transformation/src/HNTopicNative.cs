/*
 * Builds a topic from a native start file on disk plus every file found in the immediate
 * subdirectories of its folder, then rewrites the %%…%% placeholders in that text. The constructor
 * reads the start file and each resource with a detected encoding and keeps both the text and the
 * encoding. Either ApplyConstructionRules overload later turns the start file into the ATTACHMENT
 * bytes and each resource into an HNFileAttachment. Both work from the unreplaced text kept by the
 * constructor, so calling them again starts over from the original content rather than the
 * previous result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Xml.Schema;
using DalleMex.Common;
using DalleMex.Common.Configuration.PublishingServer;
using log4net;

namespace DalleMex.Transformation
{
	/// <summary>
	/// Project topics provide a dynamic way to insert topic structures
	/// of publications into your manuals.
	/// This class will provide everything you need to know about a project topic.
	/// It provides all information for a DYNAMIC insert of the publication.
	/// For a STATIC insert you can use the native and the Dallemex XML codes
	/// of the according publication.
	/// </summary>
	public class HNTopicNative : HNTopic
	{
		// For error message 
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Full path of the start file; when updateFiles is true it is overwritten with the
		/// rewritten start file.
		/// </summary>
		private string nativeStartFile;
		/// <summary>
		/// Maps each resource file name to its full path. StringDictionary stores keys in
		/// lowercase, so the key lookups in ApplyConstructionRules ignore case.
		/// </summary>
		private StringDictionary nativeResourceFiles;
		private Encoding nativeStartFileEncoding = Encoding.Default;
		/// <summary>
		/// Encoding detected for each resource file, kept so each rewritten resource is encoded
		/// back the same way.
		/// </summary>
		private Dictionary<string, Encoding> nativeResourceEncodings = new Dictionary<string, Encoding>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Holds the encoding of the resource being processed; applyConstructionRules reads it
		/// instead of taking a parameter, so callers must set it before each resource call.
		/// </summary>
		private Encoding currentResourceEncoding = Encoding.Default;

		/// <summary>
		/// Fills the fields as a standalone top-level topic: level 1, no children, null parent, and
		/// visible content.
		/// </summary>
		public HNTopicNative(string docUnid, string nativeFile, string searchFile, string originalFilename, bool useFileIO, string heading, DalleMex.Common.Transformation.HNFormat format)
		{
			// ERR_MSG_FOOTER is reassigned before each loading stage, so a wrapped exception names
			// the stage that failed.
			String ERR_MSG_HEADER = "Creating topic from native html file '"+nativeFile+"' failed." + Environment.NewLine;
			string ERR_MSG_FOOTER = "";

			try {
				this.nativeStartFile = nativeFile;
				this.nativeResourceFiles = new StringDictionary();
				originalFile = nativeFile;

				this.useFileIO = useFileIO;
				TOPIC_TYPE = format.DisplayName;
				DOC_UNID = docUnid;
				DOC_HEADING = heading;
				DOC_REV_HEADING = DOC_HEADING;
				DOC_SORTER_HEADING = new HNInt32(format.TopicIndex);
				DOC_NUMBER = "";
				DOC_CHILDREN.Value = 0;
				DOC_LEVEL.Value = 1;
				PARENT_DOC_UNID.IsNull = true;
				CONTENT = true;
				HNXML.IsNull = true;
				TRANSFORMED.IsNull = true;
				ATTACHMENT_NAME = Path.GetFileName(nativeFile);
				ATTACHMENT_TYPE = Path.GetExtension(nativeFile);
				// With useFileIO, SEARCH_DATA keeps the path and the Search_Data getter reads the
				// file on access; otherwise the text is read now.
				SEARCH_DATA = (this.useFileIO)?(HNString)searchFile:(HNString)GetText(searchFile);
				META_SEARCH_DATA = "";

				ERR_MSG_FOOTER = "Error occured while updating and loading topic's start file." + Environment.NewLine;
				// The encoding is detected first so the start file is read with it and encoded
				// back the same way in applyConstructionRules.
				nativeStartFileEncoding = GetTextEncoding(nativeFile);
				log.DebugFormat("Native start file encoding: {0}", nativeStartFileEncoding.EncodingName);
				nativeStartFileContent = GetText(nativeFile, nativeStartFileEncoding);

				ERR_MSG_FOOTER = "Error occured while updating and loading topic's resource files." + Environment.NewLine;
				// Only direct subdirectories are scanned. Files next to the start file and files
				// nested deeper are not loaded as resources.
				string[] directories = Directory.GetDirectories(Path.GetDirectoryName(nativeFile));
				nativeResourceContent = new StringDictionary();
				foreach(string dir in directories) {
					string[] files = Directory.GetFiles(dir);
					for(int i=0; i<files.Length; i++) {
						String filename = Path.GetFileName(files[i]);
						String extension = Path.GetExtension(filename);
						// Resources are keyed by file name alone, so the same name in two
						// subdirectories makes Add throw, and the constructor then fails.
						nativeResourceFiles.Add(filename, files[i]);
						Encoding resourceEncoding = GetTextEncoding(files[i]);
						nativeResourceEncodings[filename] = resourceEncoding;
						nativeResourceContent.Add(filename, GetText(files[i], resourceEncoding));
					}
				}
			}
			catch (Exception exc) {
				// The original exception is kept as InnerException under the combined header and
				// footer message.
				string errMsg = ERR_MSG_HEADER + ERR_MSG_FOOTER + Environment.NewLine + exc.Message;
				throw new Exception(errMsg, exc);
			}
		}



		/// <summary>
		/// The start file uses the FromStartfile rules and the resources use the FromResource
		/// rules. With updateFiles, each rewritten result overwrites its source file.
		/// </summary>
		public void ApplyConstructionRules(HNConstructionRules constructionRules, bool updateFiles) {
			this.ATTACHMENT.Value = applyConstructionRules(true, nativeStartFileContent, constructionRules.NativeStartfileFromStartfile, constructionRules.NativeResourceFromResource, constructionRules.NativeResourceFromStartfile);

			if(updateFiles){
				string nativeFile = nativeStartFile;
				byte[] content = ATTACHMENT.Value;
				
				if(!string.IsNullOrEmpty(nativeFile))
				{
					// FileMode.Create truncates an existing file, so the new bytes fully replace
					// the old content.
					using(var fs = new FileStream(nativeFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
					{
						fs.Write(content, 0, content.Length);
					}
				}
			}

			// The array is sized to the resource count and filled in the dictionary's key order.
			topicFileAttachment = new HNFileAttachment[nativeResourceContent.Count];
			int f=0;
			foreach(string resourceName in nativeResourceContent.Keys) {
				HNFileAttachment fileAttachment;
				// Keys from StringDictionary come back lowercase; the case-insensitive comparer of
				// nativeResourceEncodings still finds them.
				currentResourceEncoding = nativeResourceEncodings[resourceName];
				// filelist.xml is XML, so ampersands in the rules are escaped as &amp; to keep the
				// file well-formed; the other resources get the rules unchanged.
				if(resourceName == "filelist.xml")
					fileAttachment = new HNFileAttachment(resourceName, applyConstructionRules(false, nativeResourceContent[resourceName], constructionRules.NativeStartfileFromResource.Replace("&", "&amp;"), constructionRules.NativeResourceFromResource.Replace("&", "&amp;"), constructionRules.NativeResourceFromStartfile.Replace("&", "&amp;")));
				else
					fileAttachment = new HNFileAttachment(resourceName, applyConstructionRules(false, nativeResourceContent[resourceName], constructionRules.NativeStartfileFromResource, constructionRules.NativeResourceFromResource, constructionRules.NativeResourceFromStartfile));
				topicFileAttachment[f++] = fileAttachment;

				if(updateFiles){
					string nativeFile = nativeResourceFiles[resourceName];
					byte[] content = fileAttachment.Attachment;

					if(!string.IsNullOrEmpty(nativeFile))
					{
						using(var fs = new FileStream(nativeFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
						{
							fs.Write(content, 0, content.Length);
						}
					}
				}
			}
		}

		/// <summary>
		/// A single resource rule serves both resource placeholder kinds, and no files are written
		/// back.
		/// </summary>
		public void ApplyConstructionRules(DalleMex.Common.Configuration.PublishingServer.HNPublisher currentPublisher) {
				string nativeStartFileRule = currentPublisher.ConstructionRule.NativeStartfile;
				string nativeResourceRule = currentPublisher.ConstructionRule.NativeResource;
				this.ATTACHMENT.Value = applyConstructionRules(true, nativeStartFileContent, nativeStartFileRule, nativeResourceRule, nativeResourceRule);

				topicFileAttachment = new HNFileAttachment[nativeResourceContent.Count];
				
				int f=0;
				foreach(string resourceName in nativeResourceContent.Keys) {
					currentResourceEncoding = nativeResourceEncodings[resourceName];
					if(resourceName == "filelist.xml")
						topicFileAttachment[f++] = new HNFileAttachment(resourceName, applyConstructionRules(false, nativeResourceContent[resourceName], nativeStartFileRule.Replace("&", "&amp;"), nativeResourceRule.Replace("&", "&amp;"), nativeResourceRule.Replace("&", "&amp;")));
					else
						topicFileAttachment[f++] = new HNFileAttachment(resourceName, applyConstructionRules(false, nativeResourceContent[resourceName], nativeStartFileRule, nativeResourceRule, nativeResourceRule));
				}
		}

		private byte[] applyConstructionRules(bool isStartFile, string content, string nativeStartfileConstructionRule, string nativeResourceConstructionRule, string nativeResourceFromStartfileConstructionRule) {
			MemoryStream ms = null;
			StreamWriter sw = null;

			try {
				String PARAM_START_NATIVE_START_FILENAME = "%%NativeStartfile Name='";
				String PARAM_START_NATIVE_RESOURCE = "%%NativeResource Name='";
				String PARAM_START_NATIVE_RESOURCE_FROM_START_FILE = "%%NativeResourceFromStartfile Name='";

				int index;
				while((index = content.IndexOf(PARAM_START_NATIVE_START_FILENAME)) > -1) {
					// A start-file token ends at " %%", which is why 3 is added. The name runs up
					// to the last quote inside the token. If the closing marker is missing,
					// IndexOf returns -1 and Substring throws.
					int endIndex = content.IndexOf(" %%", index+PARAM_START_NATIVE_START_FILENAME.Length);
					String param = content.Substring(index, endIndex+3-index);
					String replacedParam = nativeStartfileConstructionRule;
					String attachName = param.Substring(PARAM_START_NATIVE_START_FILENAME.Length, param.LastIndexOf("'")-PARAM_START_NATIVE_START_FILENAME.Length);
					replacedParam = replacedParam.Replace("%@attachmentname%", attachName);
					replacedParam = replacedParam.Replace("%@topicid%", (String)DOC_UNID);
					content = content.Replace(param, replacedParam);
				}
				while((index = content.IndexOf(PARAM_START_NATIVE_RESOURCE)) > -1) {
					// Resource tokens end at "' %%", so 4 characters are added to include the
					// closing quote and marker.
					int endIndex = content.IndexOf("' %%", index+PARAM_START_NATIVE_RESOURCE.Length);
					String param = content.Substring(index, endIndex+4-index);
					String replacedParam = nativeResourceConstructionRule;
					String attachName = param.Substring(PARAM_START_NATIVE_RESOURCE.Length, param.LastIndexOf("'")-PARAM_START_NATIVE_RESOURCE.Length);
					replacedParam = replacedParam.Replace("%@attachmentname%", attachName);
					replacedParam = replacedParam.Replace("%@topicid%", (String)DOC_UNID);
					content = content.Replace(param, replacedParam);
				}
				while((index = content.IndexOf(PARAM_START_NATIVE_RESOURCE_FROM_START_FILE)) > -1) {
					int endIndex = content.IndexOf("' %%", index+PARAM_START_NATIVE_RESOURCE_FROM_START_FILE.Length);
					String param = content.Substring(index, endIndex+4-index);
					String replacedParam = nativeResourceFromStartfileConstructionRule;
					String attachName = param.Substring(PARAM_START_NATIVE_RESOURCE_FROM_START_FILE.Length, param.LastIndexOf("'")-PARAM_START_NATIVE_RESOURCE_FROM_START_FILE.Length);
					replacedParam = replacedParam.Replace("%@attachmentname%", attachName);
					replacedParam = replacedParam.Replace("%@topicid%", (String)DOC_UNID);
					content = content.Replace(param, replacedParam);
				}

				
				if(isStartFile) {
					// Encoding.GetBytes adds no preamble, so the start file is written without a
					// byte order mark.
					return nativeStartFileEncoding.GetBytes(content);
				} else {
					// The capacity is only an initial size hint. A StreamWriter emits the
					// encoding's preamble, so resources whose encoding has one start with a byte
					// order mark.
					ms = new MemoryStream(content.Length*2);
					// Each resource is written back with the encoding detected when it was loaded.
					sw = new StreamWriter(ms, currentResourceEncoding);
					sw.Write(content);
					sw.Flush();
				}
			} finally {
				// Closing the writer also closes the MemoryStream.
				if (sw != null)
					sw.Close();
				if (ms != null)
					ms.Close();
			}
			// ToArray still works on a closed MemoryStream, so the bytes are read after the
			// finally block runs.
			return ms.ToArray();
		}




	}
}
