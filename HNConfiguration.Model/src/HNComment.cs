using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace HNConfiguration.Model
{
	/// <summary>
	/// An XML comment kept in the tree so that comments survive loading and saving.
	/// </summary>
	public class HNComment : HNNode
	{
		/// <summary>
		/// A comment has no tag name, so it never matches an element case in a parent's switch.
		/// </summary>
		public const string ElementName	= "";
		/// <summary>
		/// The LocalName of a comment node in the file.
		/// </summary>
		public const string UntrimmedName = "#comment";
		protected string text;
		
		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return "/DallemexConfiguration//comment()";}}
		
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				if(value == null)
				{
					this.text = "";
				}
				else
				{
					// Outside unsafe mode, text containing -- or ending with - is rejected, because
					// an XML comment cannot hold it when written. Null is stored as an empty string.
					if(!HNConfigAdmin.IsUnsafe)
					{
						if(Regex.IsMatch(value, @"--|-\z"))
						{
							throw new ArgumentException("Comment can't contain '--' or end with '-'.");
						}
					}
					
					this.text = value;
				}
			}
		}
		
		public HNComment() : base()
		{
			this.Text = "";
		}
		
		public HNComment(string text)
		{
			this.Text = text;
		}
		
		// for cloning
		public new HNComment Clone()
		{
			return (HNComment)this.Clone(false);
		}
		
		// for cloning
		public override HNNode Clone(bool deep)
		{
			return new HNComment(this.text);
		}
		
		internal HNComment(XmlNode cfgNode)
		{
			if(cfgNode == null)
				return;

			this.Text = cfgNode.Value;
		}
		
		internal override void Write(XmlTextWriter writer)
		{
			writer.WriteComment(this.text);
			// The hash is taken after writing, so HashChanged reports only edits made after the
			// last save.
			this.hashCode = this.text.GetHashCode();
		}

		/// <summary>
		/// The hash is taken after parsing, so a freshly loaded comment counts as unchanged.
		/// </summary>
		internal override void FinishParsing()
		{
			this.hashCode = this.text.GetHashCode();
		}

		internal override bool HashChanged()
		{
			int hashCode = this.text.GetHashCode();
			
			return !(hashCode == this.hashCode);
		}
	}
}
