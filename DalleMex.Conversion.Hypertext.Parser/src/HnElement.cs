using System;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents a single DalleMex element.
	/// All new components must extend from this class.
	/// This class cannot instantiate because user can't create the value "Element" based on Hn Simple Type "ElementTypes". 
	/// </summary>
	public abstract class HnElement : HnNode
	{
		private bool _Ignore = false;

		/// <summary>
		/// Ignore when saving/serializing
		/// </summary>
		public bool Ignore
		{
			get
			{
				return this._Ignore;
			}
			set
			{
				this._Ignore = value;
			}
		}

		/// <summary>
		/// Returns tag name used to represent object in XML.
		/// Example) The tag name for Image object is "img".
		/// </summary>
		public override String TagName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Returns tag name with element namespace prefix used to represent object in XML.
		/// Example) The tag name for Image object is "hn:img".
		/// </summary>
		public String FullQualifiedTagName
		{
			get
			{
				return HnDocument.ElementPrefix + TagName;
			}
		}

		/// <summary>
		/// Returns this instance, not a copy; subclasses that are split by matchers need to
		/// override it.
		/// </summary>
		internal override HnNode Clone(bool deep)
		{
			return this;
		}

		/// <summary>
		/// Loads the specified HN element from the specified XML node. 
		/// This method called by HnDocument class.
		/// </summary>
		/// <param name="xmlNode">The xml node.</param>
		/// <param name="hnDocument">The hn document.</param>
		/// <returns></returns>
		internal abstract void Load(XmlNode xmlNode, HnDocument hnDocument);

	}
}
