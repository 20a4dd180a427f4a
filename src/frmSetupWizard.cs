/*
 * Lets the user choose a QuickBooks company file and checks it by opening a session on it and
 * asking for the company name. Finish stores the file, the name and the setup flag in
 * Common.Settings and saves them only when a non-empty name comes back. Any other outcome leaves
 * the saved settings unchanged and the dialog open.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using QBNeedles.QuickBooks;

namespace QBNeedles
{
    /// <summary>
    /// First run: opens the chosen QuickBooks company file, reads its company name and saves both.
    /// Finish closes with OK, Cancel with Cancel.
    /// </summary>
    public partial class frmSetupWizard : Form
    {
        public frmSetupWizard()
        {
            InitializeComponent();
        }

        private void frmSetupWizard_Load(object sender, EventArgs e)
        {
            txtFile.Text = Common.Settings.QuickBooksFile;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "QuickBooks company file";
                // The file dialog accepts a path that does not exist yet. Finish is where the path
                // is actually tried.
                dlg.CheckFileExists = false;
                dlg.Filter = "QuickBooks company files (*.qbw;*.xml)|*.qbw;*.xml|All files (*.*)|*.*";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtFile.Text = dlg.FileName;
            }
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            string file = txtFile.Text.Trim();
            // A blank path stops here, before any QuickBooks session is started.
            if (string.IsNullOrEmpty(file))
            {
                MessageBox.Show("Choose the QuickBooks company file.", Common.ApplicationName);
                return;
            }
            try
            {
                this.Cursor = Cursors.WaitCursor;
                QBConnection.StartQBSession(file);
                string companyName = GetCompanyName();
                // The session is ended before the name is checked, so an empty result still closes
                // it.
                QBConnection.EndQBSession();
                this.Cursor = Cursors.Default;
                if (string.IsNullOrEmpty(companyName))
                {
                    MessageBox.Show("QuickBooks did not give the company name of this file.", Common.ApplicationName);
                    return;
                }
                // Settings change only after a name was read, so a failure keeps the previously
                // saved file and company.
                Common.Settings.QuickBooksFile = file;
                Common.Settings.QBCompanyName = companyName;
                Common.Settings.QBSetupWizard = true;
                AppSettings.SaveSettings();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                // The session is also ended here, because an exception skips the EndQBSession call
                // in the try block. The cursor is reset first, so the error message does not show
                // under a wait cursor.
                QBConnection.EndQBSession();
                Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Sends a CompanyQueryRq and returns CompanyRet/CompanyName, or null.
        /// </summary>
        private string GetCompanyName()
        {
            XmlNode companyQueryRs = QBConnection.Send(QBConnection.NewRequest("CompanyQueryRq"), "CompanyQueryRs");
            if (companyQueryRs == null)
                return null;
            // A missing CompanyName element gives null. An empty one gives an empty string, which
            // Finish also rejects.
            XmlNode companyName = companyQueryRs.SelectSingleNode("./CompanyRet/CompanyName");
            return companyName == null ? null : companyName.InnerText;
        }
    }
}
