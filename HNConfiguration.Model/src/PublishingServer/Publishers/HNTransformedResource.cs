/*
 * Models a TransformedResource entry under a publisher's construction rules, holding a single
 * free-text Rule attribute that defaults to an empty string. The XmlNode constructor installs that
 * default, sets the enabled state from the tag prefix, loads attributes from the node, and wraps
 * comments and all other child nodes in document order. Clone rebuilds an equivalent element.
 * check adds no check infos, so an empty Rule raises no message.
 */
using System;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Publishers {
	public class HNTransformedResource : HNElement {
			
		public const string ElementName = "TransformedResource";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedResource";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNTransformedResource) available 
			get {return HNTransformedResource.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNTransformedResource) available 
			get {return HNTransformedResource.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------
		public string Rule {
			// ATTRIBUTE 'Rule'
			get {return attributes["Rule"].Value;}
			set {attributes["Rule"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		public HNTransformedResource() : base() {
			// The pattern accepts any text, including the empty default.
			attributes.Add(new HNAttribute("Rule", false, ".*", ""));
		}

		public HNTransformedResource(XmlNode cfgNode) : this() {
			// With a null node the element keeps its registered default and whatever enabled state
			// the base constructor set.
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
		public HNTransformedResource Clone() {return (HNTransformedResource) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNTransformedResource clone = new HNTransformedResource();

			clone.isEnabled = this.isEnabled;
			
			clone.attributes.Clear();
			for (int i=0, n=attributes.Count; i<n; i++) {
				clone.attributes.Add(attributes[i].Clone());
			}
			
			// Children are cloned with the same deep flag, so a deep clone copies the whole
			// subtree.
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
