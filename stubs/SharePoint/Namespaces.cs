// Plain stand-in for the SharePoint object model (see SPSite.cs). The parts name these namespaces in usings
// and call nothing in them; a namespace exists in an assembly only through a type, hence one internal type each.
namespace Microsoft.SharePoint.Workflow { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Taxonomy { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.WebParts { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Utilities { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.WebPartPages.Communication { internal class NamespaceMarker { } }
