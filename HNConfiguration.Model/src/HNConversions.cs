/*
 * Models the Conversions section. It parses its XML into ConversionService, Conversion, comment
 * and unknown child nodes, offers typed access to those children, and validates them. check and
 * AllowRemoveChildren both look up HNConversionService.ResponsibleServiceNames in
 * HNConfigAdmin.InstalledServiceNames, so the enabled-service rules apply only where that service
 * is installed. GetActiveConversionServiceElement picks the first enabled service in child order,
 * which is the one named by the warning check emits when several are enabled.
 */
using System;
using System.Xml;
using System.Collections;
using HNConfiguration.Model.Conversions;

namespace HNConfiguration.Model {

	public class HNConversions : HNElement {
		/// <summary>
		/// Holds several names separated by semicolons; the checks in this class use
		/// HNConversionService's constant instead.
		/// </summary>
		public const string ResponsibleServiceNames = "HN_KTInputService;RendaLor;HN_KTPublishService";
		
		public const string ElementName = "Conversions";
		public const string ElementPath = "/DallemexConfiguration/Conversions";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNConversions) available 
			get {return HNConversions.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNConversions) available 
			get {return HNConversions.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------
		public string DefaultEventLogName {
			// ATTRIBUTE 'DefaultEventLogName'
			get {return attributes["DefaultEventLogName"].Value;}
			set {attributes["DefaultEventLogName"].Value = value;}
		}

		public string DefaultEventLogLevel {
			// ATTRIBUTE 'DefaultEventLogLevel'
			get {return attributes["DefaultEventLogLevel"].Value;}
			set {attributes["DefaultEventLogLevel"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		/// <summary>
		/// Only these two attributes are registered here, each accepting any text and defaulting to
		/// a directory path.
		/// </summary>
		public HNConversions() : base() {
			attributes.Add(new HNAttribute("WorkDirectory", false, @".*", @"C:\Dallemex\work"));
			attributes.Add(new HNAttribute("TypesDefaultDirectory", false, @".*", @"C:\Dallemex\bin\HN_KTServices\Conversion"));
		}

		public HNConversions(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			for (int i=0; i<childNodeList.Count; i++) {
				string nodeTagName = childNodeList[i].LocalName;
				// The plain and the disabled tag forms map to the same type; the child's own
				// constructor reads the prefix to set its enabled state. Any other tag is wrapped
				// as HNUnknownNode, so every child node becomes exactly one child, in document
				// order.
				switch (nodeTagName) {
					case "#comment":
						AddChild(new HNComment(childNodeList[i]));
						break;
					case "ConversionService":
					case "Disabled_ConversionService":
						AddChild(new HNConversionService(childNodeList[i]));
						break;
					case "Conversion":
					case "Disabled_Conversion":
						AddChild(new HNConversion(childNodeList[i]));
						break;
					default:
						AddChild(new HNUnknownNode(childNodeList[i]));
						break;
				}
			}
		}
		#endregion
		#region STANDARD METHODS
		public HNConversions Clone() {return (HNConversions) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNConversions clone = new HNConversions();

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
			// check if a Conversion Service is installed and if there is a matching Conversion setting
			
			if (!isEnabled) return;

			string msg;
			int conversionServiceCnt = 0;
			int conversionCnt = 0;
			// Children are counted by XPath; only enabled ConversionService entries count.
			for (int i=0, n=children.Count; i<n; i++) {
				switch (children[i].XPath) {
					case HNConversionService.ElementPath:
						if (children[i].IsEnabled) conversionServiceCnt++;
						break;
					case HNConversion.ElementPath:
						conversionCnt++;
						break;
					default:
						break;
				}
			}
			
			// Example: with the service installed, zero enabled ConversionService children give an
			// Error, two or more give a Warning, and exactly one adds nothing.
			if (HNConfigAdmin.InstalledServiceNames.IndexOf(HNConversionService.ResponsibleServiceNames) > -1) {
				if (conversionServiceCnt == 0) {
					msg = "The Conversion service is installed but there is no Conversion setting. The service will not run.";
					checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
				}
				else if (conversionServiceCnt > 1) {
					msg = "Multiple Conversion settings are enabled. The 1st one will be used.";
					checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
				}
			}
		}
		#endregion
		#region ELEMENTS & ATTRIBUTES HANDLING
		/// <summary>
		/// Builds a new array on each read by filtering the children by type. Disabled entries are
		/// included, and changing the array does not alter the children list.
		/// </summary>
		public HNConversionService[] AllConversionServiceElements {
			get {
				ArrayList allConversionServiceElements = new ArrayList();
				for (int i=0, n=children.Count; i<n; i++) {
					if (children[i] is HNConversionService) allConversionServiceElements.Add(children[i]);
				}
				return (HNConversionService[]) allConversionServiceElements.ToArray(typeof(HNConversionService));
			}
		}

		/// <summary>
		/// Returns the first enabled ConversionService in child order, or null when none is
		/// enabled.
		/// </summary>
		public HNConversionService GetActiveConversionServiceElement() {
			for (int i=0, n=children.Count; i<n; i++) {
				if (children[i] is HNConversionService && children[i].IsEnabled) return (HNConversionService) children[i];
			}
			return null;
		}

		public void Insert(int index, HNConversionService hnElement) {
			InsertChild(index, hnElement);
		}

		public void Add(HNConversionService hnElement) {
			AddChild(hnElement);
		}

		public void Remove(HNConversionService hnElement) {
			RemoveChild(hnElement);
		}

		public HNConversion[] AllConversionElements {
			get {
				ArrayList allConversionElements = new ArrayList();
				for (int i=0, n=children.Count; i<n; i++) {
					if (children[i] is HNConversion) allConversionElements.Add(children[i]);
				}
				return (HNConversion[]) allConversionElements.ToArray(typeof(HNConversion));
			}
		}

		public void Insert(int index, HNConversion hnElement) {
			InsertChild(index, hnElement);
		}

		public void Add(HNConversion hnElement) {
			AddChild(hnElement);
		}

		public void Remove(HNConversion hnElement) {
			RemoveChild(hnElement);
		}
		
		/// <summary>
		/// A disabled Conversions section allows every removal. For child paths other than the two
		/// handled below, removal is also allowed.
		/// </summary>
		public override bool AllowRemoveChildren(string childElementPath) {
			if (!isEnabled) return true; // not applicable with disabled elements
			
			bool retVal = true;

			switch (childElementPath) {
				case HNConversionService.ElementPath:
					retVal = allowRemoveConversionServiceElements();
					break;
				case HNConversion.ElementPath:
					retVal = allowRemoveConversionElements();
					break;
				default:
					break;
			}
			return retVal; 
		}

		/// <summary>
		/// Removal is refused only when the service is installed and exactly one ConversionService
		/// is enabled. For example, with 0 or 2 enabled it returns true, and with 1 it returns
		/// false; disabled entries do not count.
		/// </summary>
		private bool allowRemoveConversionServiceElements() {
			if (HNConfigAdmin.InstalledServiceNames.IndexOf(HNConversionService.ResponsibleServiceNames) < 0) return true;
			
			HNConversionService[] activeList = AllConversionServiceElements;
			int activeCnt = 0;
			for (int i=0, n=activeList.Length; i<n; i++) {
				if (activeList[i].IsEnabled) activeCnt++;
			}
			return (activeCnt != 1);  // at least one Conversion Service must be there
		}

		/// <summary>
		/// Unlike the service rule, this applies whether or not a service is installed. It refuses
		/// removal when one or zero Conversion entries are enabled; only two or more enabled
		/// entries allow it.
		/// </summary>
		private bool allowRemoveConversionElements() {
			HNConversion[] activeList = AllConversionElements;
			int activeCnt = 0;
			for (int i=0, n=activeList.Length; i<n; i++) {
				if (activeList[i].IsEnabled) activeCnt++;
			}
			return (activeCnt > 1);  // always at least one 'Conversion' must be there
		}
		
		#endregion
	}
}
