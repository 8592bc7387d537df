/*
 * A base wizard page linked to other pages through PrevForm, NextForm and CloseForm, which must be
 * set before the matching button is pressed. Moving hides this page and shows the linked one. On
 * load the page has its parent fill the help box from HelpFilename.
 */
using System;
using System.Windows.Forms;

namespace CyclologLicensor
{
	/// <summary>
	/// A wizard page: a borderless form that FormMain hosts, with the help text of the page and
	/// the Back, Next and Close buttons.
	/// </summary>
	public class FormTemplate : System.Windows.Forms.Form
	{
		public FormTemplate PrevForm;
		public FormTemplate NextForm;
		/// <summary>
		/// Left null, the Close button closes the parent window instead of moving to a page.
		/// </summary>
		public FormTemplate CloseForm;
		public string HelpFilename;
		protected System.Windows.Forms.Panel pnlMain;
		protected System.Windows.Forms.RichTextBox textHelp;
		protected System.Windows.Forms.Button btnBack;
		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnClose;

		public FormTemplate()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The page must sit inside a FormMain before it loads, or the cast of Parent fails.
		/// </summary>
		private void FormTemplate_Load(object sender, EventArgs e)
		{
			// the page is hosted by the main window, which loads its help text
			((FormMain)this.Parent).loadHelpFile(textHelp, HelpFilename);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			this.Hide();
			PrevForm.Show();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			this.Hide();
			NextForm.Show();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (CloseForm != null)
			{
				this.Hide();
				CloseForm.Show();
			}
			else
			{
				((Form)this.Parent).Close();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlMain = new System.Windows.Forms.Panel();
			this.textHelp = new System.Windows.Forms.RichTextBox();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.textHelp);
			this.pnlMain.Location = new System.Drawing.Point(0, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(624, 400);
			this.pnlMain.TabIndex = 0;
			// 
			// textHelp
			// 
			this.textHelp.Location = new System.Drawing.Point(12, 12);
			this.textHelp.Name = "textHelp";
			this.textHelp.ReadOnly = true;
			this.textHelp.Size = new System.Drawing.Size(600, 376);
			this.textHelp.TabIndex = 0;
			this.textHelp.Text = "";
			// 
			// btnBack
			// 
			this.btnBack.Location = new System.Drawing.Point(375, 410);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.TabIndex = 1;
			this.btnBack.Text = "< Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(456, 410);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 2;
			this.btnNext.Text = "Next >";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(537, 410);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FormTemplate
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 444);
			this.Controls.Add(this.pnlMain);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormTemplate";
			this.Load += new System.EventHandler(this.FormTemplate_Load);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
