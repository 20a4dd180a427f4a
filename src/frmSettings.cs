/*
 * Copies the shared Common.Settings values into the controls on Load, then on Save writes them
 * back, persists them with AppSettings.SaveSettings and closes with OK. Log out sets LogOut and
 * closes with OK without writing anything back, so the caller must check LogOut to tell the two
 * apart.
 */
using System;
using System.Windows.Forms;

namespace QBNeedles
{
    /// <summary>
    /// Shows and saves the sync settings. Save and Log out both close with OK; LogOut tells them apart.
    /// </summary>
    public partial class frmSettings : Form
    {
        /// <summary>True when the user chose Log out.</summary>
        public bool LogOut { get; set; }

        public frmSettings()
        {
            InitializeComponent();
        }

        private void frmSettings_Load(object sender, EventArgs e)
        {
            MdlSettings s = Common.Settings;
            // Stored values are clamped into the control's range before assignment, because
            // NumericUpDown rejects a Value outside Minimum..Maximum. A stored interval of 2000
            // shows as 1440, and a stored page size of 0 shows as 1.
            nudSyncTimeInterval.Value = Math.Max(nudSyncTimeInterval.Minimum, Math.Min(nudSyncTimeInterval.Maximum, s.SyncTimeInterval));
            chkAutoSyncNames.Checked = s.AutoSyncNames;
            chkAutoSyncChecks.Checked = s.AutuSyncChecks;
            chkAutoSyncDeposit.Checked = s.AutoSyncDeposit;
            chkCombinePayee.Checked = s.QBTransactionCombinePayee;
            nudPageSize.Value = Math.Max(nudPageSize.Minimum, Math.Min(nudPageSize.Maximum, s.PageSize));
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                MdlSettings s = Common.Settings;
                s.SyncTimeInterval = (int)nudSyncTimeInterval.Value;
                s.AutoSyncNames = chkAutoSyncNames.Checked;
                s.AutuSyncChecks = chkAutoSyncChecks.Checked;
                s.AutoSyncDeposit = chkAutoSyncDeposit.Checked;
                s.QBTransactionCombinePayee = chkCombinePayee.Checked;
                s.PageSize = (int)nudPageSize.Value;
                AppSettings.SaveSettings();
                // OK is set only after SaveSettings returns. If saving throws, the handler reports
                // the error and the dialog stays open.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        private void btnLogOut_Click(object sender, EventArgs e)
        {
            // Unsaved edits on the form are dropped here.
            LogOut = true;
            this.DialogResult = DialogResult.OK;
        }
    }
}
