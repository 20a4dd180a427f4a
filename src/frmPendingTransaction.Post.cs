/*
 * Posts the rows the user selected on the pending-transaction form to QuickBooks, then reports the
 * results back to Needles. A background worker hands PostSelected a tab index and a sort column.
 * PostSelected opens a QuickBooks session and posts the checks, deposits or names for that tab. It
 * marks each success as IsPosted and then sends link, queue-delete and account updates in batches.
 * On completion the UI handler drops the posted rows from the grid and re-enables the toolbar. The
 * lookup buttons edit account cells in the grids and set the form-wide UpdateUserPreference flag,
 * which PostSelected reads to rewrite stored account links per value code, while the toolbar
 * handlers close, reconfigure the sync timer or reload the current tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using log4net;
using QBNeedles.Needles;
using QBNeedles.QuickBooks;
using System.Security.Cryptography;
using RestSharp;
using DevExpress.XtraEditors.Controls;
using System.Reflection;
using System.Diagnostics;

namespace QBNeedles
{
    public partial class frmPendingTransaction : Form
    {
        #region BackgroundWorker Events

        /// <summary>
        /// Runs on the UI thread after PostSelected. The posted count is taken before the rows are removed,
        /// and only the tab that was posted is refreshed.
        /// </summary>
        private void bgWorkerQBPost_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // When the worker reported an error this whole block is skipped, so the removal of
                // posted rows, the cursor reset and the re-enabling of the toolbar happen only on
                // a normal finish.
                if (e.Error == null)
                {
                    int postCount = 0;
                    // Tabs 0, 1 and 2 map to checks, deposits and names; the index is the field
                    // PostSelected set from the worker argument.
                    if (selectedTabIndex == 0)
                    {
                        postCount = lstChecks.Count(c => c.IsPosted == true);
                        lstChecks.RemoveAll(c => c.IsPosted == true);
                        // The grid is refreshed only after RemoveAll, so it reflects the shortened
                        // list.
                        grdChecks.RefreshDataSource();
                        // The label shows what is left, e.g. 5 rows loaded with 3 posted gives
                        // "Total Records : 2".
                        lblCheckTotal.Text = lstChecks == null ? "Total Records : 0 " : "Total Records : " + lstChecks.Count().ToString() + "";
                    }
                    else if (selectedTabIndex == 1)
                    {
                        postCount = lstDeposit.Count(c => c.IsPosted == true);
                        lstDeposit.RemoveAll(c => c.IsPosted == true);
                        grdDeposit.RefreshDataSource();
                        lblDepositTotal.Text = lstDeposit == null ? "Total Records : 0 " : "Total Records : " + lstDeposit.Count().ToString() + "";
                    }
                    else if (selectedTabIndex == 2)
                    {
                        postCount = lstNames.Count(c => c.IsPosted == true);
                        lstNames.RemoveAll(c => c.IsPosted == true);
                        grdName.RefreshDataSource();
                        lblNamesTotal.Text = lstNames == null ? "Total Records : 0 " : "Total Records : " + lstNames.Count().ToString() + "";
                    }

                    // Restores the cursor and toolbar so the user can post, refresh or close
                    // again.
                    this.Cursor = Cursors.Default;
                    tbMain.Enabled = true;
                    tsbtnClose.Enabled = true;
                    tsBtnPost.Enabled = true;
                    tsBtnRefresh.Enabled = true;

                    // No message appears when nothing was posted, for example when every
                    // QuickBooks call returned null or the selection was empty.
                    if (postCount > 0)
                        MessageBox.Show(postCount.ToString() + " record(s) successfully posted.", Common.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Only the cursor is restored here before the shared handler reports the
                // exception.
                this.Cursor = Cursors.Default;
                QBNeedles.Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Does the posting work for one tab and returns true when the whole pass ran without an
        /// exception, even if some rows were not posted. e.Argument must be a string array of at
        /// least two items: the tab index as text and the grid's sort column name, which may be
        /// empty. A null link from a QuickBooks helper leaves that row selected and unposted.
        /// Needles updates are collected during the loop and sent once afterwards.
        /// </summary>
        private bool PostSelected(DoWorkEventArgs e)
        {
            string[] arrString = (string[])e.Argument;
            // Stored in the form field so that RunWorkerCompleted and the refresh button act on
            // the same tab that was posted.
            selectedTabIndex = Convert.ToInt32(arrString[0]);
            string SortByColumn = arrString[1];

            bool status = false;
            try
            {
                // The QuickBooks session is opened for the whole pass; the catch block ends it
                // when anything throws.
                QBConnection.StartQBSession(Common.Settings.QuickBooksFile);
                Transactions objTransactions = new Transactions();
                if (selectedTabIndex == 0)
                {
                    QBChecks objQBChecks = new QBChecks();
                    // These three collections build up results across the loop, and each is sent
                    // to Needles in one call after posting; every successful row adds one entry to
                    // each.
                    List<string> lstIDs = new List<string>();
                    MdlPostNewValueLink objValueLinks = new MdlPostNewValueLink();
                    objValueLinks.valueExternalLinks = new List<MdlValueExternalLink>();
                    MdlUpdateCheckDeposit objUpdateCheckDeposit = new MdlUpdateCheckDeposit();
                    objUpdateCheckDeposit.ItemsToUpdate = new List<MdlItemsToUpdate>();

                    //get stored combination mode
                    if (Common.Settings.QBTransactionCombinePayee)
                    {
                        // Combine mode writes one QuickBooks check per distinct payee among the
                        // selected rows, with one expense line per request. The query is lazy and
                        // runs while the loop clears IsSelected on posted rows. Distinct still
                        // yields each payee once, and rows of later payees stay selected until
                        // their own turn.
                        var lstPayeeName = lstChecks.Where(st => st.IsSelected).Select(st => st.Payee).Distinct();
                        foreach (var strPayeeName in lstPayeeName)
                        {
                            // Also lazy: it is evaluated again at each use below (the foreach,
                            // both ToList calls and the link loop), filtering on IsSelected and
                            // Payee each time.
                            var selectedChecks = lstChecks.Where(st => st.IsSelected == true && st.Payee == strPayeeName);
                            if (!string.IsNullOrEmpty(SortByColumn))
                            {
                                // Sorting reflects over the row type, so SortByColumn must be the
                                // name of a public property of it. The order decides the order of
                                // the expense lines on the combined check and which row comes
                                // first.
                                selectedChecks = selectedChecks.OrderBy(s => s.GetType().GetProperty(SortByColumn).GetValue(s, null));
                            }

                            List<MdlQBExpenseLines> objQBExpLines = new List<MdlQBExpenseLines>();
                            foreach (var chkRow in selectedChecks)
                            {
                                // When the user chose to apply account changes to the whole value
                                // code, the stored link for this row's ValueCode is overwritten,
                                // or a new one is added. If several rows share a value code, the
                                // last row in posting order wins.
                                if (UpdateUserPreference && Common.Settings.AccountLinks != null)
                                {
                                    MdlAccount objTmpAcct = Common.Settings.AccountLinks.Where(st => st.ValueCode == chkRow.ValueCode).FirstOrDefault();
                                    if (objTmpAcct != null)
                                    {
                                        objTmpAcct.CreditAccount = chkRow.CreditAccount;
                                        objTmpAcct.DebitAccount = chkRow.DebitAccount;
                                    }
                                    else
                                    {
                                        Common.Settings.AccountLinks.Add(new MdlAccount() { ValueCode = chkRow.ValueCode, CreditAccount = chkRow.CreditAccount, DebitAccount = chkRow.DebitAccount });
                                    }
                                }

                                // The chosen accounts are copied into the payload because
                                // QBAddUpdateCheck receives the payload, not the grid row.
                                chkRow.CheckPayload.CreditAccountCode = chkRow.CreditAccount;
                                chkRow.CheckPayload.CheckRequest.DebitAccount = chkRow.DebitAccount;
                                // Adds one expense line per request, e.g. three selected requests
                                // for one payee with amounts 100, 50 and 25 become three lines on
                                // one check.
                                objQBExpLines.Add(new MdlQBExpenseLines()
                                {
                                    ExpenseAccount = chkRow.CheckPayload.CheckRequest.DebitAccount,
                                    Amount = chkRow.CheckPayload.CheckRequest.Amount,
                                    Memo = chkRow.Memo,
                                    Customer = chkRow.CheckPayload.CheckRequest.QBPartyFullName,
                                    Party = chkRow.CheckPayload.CheckRequest.Party.Name,
                                    CaseNumber = chkRow.CheckPayload.CheckRequest.CaseNumber
                                });
                            }

                            // The first row of the group supplies the check payload and its index
                            // in the full list; the other rows contribute only their expense
                            // lines. The empty string matches what the name branch passes for new
                            // records, where it passes an existing ExternalObjectId for updates.
                            var rowIndex = lstChecks.IndexOf(selectedChecks.ToList()[0]);
                            MdlValueExternalLink objExternalLink = objQBChecks.QBAddUpdateCheck(selectedChecks.ToList()[0].CheckPayload, objQBExpLines, "", bgWorkerQBPost, rowIndex);
                            // A null result means no link came back: the group's rows keep
                            // IsSelected and IsPosted as they were, and nothing is queued for
                            // Needles.
                            if (objExternalLink != null)
                            {
                                // Rows are marked posted while the lazy query is still being
                                // enumerated. Clearing IsSelected on the current row does not drop
                                // later rows of the group, so every row in it gets a link, a queue
                                // id and an account update.
                                foreach (var selCheck in selectedChecks)
                                {
                                    selCheck.IsPosted = true;
                                    selCheck.IsSelected = false;
                                    // One check backs several requests, so its link is copied once
                                    // per request. Only ValuePayment changes, and ExtProgramType
                                    // is fixed at QBSDK.
                                    objValueLinks.valueExternalLinks.Add(new MdlValueExternalLink()
                                    {
                                        LinkType = objExternalLink.LinkType,
                                        EditSequenceKey = objExternalLink.EditSequenceKey,
                                        ValuePayment = selCheck.ValuePaymentId,
                                        ExternalObjectId = objExternalLink.ExternalObjectId,
                                        ExtProgramType = (int)ExtProgramType.QBSDK,
                                        ExtProgramId = objExternalLink.ExtProgramId,
                                        SyncStatus = objExternalLink.SyncStatus
                                    });
                                    // Queue ids use the row Id, while the account update below
                                    // uses the request Id inside the payload.
                                    lstIDs.Add(selCheck.Id);
                                    objUpdateCheckDeposit.ItemsToUpdate.Add(new MdlItemsToUpdate()
                                    {
                                        Id = selCheck.CheckPayload.CheckRequest.Id,
                                        CreditAccount = selCheck.CreditAccount,
                                        DebitAccount = selCheck.DebitAccount,
                                        CompanyId = Common.Settings.QBCompanyName
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without combining, each selected row becomes its own check.
                        // Enumerable.OrderBy is a stable sort, so a given sort column becomes the
                        // main order and RequestDate only breaks ties; e.g. two rows with equal
                        // Amount keep their request-date order.
                        var selectedChecks = lstChecks.Where(st => st.IsSelected).OrderBy(st => st.RequestDate);
                        if (!string.IsNullOrEmpty(SortByColumn)) selectedChecks = selectedChecks.OrderBy(s => s.GetType().GetProperty(SortByColumn).GetValue(s, null));

                        foreach (var chkRow in selectedChecks)
                        {
                            if (UpdateUserPreference && Common.Settings.AccountLinks != null)
                            {
                                MdlAccount objTmpAcct = Common.Settings.AccountLinks.Where(st => st.ValueCode == chkRow.ValueCode).FirstOrDefault();
                                if (objTmpAcct != null)
                                {
                                    objTmpAcct.CreditAccount = chkRow.CreditAccount;
                                    objTmpAcct.DebitAccount = chkRow.DebitAccount;
                                }
                                else
                                {
                                    Common.Settings.AccountLinks.Add(new MdlAccount() { ValueCode = chkRow.ValueCode, CreditAccount = chkRow.CreditAccount, DebitAccount = chkRow.DebitAccount });
                                }
                            }

                            // Same payload update as in combine mode, but here the payload and its
                            // single expense line describe the whole check.
                            chkRow.CheckPayload.CreditAccountCode = chkRow.CreditAccount;
                            chkRow.CheckPayload.CheckRequest.DebitAccount = chkRow.DebitAccount;

                            List<MdlQBExpenseLines> objQBExpLines = new List<MdlQBExpenseLines>();
                            objQBExpLines.Add(new MdlQBExpenseLines()
                            {
                                ExpenseAccount = chkRow.CheckPayload.CheckRequest.DebitAccount,
                                Amount = chkRow.CheckPayload.CheckRequest.Amount,
                                Memo = chkRow.Memo,
                                Customer = chkRow.CheckPayload.CheckRequest.QBPartyFullName,
                                Party = chkRow.CheckPayload.CheckRequest.Party.Name,
                                CaseNumber = chkRow.CheckPayload.CheckRequest.CaseNumber
                            });

                            // The index is the row's position in the full lstChecks list, not in
                            // the selection, and it is passed along with the worker to the
                            // QuickBooks helper.
                            var rowIndex = lstChecks.IndexOf(chkRow);
                            MdlValueExternalLink objExternalLink = objQBChecks.QBAddUpdateCheck(chkRow.CheckPayload, objQBExpLines, "", bgWorkerQBPost, rowIndex);
                            if (objExternalLink != null)
                            {
                                chkRow.IsPosted = true;
                                chkRow.IsSelected = false;
                                // The returned link is stored as is, since here one check maps to
                                // one request.
                                objValueLinks.valueExternalLinks.Add(objExternalLink);
                                lstIDs.Add(chkRow.Id);
                                objUpdateCheckDeposit.ItemsToUpdate.Add(new MdlItemsToUpdate()
                                {
                                    Id = chkRow.CheckPayload.CheckRequest.Id,
                                    CreditAccount = chkRow.CreditAccount,
                                    DebitAccount = chkRow.DebitAccount,
                                    CompanyId = Common.Settings.QBCompanyName
                                });
                            }
                        }
                    }

                    //Update value links for each processed value in Needles database
                    if (objValueLinks.valueExternalLinks.Count() > 0)
                    {
                        // The three batch calls run only after the whole loop and only for what
                        // was posted. An exception during the loop skips them, but rows already
                        // marked IsPosted stay marked.
                        objTransactions.UpdateValueLink(objValueLinks);
                    }

                    //Delete posted values from the Needles check queue
                    if (lstIDs.Count() > 0)
                    {
                        objTransactions.DeleteCheckQueue(lstIDs);
                    }

                    //Update check details in Needles
                    if (objUpdateCheckDeposit.ItemsToUpdate.Count() > 0)
                    {
                        // Called with false for checks; the deposit branch passes true to the same
                        // call.
                        objTransactions.UpdateCheckDeposit(objUpdateCheckDeposit, false);
                    }
                    // Settings are saved after the batch calls, including any AccountLinks edits
                    // made in the loop.
                    AppSettings.SaveSettings();
                }
                else if (selectedTabIndex == 1)
                {
                    QBDeposits objQBDeposits = new QBDeposits();
                    List<string> lstIDs = new List<string>();
                    MdlPostNewValueLink objValueLinks = new MdlPostNewValueLink();
                    objValueLinks.valueExternalLinks = new List<MdlValueExternalLink>();
                    MdlUpdateCheckDeposit objUpdateCheckDeposit = new MdlUpdateCheckDeposit();
                    objUpdateCheckDeposit.ItemsToUpdate = new List<MdlItemsToUpdate>();

                    // Deposits default to ValueCode order. A sort column again takes precedence,
                    // with ValueCode breaking ties because OrderBy is stable. There is no
                    // combining: each deposit is posted on its own.
                    var selectedDeposits = lstDeposit.Where(st => st.IsSelected).OrderBy(st => st.ValueCode);
                    if (!string.IsNullOrEmpty(SortByColumn)) selectedDeposits = selectedDeposits.OrderBy(s => s.GetType().GetProperty(SortByColumn).GetValue(s, null));

                    foreach (var dptRow in selectedDeposits)
                    {
                        // Same preference rewrite as for checks, keyed by the deposit's ValueCode.
                        if (UpdateUserPreference && Common.Settings.AccountLinks != null)
                        {
                            MdlAccount objTmpAcct = Common.Settings.AccountLinks.Where(st => st.ValueCode == dptRow.ValueCode).FirstOrDefault();
                            if (objTmpAcct != null)
                            {
                                objTmpAcct.CreditAccount = dptRow.CreditAccount;
                                objTmpAcct.DebitAccount = dptRow.DebitAccount;
                            }
                            else
                            {
                                Common.Settings.AccountLinks.Add(new MdlAccount() { ValueCode = dptRow.ValueCode, CreditAccount = dptRow.CreditAccount, DebitAccount = dptRow.DebitAccount });
                            }
                        }

                        var rowIndex = lstDeposit.IndexOf(dptRow);
                        // The accounts go into the payload in the reverse places from checks: the
                        // debit sits on the payload and the credit on the request. The grid's
                        // CheckNo is also copied onto the request.
                        dptRow.DepositPayload.DebitAccountCode = dptRow.DebitAccount;
                        dptRow.DepositPayload.DepositRequest.CreditAccount = dptRow.CreditAccount;
                        dptRow.DepositPayload.DepositRequest.CheckNumber = dptRow.CheckNo;
                        
                        // The empty string is passed as for checks, and a null link leaves the row
                        // selected and unposted.
                        MdlValueExternalLink objExternalLink = objQBDeposits.QBAddUpdateDeposit(dptRow.DepositPayload, "", bgWorkerQBPost, rowIndex);
                        if (objExternalLink != null)
                        {
                            dptRow.IsPosted = true;
                            dptRow.IsSelected = false;
                            objValueLinks.valueExternalLinks.Add(objExternalLink);
                            lstIDs.Add(dptRow.Id);

                            objUpdateCheckDeposit.ItemsToUpdate.Add(new MdlItemsToUpdate()
                            {
                                Id = dptRow.DepositPayload.DepositRequest.Id,
                                DebitAccount = dptRow.DebitAccount,
                                CreditAccount = dptRow.CreditAccount,
                                CompanyId = Common.Settings.QBCompanyName
                            });
                        }
                    }

                    //Update value links for each processed value in Needles database
                    if (objValueLinks.valueExternalLinks.Count() > 0)
                    {
                        objTransactions.UpdateValueLink(objValueLinks);
                    }

                    //Delete posted values from the Needles deposit queue
                    if (lstIDs.Count() > 0)
                    {
                        objTransactions.DeleteDepositQueue(lstIDs);
                    }

                    //Update deposit details in Needles
                    if (objUpdateCheckDeposit.ItemsToUpdate.Count() > 0)
                    {
                        objTransactions.UpdateCheckDeposit(objUpdateCheckDeposit, true);
                    }
                    // As with checks, settings are saved at the end of the deposit pass whether or
                    // not anything was posted.
                    AppSettings.SaveSettings();
                }
                else if (selectedTabIndex == 2)
                {
                    Names objNames = new Names();
                    QBCustomers objQBCustomers = new QBCustomers();
                    QBVendors objQBVendors = new QBVendors();
                    List<string> lstIDs = new List<string>();

                    // Name links are collected and sent in one AddNameLink call. Unlike checks and
                    // deposits, this tab makes no account update and does not save settings.
                    MdlPostNewNameLink objMdlPostNewNameLink = new MdlPostNewNameLink();
                    objMdlPostNewNameLink.nameExternalLinks = new List<MdlNameExternalLink>();
                    // Names are taken in list order; no sort column applies here.
                    var selectedNames = lstNames.Where(st => st.IsSelected);
                    foreach (var nameRow in selectedNames)
                    {
                        var rowIndex = lstNames.IndexOf(nameRow);
                        // Rows without NameBasicWithProvider are skipped and stay selected.
                        if (nameRow.NamePayload.NameBasicWithProvider != null)
                        {
                            MdlParty objParty = nameRow.NamePayload.NameBasicWithProvider;

                            // No existing link means a new QuickBooks record, and the record type
                            // depends on whether a case is attached: no case gives a vendor, a
                            // case gives a customer.
                            if (nameRow.NamePayload.NameExternalLink == null)
                            {
                                if (nameRow.NamePayload.CaseBasic == null)
                                {
                                    //no case: add as a vendor
                                    MdlNameExternalLink nameExternalLink = objQBVendors.QBAddUpdateVendor(objParty, "", bgWorkerQBPost, rowIndex);
                                    if (nameExternalLink != null)
                                    {
                                        nameRow.IsPosted = true;
                                        nameRow.IsSelected = false;
                                        objMdlPostNewNameLink.nameExternalLinks.Add(nameExternalLink);
                                        lstIDs.Add(nameRow.Id);
                                    }
                                }
                                else
                                {
                                    //case present: add as a customer
                                    MdlNameExternalLink nameExternalLink = objQBCustomers.QBAddUpdateCustomer(objParty, "", bgWorkerQBPost, rowIndex);
                                    if (nameExternalLink != null)
                                    {
                                        nameRow.IsPosted = true;
                                        nameRow.IsSelected = false;
                                        objMdlPostNewNameLink.nameExternalLinks.Add(nameExternalLink);
                                        lstIDs.Add(nameRow.NamePayload.Id);
                                    }
                                }
                            }
                            else
                            {
                                //update
                                if (!string.IsNullOrEmpty(nameRow.NamePayload.NameExternalLink.ExternalObjectId))
                                {
                                    // An existing link is updated by passing its ExternalObjectId,
                                    // and its LinkType picks customer or vendor. A link with an
                                    // empty id or any other LinkType is skipped, and the row stays
                                    // selected.
                                    if (nameRow.NamePayload.NameExternalLink.LinkType == (int)LinkType.Customer)
                                    {
                                        MdlNameExternalLink nameExternalLink = objQBCustomers.QBAddUpdateCustomer(objParty, nameRow.NamePayload.NameExternalLink.ExternalObjectId, bgWorkerQBPost, rowIndex);
                                        if (nameExternalLink != null)
                                        {
                                            nameRow.IsPosted = true;
                                            nameRow.IsSelected = false;
                                            objMdlPostNewNameLink.nameExternalLinks.Add(nameExternalLink);
                                            lstIDs.Add(nameRow.NamePayload.Id);
                                        }
                                    }
                                    else if (nameRow.NamePayload.NameExternalLink.LinkType == (int)LinkType.Vendor)
                                    {
                                        MdlNameExternalLink nameExternalLink = objQBVendors.QBAddUpdateVendor(objParty, nameRow.NamePayload.NameExternalLink.ExternalObjectId, bgWorkerQBPost, rowIndex);
                                        if (nameExternalLink != null)
                                        {
                                            nameRow.IsPosted = true;
                                            nameRow.IsSelected = false;
                                            objMdlPostNewNameLink.nameExternalLinks.Add(nameExternalLink);
                                            lstIDs.Add(nameRow.NamePayload.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Links are added before the queue entries are deleted, and each call runs
                    // only when at least one name was posted.
                    if (objMdlPostNewNameLink.nameExternalLinks.Count() > 0)
                    {
                        objNames.AddNameLink(objMdlPostNewNameLink);
                    }

                    if (lstIDs.Count() > 0)
                    {
                        objNames.DeleteNameQueue(lstIDs);
                    }
                }
                // Reached only when no exception was thrown; rows that failed one by one do not
                // make the result false.
                status = true;
            }
            catch (Exception ex)
            {
                // On any exception the session is ended and the error logged, and the method
                // returns false instead of rethrowing.
                QBConnection.EndQBSession();
                status = false;
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }

            return status;
        }
        #endregion

        #region Manual User Event Functions

        /// <summary>
        /// Lets the user pick a QuickBooks account for the CreditAccount of the focused check row,
        /// with the lookup narrowed to the Bank type. After a pick, the answer to the prompt sets
        /// UpdateUserPreference. That single form-wide flag is read by PostSelected for every row
        /// it posts, and the latest answer from any of the four lookup buttons wins.
        /// </summary>
        private void btnChkCreditAcct_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            //Modify the CreditAccount cell value in grdChecks row.
            try
            {
                frmQBEntityLookup objqbEntityLookup = new frmQBEntityLookup();
                objqbEntityLookup.QBType = (int)QBType.Account;
                objqbEntityLookup.SearchWord = string.Empty;
                objqbEntityLookup.SearchType = "Bank";
                if (objqbEntityLookup.ShowDialog() == DialogResult.OK)
                {
                    // Cancelling the dialog, or closing it without a selection, leaves both the
                    // cell and the flag unchanged.
                    if (objqbEntityLookup.SelectedRecord != null)
                    {
                        gridViewChecks.SetFocusedRowCellValue("CreditAccount", objqbEntityLookup.SelectedRecord.FullName);

                        if (MessageBox.Show("Would you like to change the Credit/Debit accounts for all requests under this value code?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            UpdateUserPreference = true;
                        }
                        else
                            UpdateUserPreference = false;
                    }
                }
            }
            catch (Exception ex)
            {
                QBNeedles.Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Same flow for the check's DebitAccount, but without a SearchType, so the lookup is not
        /// narrowed to Bank.
        /// </summary>
        private void btnChkDebitAcct_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            //Modify the DebitAccount cell value in grdChecks row.
            try
            {
                frmQBEntityLookup objqbEntityLookup = new frmQBEntityLookup();
                objqbEntityLookup.QBType = (int)QBType.Account;
                objqbEntityLookup.SearchWord = string.Empty;
                if (objqbEntityLookup.ShowDialog() == DialogResult.OK)
                {
                    if (objqbEntityLookup.SelectedRecord != null)
                    {
                        gridViewChecks.SetFocusedRowCellValue("DebitAccount", objqbEntityLookup.SelectedRecord.FullName);

                        if (MessageBox.Show("Would you like to change the Credit/Debit accounts for all requests under this value code?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            UpdateUserPreference = true;
                        }
                        else
                            UpdateUserPreference = false;
                    }
                }
            }
            catch (Exception ex)
            {
                QBNeedles.Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Deposit CreditAccount lookup, not narrowed like the check debit lookup, and it writes to
        /// gridViewDeposit.
        /// </summary>
        private void btnDptCreditAcct_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            //Modify the CreditAccount cell value in grdDeposit row.
            try
            {
                frmQBEntityLookup objqbEntityLookup = new frmQBEntityLookup();
                objqbEntityLookup.QBType = (int)QBType.Account;
                objqbEntityLookup.SearchWord = string.Empty;
                if (objqbEntityLookup.ShowDialog() == DialogResult.OK)
                {
                    if (objqbEntityLookup.SelectedRecord != null)
                    {
                        gridViewDeposit.SetFocusedRowCellValue("CreditAccount", objqbEntityLookup.SelectedRecord.FullName);

                        if (MessageBox.Show("Would you like to change the Credit/Debit accounts for all requests under this value code?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            UpdateUserPreference = true;
                        }
                        else
                            UpdateUserPreference = false;
                    }
                }
            }
            catch (Exception ex)
            {
                QBNeedles.Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Deposit DebitAccount lookup, narrowed to Bank like the check credit lookup.
        /// </summary>
        private void btnDptDebitAcct_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            //Modify the DebitAccount cell value in grdDeposit row.
            try
            {
                frmQBEntityLookup objqbEntityLookup = new frmQBEntityLookup();
                objqbEntityLookup.QBType = (int)QBType.Account;
                objqbEntityLookup.SearchWord = string.Empty;
                objqbEntityLookup.SearchType = "Bank";
                if (objqbEntityLookup.ShowDialog() == DialogResult.OK)
                {
                    if (objqbEntityLookup.SelectedRecord != null)
                    {
                        gridViewDeposit.SetFocusedRowCellValue("DebitAccount", objqbEntityLookup.SelectedRecord.FullName);

                        if (MessageBox.Show("Would you like to change the Credit/Debit accounts for all requests under this value code?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            UpdateUserPreference = true;
                        }
                        else
                            UpdateUserPreference = false;
                    }
                }
            }
            catch (Exception ex)
            {
                QBNeedles.Common.ExceptionHandler(ex);
            }
        }

        private void tsbtnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the settings form and acts only on an OK result. Log-out asks both workers to
        /// stop, hides this form and shows the login dialog modally, so this handler waits until
        /// that dialog closes. Otherwise the sync timer is rebuilt from the saved interval.
        /// </summary>
        private void tsBtnSettings_Click(object sender, EventArgs e)
        {
            frmSettings objfrm = new frmSettings();
            if (objfrm.ShowDialog() == DialogResult.OK)
            {
                if (objfrm.LogOut)
                {
                    if (bgWorkerQBPost.IsBusy == true)
                    {
                        // CancelAsync only requests cancellation; the worker stops when its own
                        // code checks for the request.
                        bgWorkerQBPost.CancelAsync();
                    }
                    if (bgWorkerTimer.IsBusy == true)
                    {
                        bgWorkerTimer.CancelAsync();
                    }
                    this.Hide();
                    frmLogin objLogin = new frmLogin();
                    objLogin.BringToFront();
                    objLogin.ShowDialog();
                }
                else
                {
                    // The timer is stopped first and restarted only for a positive interval.
                    timer.Stop();
                    timer.Enabled = false;
                    if (Common.Settings.SyncTimeInterval > 0)
                    {
                        // SyncTimeInterval is in minutes, e.g. 5 gives 5 × 60000 = 300000 ms; a
                        // value of 0 or less leaves the timer stopped.
                        timer.Interval = 60000 * Common.Settings.SyncTimeInterval;
                        timer.Enabled = true;
                        timer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads only the current tab's list, chosen by selectedTabIndex, the same field
        /// PostSelected sets.
        /// </summary>
        private void tsBtnRefresh_Click(object sender, EventArgs e)
        {
            if (selectedTabIndex == 0)
            {
                FillChecks();
            }
            else if (selectedTabIndex == 1)
            {
                FillDeposit();
            }
            else if (selectedTabIndex == 2)
            {
                FillNames();
            }
        }

        #endregion
    }
}
