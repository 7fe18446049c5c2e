/*
 * Models a SelectContentType element under the converters section, holding Case and Output
 * children alongside preserved comments and unknown nodes. The XmlNode constructor sets the
 * enabled state from the tag prefix and wraps each child node by tag name. It registers no
 * attributes and calls no attribute loading. The typed Insert, Add and Remove overloads and the
 * All...Elements properties are thin wrappers over the shared child list, and check adds no check
 * infos.
 */
using System;
using System.Xml;
using System.Collections;

namespace HNConfiguration.Model.PublishingServer.Converters {
		
	public class HNSelectContentType : HNElement {
			
		public const string ElementName = "SelectContentType";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Converters/SelectContentType";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNSelectContentType) available 
			get {return HNSelectContentType.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNSelectContentType) available 
			get {return HNSelectContentType.ElementPath;}
		}


		#region CONSTRUCTORS

		public HNSelectContentType() : base() {}

		public HNSelectContentType(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			for (int i=0; i<childNodeList.Count; i++) {
				string nodeTagName = childNodeList[i].LocalName;
				// The plain and disabled tag forms map to the same type, and each child
				// constructor reads its own prefix. Any other tag becomes an HNUnknownNode, so
				// every child node is kept as one child, in document order.
				switch (nodeTagName) {
					case "#comment":
						AddChild(new HNComment(childNodeList[i]));
						break;
					case "Case":
					case "Disabled_Case":
						AddChild(new HNCase(childNodeList[i]));
						break;
					case "Output":
					case "Disabled_Output":
						AddChild(new HNOutput(childNodeList[i]));
						break;
					default:
						AddChild(new HNUnknownNode(childNodeList[i]));
						break;
				}
			}
		}
		#endregion
		#region STANDARD METHODS
		public HNSelectContentType Clone() {return (HNSelectContentType) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNSelectContentType clone = new HNSelectContentType();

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
		/// <summary>
		/// Filters the shared child list by type into a new array on each read. Case and Output
		/// entries interleaved in the XML therefore come back as separate lists, each in document
		/// order.
		/// </summary>
		public HNCase[] AllCaseElements {
			get {
				ArrayList allCaseElements = new ArrayList();
				for (int i=0, n=children.Count; i<n; i++) {
					if (children[i] is HNCase) allCaseElements.Add(children[i]);
				}
				return (HNCase[]) allCaseElements.ToArray(typeof(HNCase));
			}
		}

		public void Insert(int index, HNCase hnElement) {
			InsertChild(index, hnElement);
		}

		public void Add(HNCase hnElement) {
			AddChild(hnElement);
		}

		public void Remove(HNCase hnElement) {
			RemoveChild(hnElement);
		}

		public HNOutput[] AllOutputElements {
			get {
				ArrayList allOutputElements = new ArrayList();
				for (int i=0, n=children.Count; i<n; i++) {
					if (children[i] is HNOutput) allOutputElements.Add(children[i]);
				}
				return (HNOutput[]) allOutputElements.ToArray(typeof(HNOutput));
			}
		}

		public void Insert(int index, HNOutput hnElement) {
			InsertChild(index, hnElement);
		}

		public void Add(HNOutput hnElement) {
			AddChild(hnElement);
		}

		public void Remove(HNOutput hnElement) {
			RemoveChild(hnElement);
		}

		#endregion
	}
}
