/*
 * Renders a nested client-side menu. It turns an XML file of item elements into a JavaScript array
 * literal and emits a script that hands the array to an AdvancedMenu object loaded from menu.js.
 * Render clears the shared strings, then ParseMenuXML walks the top-level nodes. ProcessMenuItem
 * recurses through them, appending entries to Items while m_Level tracks depth, and
 * GenerateJavascript wraps Items with style values taken from the properties. Any exception while
 * loading or walking the XML replaces the whole output with an error message.
 */
#region Using Directives

using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Drawing;
using System.Windows.Forms.Design;

#endregion

namespace DalleMex.AdminManager.WebControls
{
	[ToolboxData("<{0}:FlexMenu runat=server></{0}:FlexMenu>")]
	public class FlexMenu : WebControl
	{
		/// <summary>
		/// Holds an HTML error fragment when the XML cannot be processed; Render writes it instead
		/// of the menu whenever it is non-empty.
		/// </summary>
		public string ErrorMessage;
		/// <summary>
		/// Accumulates the array entries for all visible items. Each entry starts with a comma
		/// because GenerateJavascript places Items after the fixed first element of the array.
		/// </summary>
		protected string Items;

		#region Instance Variables

		string newLine = "\r\n";
		string strJavaScript = "";
		/// <summary>
		/// Current nesting depth during recursion: 1 for a top-level item, 2 for its children, and
		/// so on. It drives indentation and submenu offsets.
		/// </summary>
		private int m_Level = 0;
		string m_Xml_source;

		int m_Width;
		int m_Height;

		int m_Sub_width;
		int m_Sub_height;

		int m_Direction;
		Color m_BorderColor;
		Color m_ShadowColor;

		Color m_BackgroundON;
		Color m_BackgroundOVER;

		int m_Border;
		int m_Shadow;

		/// <summary>
		/// The value is concatenated directly before the NavResources paths, so it has to end with
		/// a path separator for the script and image URLs to resolve.
		/// </summary>
		string rootDir;

		private UserProfile _userProfile;

		#endregion

		#region Constructor

		public FlexMenu()
		{
			Items = "";
			ErrorMessage = "";
			rootDir = System.Configuration.ConfigurationSettings.AppSettings["rootDirectory"];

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

			// The profile is read once, at construction, and canProcess filters every item against
			// this value.
			_userProfile = ManagerBase.GetCurrentSignedUserProfile();
		}
		#endregion

		#region Properties

		[Category("Appearance"), DefaultValue("1"), Bindable(true)]
		public int Border
		{
			get
			{
				return m_Border;
			}
			set
			{
				m_Border = value;
			}
		}

		[Category("Appearance"), DefaultValue("0"), Bindable(true)]
		public int Direction
		{
			get
			{
				return m_Direction;
			}
			set
			{
				m_Direction = value;
			}
		}

		[Category("Appearance"), DefaultValue("#000000"), Bindable(true)]
		public Color ItemBorderColor
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				m_BorderColor = value;
			}
		}

		[Category("Appearance"), DefaultValue("21"), Bindable(true)]
		public int ItemHeight
		{
			get
			{
				return m_Height;
			}
			set
			{
				m_Height = value;
			}
		}

		[Category("Appearance"), DefaultValue("#DBD8D1"), Bindable(true)]
		public Color ItemShadowColor
		{
			get
			{
				return m_ShadowColor;
			}
			set
			{
				m_ShadowColor = value;
			}
		}

		/// <summary>
		/// ItemString and LevelString return the same two offsets in swapped order. With Direction
		/// 1, items step by height-1 on the first axis of the [height, width] size pair and
		/// submenus by width-1 on the second; any other value swaps them.
		/// </summary>
		protected String ItemString
		{
			get
			{
				if (m_Direction == 1) 
					return "height-1,0";
				else
					return "0,width-1";
			}
		}

		[Category("Appearance"), DefaultValue("130"), Bindable(true)]
		public int ItemWidth
		{
			get
			{
				return m_Width;
			}
			set
			{
				m_Width = value;
			}
		}

		protected String LevelString
		{
			get
			{
				if (m_Direction == 1) 
					return "0,width-1";
				else
					return "height-1,0";
			}
		}

		[Category("Appearance"), DefaultValue("#FFFFFF"), Bindable(true)]
		public Color BackgroundON
		{
			get
			{
				return m_BackgroundON;
			}
			set
			{
				m_BackgroundON = value;
			}
		}

		[Category("Appearance"), DefaultValue("#B6BDD2"), Bindable(true)]
		public Color BackgroundOVER
		{
			get
			{
				return m_BackgroundOVER;
			}
			set
			{
				m_BackgroundOVER = value;
			}
		}

		[Category("Appearance"), DefaultValue("0"), Bindable(true)]
		public int Shadow
		{
			get
			{
				return m_Shadow;
			}
			set
			{
				m_Shadow = value;
			}
		}

		[Category("Appearance"), DefaultValue("21"), Bindable(true)]
		public int SubHeight
		{
			get
			{
				return m_Sub_height;
			}
			set
			{
				m_Sub_height = value;
			}
		}

		[Category("Appearance"), DefaultValue("130"), Bindable(true)]
		public int SubWidth
		{
			get
			{
				return m_Sub_width;
			}
			set
			{
				m_Sub_width = value;
			}
		}

		[Category("Appearance"), DefaultValue(""), Bindable(true)]
		public string XmlSource
		{
			get
			{
				return m_Xml_source;
			}
			set
			{
				m_Xml_source = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the script from the current property values and Items, so it must run after
		/// ParseMenuXML.
		/// </summary>
		private void GenerateJavascript()
		{
			strJavaScript = 
				"<script type=\"text/javascript\" src=\"" + rootDir + "NavResources/behaviors/menu.js\"></script>" + newLine +
				"<script type=\"text/javascript\">" + newLine +
				"var code = \"code\";" + newLine +
				"var url = \"url\";" + newLine +
				"var sub = \"sub\";" + newLine +
				"var color = {\"border\":\"" + ParseColor(ItemBorderColor) +
				"\", \"shadow\":\"" + ParseColor(ItemShadowColor) +
				"\", \"bgON\":\"" + ParseColor(BackgroundON) +
				"\",\"bgOVER\":\"" + ParseColor(BackgroundOVER) + "\"};" + newLine +
				"var css = {\"ON\":\"clsCMOn\", \"OVER\":\"clsCMOver\"};" + newLine +
				"var STYLE = {\"border\":" + Border + ", \"shadow\":" + Shadow + ", \"color\":color, \"css\":css};" + newLine +
				"var width = " + ItemWidth + ";" + newLine +
				"var height = " + ItemHeight + ";" + newLine +
				"var subwidth = " + SubWidth + ";" + newLine +
				"var subheight = " + SubHeight + ";" + newLine +
				newLine +
				"var BLANK_IMAGE = \"" + rootDir + "NavResources/Images/bPixel.gif\"" + newLine +
				"var MENU_ITEMS1 =" + newLine +
				"[" + newLine +
				"\t{\"pos\":\"relative\", \"size\":[height ,width], \"itemoff\":[" + ItemString + "], \"leveloff\":[" + LevelString + "], \"delay\":600, \"style\":STYLE}" +
				Items + newLine +
				"];"+ newLine +
				newLine +
				"var yourMenu = new AdvancedMenu(\"menu1\",MENU_ITEMS1);" + newLine +
				"yourMenu.initTop();" + newLine +
				"yourMenu.init();" + newLine +
				"yourMenu.show();" + newLine +
				"</script>";
		}

		/// <summary>
		/// Formats a color as #RRGGBB, padding each channel below 0x10 with a leading zero and
		/// ignoring alpha. For example, RGB(219, 216, 209) gives #DBD8D1 and RGB(5, 0, 255) gives
		/// #0500FF.
		/// </summary>
		private String ParseColor(Color curColor)
		{
			String sRed;
			String sGreen;
			String sBlue;

			if (curColor.R > 0x0F)
				sRed = curColor.R.ToString("X");
			else
				sRed = "0" + curColor.R.ToString("X");

			if (curColor.G > 0x0F) 
				sGreen = curColor.G.ToString("X");
			else
				sGreen = "0" + curColor.G.ToString("X");

			if (curColor.B > 0x0F)
				sBlue = curColor.B.ToString("X");
			else
				sBlue = "0" + curColor.B.ToString("X");

			return "#" + sRed + sGreen + sBlue;
		}

		private void ParseMenuXML()
		{
			ErrorMessage = "";
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(this.Context.Server.MapPath(XmlSource));

				foreach (XmlNode xmlTopNode in doc.DocumentElement.ChildNodes)
				{
					// Depth is reset for each top-level node, so every root item is at level 1
					// after ProcessMenuItem increments it.
					m_Level = 0;
					ProcessMenuItem(xmlTopNode);
				}

			}
			catch (Exception ex)
			{
				ErrorMessage = "<b style=\"COLOR: red\">Error: " + ex.Message + "</b>";
			}
		}

		/// <summary>
		/// Compares the scope attribute case-insensitively. Missing or ANY shows the item to
		/// everyone, AdminGroup only to AdminUser, and PowerUsersGroup to PowerUser and AdminUser.
		/// For example, scope="powerusersgroup" is shown to a PowerUser, while any other value
		/// hides the item from every profile.
		/// </summary>
		private bool canProcess(XmlNode menuItem)
		{
			XmlAttribute scopeAttribute = menuItem.Attributes["scope"];
			// nodes have NO atribute defined
			if (scopeAttribute == null) return true;

			// there is an Attribute but Global
			if (String.Compare(scopeAttribute.Value.ToUpper(), "ANY") == 0) return true;

			// there is an Attribute 
			if (_userProfile == UserProfile.AdminUser)
			{
				if (String.Compare(scopeAttribute.Value.ToUpper(), "AdminGroup".ToUpper()) == 0) return true;
			}
			if (((_userProfile == UserProfile.PowerUser)) || (_userProfile == UserProfile.AdminUser))
			{
				if (String.Compare(scopeAttribute.Value.ToUpper(), "PowerUsersGroup".ToUpper()) == 0) return true;
			}
			return false;
		}

		private void ProcessMenuItem(XmlNode menuItem)
		{
			// Nodes not named item, including text and comments, are skipped together with
			// everything below them.
			if (menuItem.Name != "item")
				return;
			if (menuItem.Attributes == null) return;
			// restrict menu for user profiles

			if (!canProcess(menuItem)) return;
			XmlNode text = menuItem.Attributes.GetNamedItem("TEXT");
			XmlNode url = menuItem.Attributes.GetNamedItem("NAVIGATEURL");
			XmlNode target = menuItem.Attributes.GetNamedItem("TARGET");

			// An item without TEXT adds nothing, and its children are not visited.
			if (text != null)
			{
				m_Level++;
				string url_str = "";
				string target_str = "";

				if (url != null)
					url_str = ", url:\"" + url.Value + "\"";
				if (target != null)
					target_str = ", target:\"" + target.Value + "\"";
				Items = Items + ",\r\n" + SetOffset(m_Level) + "{code:\"" + text.Value + "\"" + url_str + target_str;

				if (menuItem.HasChildNodes)
				{
					XmlNodeList nodeList = menuItem.ChildNodes;
					// A submenu opened from a top-level item gets level offset [0,0]; one opened
					// from a level 2 item gets [0,subwidth-1].
					string sub_level = (m_Level > 1) ? "subwidth-1" : "0";
					// The submenu array opens with its own configuration object, so the child
					// entries appended by the recursive calls again start with a comma.
					Items = Items + ",\r\n" + SetOffset(m_Level) + "sub:[\r\n\t" + SetOffset(m_Level) + "{\"size\":[subheight,subwidth], \"itemoff\":[subheight-1,0], \"leveloff\":[0,"
						+ sub_level + "], \"style\":STYLE}";
										
					foreach (XmlNode childNode in nodeList)
					{

						ProcessMenuItem(childNode);

					}

					Items = Items + "]";

				}
				Items = Items + "}";
				m_Level--;
			}
		}

		/// <summary>
		/// Renders this control to the specified HTML writer.
		/// </summary>
		/// <param name="output">HtmlTextWriter that represents the element output</param>
		protected override void Render(HtmlTextWriter output)
		{
			if (Context == null)
			{
				output.Write("<span style=\"color:#0000CD\">[FlexMenu.NET]</span>");
				return;
			}
			// Clearing the accumulators keeps a repeated render of the same instance from
			// appending the items twice.
			strJavaScript = "";
			Items = "";
			ErrorMessage = "";

			ParseMenuXML();
			GenerateJavascript();

			// GenerateJavascript runs even after a parse failure, but its output is discarded
			// whenever ErrorMessage was set.
			if (ErrorMessage == "")
				output.Write(strJavaScript);
			else
				output.Write(ErrorMessage);
		}

		/// <summary>
		/// Returns one tab per level, used only to indent the generated JavaScript; level 2 gives
		/// two tabs.
		/// </summary>
		private String SetOffset(int menuLevel)
		{
			StringBuilder offset = new StringBuilder();
			for (int i = 0; i < menuLevel; i++) 
				offset.Append("\t");
			return offset.ToString();
		}
		#endregion

	}
}
