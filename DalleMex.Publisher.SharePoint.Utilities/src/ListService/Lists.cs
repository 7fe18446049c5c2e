namespace DalleMex.Publisher.SharePoint.Utilities.ListService
{
	using System.Xml;
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>Client of SharePoint's Lists.asmx, with the methods the utilities call.</summary>
	[WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public class Lists : SoapHttpClientProtocol
	{
		private const string ns = "http://schemas.microsoft.com/sharepoint/soap/";

		[SoapDocumentMethod(ns + "GetList", RequestNamespace = ns, ResponseNamespace = ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetList(string listName)
		{
			return (XmlNode)this.Invoke("GetList", new object[] { listName })[0];
		}

		[SoapDocumentMethod(ns + "GetListItems", RequestNamespace = ns, ResponseNamespace = ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
		{
			return (XmlNode)this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID })[0];
		}

		[SoapDocumentMethod(ns + "GetListContentTypes", RequestNamespace = ns, ResponseNamespace = ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetListContentTypes(string listName, string contentTypeId)
		{
			return (XmlNode)this.Invoke("GetListContentTypes", new object[] { listName, contentTypeId })[0];
		}

		[SoapDocumentMethod(ns + "UpdateListItems", RequestNamespace = ns, ResponseNamespace = ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode UpdateListItems(string listName, XmlNode updates)
		{
			return (XmlNode)this.Invoke("UpdateListItems", new object[] { listName, updates })[0];
		}

		[SoapDocumentMethod(ns + "UpdateList", RequestNamespace = ns, ResponseNamespace = ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
		{
			return (XmlNode)this.Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion })[0];
		}
	}
}
