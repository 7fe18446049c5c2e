using System;
using System.Xml;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Holds the Case and Output settings for one converter element; the Case entries are read into
	/// ContentTypes and the Output entries into HnOutputs.
	/// </summary>
	public class HNConverter
	{
		public class HNSelectContentTypeCase
		{
			private string _Value;				// value of Content-Type header
			private string _RestrictToExtension;	// life cycle extension file must match extension

			public string Value
			{
				get { return _Value; }
				set { _Value = value; }
			}

			public string RestrictToExtension
			{
				get { return _RestrictToExtension; }
				set { _RestrictToExtension = value; }
			}

			/// <summary>
			/// A "*" extension becomes the empty string. Any other extension is lower-cased, so a
			/// null extension would throw here.
			/// </summary>
			public HNSelectContentTypeCase(string contentType, string extension)
			{	_Value = contentType;
				_RestrictToExtension = extension == "*" ? "" : extension.ToLower();
			}

		}	// end of HNSelectContentTypeCase class

		/// <summary>
		/// Holds one Output element: its Format, its InputPath and its ConversionStep paths in
		/// document order.
		/// </summary>
		public class HNOutput
		{
			private string _Format;
			private string _InputPath;
			private System.Collections.Specialized.StringCollection _ConversionStepPaths; 

			public string Format
			{
				get { return _Format; }
				set { _Format = value; }
			}

			public string InputPath
			{
				get { return _InputPath; }
				set { _InputPath = value; }
			}

			public System.Collections.Specialized.StringCollection ConversionStepPaths
			{
				get { return _ConversionStepPaths; }
			}

			/// <summary>
			/// A null node leaves every property unset except an empty ConversionStepPaths. A
			/// missing Format, InputPath or Path attribute throws NullReferenceException.
			/// </summary>
			public HNOutput(XmlNode node)
			{	_ConversionStepPaths = new System.Collections.Specialized.StringCollection();
				if (node != null)
				{
					Format = node.Attributes["Format"].Value;
					InputPath = node.Attributes["InputPath"].Value;
					XmlNodeList nodes1 = node.SelectNodes("ConversionStep");
					for (int outputIndex = 0; outputIndex < nodes1.Count; outputIndex++)
					{
						string path = nodes1[outputIndex].Attributes["Path"].Value;
						// ConversionStep elements with an empty Path are skipped, so
						// ConversionStepPaths can hold fewer entries than there are ConversionStep
						// elements.
						if (!String.IsNullOrEmpty(path))
						{
							_ConversionStepPaths.Add(path);
						}
					}
				}
			}
		}	// end of HNOutput class

		private HNConverter.HNSelectContentTypeCase[] _ContentTypes;	// array of values of Content-Type header
		private HNConverter.HNOutput[] _hnOutputs;					// array of SubfileConversionOutput
	
		public HNSelectContentTypeCase[] ContentTypes
		{
			get { return _ContentTypes; }
			set { _ContentTypes = value; }
		}

		public HNOutput[] HnOutputs
		{
			get { return _hnOutputs; }
			set { _hnOutputs = value; }
		}


		public HNConverter() 
		{
		}

		/// <summary>
		/// constructor taking xmlNode argument
		/// </summary>
		/// <param name="node"></param>
		public HNConverter(XmlNode node)
		{	string objectName = "converter";
			string xpath = "";

			// xpath is updated before each read, so the catch block can report the setting that
			// failed.
			try
			{	// select list of Case elements
				xpath = "Case";
				string contentType;
				string extension;
				XmlNodeList nodes1 = node.SelectNodes("Case");
				this._ContentTypes = new HNSelectContentTypeCase[nodes1.Count];
				for (int contentTypeIndex = 0; contentTypeIndex < nodes1.Count; contentTypeIndex++)
				{	xpath = "Case/@Value";
					contentType = nodes1[contentTypeIndex].Attributes["Value"].Value;

					xpath = "Case/@RestrictToExtension";
					// The constructor receives "htm;" for RestrictToExtension="htm" and
					// lower-cases it. It receives "" when the attribute is missing.
					extension = nodes1[contentTypeIndex].Attributes["RestrictToExtension"]==null ? "" : (nodes1[contentTypeIndex].Attributes["RestrictToExtension"].Value == "*" ? "*" : nodes1[contentTypeIndex].Attributes["RestrictToExtension"].Value+";");

					this._ContentTypes[contentTypeIndex] = new HNSelectContentTypeCase(contentType, extension);
				}

				// select list of Output elements
				xpath = "Output";
				nodes1 = node.SelectNodes("Output");
				this._hnOutputs = new HNOutput[nodes1.Count];
				for (int subfileConversionOutputIndex = 0; subfileConversionOutputIndex < nodes1.Count; subfileConversionOutputIndex++)
				{	// process Format attribute
					xpath = "Output/@Format";
					this._hnOutputs[subfileConversionOutputIndex] = new HNOutput(nodes1[subfileConversionOutputIndex]);
				}
			}
			catch
			{	// error encountered - xpath identifies the error
				// and the node identifies the context

				// build location string
				string location = "";

				try
				{	// walk document tree backwards from
					// innermost context
					XmlNode n;
					// Builds the path from the element names between node and the root. For
					// example, it gives
					// "/DallemexConfiguration/PublishingServer/Converters/Converter".
					for (n = node; n != null; n = n.ParentNode)
					{	// build absolute path
						// from element names
						if (n.NodeType == XmlNodeType.Element)
						{	location = "/" + n.Name + location;
						}
					}
				}
				catch
				{
				}

				// throw exception with error context
				throw new ArgumentException(
				String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", 
						objectName, xpath, Environment.NewLine, location),
						location);
			}
		}

		/// <summary>
		/// Matches format against each output's Format without regard to case and returns the first
		/// match. It returns null for a null or empty format and when nothing matches.
		/// </summary>
		public HNOutput GetHNOutput(string format)
		{
			if (String.IsNullOrEmpty(format))
				return null;
			format = format.ToLower();
			// A converter built with the default constructor has HnOutputs set to null, so this
			// loop throws unless HnOutputs was assigned first.
			for (int i = 0, n = HnOutputs.Length; i < n; i++)
				if (HnOutputs[i].Format.ToLower() == format)
					return HnOutputs[i];
			return null;
		}
	}
}
