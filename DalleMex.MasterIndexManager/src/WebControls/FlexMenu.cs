/*
 * A server control that turns an XML menu file into a script block driving a client-side
 * AdvancedMenu object. On each render it clears its state and walks the XML recursively to build
 * Items, the text of nested menu literals. It skips items the signed-in user's profile, read in
 * the constructor, does not admit. It then splices Items and the appearance properties into one
 * script string. The XML must be parsed before the script is generated, because GenerateJavascript
 * reads Items. If parsing fails, the red error markup is written instead of the script.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace DalleMex.MasterIndexManager.WebControls{
	/// <summary>
	/// Server control FlexMenu.
	/// </summary>
	/// <version version= "1.1.0" date="Aug 3, 2005">Added permision verification</version>
	[ToolboxData("<{0}:FlexMenu runat=server></{0}:FlexMenu>")]
	public class FlexMenu : System.Web.UI.WebControls.WebControl{
		private string rootDir;
		private string newLine;
		private string strJavaScript;
		/// <summary>
		/// Current nesting depth while walking the XML; it is reset to 0 for each top-level node
		/// and raised and lowered around each item that has TEXT.
		/// </summary>
		private int m_Level;
		private Color m_BackgroundON;
		private Color m_BackgroundOVER;
		private int m_Border;
		private Color m_BorderColor;
		private int m_Direction;
		private int m_Height;
		private int m_Shadow;
		private Color m_ShadowColor;
		private int m_Sub_height;
		private int m_Sub_width;
		private int m_Width;
		private string m_Xml_source;
		public string ErrorMessage;
		/// <summary>
		/// Accumulated menu literals, each prefixed with a comma so it can follow the root settings
		/// object inside MENU_ITEMS1.
		/// </summary>
		protected string Items;
		private MasterIndexUserProfile _userProfile;//1.1.0
		
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("#FFFFFF")
		]
		public Color BackgroundON{
			get{
				return m_BackgroundON;
			}
			set{
				m_BackgroundON = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("#B6BDD2")
		]
		public Color BackgroundOVER{
			get{
				return m_BackgroundOVER;
			}
			set{
				m_BackgroundOVER = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("1")
		]
		public int Border{
			get{
				return m_Border;
			}
			set{
				m_Border = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("0")
		]
		public int Direction{
			get{
				return m_Direction;
			}
			set{
				m_Direction = value;
			}
		}
		/// <summary>
		/// Item offset pair for the root level: Direction 1 gives height-1,0 and any other value
		/// gives 0,width-1. LevelString returns the same two pairs the other way round.
		/// </summary>
		protected string ItemString{
			get{
				if(m_Direction == 1)
					return "height-1,0";
				return "0,width-1";
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("#000000")
		]
		public Color ItemBorderColor{
			get{
				return m_BorderColor;
			}
			set{
				m_BorderColor = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("21")
		]
		public int ItemHeight{
			get{
				return m_Height;
			}
			set{
				m_Height = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("#DBD8D1")
		]
		public Color ItemShadowColor{
			get{
				return m_ShadowColor;
			}
			set{
				m_ShadowColor = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("130")
		]
		public int ItemWidth{
			get{
				return m_Width;
			}
			set{
				m_Width = value;
			}
		}
		protected string LevelString{
			get{
				if(m_Direction == 1)
					return "0,width-1";
				return "height-1,0";
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("0")
		]
		public int Shadow{
			get{
				return m_Shadow;
			}
			set{
				m_Shadow = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("21")
		]
		public int SubHeight{
			get{
				return m_Sub_height;
			}
			set{
				m_Sub_height = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("130")
		]
		public int SubWidth{
			get{
				return m_Sub_width;
			}
			set{
				m_Sub_width = value;
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("")
		]
		public string XmlSource{
			get{
				return m_Xml_source;
			}
			set{
				m_Xml_source = value;
			}
		}
		
		public FlexMenu(){
			newLine = "\r\n";
			strJavaScript = "";
			m_Level = 0;
			Items = "";
			ErrorMessage = "";
			// rootDir is joined directly to the NavResources paths, so the setting needs a
			// trailing slash.
			rootDir = ConfigurationSettings.AppSettings["rootDirectory"];
			m_Width = 130;
			m_Height = 21;
			m_Sub_width = 130;
			m_Sub_height = 21;
			m_Direction = 0;
			m_BorderColor = Color.FromArgb(0, 0, 0);
			m_ShadowColor = Color.FromArgb(219, 216, 209);
			m_BackgroundON = Color.FromArgb(255, 255, 255);
			m_BackgroundOVER = Color.FromArgb(182, 189, 210);
			m_Border = 1;
			m_Shadow = 0;
			// The profile is read once here and then used by canProcess for every item during
			// rendering.
			this._userProfile = ManagerBase.GetCurrentSignedUserProfile();
		}

		private void GenerateJavascript(){
			// Builds the script: a reference to menu.js under rootDir, then color, style and size
			// variables, then MENU_ITEMS1, whose first element is the root settings object
			// followed directly by Items, and finally the AdvancedMenu setup and show calls.
			strJavaScript = @"<script type=""text/javascript"" src=""" + rootDir + @"NavResources/behaviors/menu.js""></script>" + newLine 
				+ "<script type=\"text/javascript\">" + newLine + "var code = \"code\";" + newLine +
				"var url = \"url\";" + newLine + "var sub = \"sub\";" + newLine + "var color = {\"border\":\"" +
				ParseColor(ItemBorderColor) + "\", \"shadow\":\"" + ParseColor(ItemShadowColor) + "\", \"bgON\":\"" +
				ParseColor(BackgroundON) + "\",\"bgOVER\":\"" +
				ParseColor(BackgroundOVER) + "\"};" + newLine +
				"var css = {\"ON\":\"clsCMOn\", \"OVER\":\"clsCMOver\"};" + newLine + "var STYLE = {\"border\":" +
				Border + ", \"shadow\":" + Shadow + ", \"color\":color, \"css\":css};" + newLine +
				"var width = " + ItemWidth + ";" + newLine + "var height = " + ItemHeight + ";" + newLine +
				"var subwidth = " + SubWidth + ";" + newLine + "var subheight = " + SubHeight + ";" + 
				newLine + newLine + "var BLANK_IMAGE = \"" + rootDir + 
				"NavResources/Images/bPixel.gif\"" + newLine + "var MENU_ITEMS1 =" + newLine +
				"[" + newLine + "\t{\"pos\":\"relative\", \"size\":[height ,width], \"itemoff\":[" +
				ItemString + "], \"leveloff\":[" + LevelString + 
				"], \"delay\":600, \"style\":STYLE}" +
				Items + newLine + "];" + newLine + newLine + 
				"var yourMenu = new AdvancedMenu(\"menu1\",MENU_ITEMS1);" + newLine +
				"yourMenu.initTop();" + newLine + "yourMenu.init();" + newLine +
				"yourMenu.show();" + newLine + "</script>";
		}
		/// <summary>
		/// Formats each channel as uppercase hex and pads values 0 to 15 with a leading zero. For
		/// example, Color (182, 189, 210) gives B6, BD and D2, so the result is #B6BDD2, and a
		/// channel value of 10 gives 0A.
		/// </summary>
		private string ParseColor(Color curColor){
			string r = curColor.R > 15 ? curColor.R.ToString("X") : "0" + curColor.R.ToString("X");
			string g = curColor.G > 15 ? curColor.G.ToString("X") : "0" + curColor.G.ToString("X");
			string b = curColor.B > 15 ? curColor.B.ToString("X") : "0" + curColor.B.ToString("X");
			return "#" + r + g + b;
		}
		private void ParseMenuXML(){
			this.ErrorMessage = "";
			try{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				doc.XmlResolver = null;
				// XmlSource is a virtual path that is mapped to a file on the server.
				doc.Load(this.Context.Server.MapPath(this.XmlSource));
				XmlElement root = doc.DocumentElement;
				foreach(XmlNode curNode in root.ChildNodes){
					m_Level=0;
					ProcessMenuItem(curNode);
				}
			}catch( System.Exception E ){
				// Items built before the failure are kept, but Render writes only this message
				// because ErrorMessage is no longer empty.
				this.ErrorMessage = "<b style=\"COLOR: red\">" + "Error: " + E.Message + "</b>";
				return;
			}
		}
		/// <summary>
		/// 1.1.0
		/// </summary>
		private bool canProcess(XmlNode menuItem)
		{
			// An item without a scope attribute is shown to everyone. Otherwise the scope is
			// upper-cased and compared by hash code: ANY admits all users, ADMINGROUP admits only
			// Administrator, and POWERUSERSGROUP admits PowerUser and Administrator. Any other
			// scope hides the item together with all of its children.
			XmlAttribute attScope = menuItem.Attributes["scope"];
			if(attScope != null)
			{
				if(attScope.Value.ToUpper().GetHashCode() == "ANY".GetHashCode())
					return true;
				if(this._userProfile == MasterIndexUserProfile.Administrator &&
					attScope.Value.ToUpper().GetHashCode() == "AdminGroup".ToUpper().GetHashCode())
					return true;
				if((this._userProfile == MasterIndexUserProfile.PowerUser || this._userProfile == MasterIndexUserProfile.Administrator) &&
					attScope.Value.ToUpper().GetHashCode() == "PowerUsersGroup".ToUpper().GetHashCode())
					return true;
				return false;
			}
			else
				return true;
		}

		private void ProcessMenuItem(XmlNode menuItem){
			// Only nodes named item that have attributes are handled. Text, comments and other
			// elements are skipped, and an item without TEXT is dropped together with its
			// children.
			if(menuItem.Name == "item" && menuItem.Attributes != null){
				if(canProcess(menuItem) == false) return; //1.1.0
				XmlNode nodeText = menuItem.Attributes.GetNamedItem("TEXT");
				XmlNode nodeUrl = menuItem.Attributes.GetNamedItem("NAVIGATEURL");
				XmlNode nodeTarget = menuItem.Attributes.GetNamedItem("TARGET");

				if(nodeText != null){
					m_Level++;
					string strUrl = nodeUrl == null ? "" : ", url:\"" + nodeUrl.Value + "\"";
					string strTarget = nodeTarget == null ? "" : ", target:\"" + nodeTarget.Value + "\"";
					// Appends an item literal that is left open, for example {code:"Home",
					// url:"/", target:"_self", indented by one tab per level.
					Items = 
						Items + ",\r\n" + SetOffset(m_Level) + 
						"{code:\"" + nodeText.Value + "\"" + strUrl + strTarget ;
					if(menuItem.HasChildNodes){
						XmlNodeList childNodes = menuItem.ChildNodes;
						// Submenus of top-level items get leveloff [0,0]; deeper ones, at m_Level
						// 2 or more, get [0,subwidth-1].
						string leveloff = m_Level > 1 ? "subwidth-1" : "0";
						Items = 
							Items + ",\r\n" + SetOffset(m_Level) + 
							"sub:[\r\n\t" + SetOffset(m_Level) +
							"{\"size\":[subheight,subwidth], \"itemoff\":[subheight-1,0], \"leveloff\":[0," +
							leveloff + "], \"style\":STYLE}";
						foreach(XmlNode subNode in childNodes)
							ProcessMenuItem(subNode);
						// Closes the sub array opened above, and the next line closes the item's
						// object. m_Level is then restored so that siblings are indented at the
						// same depth.
						Items += "]";
					}
					Items += "}";
					m_Level--;
				}
			}
		}
		protected override void Render(HtmlTextWriter output) {
			// Without an HTTP context, only a placeholder label is written.
			if(this.Context == null){
				output.Write("<span style=\"color:#0000CD\">[FlexMenu.NET]</span>");
				return;
			}
			// State is cleared on every render so that a second render does not append to the
			// previous Items.
			strJavaScript = "";
			Items = "";
			ErrorMessage = "";

			ParseMenuXML();
			GenerateJavascript();

			if(ErrorMessage == ""){
				output.Write(this.strJavaScript);
				return;
			}
			output.Write(this.ErrorMessage);
		}
		/// <summary>
		/// Returns one tab per level, so level 2 gives two tabs; zero or a negative level gives an
		/// empty string.
		/// </summary>
		private string SetOffset(int menuLevel){
			StringBuilder tabs	= new StringBuilder();
			for(int i=0; i<menuLevel; i++)
				tabs.Append("\t");
			return tabs.ToString();
		}
	}
}
