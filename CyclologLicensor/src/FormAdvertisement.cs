using System;
using System.IO;
using System.Windows.Forms;

namespace CyclologLicensor
{
	/// <summary>
	/// Shows the advertisement page: FormMain.AdPageOnline when set, else the AdPageOffline file
	/// beside the executable.
	/// </summary>
	public class FormAdvertisement : System.Windows.Forms.Form
	{
		private System.Windows.Forms.WebBrowser webBrowser;

		public FormAdvertisement()
		{
			InitializeComponent();
		}

		private void FormAdvertisement_Load(object sender, EventArgs e)
		{
			if (FormMain.AdPageOnline != "")
				webBrowser.Navigate(FormMain.AdPageOnline);
			else
				webBrowser.Navigate(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), FormMain.AdPageOffline));
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.TabIndex = 0;
			// 
			// FormAdvertisement
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 444);
			this.Controls.Add(this.webBrowser);
			this.Name = "FormAdvertisement";
			this.Text = "Cyclolog Licensor";
			this.Load += new System.EventHandler(this.FormAdvertisement_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
