namespace QBNeedles
{
    partial class frmQBPostConfirm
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
            this.lblMessage = new System.Windows.Forms.Label();
            this.chkOverrideAccount = new System.Windows.Forms.CheckBox();
            this.lblCreditAccount = new System.Windows.Forms.Label();
            this.txtCreditAccount = new System.Windows.Forms.TextBox();
            this.btnCreditAccount = new System.Windows.Forms.Button();
            this.lblDebitAccount = new System.Windows.Forms.Label();
            this.txtDebitAccount = new System.Windows.Forms.TextBox();
            this.btnDebitAccount = new System.Windows.Forms.Button();
            this.lblOrderBy = new System.Windows.Forms.Label();
            this.cboOrderBy = new System.Windows.Forms.ComboBox();
            this.btnPost = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Size = new System.Drawing.Size(376, 40);
            // chkOverrideAccount
            this.chkOverrideAccount.Location = new System.Drawing.Point(12, 58);
            this.chkOverrideAccount.Size = new System.Drawing.Size(300, 20);
            this.chkOverrideAccount.Text = "Override accounts";
            this.chkOverrideAccount.CheckedChanged += new System.EventHandler(this.chkOverrideAccount_CheckedChanged);
            // lblCreditAccount
            this.lblCreditAccount.Location = new System.Drawing.Point(12, 88);
            this.lblCreditAccount.Size = new System.Drawing.Size(95, 20);
            this.lblCreditAccount.Text = "Credit account";
            // txtCreditAccount
            this.txtCreditAccount.Location = new System.Drawing.Point(110, 85);
            this.txtCreditAccount.Size = new System.Drawing.Size(240, 20);
            // btnCreditAccount
            this.btnCreditAccount.Location = new System.Drawing.Point(355, 84);
            this.btnCreditAccount.Size = new System.Drawing.Size(33, 22);
            this.btnCreditAccount.Text = "...";
            this.btnCreditAccount.Click += new System.EventHandler(this.btnCreditAccount_Click);
            // lblDebitAccount
            this.lblDebitAccount.Location = new System.Drawing.Point(12, 118);
            this.lblDebitAccount.Size = new System.Drawing.Size(95, 20);
            this.lblDebitAccount.Text = "Debit account";
            // txtDebitAccount
            this.txtDebitAccount.Location = new System.Drawing.Point(110, 115);
            this.txtDebitAccount.Size = new System.Drawing.Size(240, 20);
            // btnDebitAccount
            this.btnDebitAccount.Location = new System.Drawing.Point(355, 114);
            this.btnDebitAccount.Size = new System.Drawing.Size(33, 22);
            this.btnDebitAccount.Text = "...";
            this.btnDebitAccount.Click += new System.EventHandler(this.btnDebitAccount_Click);
            // lblOrderBy
            this.lblOrderBy.Location = new System.Drawing.Point(12, 153);
            this.lblOrderBy.Size = new System.Drawing.Size(95, 20);
            this.lblOrderBy.Text = "Post in order of";
            // cboOrderBy
            this.cboOrderBy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOrderBy.Location = new System.Drawing.Point(110, 150);
            this.cboOrderBy.Size = new System.Drawing.Size(240, 21);
            // btnPost
            this.btnPost.Location = new System.Drawing.Point(232, 190);
            this.btnPost.Size = new System.Drawing.Size(75, 25);
            this.btnPost.Text = "Post";
            this.btnPost.Click += new System.EventHandler(this.btnPost_Click);
            // btnCancel
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnCancel.Location = new System.Drawing.Point(313, 190);
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cancel";
            // frmQBPostConfirm
            this.AcceptButton = this.btnPost;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 227);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.chkOverrideAccount);
            this.Controls.Add(this.lblCreditAccount);
            this.Controls.Add(this.txtCreditAccount);
            this.Controls.Add(this.btnCreditAccount);
            this.Controls.Add(this.lblDebitAccount);
            this.Controls.Add(this.txtDebitAccount);
            this.Controls.Add(this.btnDebitAccount);
            this.Controls.Add(this.lblOrderBy);
            this.Controls.Add(this.cboOrderBy);
            this.Controls.Add(this.btnPost);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmQBPostConfirm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Post to QuickBooks";
            this.Load += new System.EventHandler(this.frmQBPostConfirm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.CheckBox chkOverrideAccount;
        private System.Windows.Forms.Label lblCreditAccount;
        private System.Windows.Forms.TextBox txtCreditAccount;
        private System.Windows.Forms.Button btnCreditAccount;
        private System.Windows.Forms.Label lblDebitAccount;
        private System.Windows.Forms.TextBox txtDebitAccount;
        private System.Windows.Forms.Button btnDebitAccount;
        private System.Windows.Forms.Label lblOrderBy;
        private System.Windows.Forms.ComboBox cboOrderBy;
        private System.Windows.Forms.Button btnPost;
        private System.Windows.Forms.Button btnCancel;
    }
}
