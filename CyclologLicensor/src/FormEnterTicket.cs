namespace CyclologLicensor
{
	public class FormEnterTicket : FormTemplate
	{
		public FormEnterTicket()
		{
			InitializeComponent();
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
			// FormEnterTicket
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(624, 444);
			this.Name = "FormEnterTicket";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
