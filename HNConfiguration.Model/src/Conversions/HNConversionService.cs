/*
 * Models one ConversionService configuration element as a tree node with five numeric-string
 * attributes, each with a default. The parameterless constructor registers the attributes. The
 * XmlNode constructor runs it first, then overwrites the values from the node and wraps each child
 * node. Clone rebuilds an equivalent node from a fresh instance. Its check adds no check infos;
 * HNConversions holds these elements and validates how many are enabled.
 */
using System;
using System.Xml;

namespace HNConfiguration.Model.Conversions {
	public class HNConversionService : HNElement {
		/// <summary>
		/// HNConversions.check and its removal rule look this name up in
		/// HNConfigAdmin.InstalledServiceNames to decide whether the service is installed.
		/// </summary>
		public const string ResponsibleServiceNames = "RendaLor";
		
		public const string ElementName = "ConversionService";
		public const string ElementPath = "/DallemexConfiguration/Conversions/ConversionService";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNConversionService) available 
			get {return HNConversionService.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNConversionService) available 
			get {return HNConversionService.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------

		public string Interval {
			// ATTRIBUTE 'Interval'
			get {return attributes["Interval"].Value;}
			set {attributes["Interval"].Value = value;}
		}

		public string TimeoutLow {
			// ATTRIBUTE 'TimeoutLow'
			get {return attributes["TimeoutLow"].Value;}
			set {attributes["TimeoutLow"].Value = value;}
		}

		public string TimeoutMedium {
			// ATTRIBUTE 'TimeoutMedium'
			get {return attributes["TimeoutMedium"].Value;}
			set {attributes["TimeoutMedium"].Value = value;}
		}

		public string TimeoutHigh {
			// ATTRIBUTE 'TimeoutHigh'
			get {return attributes["TimeoutHigh"].Value;}
			set {attributes["TimeoutHigh"].Value = value;}
		}

		public string ObsoleteRequestDelay {
			// ATTRIBUTE 'ObsoleteRequestDelay'
			get {return attributes["ObsoleteRequestDelay"].Value;}
			set {attributes["ObsoleteRequestDelay"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		public HNConversionService() : base() {
			// Each attribute is registered with a pattern of one or more digits and a default
			// string. A freshly built element therefore reads Interval as "5000" and
			// ObsoleteRequestDelay as "86400000" until values are loaded or set.
			attributes.Add(new HNAttribute("Interval", false, @"[0-9]+", "5000"));
			attributes.Add(new HNAttribute("TimeoutLow", true, @"[0-9]+", "600000"));
			attributes.Add(new HNAttribute("TimeoutMedium", true, @"[0-9]+", "600000"));
			attributes.Add(new HNAttribute("TimeoutHigh", true, @"[0-9]+", "600000"));
			attributes.Add(new HNAttribute("ObsoleteRequestDelay", true, @"[0-9]+", "86400000"));
		}

		public HNConversionService(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			for (int i=0; i<childNodeList.Count; i++) {
				string nodeTagName = childNodeList[i].LocalName;
				if (nodeTagName == "#comment") {
					AddChild(new HNComment(childNodeList[i]));
				}
				else {
					AddChild(new HNUnknownNode(childNodeList[i]));
				}
			}
		}
		#endregion
		#region STANDARD METHODS
		public HNConversionService Clone() {return (HNConversionService) Clone(true);}
		/// <summary>
		/// Clearing the clone's constructor defaults before copying leaves the clone with this
		/// element's attribute list and values. With deep false the clone gets no children.
		/// </summary>
		public override HNNode Clone(bool deep) {
			HNConversionService clone = new HNConversionService();

			clone.isEnabled = this.isEnabled;
			
			clone.attributes.Clear();
			for (int i=0, n=attributes.Count; i<n; i++) {
				clone.attributes.Add(attributes[i].Clone());
			}
			
			if (deep) {
				for (int i=0, n=children.Count; i<n; i++) {
					clone.AddChild(children[i].Clone(deep));
				}
			}
			
			return clone;
		}

		protected override void check() {
		}
		#endregion
		#region ELEMENTS & ATTRIBUTES HANDLING
		#endregion
	}
}
