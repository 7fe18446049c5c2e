/*
 * Lists the file entries stored in session under "FieldMappingFileInfos" as radio buttons, one per
 * file, labelled by full path with the file name in bold. When the user picks one, the handler
 * looks the entry up by path and opens it as an HNDocument. On success it stores the document in
 * session under "FieldMappingFile" and emits a script calling the client function fileSelected.
 * AJAX requests are handed to RemoteScripting before any of this runs.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.AdminManager.WebControls;
using AMS.Web;

using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin
{
	public class FieldMappingFileSelectForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected System.Web.UI.WebControls.RadioButtonList radioButtonList;
		protected System.Web.UI.WebControls.Label errorLabel;

		protected HtmlForm Form1;
		
		protected void Page_Load(object sender, EventArgs e)
		{		
			// AJAX
			if (RemoteScripting.InvokeMethod(this)) return;

			// The list is built only on the first request; on postbacks the items come back from
			// view state, so the selection event still finds them.
			if( ! IsPostBack )
			{
				object storedInfos = Session["FieldMappingFileInfos"];
				
				// With no file list in session the radio list stays empty and nothing can be
				// selected.
				if (storedInfos==null)
					return;

				// process files

				HNFieldMappingFileInfoCollection infos = (HNFieldMappingFileInfoCollection) storedInfos;

				System.Web.UI.WebControls.ListItem[] items = new System.Web.UI.WebControls.ListItem[ infos.Count ];

				for( int i = 0; i < infos.Count; i++ )
				{
					string filePath = infos[i].FilePath;
					// Worked case: "C:\maps\a.xml" gives "C:\maps", then "\", then "<b>a.xml</b>".
					string itemText = String.Format( "{0}{1}<b>{2}</b>", Path.GetDirectoryName(filePath), Path.DirectorySeparatorChar, Path.GetFileName(filePath) );

					// The item value is the full path, which the selection handler uses as the
					// lookup key into the collection.
					System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem( itemText, filePath );
					
					items[i] = item;
				}

				radioButtonList.Items.AddRange( items );
			}
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}

		#endregion

		protected void radioButtonList_SelectedIndexChanged(object sender, EventArgs e)
		{
			string selectedValue = radioButtonList.SelectedValue;
            
			// An empty value means no item is selected, so there is nothing to load.
			if (selectedValue == "")
				return;

			HNFieldMappingFileInfoCollection infos = (HNFieldMappingFileInfoCollection) Session[ "FieldMappingFileInfos" ];
			HNFieldMappingFileInfo info = infos[selectedValue];
			HNDocument hnDocument = null;

			// try to create the file
			try
			{
				hnDocument = new HNDocument( info.FilePath, info.FileType );
				errorLabel.Visible = false;
			}
			catch( Exception ex )
			{
				// On failure the exception message is shown, and the session "FieldMappingFile"
				// entry keeps its previous value.
				errorLabel.Text = String.Format( "<br><span class='error'>{0}</span>", ex.Message );
				errorLabel.Visible = true;
				return;
			}



			// file successfully loaded
			Session[ "FieldMappingFile" ] = hnDocument;

			// write scriptblock
			StringBuilder blockStringBuilder = new StringBuilder();
			blockStringBuilder.Append( "<script language='javascript' type='text/javascript'>" ).Append( Environment.NewLine );
			// Backslashes are doubled so the path survives as a JavaScript string literal, e.g.
			// C:\maps\a.xml becomes C:\\maps\\a.xml.
			blockStringBuilder.Append( "fileSelected('" ).Append( hnDocument.FilePath.Replace( "\\", "\\\\" ) ).Append( "');" ).Append( Environment.NewLine );
			blockStringBuilder.Append( "</script>" ).Append( Environment.NewLine );
			
			RegisterClientScriptBlock( "ff", blockStringBuilder.ToString() );
		}
	}
}
