/*
 * Renders a collapsible tree of nested divs and links from an XmlDocument assigned through
 * XmlDataSource. OnLoad registers a script block that preloads the expand, collapse and document
 * images, plus a startup script loaded from JavaScriptUrl. Render emits a stylesheet link, an
 * optional sync button and the root containers. doTree then recurses through the element children,
 * writing each branch with a hidden subnode container and each leaf with a document image. The
 * markup calls the client functions expandCollapse, clickAnchor and syncTree, which are not
 * defined here.
 */
#region Using Directives

using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Xml;
using System.Text;

#endregion

namespace DalleMex.AdminManager.WebControls
{
	/// <summary>
	/// The designer shows a fixed placeholder instead of calling Render.
	/// </summary>
	[DesignerAttribute(typeof(NavigationDesigner))]
	[DefaultProperty("Text"), ToolboxData("<{0}:Navigation runat=server></{0}:Navigation>")]
	public class Navigation : WebControl
	{
		#region Instance Variables

		/// <summary>
		/// Write-only; while it is null, Render writes nothing at all.
		/// </summary>
		XmlDocument _xmlDataSource = null;
		/// <summary>
		/// Names the frame whose current document URL the sync button reads.
		/// </summary>
		string _targetFrame = "_self";
		string	_javaScriptUrl;
		string	_styleSheetUrl;
		string	_expandImageUrl;
		string	_collapseImageUrl;
		string	_docImageUrl;
		bool	_showSyncButton = false;

		#endregion

		#region Properties

		[ Category("DalleMex"), DefaultValue(""), Bindable(true)]
		public XmlDocument XmlDataSource
		{
			set { _xmlDataSource = value; }
		}

		[ Category("DalleMex"), DefaultValue(""), Bindable(true)]
		public string TargetFrame
		{
			get { return _targetFrame; }
			set	{ _targetFrame = value;	}
		}
        


		[ Category("DalleMex"), DefaultValue(""), Bindable(true),
		EditorAttribute(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		]
		public	string	JavaScriptUrl
		{
			get { return _javaScriptUrl; }
			set	{ _javaScriptUrl = value;	}
		}

		[ Category("DalleMex"), DefaultValue(""), Bindable(true),
		EditorAttribute(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		]
		public	string	StyleSheetUrl
		{
			get { return _styleSheetUrl; }
			set	{ _styleSheetUrl = value;	}
		}

		
		[ Category("DalleMex"), DefaultValue(""), Bindable(true),
		EditorAttribute(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		]
		public	string	ExpandImageUrl
		{
			get { return _expandImageUrl; }
			set	{ _expandImageUrl = value; }
		}

		[ Category("DalleMex"), DefaultValue(""), Bindable(true),
		EditorAttribute(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		]
		public	string	CollapseImageUrl
		{
			get { return _collapseImageUrl; }
			set	{ _collapseImageUrl = value; }
		}

		[ Category("DalleMex"), DefaultValue(""), Bindable(true),
		EditorAttribute(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		]
		public	string	DocImageUrl
		{
			get { return _docImageUrl; }
			set	{ _docImageUrl = value; }
		}

		[ Category("DalleMex"), DefaultValue(""), Bindable(true)]
		public bool ShowSyncButton
		{
			get { return _showSyncButton; }
			set	{ _showSyncButton = value; }
		}

		/// <summary>
		/// View state is always reported as disabled and assignments are ignored; the tree is
		/// rebuilt from the XML on every render.
		/// </summary>
		public override bool EnableViewState
		{
			get
			{
				return(false);
			}
			set
			{
				// intentionally left blank
			}
		}


		#endregion

		#region Event Handlers

		/// <summary>
		/// This method is called when the control is loaded.
		/// </summary>
		/// <param name="e">EventArgs that represents Load event</param>
		protected override void OnLoad(EventArgs e)
		{
			// The image URLs are written into the script unescaped, so they must not contain
			// double quotes.
			if(!Page.IsClientScriptBlockRegistered("TreeNaviagtionImagesScript")) 
			{
				StringBuilder script = new StringBuilder();
				script.Append("\r\n<script language=\"javascript\">\r\n");
				script.Append("var imgPlus = new Image();\r\n");
				script.Append("imgPlus.src=\"");
				script.Append(_expandImageUrl);
				script.Append("\";\r\n");
				script.Append("var imgMinus = new Image();\r\n");
				script.Append("imgMinus.src=\"");
				script.Append(_collapseImageUrl);
				script.Append("\";\r\n");
				script.Append("var imgDot = new Image();\r\n");
				script.Append("imgDot.src=\"");
				script.Append(_docImageUrl);
				script.Append("\";\r\n");
				script.Append("</script>\r\n");
				Page.RegisterClientScriptBlock("TreeNaviagtionImages", script.ToString()); 			
			} 
		
			// The check on the same key means the startup script is registered at most once per
			// page, even with several Navigation controls.
			if (!Page.IsStartupScriptRegistered("TreeNavigationScript")) 
			{
				StringBuilder script = new StringBuilder();
				script.Append("\r\n<script language=\"javascript\" src=\"");
				script.Append(JavaScriptUrl);
				script.Append("\">\r\n");
				script.Append("</script>\r\n");

				Page.RegisterStartupScript("TreeNavigationScript", script.ToString()); 
			}
			
			base.OnLoad (e);
		}

		/// <summary>
		/// Renders this control to the specified HTML writer.
		/// </summary>
		/// <param name="output">HtmlTextWriter that represents the element output</param>
		protected override void Render(HtmlTextWriter output)
		{
			if (_xmlDataSource != null)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
				output.AddAttribute("rel", "stylesheet");
				output.AddAttribute(HtmlTextWriterAttribute.Href, StyleSheetUrl);
				output.RenderBeginTag(HtmlTextWriterTag.Link);
				output.RenderEndTag();

				// render sync button
				if (ShowSyncButton)
				{
					// syncTree receives the URL of the document in the TargetFrame frame of the
					// parent window, so this page must sit in a frameset containing that frame.
					output.WriteLine("<div style=\"font-family: verdana; font-size: 8pt; cursor: pointer; margin: 6 4 8 2; text-align: right\"" +
						" onmouseover=\"this.style.textDecoration='underline'\"" +
						" onmouseout=\"this.style.textDecoration='none'\" onclick=\"syncTree(window.parent.frames['" + TargetFrame + "'].document.URL)\">sync toc</div>");
				}

				// Generate Tree control

				output.WriteLine("<div id=\"tree\" class=\"treeDiv\">");
				output.WriteLine("<div id=\"treeRoot\" onselectstart=\"return false\" ondragstart=\"return false\">");
				// doTree writes the end tag for treeRoot, so only the outer tree div is closed
				// below.
				doTree(_xmlDataSource.DocumentElement, output);
				output.Indent--;
				output.WriteLine();
				output.WriteEndTag("div");
				output.Flush(); 
			}
		}
		
		/// <summary>
		/// Writes the element children of nd, then closes the div its caller opened: treeRoot for
		/// the first call, the treeSubnodesHidden container for nested calls. Every element needs a
		/// TEXT attribute, and one with NAVIGATEURL also needs TARGET, since their values are read
		/// without null checks.
		/// </summary>
		private void doTree(XmlNode nd, HtmlTextWriter output)
		{

			output.Indent++;
			foreach(XmlNode node in nd.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				// HasChildNodes also counts text and comments, so an element whose only content is
				// text becomes a branch with an empty subnode container.
				if (node.HasChildNodes)
				{		
										
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeNode");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					output.Indent++;
					// The image toggles its parent treeNode div through expandCollapse; subnodes
					// start in the hidden class.
					output.WriteLine("<img src=\"" + ExpandImageUrl 
						+ "\" class=\"treeLinkImage\" onclick=\"expandCollapse(this.parentNode)\">");
					
					output.WriteBeginTag("a");
					output.WriteAttribute("class", "treeUnselected");
					output.WriteAttribute("onclick", "clickAnchor(this)");
					if(node.Attributes["NAVIGATEURL"]!=null)
					{
						output.WriteAttribute("href", node.Attributes["NAVIGATEURL"].Value);
						output.WriteAttribute("target", node.Attributes["TARGET"].Value);
					}
					output.Write(HtmlTextWriter.TagRightChar);

					output.Write(node.Attributes["TEXT"].Value);
					output.WriteEndTag("a");
					output.WriteLine();
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeSubnodesHidden");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					// The recursive call closes the treeSubnodesHidden div, so the end tag below
					// closes this treeNode div.
					doTree(node, output);

					output.Indent--;
					output.WriteEndTag("div");
					output.WriteLine();
					output.Flush();
				}
				else
				{
					// The Indent changes here only affect the whitespace of the HTML, not its
					// nesting.
					output.Indent--;
					
					output.WriteBeginTag("div");
					output.WriteAttribute("class", "treeNode");
					output.Write(HtmlTextWriter.TagRightChar);
					output.WriteLine();
					output.Indent++;
					output.WriteLine("<img src=\"" + DocImageUrl + "\" class=\"treeNoLinkImage\">");
					output.WriteBeginTag("a");
					if(node.Attributes["NAVIGATEURL"]!=null)
					{
						output.WriteAttribute("href", node.Attributes["NAVIGATEURL"].Value);
						output.WriteAttribute("target", node.Attributes["TARGET"].Value);
					}
					output.WriteAttribute("class", "treeUnselected");
					output.WriteAttribute("onclick", "clickAnchor(this)");
					output.Write(HtmlTextWriter.TagRightChar);

					output.Write(node.Attributes["TEXT"].Value);
					output.WriteEndTag("a");
					output.WriteLine();
					output.Indent--;
					output.WriteEndTag("div");
					output.WriteLine();
					output.Flush();
				}
			}
			// This end tag belongs to the container opened by the caller, not to anything opened
			// in this call.
			output.Indent--;
			output.WriteEndTag("div");
			output.WriteLine();
			output.Flush();
		}
		#endregion

	}

	#region NavigationDesigner

	/// <summary>
	/// Design-time support for Navigation.
	/// </summary>
	internal sealed class NavigationDesigner : System.Web.UI.Design.ControlDesigner
	{
		//  Returns the HTML to display the control at design time
		public override String GetDesignTimeHtml()
		{
			// Fixed markup; no property of the control is read at design time.
			String designTimeText = "<a style=\"FONT-SIZE: 8pt; COLOR: red; FONT-FAMILY: Verdana, Tahoma, Arial\"><b>TNavigation Web Server Control</b><br><font color=blue size=1>(DalleMex.Framework.Web.UI.TNavigation)</font><br>";
			designTimeText += "<font color=darkred size=2>This control cannot be rendered at design time.</font></a>";
			return designTimeText;
		}
	}
	#endregion

}
