/*
 * Models the Transformers container of the publishing server section, whose meaningful children
 * are Transformer elements. Reading from XML sets the enabled state from the tag prefix and turns
 * each child node into a Transformer, a comment or an unknown node, keeping document order. No
 * attributes are registered or loaded. The typed accessors wrap the shared child list, Clone
 * copies it recursively when deep, and check adds no check infos.
 */
using System;
using System.Xml;
using System.Collections;
using HNConfiguration.Model.PublishingServer.Transformers;

namespace HNConfiguration.Model.PublishingServer {
		
	public class HNTransformers : HNElement {
			
		public const string ElementName = "Transformers";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Transformers";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNTransformers) available 
			get {return HNTransformers.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNTransformers) available 
			get {return HNTransformers.ElementPath;}
		}


		#region CONSTRUCTORS

		public HNTransformers() : base() {}

		public HNTransformers(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			for (int i=0; i<childNodeList.Count; i++) {
				string nodeTagName = childNodeList[i].LocalName;
				// Both Transformer and its disabled form map to HNTransformer, which reads its own
				// prefix for the enabled state.
				switch (nodeTagName) {
					case "#comment":
						AddChild(new HNComment(childNodeList[i]));
						break;
					case "Transformer":
					case "Disabled_Transformer":
						AddChild(new HNTransformer(childNodeList[i]));
						break;
					default:
						AddChild(new HNUnknownNode(childNodeList[i]));
						break;
				}
			}
		}
		#endregion
		#region STANDARD METHODS
		public HNTransformers Clone() {return (HNTransformers) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNTransformers clone = new HNTransformers();

			clone.isEnabled = this.isEnabled;
			
			clone.attributes.Clear();
			for (int i=0, n=attributes.Count; i<n; i++) {
				clone.attributes.Add(attributes[i].Clone());
			}
			
			// A shallow clone keeps the enabled state and attributes but starts with no children.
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
		/// Includes disabled transformers; callers needing only active ones must test IsEnabled on
		/// each result. A new array is built on each read.
		/// </summary>
		public HNTransformer[] AllTransformerElements {
			get {
				ArrayList allTransformerElements = new ArrayList();
				for (int i=0, n=children.Count; i<n; i++) {
					if (children[i] is HNTransformer) allTransformerElements.Add(children[i]);
				}
				return (HNTransformer[]) allTransformerElements.ToArray(typeof(HNTransformer));
			}
		}

		public void Insert(int index, HNTransformer hnElement) {
			InsertChild(index, hnElement);
		}

		public void Add(HNTransformer hnElement) {
			AddChild(hnElement);
		}

		public void Remove(HNTransformer hnElement) {
			RemoveChild(hnElement);
		}

		#endregion
	}
}
