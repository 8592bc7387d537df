/*
 * Hosts a step-by-step wizard inside one fixed dialog. The constructor builds help-file paths
 * under a help folder next to the executable. On Load, AppSystem.Init runs first, then the step
 * forms are created, embedded as child controls, and linked with next, previous and help file
 * before Welcome is shown. Any load failure shows a message box and ends the process with exit
 * code -1. On closing, AppSystem.Term runs only if initialization completed.
 */
namespace CyclologLicensor
{
	using System;
	using System.IO;
	using Alsator.Utils;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;

	public class FormMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Static so the step forms can reach each other and the shared help paths; these are
		/// assigned in OnLoad, and the help paths in the constructor.
		/// </summary>
		public static FormWelcome Welcome;
		public static FormChooseLicenses ChooseLicenses;
		public static FormEnterTicket EnterTicket;
		public static FormActivating Activating;
		public static FormAdvertisement Advertisement;
		public static string AdPageOnline  = "";
		public static string AdPageOffline = "CyclologLicensor.html";
		public static string FileWelcomeText;
		public static string FileEnterTicketText;
		public static string FileChooseLicensesText;
		public static string FileActivatingText;
		public static string ErrorTextFileNotFound;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public FormMain()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Paths follow the executable's location, not the working directory; an executable in
			// C:\App gives C:\App\help\Welcome.rtf.
			string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
			string helpDir = exeDir + "\\help\\";
			
			// restore help filenames
			FileWelcomeText      = helpDir + "Welcome.rtf";
			FileEnterTicketText  = helpDir + "EnterTicket.rtf";
			FileChooseLicensesText = helpDir + "ChooseLicenses.rtf";
			FileActivatingText   = helpDir + "Activating.rtf";
			ErrorTextFileNotFound = "The help file was not found.";
		}
		
		// set the common properties of all templates
		private void SetTemplate(FormTemplate templateForm, FormTemplate nextForm, FormTemplate prevForm, FormTemplate closeForm, string helpFilename)
		{
			// TopLevel must be false before the form is added to Controls, because WinForms will
			// not add a top-level form as a child control.
			templateForm.TopLevel = false;
			this.Controls.Add(templateForm);
			// These links decide the wizard order; null marks the end of the chain in that
			// direction.
			templateForm.PrevForm = prevForm;
			templateForm.NextForm = nextForm;
			templateForm.CloseForm = closeForm;
			templateForm.HelpFilename = helpFilename;
		}

		private void OnLoad(object sender, System.EventArgs e)
		{
			try
			{
				// initialize application system
				AppSystem.Init();

				// create forms
				Welcome = new FormWelcome();
				ChooseLicenses = new FormChooseLicenses();
				EnterTicket = new FormEnterTicket();
				Activating = new FormActivating();

				Advertisement = new FormAdvertisement();
								
				// define common properites for all forms
				SetTemplate(Welcome, EnterTicket, null, null, FileWelcomeText);					
				// Resulting order is Welcome, EnterTicket, ChooseLicenses, Activating; no step
				// gets a close form, and Advertisement is created but not chained.
				SetTemplate(EnterTicket, ChooseLicenses, Welcome, null, FileEnterTicketText);
				SetTemplate(ChooseLicenses, Activating, EnterTicket, null, FileChooseLicensesText);
				SetTemplate(Activating, null, ChooseLicenses, null, FileActivatingText);
								
				// show welcome form
				Welcome.Show();
			}
			catch (Exception ex)
			{
				// terminate process by unexpected error
				MessageBox.Show(Globals.GetMessage(ex, "\n"), "FATAL ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Exit code -1 reports the failed start to whatever launched the process.
				System.Environment.Exit(-1);
			}
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// terminate application system
			if (AppSystem.IsInit())	
			{
				// The IsInit check skips Term when Init threw during load.
				AppSystem.Term(); 
			}
		}
		
		// misc
		public void loadHelpFile(RichTextBox richTextBox, string filename)
		{
			try
			{
				// LoadFile with a path expects rich text, so a missing file or a file in another
				// format both fail here.
				richTextBox.LoadFile(filename);
			}
			catch
			{
				// The catch takes every exception, so any load failure shows the not-found
				// message.
				richTextBox.Text = ErrorTextFileNotFound;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.SuspendLayout();
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 444);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cyclolog Licensor";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion	
	}
}
