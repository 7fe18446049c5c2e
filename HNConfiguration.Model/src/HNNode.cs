/*
 * Base of every node in the configuration tree. It keeps a random Id, the enabled flag, the parent
 * link and a stored fingerprint hash, and declares the tag, path, clone, write, parse-finish and
 * hash-check members that subclasses implement.
 */
using System;
using System.Xml;

namespace HNConfiguration.Model
{
	/// <summary>
	/// Diese Klasse stellt eine Konfigurationsbasis dar.
	/// </summary>
	public abstract class HNNode
	{
		public abstract string TagName { get; }
		public abstract string XPath  { get; }

		public readonly string Id;

		internal HNElement parentNode = null;
		protected bool isEnabled = true;

		internal HNNode()
		{
			// The Id is "id" followed by the hex form of the hash of a new GUID string, so it
			// differs for each instance and each run.
			this.Id = "id" + System.Guid.NewGuid().ToString().GetHashCode().ToString("x");
		}

		public bool IsEnabled
		{
			get{ return this.isEnabled; }
			set{ this.isEnabled = value; }
		}

		public HNElement ParentNode
		{
			get { return this.parentNode; }
		}

		protected Int32 hashCode = 0;

		public abstract HNNode Clone(bool deep);
		internal abstract void     Write (XmlTextWriter writer);
		internal abstract void     FinishParsing();
		internal abstract bool     HashChanged();
    }
}
