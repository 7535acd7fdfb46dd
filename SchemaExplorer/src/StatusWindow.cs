/*
 * Shows the latest progress message of a long task in a small tool window centred on screen and
 * kept out of the taskbar. All three listener calls do the same thing: they replace the label text
 * and ignore the category.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTro.Util;

namespace SchemaExplorer
{
	/// <summary>
	/// A small window that shows the current status message of a long task, such as loading a
	/// dump file.
	/// </summary>
	public class StatusWindow : System.Windows.Forms.Form, IStatusListener
	{
		private System.Windows.Forms.Label _labelMessage;

		public StatusWindow()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this._labelMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _labelMessage
			// 
			this._labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this._labelMessage.Name = "_labelMessage";
			this._labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// StatusWindow
			// 
			this.ClientSize = new System.Drawing.Size(320, 64);
			this.Controls.Add(this._labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "StatusWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.ResumeLayout(false);
		}

		private void ShowMessage(string message)
		{
			_labelMessage.Text = message;
			// LoadSchema parses on the same thread that shows this window, so without an explicit
			// Refresh the label would not repaint until parsing ends. While the window is hidden,
			// the repaint is skipped.
			if(Visible)
			{
				_labelMessage.Refresh();
			}
		}

		#region IStatusListener Members
		public void StatusStarted(string category, string message)
		{
			ShowMessage(message);
		}

		public void StatusUpdate(string category, string message)
		{
			ShowMessage(message);
		}

		public void StatusStopped(string category, string message)
		{
			ShowMessage(message);
		}
		#endregion
	}
}
