/*
 * Renders an XML document as a collapsible HTML navigation tree. OnLoad registers a script that
 * preloads the expand, collapse and document images, plus a startup include of the script at
 * JavaScriptUrl. Render then writes a stylesheet link, an optional sync link and the tree markup.
 * doTree walks the XML recursively and writes one treeNode div per child node: nodes with children
 * get a plus image and a hidden subnode div filled by the recursive call, and leaves get a dot
 * image. The XML must be assigned on every request, because view state is turned off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using System.Xml;

namespace DalleMex.MasterIndexManager
{
	/// <summary>
	///	This design-time class provides design-time support for the <see cref="Navigation"/>
	///	control.
	/// </summary>
	///	<seealso cref="Navigation"/>
	///	<seealso cref="ControlDesigner"/>
	internal sealed class NavigationDesigner : ControlDesigner 
	{
		/// <summary>
		/// Returns the HTML that is to be displayed in the designer window,
		/// representing the control.
		/// </summary>
		/// <returns></returns>
		public override string GetDesignTimeHtml()
		{
			// Returns the same fixed markup every time and reads none of the control's properties.
			string designTimeText = @"<a style=""FONT-SIZE: 8pt; COLOR: red; FONT-FAMILY: Verdana, Tahoma, Arial""><b>TNavigation Web Server Control</b><br><font color=blue size=1>(DalleMex.Framework.Web.UI.TNavigation)</font><br>";
			designTimeText += "<font color=darkred size=2>This control cannot be rendered at design time.</font></a>";
			return designTimeText;
		}
	}


	/// <summary>
	/// Server control that exposes the tree's data, image and script URLs and the sync frame name
	/// as properties; NavigationDesigner supplies its design-time view.
	/// </summary>
	[
		DefaultProperty("Text"), 
		ToolboxData("<{0}:Navigation runat=server></{0}:Navigation>"),
		Designer(typeof(NavigationDesigner))
	]
	public class Navigation : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Source of the tree. Only the children of its DocumentElement and their descendants are
		/// rendered, so the root element itself produces no node. Render writes nothing while this
		/// is null.
		/// </summary>
		private XmlDocument _xmlDataSource = null;
		/// <summary>
		/// Frame name that the sync link looks up in window.parent.frames. It does not set the
		/// target of tree links, which comes from each node's TARGET attribute.
		/// </summary>
		private string _targetFrame = "_self";
		private string _javaScriptUrl;
		private string _styleSheetUrl;
		private string _expandImageUrl;
		private string _collapseImageUrl;
		private string _docImageUrl;
		private bool _showSyncButton = false;

		/// <summary>
		/// Write-only: the document can be assigned but never read back through the control.
		/// </summary>
		[Bindable(true), DefaultValue(""), Category("DalleMex")]
		public System.Xml.XmlDocument XmlDataSource
		{
			set
			{
				_xmlDataSource = value;
			}
		}


		[Bindable(true), DefaultValue(""), Category("DalleMex")]
		public string TargetFrame
		{
			get
			{
				return _targetFrame;
			}
			set
			{
				_targetFrame = value;
			}
		}


		[Bindable(true), DefaultValue(""), Category("DalleMex"), Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string JavaScriptUrl
		{
			get
			{
				return _javaScriptUrl;
			}
			set
			{
				_javaScriptUrl = value;
			}
		}
		[Bindable(true), DefaultValue(""), Category("DalleMex"), Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string StyleSheetUrl
		{
			get
			{
				return _styleSheetUrl;
			}
			set
			{
				_styleSheetUrl = value;
			}
		}
		[Bindable(true), DefaultValue(""), Category("DalleMex"), Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string ExpandImageUrl
		{
			get
			{
				return _expandImageUrl;
			}
			set
			{
				_expandImageUrl = value;
			}
		}

		[Bindable(true), DefaultValue(""), Category("DalleMex"), Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string CollapseImageUrl
		{
			get
			{
				return _collapseImageUrl;
			}
			set
			{
				_collapseImageUrl = value;
			}
		}

		[Bindable(true), DefaultValue(""), Category("DalleMex"), Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string DocImageUrl
		{
			get
			{
				return _docImageUrl;
			}
			set
			{
				_docImageUrl = value;
			}
		}


		[Bindable(true), DefaultValue(""), Category("DalleMex")]
		public bool ShowSyncButton
		{
			get
			{
				return _showSyncButton;
			}
			set
			{
				_showSyncButton = value;
			}
		}


		/// <summary>
		/// Always reports false and discards assignments, so nothing set on the control survives a
		/// postback; XmlDataSource and the URLs have to be assigned again on each request.
		/// </summary>
		public override bool EnableViewState
		{
			get
			{
				return false;
			}
			set
			{}
		}


		/// <summary>
		/// The image URLs are copied into the script as they stand when OnLoad runs, so changing
		/// them afterwards alters the rendered img tags but not these preloaded images.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			if (!Page.IsClientScriptBlockRegistered("TreeNaviagtionImagesScript"))
			{
				StringBuilder scriptCode = new StringBuilder();
				// Preloads the three tree images into the global script variables imgPlus,
				// imgMinus and imgDot.
				scriptCode.Append("\r\n<script language=\"javascript\">\r\n");
				scriptCode.Append("var imgPlus = new Image();\r\n");
				scriptCode.Append("imgPlus.src=\"");
				scriptCode.Append(_expandImageUrl);
				scriptCode.Append("\";\r\n");
				scriptCode.Append("var imgMinus = new Image();\r\n");
				scriptCode.Append("imgMinus.src=\"");
				scriptCode.Append(_collapseImageUrl);
				scriptCode.Append("\";\r\n");
				scriptCode.Append("var imgDot = new Image();\r\n");
				scriptCode.Append("imgDot.src=\"");
				scriptCode.Append(_docImageUrl);
				scriptCode.Append("\";\r\n");
				scriptCode.Append("</script>\r\n");
				Page.RegisterClientScriptBlock("TreeNaviagtionImages", scriptCode.ToString());
			}

			if (!Page.IsStartupScriptRegistered("TreeNavigationScript"))
			{
				StringBuilder scriptCode = new StringBuilder();
				// The markup written by Render calls expandCollapse, clickAnchor and syncTree, and
				// this include is the only script the control adds that could define them.
				scriptCode.Append("\r\n<script language=\"javascript\" src=\"");
				scriptCode.Append(this.JavaScriptUrl);
				scriptCode.Append("\">\r\n");
				scriptCode.Append("</script>\r\n");
				Page.RegisterStartupScript("TreeNavigationScript", scriptCode.ToString());
			}

			base.OnLoad (e);
		}


		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
			// With no data source, the control renders nothing at all, not even the stylesheet
			// link.
			if (_xmlDataSource != null)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
				output.AddAttribute("rel", "stylesheet");
				output.AddAttribute(HtmlTextWriterAttribute.Href, StyleSheetUrl);
				output.RenderBeginTag(HtmlTextWriterTag.Link);
				output.RenderEndTag();

				if (ShowSyncButton)
				{
					// The sync link passes the URL of the document in the frame named TargetFrame
					// to syncTree.
					output.WriteLine("<div style=\"font-family: verdana; font-size: 8pt; cursor: pointer; margin: 6 4 8 2; text-align: right\" onmouseover=\"this.style.textDecoration='underline'\" onmouseout=\"this.style.textDecoration='none'\" onclick=\"syncTree(window.parent.frames['" + TargetFrame + "'].document.URL)\">sync toc</div>");
				}

				// Two wrappers are opened here: doTree's closing tag ends treeRoot, and the
				// WriteEndTag below ends tree.
				output.WriteLine("<div id=\"tree\" class=\"treeDiv\">");
				output.WriteLine("<div id=\"treeRoot\" onselectstart=\"return false\" ondragstart=\"return false\">");

				doTree(_xmlDataSource.DocumentElement, output);

				output.Indent -= 1;
				output.WriteLine();
				output.WriteEndTag("div");

				output.Flush();
			}
		}

		/// <summary>
		/// Writes one treeNode div for each child of nd, then closes the div its caller left open.
		/// For example, with &lt;root&gt;&lt;item TEXT="A"&gt;&lt;item
		/// TEXT="B"/&gt;&lt;/item&gt;&lt;/root&gt;, A gets a plus image, an anchor and a
		/// treeSubnodesHidden div; the recursive call writes B inside that div with a dot image and
		/// closes it, and then A's treeNode div is closed.
		/// </summary>
		private void doTree(System.Xml.XmlNode nd, HtmlTextWriter output)
		{
			output.Indent += 1;
			foreach(System.Xml.XmlNode x in nd.ChildNodes)
			{
				// Node with children

				if (x.HasChildNodes)
				{
					// div 1
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeNode");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					output.Indent += 1;

					// + img
					output.WriteLine("<img src=\"" + ExpandImageUrl+ "\" class=\"treeLinkImage\" " + "onclick=\"expandCollapse(this.parentNode)\">");

					// anchor (title)
					output.WriteBeginTag("a");
					output.WriteAttribute("class", "treeUnselected");
					output.WriteAttribute("onclick", "clickAnchor(this)");
					// A node with NAVIGATEURL must also carry TARGET, whose value is read without
					// a check, and every node needs a TEXT attribute for the anchor's content.
					// Without a href, the anchor is only a label that still calls clickAnchor.
					if (x.Attributes["NAVIGATEURL"] != null)
					{
						output.WriteAttribute("href", x.Attributes["NAVIGATEURL"].Value);
						output.WriteAttribute("target", x.Attributes["TARGET"].Value);
					}
					output.Write(HtmlTextWriter.TagRightChar);
					output.Write(x.Attributes["TEXT"].Value);
					output.WriteEndTag("a");
					output.WriteLine();

					// div 2
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeSubnodesHidden");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					// The recursive call fills this subnode div and writes its closing tag, so the
					// WriteEndTag that follows closes the treeNode div.
					doTree(x, output);
					output.Indent -= 1;
					output.WriteEndTag("div");
					output.WriteLine();

					output.Flush();
				}
				else
				{
					output.Indent -= 1;

					// div 1
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeNode");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					output.Indent += 1;

					// dot img
					output.WriteLine("<img src=\"" + DocImageUrl + "\" class=\"treeNoLinkImage\">");

					// TITLE NO CHILDREN
					output.WriteBeginTag("a");
					// Leaf anchors get the same attributes as branch anchors, written in a
					// different order.
					if (x.Attributes["NAVIGATEURL"] != null)
					{
						output.WriteAttribute("href", x.Attributes["NAVIGATEURL"].Value);
						output.WriteAttribute("target", x.Attributes["TARGET"].Value);
					}
					output.WriteAttribute("class", "treeUnselected");
					output.WriteAttribute("onclick", "clickAnchor(this)");
					output.Write(HtmlTextWriter.TagRightChar);
					output.Write(x.Attributes["TEXT"].Value);
					output.WriteEndTag("a");
					output.WriteLine();

					output.Indent -= 1;
					output.WriteEndTag("div");
					output.WriteLine();

					output.Flush();
				}
			}

			// Closes the div the caller left open: treeSubnodesHidden for nested calls, treeRoot
			// for the call from Render.
			output.Indent -= 1;
			output.WriteEndTag("div");
			output.WriteLine();
			output.Flush();
		}
	}
}
