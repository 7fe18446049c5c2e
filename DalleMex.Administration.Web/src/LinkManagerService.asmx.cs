/*
 * Exposes link-report queries as ASMX web methods that return XML. Each method passes its
 * arguments to LinkManager and turns the resulting DataSet into an XmlDocument; the two list views
 * then cut that document into one page. Text filter arguments are mapped case-insensitively onto
 * LinkType, LinkResult and LinkAudience values, and unknown text falls back to All. The list views
 * write the full row count into a TotalItemsInView attribute before paging, so callers can work
 * out the number of pages. Every web method here is output-cached by ASP.NET for 60 seconds for
 * each distinct set of arguments.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.Services;
using DalleMex.MasterIndexManager;
using System.Reflection;

using log4net;

namespace DalleMex.Administration.Web {

	[WebService( Namespace = "http://www.lorriria.com/" )]
	[WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1 )]
	public class LinkManagerService : System.Web.Services.WebService {
		/// <summary>
		/// Logger named after this class; only GetLinksInTopicView writes to it, and only at debug
		/// level.
		/// </summary>
		private static readonly ILog log = log4net.LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );

		public LinkManagerService() {
		}

		/// <summary>
		/// Builds a new NewDataSet document holding deep copies of the nodes that xpath selects in
		/// org. TotalItemsInView is taken from org's child count, so it keeps the full total rather
		/// than the page size. Example: org has 25 VIEW rows and xpath selects positions 11 to 20;
		/// the result has 10 VIEW children and TotalItemsInView="25".
		/// </summary>
		private XmlDocument getPagedView( XmlDocument org, string xpath )
		{
			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( string.Format( "<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count ) );
			XmlNodeList ls = org.SelectNodes( xpath );
			foreach( XmlNode node in ls ) {
				XmlNode imported = retVal.ImportNode( node, true );
				retVal.DocumentElement.AppendChild( imported );
			}
			return retVal;
		}

		[ WebMethod( CacheDuration = 60, Description = "Returns the full or filtered view of the links linking elsewhere.<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." ) ]
		public XmlDocument GetLinksInTopicView( string linkType, string linkResult, string sortfield, string docID, int effective, string searchDefinition, int currPage, int pageSize ) {
			// Callers pass a 1-based page, and decrementing makes it 0-based, so 1 becomes 0 and 3
			// becomes 2. A value of 0 or less ends up negative, matches none of the paging
			// branches and returns the unpaged result.
			currPage--;
			LinkType linktype;
			LinkResult linkresult;
			SearchDefinition sd = new SearchDefinition( searchDefinition );
			// Spaces are removed and case is ignored, so "External" and "OUT SIDE" both match; any
			// other text selects LinkType.All.
			switch( linkType.ToLower().Replace( " ", "" ) ) {
				case "external": linktype = LinkType.External; break;
				case "outside": linktype = LinkType.Outside; break;
				default: linktype = LinkType.All; break;
			}
			// Underscores are stripped as well, so "Not_Checked", "not checked" and "NotChecked"
			// all map to LinkResult.NotChecked.
			switch( linkResult.ToLower().Replace( " ", "" ).Replace( "_", "" ) ) {
				case "error": linkresult = LinkResult.Error; break;
				case "ok": linkresult = LinkResult.Ok; break;
				case "notcheckable": linkresult = LinkResult.NotCheckable; break;
				case "notchecked": linkresult = LinkResult.NotChecked; break;
				default: linkresult = LinkResult.All; break;
			}
			// The logged currPage is already the 0-based value.
			if(log.IsDebugEnabled) log.DebugFormat( "GetLinksInTopicView('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')", linkType, linkResult, sortfield, docID, effective, searchDefinition, currPage, pageSize );
			XmlDocument result = new XmlDocument();
			// The true and empty-string arguments are fixed for this web method. The view's
			// DataSet is serialised with GetXml and reparsed, and the paging XPath below expects a
			// NewDataSet root with VIEW row elements.
			result.LoadXml( LinkManager.GetLinksInTopicView( linktype, linkresult, sortfield, docID, true, "", effective, sd ).Table.DataSet.GetXml() );
			// This is counted before paging, so the attribute holds the full row total.
			result.DocumentElement.SetAttribute( "TotalItemsInView", result.DocumentElement.ChildNodes.Count.ToString() );
			// Paging happens only when pageSize is positive and smaller than the row count;
			// otherwise the whole result is returned. This first branch keeps positions 1 to
			// pageSize.
			if( result.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < result.DocumentElement.ChildNodes.Count ) {
				return getPagedView( result, string.Format( "/NewDataSet/VIEW[position() > 0 and position() <= {0}]", pageSize ) );
			}
			else if( result.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < result.DocumentElement.ChildNodes.Count ) {
				// XPath positions are 1-based, so 0-based page 2 with pageSize 10 selects
				// positions 21 to 30. A page past the end yields an empty NewDataSet that still
				// carries the total.
				return getPagedView( result, string.Format( "/NewDataSet/VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, ( currPage * pageSize ) + pageSize ) );
			}
			else if( result.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > result.DocumentElement.ChildNodes.Count ){
				return result;
			}
			else{
				return result;
			}
		}

		/// <summary>
		/// Returns the DataSet XML as is, unpaged and without a TotalItemsInView attribute.
		/// </summary>
		[ WebMethod( CacheDuration = 60, Description = "Returns Link Detail information for a given topic id." ) ]
		public XmlDocument GetTopicLinkDetailInfo( string topicID, int seqNum ) {
			XmlDocument result = new XmlDocument();
			result.LoadXml( LinkManager.GetTopicLinkDetailInfo( topicID, seqNum ).Table.DataSet.GetXml() );
			return result;
		}

		[ WebMethod( CacheDuration = 60, Description = "Returns the full or filtered view of the publications linking elesewhere.<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." ) ]
		public XmlDocument GetLinksToPublicationView( string linkAudience, string sortfield, string docID, string pubID, int effective, string searchDefinition, int currPage, int pageSize ) {
			// Uses the same 1-based to 0-based conversion and the same paging rules as
			// GetLinksInTopicView.
			currPage--;
			LinkAudience audience;
			SearchDefinition sd = new SearchDefinition( searchDefinition );
			// Only case is ignored here; spaces are not stripped, and unknown text selects
			// LinkAudience.All.
			switch( linkAudience.ToLower() ) {
				case "approval": audience = LinkAudience.Approval; break;
				case "production": audience = LinkAudience.Production; break;
				default: audience = LinkAudience.All; break;
			}
			XmlDocument result = new XmlDocument();
			result.LoadXml( LinkManager.GetLinksToPublicationView( audience, sortfield, docID, pubID, true, "", effective, sd ).Table.DataSet.GetXml() );
			result.DocumentElement.SetAttribute( "TotalItemsInView", result.DocumentElement.ChildNodes.Count.ToString() );
			if( result.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < result.DocumentElement.ChildNodes.Count ) {
				return getPagedView( result, string.Format( "/NewDataSet/VIEW[position() > 0 and position() <= {0}]", pageSize ) );
			}
			else if( result.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < result.DocumentElement.ChildNodes.Count ) {
				return getPagedView( result, string.Format( "/NewDataSet/VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, ( currPage * pageSize ) + pageSize ) );
			}
			else if( result.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > result.DocumentElement.ChildNodes.Count ){
				return result;
			}
			else{
				return result;
			}
		}

		[ WebMethod( CacheDuration = 60, Description = "Returns Link Detail information for a given publication" ) ]
		public XmlDocument GetPublicationLinkDetailInfo( string docID, string audience, string effective ) {
			XmlDocument result = new XmlDocument();
			result.LoadXml( LinkManager.GetPublicationLinkDetailInfo( docID, audience, effective ).Table.DataSet.GetXml() );
			return result;
		}

		[ WebMethod( CacheDuration = 60, Description = "Returns Link Target Detail information for a given publication" ) ]
		public string GetPublicationLinkDetailTargetInfo( string docID, string audience, string effective ) {
			// LinkManager's string is returned unchanged instead of being wrapped in an
			// XmlDocument.
			return LinkManager.GetPublicationLinkDetailTargetInfo( docID, audience, effective );
		}

		[ WebMethod( CacheDuration = 60, Description = "Returns Link Detail Target information for a given topic id.<br>Possible values for result are: Not Checked, Not Checkable, Error or OK" ) ]
		public XmlDocument GetTopicLinkDetailTargetInfo( string topicID, string publisher, int seqNum ) {
			// An empty publisher falls back to "StandardMsSql.MsSql". The lookup always passes
			// "outside" and an empty string as its last two arguments.
			publisher = ( publisher.Length == 0 ) ? "StandardMsSql.MsSql" : publisher;
			XmlDocument result = new XmlDocument();
			result.LoadXml("<TopicLinkDetailTargetInfo/>");
			LinkManager.TopicLinkDetailTargetInfo ltop = LinkManager.GetTopicLinkDetailTargetInfo( topicID, publisher, seqNum, "outside", "" );
			// The result is a TopicLinkDetailTargetInfo root with InformationFor and ContentInfo
			// children; setting InnerText escapes any markup in those values.
			XmlElement e1 = result.CreateElement("InformationFor");
			e1.InnerText = ltop.InformationFor;
			XmlElement e2 = result.CreateElement("ContentInfo");
			e2.InnerText = ltop.ContentInfo;
			result.DocumentElement.AppendChild(e1);
			result.DocumentElement.AppendChild(e2);
			return result;
		}
	}
}
