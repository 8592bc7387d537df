/*
 * First wizard step. It inherits its panel, help box and buttons from FormTemplate, disables Back
 * because nothing precedes it, and stretches the help box on load.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyclologLicensor
{
	public class FormWelcome : FormTemplate
	{
		private System.ComponentModel.IContainer components;
		
		public FormWelcome()
		{
			InitializeComponent();
		}

		private void frmWelcome_Load(object sender, EventArgs e)
		{
			// Leaves a gap below equal to the one above; a 300-pixel panel with top 10 gives
			// height 280.
			textHelp.Height = pnlMain.Height - 2*textHelp.Top;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.Margin = new System.Windows.Forms.Padding(0);
			// 
			// btnBack
			// 
			this.btnBack.Enabled = false;
			// 
			// FormWelcome
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(624, 444);
			this.Name = "FormWelcome";
			this.Load += new System.EventHandler(this.frmWelcome_Load);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
