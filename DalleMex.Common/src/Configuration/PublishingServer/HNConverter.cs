using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using log4net.Config;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Converter settings: Case elements map incoming content types to conversions, and Output
	/// elements give a format, an input path and ordered conversion steps.
	/// </summary>
	public class HNConverter
	{

		#region Inner class: HNSelectContentTypeCase

		public class HNSelectContentTypeCase
		{
			private string _Value;
			/// <summary>MIME-type of incoming resource (content-type)</summary>
			public string Value
			{
				get { return _Value; }
				set { _Value = value; }
			}
			private string _RestrictToExtension;
			/// <summary>Only select this conversion if resource has this file extension (if empty then takes priority)</summary>
			public string RestrictToExtension
			{
				get { return _RestrictToExtension; }
				set { _RestrictToExtension = value; }
			}

			public HNSelectContentTypeCase(string contentType, string extension)
			{
				_Value = contentType;
				// "*" stores an empty restriction; other values are stored lowercased.
				_RestrictToExtension = (extension == "*") ? "" : extension.ToLower();
			}
		}

		#endregion

		#region Inner class: HNOutput (converter)

		public class HNOutput
		{
			private string _Format;
			/// <summary>Content type to use</summary>
			public string Format
			{
				get { return _Format; }
				set { _Format = value; }
			}
			private string _InputPath;
			/// <summary>Input path to repository structure</summary>
			public string InputPath
			{
				get { return _InputPath; }
				set { _InputPath = value; }
			}
			/// <summary>List of paths to conversion steps</summary>
			private StringCollection _ConversionStepPaths;
			public StringCollection ConversionStepPaths
			{
				get { return _ConversionStepPaths; }
			}


			public HNOutput(XmlNode node)
			{
				_ConversionStepPaths = new StringCollection();
				// A null node yields an output with null Format and InputPath and no steps.
				if (node != null)
				{
					// Format, InputPath and each ConversionStep/@Path are required, and a missing
					// attribute throws. Empty paths are skipped; the rest keep document order.
					_Format = node.Attributes["Format"].Value;
					_InputPath = node.Attributes["InputPath"].Value;
					XmlNodeList nl = node.SelectNodes("ConversionStep");
					for (int i = 0; i < nl.Count; i++)
					{
						string path = nl[i].Attributes["Path"].Value; 
						if (!string.IsNullOrEmpty(path)) 
							_ConversionStepPaths.Add(path);
					}
				}
			}
		}
		#endregion	

		#region Class declaration

		/// Array to select output formats based on input formats
		private HNSelectContentTypeCase[] _ContentTypes;
		/// Array of DalleMex conversion output formats
		private HNOutput[] _hnOutputs;

		/// Array to select output formats based on input formats
		public HNSelectContentTypeCase[] ContentTypes
		{
			get { return _ContentTypes; }
			set { _ContentTypes = value; } 
		}

		/// Array of DalleMex conversion output formats
		public HNOutput[] HnOutputs
		{
			get { return _hnOutputs; }
			set { _hnOutputs = value; }
		}

		public HNConverter() { }

		public HNConverter(XmlNode node)
		{
			string sectionName = "converter";
			string currentAttribute = "";
			try
			{
				// Determines the conversion output format based on input formats
				currentAttribute = "Case";
				string contentType = "";
				string extension = "";
				XmlNodeList nl = node.SelectNodes("Case");
				_ContentTypes = new HNSelectContentTypeCase[nl.Count];
				for (int i = 0; i < nl.Count; i++)
				{
					currentAttribute = "Case/@Value";
					contentType = nl[i].Attributes["Value"].Value;
					currentAttribute = "Case/@RestrictToExtension";
					// An absent attribute gives ""; a present one other than "*" gets a ";" terminator, so
					// "PDF;Doc" is stored as "pdf;doc;".
					extension = nl[i].Attributes["RestrictToExtension"] == null ? "" : (nl[i].Attributes["RestrictToExtension"].Value == "*" ? "*" : nl[i].Attributes["RestrictToExtension"].Value + ";");
					_ContentTypes[i] = new HNSelectContentTypeCase(contentType, extension);
				}
				// Normally textual output
				currentAttribute = "Output";
				nl = node.SelectNodes("Output");
				_hnOutputs = new HNOutput[nl.Count];
				for (int i = 0; i < nl.Count; i++)
				{
					currentAttribute = "Output/@Format";
					_hnOutputs[i] = new HNOutput(nl[i]);
				}
			}
			catch
			{
				string path = "";
				try
				{
					for (XmlNode XN = node; XN != null; XN = XN.ParentNode)
					{
						if (XN.NodeType == XmlNodeType.Element)
						{
							path = "/" + XN.Name + path;
						}
					}
				}
				catch { }
				throw new ArgumentException(string.Format(
					"Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",
					sectionName, currentAttribute, Environment.NewLine, path), path);
			}
		}

		// Get the HNOutput list item based on format name
		public HNOutput GetHNOutput(string format)
		{
			// Null or empty gives null; matching ignores case and the first matching output wins.
			if (string.IsNullOrEmpty(format)) return null;
			format = format.ToLower();
			for (int i = 0, ln = HnOutputs.Length; i < ln; i++)
			{
				if (HnOutputs[i].Format.ToLower() == format) return HnOutputs[i];
			}
			return null;
		}

		#endregion
	}
}
