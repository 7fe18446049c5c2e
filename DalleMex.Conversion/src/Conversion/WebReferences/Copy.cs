namespace DalleMex.Conversion.copyservice
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;

	/// <summary>Client of SharePoint's Copy.asmx, with the one method HNCopyFileWebServiceTask calls.</summary>
	[WebServiceBinding(Name = "CopySoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public class Copy : SoapHttpClientProtocol
	{
		public Copy()
		{
			this.Url = global::DalleMex.Conversion.Properties.Settings.Default.DalleMex_Conversion_copyservice_Copy;
		}

		[SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CopyIntoItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("CopyIntoItemsResult")]
		public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] byte[] Stream, out CopyResult[] Results)
		{
			object[] results = this.Invoke("CopyIntoItems", new object[] { SourceUrl, DestinationUrls, Fields, Stream });
			Results = ((CopyResult[])(results[1]));
			return ((uint)(results[0]));
		}
	}

	[XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public class FieldInformation
	{
		[XmlAttribute] public string DisplayName;
		[XmlAttribute] public string InternalName;
		[XmlAttribute] public string Value;
	}

	[XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public class CopyResult
	{
		[XmlAttribute] public CopyErrorCode ErrorCode;
		[XmlAttribute] public string ErrorMessage;
		[XmlAttribute] public string DestinationUrl;
	}

	[XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public enum CopyErrorCode
	{
		Success, DestinationInvalid, DestinationMWS, SourceInvalid, DestinationCheckedOut, InvalidUrl, Unknown
	}
}
