using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomActionExe
{
	public partial class SetupForm
	{
		private Label label;
		private TextBox textBoxProgress;
		private ProgressBar progressBar1;
		private Button buttonCancel;

		private void InitializeComponent()
		{
			this.label = new Label();
			this.textBoxProgress = new TextBox();
			this.progressBar1 = new ProgressBar();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.label.Location = new Point(12, 9);
			this.label.Size = new Size(560, 20);
			this.label.Text = "Configuring the server. This may take several minutes.";
			this.textBoxProgress.Location = new Point(12, 32);
			this.textBoxProgress.Size = new Size(560, 260);
			this.textBoxProgress.Multiline = true;
			this.textBoxProgress.ReadOnly = true;
			this.textBoxProgress.ScrollBars = ScrollBars.Vertical;
			this.progressBar1.Location = new Point(12, 300);
			this.progressBar1.Size = new Size(560, 20);
			this.buttonCancel.Location = new Point(497, 330);
			this.buttonCancel.Size = new Size(75, 25);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			this.ClientSize = new Size(584, 365);
			this.Controls.AddRange(new Control[] { this.label, this.textBoxProgress, this.progressBar1, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Shown += new EventHandler(this.SetupForm_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
