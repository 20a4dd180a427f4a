namespace QBNeedles
{
    partial class frmSettings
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
            this.lblSyncTimeInterval = new System.Windows.Forms.Label();
            this.nudSyncTimeInterval = new System.Windows.Forms.NumericUpDown();
            this.chkAutoSyncNames = new System.Windows.Forms.CheckBox();
            this.chkAutoSyncChecks = new System.Windows.Forms.CheckBox();
            this.chkAutoSyncDeposit = new System.Windows.Forms.CheckBox();
            this.chkCombinePayee = new System.Windows.Forms.CheckBox();
            this.lblPageSize = new System.Windows.Forms.Label();
            this.nudPageSize = new System.Windows.Forms.NumericUpDown();
            this.btnLogOut = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudSyncTimeInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPageSize)).BeginInit();
            this.SuspendLayout();
            // lblSyncTimeInterval
            this.lblSyncTimeInterval.Location = new System.Drawing.Point(12, 15);
            this.lblSyncTimeInterval.Size = new System.Drawing.Size(220, 20);
            this.lblSyncTimeInterval.Text = "Sync every (minutes, 0 = off)";
            // nudSyncTimeInterval
            this.nudSyncTimeInterval.Location = new System.Drawing.Point(240, 12);
            this.nudSyncTimeInterval.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
            this.nudSyncTimeInterval.Size = new System.Drawing.Size(70, 20);
            // chkAutoSyncNames
            this.chkAutoSyncNames.Location = new System.Drawing.Point(12, 42);
            this.chkAutoSyncNames.Size = new System.Drawing.Size(300, 20);
            this.chkAutoSyncNames.Text = "Sync names automatically";
            // chkAutoSyncChecks
            this.chkAutoSyncChecks.Location = new System.Drawing.Point(12, 66);
            this.chkAutoSyncChecks.Size = new System.Drawing.Size(300, 20);
            this.chkAutoSyncChecks.Text = "Sync checks automatically";
            // chkAutoSyncDeposit
            this.chkAutoSyncDeposit.Location = new System.Drawing.Point(12, 90);
            this.chkAutoSyncDeposit.Size = new System.Drawing.Size(300, 20);
            this.chkAutoSyncDeposit.Text = "Sync deposits automatically";
            // chkCombinePayee
            this.chkCombinePayee.Location = new System.Drawing.Point(12, 114);
            this.chkCombinePayee.Size = new System.Drawing.Size(300, 20);
            this.chkCombinePayee.Text = "Combine a payee's requests into one check";
            // lblPageSize
            this.lblPageSize.Location = new System.Drawing.Point(12, 145);
            this.lblPageSize.Size = new System.Drawing.Size(220, 20);
            this.lblPageSize.Text = "Rows per page";
            // nudPageSize
            this.nudPageSize.Location = new System.Drawing.Point(240, 142);
            this.nudPageSize.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudPageSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPageSize.Size = new System.Drawing.Size(70, 20);
            this.nudPageSize.Value = new decimal(new int[] { 25, 0, 0, 0 });
            // btnLogOut
            this.btnLogOut.Location = new System.Drawing.Point(12, 180);
            this.btnLogOut.Size = new System.Drawing.Size(75, 25);
            this.btnLogOut.Text = "Log out";
            this.btnLogOut.Click += new System.EventHandler(this.btnLogOut_Click);
            // btnSave
            this.btnSave.Location = new System.Drawing.Point(154, 180);
            this.btnSave.Size = new System.Drawing.Size(75, 25);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // btnCancel
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(235, 180);
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cancel";
            // frmSettings
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(322, 217);
            this.Controls.Add(this.lblSyncTimeInterval);
            this.Controls.Add(this.nudSyncTimeInterval);
            this.Controls.Add(this.chkAutoSyncNames);
            this.Controls.Add(this.chkAutoSyncChecks);
            this.Controls.Add(this.chkAutoSyncDeposit);
            this.Controls.Add(this.chkCombinePayee);
            this.Controls.Add(this.lblPageSize);
            this.Controls.Add(this.nudPageSize);
            this.Controls.Add(this.btnLogOut);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudSyncTimeInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPageSize)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblSyncTimeInterval;
        private System.Windows.Forms.NumericUpDown nudSyncTimeInterval;
        private System.Windows.Forms.CheckBox chkAutoSyncNames;
        private System.Windows.Forms.CheckBox chkAutoSyncChecks;
        private System.Windows.Forms.CheckBox chkAutoSyncDeposit;
        private System.Windows.Forms.CheckBox chkCombinePayee;
        private System.Windows.Forms.Label lblPageSize;
        private System.Windows.Forms.NumericUpDown nudPageSize;
        private System.Windows.Forms.Button btnLogOut;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }
}
