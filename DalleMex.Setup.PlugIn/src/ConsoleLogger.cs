using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn
{
	/// <summary>
	/// A window that shows the setup log as it is written (PlugInLogger hands each entry on to it).
	/// </summary>
	public class ConsoleLogger : Form
	{
		private TextBox logTextBox;

		public ConsoleLogger()
		{
			this.logTextBox = new TextBox();
			this.logTextBox.Multiline = true;
			this.logTextBox.ReadOnly = true;
			this.logTextBox.ScrollBars = ScrollBars.Both;
			this.logTextBox.WordWrap = false;
			this.logTextBox.Dock = DockStyle.Fill;
			this.logTextBox.BackColor = Color.Black;
			this.logTextBox.ForeColor = Color.LightGray;
			this.logTextBox.Font = new Font(FontFamily.GenericMonospace, 8.25F);
			this.Controls.Add(this.logTextBox);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Log";
		}

		/// <summary>Shows the log written so far.</summary>
		public void Init(string text)
		{
			invoke(delegate { logTextBox.Text = text; scrollToEnd(); });
		}

		/// <summary>Adds a line.</summary>
		public void Add(string text)
		{
			invoke(delegate { logTextBox.AppendText(text + Environment.NewLine); });
		}

		/// <summary>Adds the text to the end of the last line.</summary>
		public void AddToPreviousLine(string text)
		{
			invoke(delegate
			{
				string log = logTextBox.Text;
				if (log.EndsWith(Environment.NewLine))
					log = log.Substring(0, log.Length - Environment.NewLine.Length) + text + Environment.NewLine;
				else
					log += text;
				logTextBox.Text = log;
				scrollToEnd();
			});
		}

		private void scrollToEnd()
		{
			logTextBox.SelectionStart = logTextBox.TextLength;
			logTextBox.ScrollToCaret();
		}

		// The plug-ins log from the progress thread: the text box is changed on the window's thread.
		private void invoke(MethodInvoker action)
		{
			if (IsDisposed) return;
			if (InvokeRequired) BeginInvoke(action);
			else action();
		}
	}
}
