namespace QBNeedles
{
    partial class frmLogin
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
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblCompanyId = new System.Windows.Forms.Label();
            this.txtCompanyId = new System.Windows.Forms.TextBox();
            this.btnSignIn = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // lblUserName
            this.lblUserName.Location = new System.Drawing.Point(12, 15);
            this.lblUserName.Size = new System.Drawing.Size(90, 20);
            this.lblUserName.Text = "User name";
            // txtUserName
            this.txtUserName.Location = new System.Drawing.Point(105, 12);
            this.txtUserName.Size = new System.Drawing.Size(200, 20);
            this.txtUserName.TabIndex = 0;
            // lblPassword
            this.lblPassword.Location = new System.Drawing.Point(12, 45);
            this.lblPassword.Size = new System.Drawing.Size(90, 20);
            this.lblPassword.Text = "Password";
            // txtPassword
            this.txtPassword.Location = new System.Drawing.Point(105, 42);
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.UseSystemPasswordChar = true;
            // lblCompanyId
            this.lblCompanyId.Location = new System.Drawing.Point(12, 75);
            this.lblCompanyId.Size = new System.Drawing.Size(90, 20);
            this.lblCompanyId.Text = "Company id";
            // txtCompanyId
            this.txtCompanyId.Location = new System.Drawing.Point(105, 72);
            this.txtCompanyId.Size = new System.Drawing.Size(200, 20);
            this.txtCompanyId.TabIndex = 2;
            // btnSignIn
            this.btnSignIn.Location = new System.Drawing.Point(149, 105);
            this.btnSignIn.Size = new System.Drawing.Size(75, 25);
            this.btnSignIn.TabIndex = 3;
            this.btnSignIn.Text = "Sign in";
            this.btnSignIn.Click += new System.EventHandler(this.btnSignIn_Click);
            // btnCancel
            this.btnCancel.Location = new System.Drawing.Point(230, 105);
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // frmLogin
            this.AcceptButton = this.btnSignIn;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 142);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblCompanyId);
            this.Controls.Add(this.txtCompanyId);
            this.Controls.Add(this.btnSignIn);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sign in";
            this.Load += new System.EventHandler(this.frmLogin_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmLogin_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblCompanyId;
        private System.Windows.Forms.TextBox txtCompanyId;
        private System.Windows.Forms.Button btnSignIn;
        private System.Windows.Forms.Button btnCancel;
    }
}
