using System;
using System.Linq;
using System.Windows.Forms;
using QBNeedles.Needles;

namespace QBNeedles
{
    /// <summary>
    /// Sign-in window. Run by Program.Main it opens the main window; shown modally after Log out it
    /// brings the hidden main window back.
    /// </summary>
    public partial class frmLogin : Form
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        /// <summary>True when shown modally by the main window after Log out.</summary>
        private bool signInAgain;

        private void frmLogin_Load(object sender, EventArgs e)
        {
            signInAgain = this.Modal;
            txtCompanyId.Text = Common.Settings.NEOSCompanyId;
        }

        private void btnSignIn_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                Common.Settings.NEOSCompanyId = txtCompanyId.Text.Trim();
                AppSettings.SaveSettings();
                MdlLogin login = NeedleRestAPI.APISignIn(txtUserName.Text.Trim(), txtPassword.Text, Common.Settings.NEOSCompanyId);
                this.Cursor = Cursors.Default;
                if (!login.IsAuthenticated)
                {
                    MessageBox.Show(login.Message, Common.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                Common.NeedleApiUser = login;
                if (signInAgain)
                {
                    // After Log out the main window hid itself and waits on this dialog.
                    this.DialogResult = DialogResult.OK;
                    Application.OpenForms.OfType<frmPendingTransaction>().ToList().ForEach(f => f.Show());
                }
                else
                {
                    this.Hide();
                    frmPendingTransaction frm = new frmPendingTransaction();
                    frm.FormClosed += (s, a) => this.Close();
                    frm.Show();
                }
            }
            catch (Exception ex)
            {
                // A connection failure comes wrapped (AggregateException); its innermost message says what failed.
                this.Cursor = Cursors.Default;
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
                MessageBox.Show(ex.GetBaseException().Message, Common.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmLogin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Leaving the sign-in after Log out closes the hidden main window, which ends the program.
            if (signInAgain && this.DialogResult != DialogResult.OK)
                Application.OpenForms.OfType<frmPendingTransaction>().ToList().ForEach(f => f.Close());
        }
    }
}
