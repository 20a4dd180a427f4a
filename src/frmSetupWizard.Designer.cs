namespace QBNeedles
{
    partial class frmSetupWizard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // lblInfo
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Size = new System.Drawing.Size(436, 35);
            this.lblInfo.Text = "Choose the QuickBooks company file to post to. Finish opens it and reads the company name.";
            // lblFile
            this.lblFile.Location = new System.Drawing.Point(12, 58);
            this.lblFile.Size = new System.Drawing.Size(80, 20);
            this.lblFile.Text = "Company file";
            // txtFile
            this.txtFile.Location = new System.Drawing.Point(95, 55);
            this.txtFile.Size = new System.Drawing.Size(272, 20);
            // btnBrowse
            this.btnBrowse.Location = new System.Drawing.Point(373, 53);
            this.btnBrowse.Size = new System.Drawing.Size(75, 24);
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // btnFinish
            this.btnFinish.Location = new System.Drawing.Point(292, 95);
            this.btnFinish.Size = new System.Drawing.Size(75, 25);
            this.btnFinish.Text = "Finish";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // btnCancel
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(373, 95);
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cancel";
            // frmSetupWizard
            this.AcceptButton = this.btnFinish;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(460, 132);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSetupWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QuickBooks setup";
            this.Load += new System.EventHandler(this.frmSetupWizard_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.TextBox txtFile;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
    }
}
