/*
 * Collects the validation messages of one configuration element and writes them as XML. ToXml
 * emits an entries element named after the owning element, then its own entry elements. Nested
 * inside, it writes the collections of every HNElement child, so the output follows the element
 * tree.
 */
using System.Xml;
using System.Collections;

namespace HNConfiguration.Model {
	public  class HNElementCheckInfo {
		public readonly HNElementCheckInfoType InfoType;
		public readonly string Message = "";

		public HNElementCheckInfo(HNElementCheckInfoType infoType, string message) {
			InfoType = infoType;
			Message = message;
		}
		
		public void ToXml(XmlTextWriter writer) {
			writer.WriteStartElement("entry");
			writer.WriteAttributeString("type", InfoType.ToString());
			writer.WriteAttributeString("message", Message);
			writer.WriteEndElement();
		}
	
	}

	public class HNElementCheckInfoCollection : System.Collections.CollectionBase {
		private HNElement hnElement;
		
		public HNElementCheckInfo this[int index]  {
			get {return (HNElementCheckInfo)(List[index]);}
		}
		
		public HNElementCheckInfoCollection(HNElement hnElement) {
			this.hnElement = hnElement;
		}
		
		public int Add(HNElementCheckInfo hnElementCheckInfo) {
			return List.Add(hnElementCheckInfo);
		}
		
		/// <summary>
		/// Appends the other collection's entries in order, sharing the same entry objects; the
		/// source collection is left unchanged.
		/// </summary>
		public void Add(HNElementCheckInfoCollection hnElementCheckInfos) {
			for (int i=0, n=hnElementCheckInfos.List.Count; i<n; i++) {
				List.Add(hnElementCheckInfos.List[i]);
			}
		}

		public void Remove(HNElementCheckInfo hnElementCheckInfo) {
			List.Remove(hnElementCheckInfo);
		}
		
		public void ToXml(XmlTextWriter writer) {
			writer.WriteStartElement("entries");
			writer.WriteAttributeString("source", hnElement.TagName);
			for (int i=0, n=List.Count; i<n; i++) {
				((HNElementCheckInfo)List[i]).ToXml(writer);
			}
			
			// Children that are not HNElement instances are skipped; each element child recurses
			// through its own collection.
			HNNode[] childElements = hnElement.AllChildren;
			for (int i=0, n=childElements.Length; i<n; i++) {
				if (childElements[i] is HNElement) {
					HNElement childElement = (HNElement)childElements[i];
					childElement.CheckInfos.ToXml(writer);
				}
			}
			writer.WriteEndElement();
		} 
	}
}
