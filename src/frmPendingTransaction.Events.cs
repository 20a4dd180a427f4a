/*
 * Handles the pending-transaction window's events: posting the selected checks, deposits or name
 * records to QuickBooks, checking a single check's payee against QuickBooks vendors, sending the
 * window to the tray, quitting, and the auto-sync worker callbacks. Posting uses selectedTabIndex
 * to pick the grid and list to work on. It asks for confirmation, may override accounts on the
 * selected rows, and then hands the tab index and sort order to bgWorkerQBPost. The auto-sync
 * worker runs AutoSync off the UI thread, and the progress strings it reports are written to the
 * log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using QBNeedles.Needles;

namespace QBNeedles
{
    public partial class frmPendingTransaction : Form
    {
        private void tsBtnPost_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens while a post is still running, because RunWorkerAsync throws
                // InvalidOperationException on a worker that is already busy.
                if (!this.bgWorkerQBPost.IsBusy)
                {
                    frmQBPostConfirm frm = new frmQBPostConfirm();
                    if (this.selectedTabIndex == 0)
                    {
                        //Close grid editor & validate it.
                        gridViewChecks.PostEditor();
                        // Ending the edit first means a checkbox or cell the user just changed is
                        // counted in the totals below.
                        gridViewChecks.CloseEditor();
                        gridViewChecks.UpdateCurrentRow();

                        // PostResponse is cleared on every row, selected or not, so no results
                        // from an earlier post remain in the grid.
                        lstChecks.ToList().ForEach(c => c.PostResponse = string.Empty);
                        // Two selected rows with Amounts 100 and 25.50 give TotalAmount 125.50 and
                        // TransactionCount 2. With nothing selected, both are 0 and the dialog
                        // still opens.
                        frm.TotalAmount = lstChecks.Where(st => st.IsSelected == true).Select(st => st.Amount).Sum();
                        frm.TransactionCount = lstChecks.Where(st => st.IsSelected == true).Count();
                        frm.IsCheckDeposit = true;

                        // The payee lookup runs only when exactly one check is selected. With
                        // several selected, no vendor check happens.
                        if (frm.TransactionCount == 1)
                        {
                            IEnumerable<MdlTransactionNames> transactionName = lstChecks.Where(st => st.IsSelected == true)
                                .Select(st => st.CheckPayload.CheckRequest.Payee);

                            // The result comes back only through the payee object, which may get
                            // QBCreateNewRecord set.
                            this.ValidateQBNames(transactionName.FirstOrDefault());
                        }
                    }
                    else if (this.selectedTabIndex == 1)
                    {
                        //Close grid editor & validate it.
                        gridViewDeposit.PostEditor();
                        gridViewDeposit.CloseEditor();
                        gridViewDeposit.UpdateCurrentRow();

                        lstDeposit.ToList().ForEach(c => c.PostResponse = string.Empty);
                        frm.TotalAmount = lstDeposit.Where(st => st.IsSelected == true).Select(st => st.Amount).Sum();
                        frm.TransactionCount = lstDeposit.Where(st => st.IsSelected == true).Count();
                        frm.IsCheckDeposit = false;
                    }
                    else if (this.selectedTabIndex == 2)
                    {
                        //Close grid editor & validate it.
                        gridViewNames.PostEditor();
                        gridViewNames.CloseEditor();
                        gridViewNames.UpdateCurrentRow();

                        lstNames.ToList().ForEach(c => c.PostResponse = string.Empty);
                        // Name records carry no amount, so the total is fixed at 0, and
                        // IsNameRecord marks the batch as names for the dialog.
                        frm.TotalAmount = 0;
                        frm.TransactionCount = lstNames.Where(st => st.IsSelected == true).Count();
                        frm.IsCheckDeposit = false;
                        frm.IsNameRecord = true;
                    }

                    // Only a Yes posts. Any other answer leaves the rows as they are, apart from
                    // the PostResponse values already cleared.
                    if (frm.ShowDialog() == DialogResult.Yes)
                    {
                        // Locking the tabs and toolbar keeps the user from switching tabs or
                        // starting another post while the worker runs.
                        this.Cursor = Cursors.WaitCursor;
                        this.tbMain.Enabled = false;
                        this.tsBtnPost.Enabled = false;
                        this.tsBtnRefresh.Enabled = false;
                        this.tsbtnClose.Enabled = false;

                        if (frm.OverrideAccount)
                        {
                            // Overrides touch only the selected rows of the current tab. An empty
                            // account field leaves that side of each row unchanged, and the names
                            // tab gets no override.
                            this.UpdateUserPreference = false;
                            if (this.selectedTabIndex == 0)
                            {
                                if (!string.IsNullOrEmpty(frm.CreditAccount))
                                    lstChecks.Where(c => c.IsSelected == true).ToList().ForEach(c => c.CreditAccount = frm.CreditAccount);
                                if (!string.IsNullOrEmpty(frm.DebitAccount))
                                    lstChecks.Where(c => c.IsSelected == true).ToList().ForEach(c => c.DebitAccount = frm.DebitAccount);
                            }
                            else if (this.selectedTabIndex == 1)
                            {
                                if (!string.IsNullOrEmpty(frm.CreditAccount))
                                    lstDeposit.Where(c => c.IsSelected == true).ToList().ForEach(c => c.CreditAccount = frm.CreditAccount);
                                if (!string.IsNullOrEmpty(frm.DebitAccount))
                                    lstDeposit.Where(c => c.IsSelected == true).ToList().ForEach(c => c.DebitAccount = frm.DebitAccount);
                            }
                        }

                        // The worker receives two strings: the tab index as text ("0", "1" or "2")
                        // and the OrderBy value chosen in the dialog.
                        String[] data = { this.selectedTabIndex.ToString(), frm.OrderBy };

                        this.bgWorkerQBPost.RunWorkerAsync(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Opens a QuickBooks session for the configured company file, then looks for the payee as
        /// a vendor. It tries the stored external link id first and falls back to a lookup by name.
        /// Any exception goes to Common.ExceptionHandler, and the caller carries on.
        /// </summary>
        private void ValidateQBNames(MdlTransactionNames mdlTransactionName)
        {
            try
            {
                bool IsValid = false;
                QuickBooks.QBVendors objVendor = new QuickBooks.QBVendors();

                QuickBooks.QBConnection.StartQBSession(Common.Settings.QuickBooksFile);

                //Check if name exist in my list.
                if (mdlTransactionName.ExtLinks != null)
                {
                    // Only the first link whose ExtProgramId equals the configured QBCompanyName
                    // is used, and it counts only if it has a non-empty ExternalObjectId.
                    MdlNameExternalLink objQBLink = mdlTransactionName.ExtLinks.Where(st => st.ExtProgramId == Common.Settings.QBCompanyName).FirstOrDefault();
                    if (objQBLink != null && !string.IsNullOrEmpty(objQBLink.ExternalObjectId))
                    {
                        QuickBooks.QBAPIResponse objResponse = objVendor.GetVendorByListId(objQBLink.ExternalObjectId);
                        // A StatusCode of 0 is taken as a match, which skips the name lookup.
                        if (objResponse.StatusCode == 0)
                        {
                            IsValid = true;
                        }
                    }
                }

                //Check Name by FullName
                var vendorName = mdlTransactionName.FullName;
                // A person is looked up by FullName. Anything else is looked up by LastName.
                if (mdlTransactionName.IsPerson)
                {
                    vendorName = mdlTransactionName.FullName;
                }
                else
                {
                    vendorName = mdlTransactionName.LastName;
                }
                // The value from Common.Truncate with 41 is used both for the lookup and in the
                // confirmation dialog.
                vendorName = Common.Truncate(vendorName, 41);

                if (!IsValid)
                {
                    QuickBooks.QBAPIResponse objResponse = objVendor.GetVendorByName(vendorName);
                    // The user is prompted only when the link check failed and a vendor with this
                    // name exists. Any answer other than Yes leaves QBCreateNewRecord unchanged.
                    if (objResponse.StatusCode == 0)
                    {
                        //Ask for confirmation from user.
                        frmQBNameConfirmation frm = new frmQBNameConfirmation();
                        frm.IsVendor = true;
                        frm.QBName = vendorName;
                        if (frm.ShowDialog() == DialogResult.Yes)
                        {
                            mdlTransactionName.QBCreateNewRecord = frm.CreateNewRecord;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        private void tsBtnLink_Click(object sender, EventArgs e)
        {
            // ShowDialog is modal, so the default cursor comes back only after the linking window
            // closes.
            this.Cursor = Cursors.WaitCursor;
            frmNameLinking frm = new frmNameLinking();
            frm.ShowDialog();
            this.Cursor = Cursors.Default;
        }

        #region "Events"

        #region "Exit"

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Do you want to close application?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    notifyIcon1.Icon = null;
                    notifyIcon1.Visible = false;

                    // Application.MessageLoop tells whether a WinForms message loop runs on this
                    // thread. If it does, Application.Exit closes the forms. Otherwise the process
                    // ends with exit code 0.
                    if (System.Windows.Forms.Application.MessageLoop)
                    {
                        // WinForms app
                        System.Windows.Forms.Application.Exit();
                    }
                    else
                    {
                        // Console app
                        System.Environment.Exit(0);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void frmPendingTransaction_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The tray icon is hidden on every close, including the second pass that
                // Application.Exit causes.
                notifyIcon1.Icon = null;
                notifyIcon1.Visible = false;
                // Closing this window ends the whole application rather than leaving it in the
                // tray. Application.Exit closes this window again, which must not call it once more.
                if (e.CloseReason != CloseReason.ApplicationExitCall) System.Windows.Forms.Application.Exit();
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region "Desktop Notification"

        /// <summary>
        /// Setting WindowState to Normal raises Resize, and frmPendingTransaction_Resize then hides
        /// the tray icon again.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Minimizing sends the window to the tray: the icon appears, a balloon tip shows with a
        /// 500 ms timeout, and the window is hidden until the icon is double-clicked.
        /// </summary>
        private void frmPendingTransaction_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(500);
                this.Hide();
            }

            else if (this.WindowState == FormWindowState.Normal)
            {
                notifyIcon1.Visible = false;
            }
        }

        #endregion

        #region "AutoSync Timer" 

        /// <summary>
        /// An exception from AutoSync is logged and the run is marked cancelled rather than failed.
        /// RunWorkerCompleted then sees Error null and Cancelled true, and logs the cancellation
        /// message.
        /// </summary>
        private void bgWorkerTimer_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.AutoSync(e);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                Common.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// UserState is expected to be a string. Any other type makes the cast in AutoSyncProgress
        /// throw, and that exception is logged here.
        /// </summary>
        private void bgWorkerTimer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                this.AutoSyncProgress(e);
            }
            catch (Exception ex)
            {
                Common.Log.Error(ex.Message, ex);
            }
        }

        private void bgWorkerTimer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Only a cancelled run is logged here. A normal finish, or a run with e.Error set,
                // logs nothing.
                if (e.Error == null)
                {
                    if (e.Cancelled)
                    {
                        Common.Log.Info("Auto Syncing has been cancelled!");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.Error(ex.Message, ex);
            }
        }

        private void AutoSyncProgress(ProgressChangedEventArgs e)
        {
            Common.Log.Info((String)e.UserState);
        }

        #endregion

        #endregion
    }
}
