/*
 * Moves queued names, check requests and deposit requests into an accounting file, reads
 * accounting-side changes back, and drives the form's check grid and paging buttons. AutoSync
 * opens one accounting session and handles each enabled queue in the order names, checks,
 * deposits. For each queue it posts the new external links, then deletes the handled queue
 * entries, then writes account codes back; entries that fail validation, or whose add call returns
 * null, stay queued for a later run. bgWorker_DoWork exports the account list and loads one page
 * of the check queue into lstChecks, which bgWorker_RunWorkerCompleted binds to the grid before
 * SetCheckNavigation sets the label and buttons. The paging click handlers change the shared page
 * indexes without bounds checks and rely on the button states that the Set*Navigation methods set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using QBNeedles.Needles;
using QBNeedles.QuickBooks;
using Newtonsoft.Json.Linq;

namespace QBNeedles
{
    public partial class frmPendingTransaction : Form
    {
        /// <summary>
        /// Runs the background sync: names, then checks, then deposits, each only when its setting
        /// is on, and then pulls changes back from the accounting file. The result is true once
        /// all of that ran without an exception.
        /// </summary>
        private bool AutoSync(DoWorkEventArgs e)
        {
            // Stays false unless every step in the try block finishes, so any exception from any
            // section makes the whole run report failure.
            Boolean result = false;
            try
            {
                // The session stays open for every section below and is closed on both the success
                // path and the catch path.
                QBConnection.StartQBSession(Common.Settings.QuickBooksFile);
                Common.Log.Info("Auto Sync Start");
                
                //-- Sync Names
                Names objName = new Names();
                // The prefix list is fetched once and cached on Common. Later runs reuse it until
                // something resets it to null.
                if (Common.NeedleNamePrefixes == null) Common.NeedleNamePrefixes = objName.GetMiniDirectories("Prefix");

                if (Common.Settings.AutoSyncNames)
                {
                    bgWorkerTimer.ReportProgress(0, "Syncing Names");
                    QBCustomers objCus = new QBCustomers();
                    QBVendors objVen = new QBVendors();
                    List<String> idList = new List<string>();
                    MdlPostNewNameLink objNameLinks = new MdlPostNewNameLink();
                    objNameLinks.nameExternalLinks = new List<MdlNameExternalLink>();
                    // Each queue entry describes one name. Entries handled below have their ids
                    // collected so that only those are removed from the queue at the end.
                    List<MdlNameQueuePayload> lst = objName.GetNameQueue(Common.Settings.QBCompanyName,bgWorkerTimer);
                    foreach (var objNameQueue in lst)
                    {
                        // Entries without name data are skipped and never added to idList, so they
                        // stay queued.
                        if (objNameQueue.NameBasicWithProvider != null)
                        {
                            var objNameBasic = objNameQueue.NameBasicWithProvider;                            
                            bgWorkerTimer.ReportProgress(0, "");


                            // No external link means the name has not been pushed yet. The empty
                            // id passed below marks that there is no known external object, and
                            // the returned link is collected so it can be posted back.
                            if (objNameQueue.NameExternalLink == null)
                            {
                                // An entry with no case data is created as a vendor, and one with
                                // case data as a customer.
                                if (objNameQueue.CaseBasic == null)
                                {
                                    var qbObject = objVen.QBAddUpdateVendor(objNameQueue.NameBasicWithProvider, "",bgWorkerTimer, -1);
                                    if (qbObject != null)
                                    {
                                        objNameLinks.nameExternalLinks.Add(qbObject);
                                        idList.Add(objNameQueue.Id);
                                    }
                                }
                                else
                                {
                                    var qbObject = objCus.QBAddUpdateCustomer(objNameQueue.NameBasicWithProvider, "",bgWorkerTimer, -1);
                                    if (qbObject != null)
                                    {
                                        objNameLinks.nameExternalLinks.Add(qbObject);
                                        idList.Add(objNameQueue.Id);
                                    }
                                }
                            }
                            else
                            {
                                // An existing link is updated in place, with its customer or
                                // vendor type taken from LinkType. The link already exists, so
                                // only the queue id is collected. A link with an empty external
                                // id, or with any other type, leaves the entry queued.
                                if (!string.IsNullOrEmpty(objNameQueue.NameExternalLink.ExternalObjectId))
                                {
                                    if (objNameQueue.NameExternalLink.LinkType == (int)LinkType.Customer)
                                    {
                                        var qbObject = objCus.QBAddUpdateCustomer(objNameQueue.NameBasicWithProvider, objNameQueue.NameExternalLink.ExternalObjectId,bgWorkerTimer, -1);
                                        if (qbObject != null)
                                        {
                                            idList.Add(objNameQueue.Id);
                                        }
                                    }
                                    else if (objNameQueue.NameExternalLink.LinkType == (int)LinkType.Vendor)
                                    {
                                        var qbObject = objVen.QBAddUpdateVendor(objNameQueue.NameBasicWithProvider, objNameQueue.NameExternalLink.ExternalObjectId,bgWorkerTimer, -1);
                                        if (qbObject != null)
                                        {
                                            idList.Add(objNameQueue.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Links are posted before the queue entries are deleted. If AddNameLink
                    // throws, control jumps to the catch before DeleteNameQueue runs, so the
                    // entries stay queued instead of being lost without a link.
                    if (objNameLinks.nameExternalLinks.Count() > 0)
                    {
                        objName.AddNameLink(objNameLinks);
                    }
                    if (idList.Count() > 0)
                    {
                        objName.DeleteNameQueue(idList);
                    }
                    // The message is shown only when the queue itself came back empty, not when
                    // entries were present but all skipped.
                    if (lst.Count() == 0)
                    {
                        bgWorkerTimer.ReportProgress(0, "There is no record.");
                    }
                }


                //-- Sync Checks
                if (Common.Settings.AutuSyncChecks)
                {
                    bgWorkerTimer.ReportProgress(0, "Syncing Checks");
                    Transactions objTran = new Transactions();
                    QBChecks objCheck = new QBChecks();                    
                    List<String> idList = new List<string>();
                    MdlPostNewValueLink objValueLinks = new MdlPostNewValueLink();
                    objValueLinks.valueExternalLinks = new List<MdlValueExternalLink>();
                    MdlUpdateCheckDeposit objItemsToUpdate = new MdlUpdateCheckDeposit();
                    objItemsToUpdate.ItemsToUpdate = new List<MdlItemsToUpdate>();
                    // The same payload objects are read and changed below. Mapped account codes
                    // are written back onto them, and the write-back at the end reads them from
                    // there.
                    var lstPayload = objTran.GetCheckQueue(Common.Settings.QBCompanyName,bgWorkerTimer);                    
                    // The setting picks between one combined check per payee full name and one
                    // check per queued request.
                    if (Common.Settings.QBTransactionCombinePayee)
                    {
                        // Requests are grouped by payee full name, so two different payees with
                        // the same full name end up on one check. Entries without a check request
                        // group under no name and are skipped below.
                        var distinctFullNames = lstPayload.Select(st => st.CheckRequest?.Payee.FullName).Distinct();
                        foreach (var strPayeeName in distinctFullNames)
                        {
                            var lstPayeePayload = lstPayload.Where(st => st.CheckRequest?.Payee.FullName == strPayeeName);
                            List<MdlQBExpenseLines> lstExpenseLines = new List<MdlQBExpenseLines>();
                            List<MdlCheckPayload> lstKept = new List<MdlCheckPayload>();
                            string strPaymentValue = "";
                            foreach (var objPayload in lstPayeePayload)
                            {
                                string strCreditAccount = string.Empty;
                                string strRequestPayeeName = string.Empty;
                                string strDebitAccount = string.Empty;
                                string strPartyName = string.Empty;
                                // Reset for each payload so that a payment id from an earlier
                                // request in the group cannot satisfy this request's validation.
                                strPaymentValue = "";
                                if (objPayload.CheckRequest != null)
                                {
                                    strCreditAccount = objPayload.CreditAccountCode;
                                    strRequestPayeeName = objPayload.CheckRequest.Payee.FullName;
                                    // This truncated copy only feeds the emptiness check below.
                                    // The expense line reads DebitAccount from the request, which
                                    // is replaced when an account link matches.
                                    strDebitAccount = Common.Truncate(objPayload.CheckRequest.DebitAccount, 159);

                                    if (objPayload.CheckRequest.ValueCode != null)
                                    {
                                        var ValueCode = objPayload.CheckRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(objPayload.CheckRequest.ValueCode["Title"]) : "";
                                        if (Common.Settings.AccountLinks != null)
                                        {
                                            // The first account link whose value code equals the
                                            // request's value-code title overrides both accounts.
                                            // The override is written onto the payload so the
                                            // header, the expense line and the write-back all see
                                            // the mapped codes.
                                            var vLink = Common.Settings.AccountLinks.Where(st => st.ValueCode == ValueCode).FirstOrDefault();
                                            if (vLink != null)
                                            {
                                                strCreditAccount = vLink.CreditAccount;
                                                strDebitAccount = vLink.DebitAccount;
                                                objPayload.CreditAccountCode = strCreditAccount;
                                                objPayload.CheckRequest.DebitAccount = strDebitAccount;
                                            }
                                        }
                                    }

                                    if (objPayload.CheckRequest.Party != null && objPayload.CheckRequest.Party.Name!=null)
                                    {
                                        strPartyName = objPayload.CheckRequest.Party.Name.FullName;
                                    }

                                    if (objPayload.CheckRequest.ValuePayment != null && objPayload.CheckRequest.ValuePayment.ContainsKey("Id"))
                                        strPaymentValue = Convert.ToString(objPayload.CheckRequest.ValuePayment["Id"]);

                                }

                                // A request is left out of the combined check when it lacks any of
                                // payment id, bank account, payee, expense account or party. It is
                                // also not added to lstKept, so it stays queued.
                                if (string.IsNullOrEmpty(strPaymentValue) || string.IsNullOrEmpty(strCreditAccount) 
                                    || string.IsNullOrEmpty(strRequestPayeeName) || string.IsNullOrEmpty(strDebitAccount) || string.IsNullOrEmpty(strPartyName))
                                {
                                    continue;
                                }

                                string strValueItemMemo = "";
                                if (objPayload.CheckRequest.ValueItem != null)
                                {
                                    strValueItemMemo = objPayload.CheckRequest.ValueItem.ContainsKey("Memo") ? Convert.ToString(objPayload.CheckRequest.ValueItem["Memo"]) : "";
                                }

                                // Each kept request becomes one expense line on the payee's check,
                                // carrying its own amount, memo, customer, party and case number.
                                lstExpenseLines.Add(new MdlQBExpenseLines()
                                {
                                    ExpenseAccount = objPayload.CheckRequest.DebitAccount,
                                    Amount = objPayload.CheckRequest.Amount,
                                    Memo = strValueItemMemo,
                                    Customer = objPayload.CheckRequest.QBPartyFullName,
                                    Party = objPayload.CheckRequest.Party.Name,
                                    CaseNumber = objPayload.CheckRequest.CaseNumber
                                });

                                lstKept.Add(objPayload);
                            }

                            // The total is used only for the progress text. For example, lines of
                            // 100.00 and 25.50 give 125.50, and the "###0.00" format prints 1234.5
                            // as "1234.50", with no thousands separator.
                            double dblTotalAmount = lstExpenseLines.Sum(m => m.Amount);

                            // In combined mode the first kept payload in the payee group supplies the
                            // bank account and the check header. Its credit account may already
                            // have been replaced from the account links in the loop above, because
                            // that loop writes the mapped value back onto the payload. A group with
                            // no kept payload is skipped, so its requests stay queued.
                            if (lstKept.Count == 0) continue;
                            string strAccountInfo = "Bank Account: '" + lstKept[0].CreditAccountCode + "'";
                            strAccountInfo = strAccountInfo + ", Amount: " + dblTotalAmount.ToString("###0.00");
                            strAccountInfo = strAccountInfo + ", Payee: " + lstKept[0].CheckRequest.Payee.FullName;
                            bgWorkerTimer.ReportProgress(0, strAccountInfo);
                            // One call creates the check for the whole group. A null result adds
                            // no links and no ids, so every request in the group stays queued.
                            MdlValueExternalLink objQBExternalLink = objCheck.QBAddUpdateCheck(lstKept[0], lstExpenseLines, "", bgWorkerTimer,0);
                            if (objQBExternalLink != null)
                            {
                                // Each kept request is linked, with its own payment, to the same
                                // external check and removed from the queue; the requests skipped by
                                // the validation above stay queued.
                                foreach (MdlCheckPayload check in lstKept)
                                {
                                    // The payment id is read without a key check because only
                                    // requests that passed the payment-id validation reach
                                    // lstKept.
                                    objValueLinks.valueExternalLinks.Add(new MdlValueExternalLink() { LinkType = objQBExternalLink.LinkType, EditSequenceKey = objQBExternalLink.EditSequenceKey, ValuePayment = Convert.ToString(check.CheckRequest.ValuePayment["Id"]),
                                        ExternalObjectId = objQBExternalLink.ExternalObjectId, ExtProgramType = (int)ExtProgramType.QBSDK, ExtProgramId = objQBExternalLink.ExtProgramId, SyncStatus = objQBExternalLink.SyncStatus });
                                    idList.Add(check.Id);
                                    objItemsToUpdate.ItemsToUpdate.Add(new MdlItemsToUpdate()
                                    {
                                        Id = check.CheckRequest.Id,
                                        CreditAccount = check.CreditAccountCode,
                                        DebitAccount = check.CheckRequest.DebitAccount,
                                        CompanyId = Common.Settings.QBCompanyName
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each request becomes its own check with a single expense line.
                        foreach (MdlCheckPayload check in lstPayload)
                        {
                            string strCreditAccount = string.Empty;
                            string strPayeeName = string.Empty;
                            string strDebitAccount = string.Empty;
                            string strPartyName = string.Empty;
                            // Stays 0 when the request is missing. The validation below then skips
                            // the entry anyway, because every required string is still empty.
                            double dblTotalAmount = 0.0;
                            string strPaymentValue = "";
                            if (check.CheckRequest != null)
                            {
                                dblTotalAmount = check.CheckRequest.Amount;
                                strCreditAccount = check.CreditAccountCode;
                                strPayeeName = check.CheckRequest.Payee.FullName;
                                // This truncated copy only feeds the emptiness check, just as in
                                // combined mode.
                                strDebitAccount = Common.Truncate(check.CheckRequest.DebitAccount, 159);

                                if (check.CheckRequest.ValueCode != null)
                                {
                                    var ValueCode = check.CheckRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(check.CheckRequest.ValueCode["Title"]) : "";
                                    if (Common.Settings.AccountLinks != null)
                                    {
                                        // Same account-link override as in combined mode, written
                                        // back onto this payload.
                                        var vLink = Common.Settings.AccountLinks.Where(st => st.ValueCode == ValueCode).FirstOrDefault();
                                        if (vLink != null)
                                        {
                                            strCreditAccount = vLink.CreditAccount;
                                            strDebitAccount = vLink.DebitAccount;
                                            check.CreditAccountCode = strCreditAccount;
                                            check.CheckRequest.DebitAccount = strDebitAccount;
                                        }
                                    }
                                }

                                if (check.CheckRequest.Party != null && check.CheckRequest.Party.Name != null)
                                {
                                    strPartyName = check.CheckRequest.Party.Name.FullName;
                                }

                                if (check.CheckRequest.ValuePayment != null && check.CheckRequest.ValuePayment.ContainsKey("Id"))
                                    strPaymentValue = Convert.ToString(check.CheckRequest.ValuePayment["Id"]);
                            }

                            // The progress text is built here but reported only after the
                            // validation passes.
                            string strAccountInfo = "Bank Account: '" + strCreditAccount + "'";
                            strAccountInfo = strAccountInfo + ", Amount: " + dblTotalAmount.ToString("###0.00");
                            strAccountInfo = strAccountInfo + ", Payee: " + strPayeeName;

                            // Payloads missing any required value are skipped and stay queued.
                            // This also keeps the CheckRequest reads below from running on a
                            // missing request.
                            if (string.IsNullOrEmpty(strPaymentValue) || string.IsNullOrEmpty(strCreditAccount) || string.IsNullOrEmpty(strPayeeName) || string.IsNullOrEmpty(strDebitAccount) || string.IsNullOrEmpty(strPartyName))
                            {
                                continue;
                            }





                            string strValueItemMemo = "";
                            if (check.CheckRequest.ValueItem != null)
                            {
                                strValueItemMemo = check.CheckRequest.ValueItem.ContainsKey("Memo") ? Convert.ToString(check.CheckRequest.ValueItem["Memo"]) : "";
                            }
                            List<MdlQBExpenseLines> lstExpenseLines = new List<MdlQBExpenseLines>();
                            lstExpenseLines.Add(new MdlQBExpenseLines()
                            {
                                ExpenseAccount = check.CheckRequest.DebitAccount,
                                Amount = check.CheckRequest.Amount,
                                Memo = strValueItemMemo,
                                Customer = check.CheckRequest.QBPartyFullName,
                                Party = check.CheckRequest.Party.Name,
                                CaseNumber = check.CheckRequest.CaseNumber
                            });
                            bgWorkerTimer.ReportProgress(0, strAccountInfo);
                            // A non-null result is the new link, posted as is. The request's id
                            // goes to the queue deletion, and its final account codes go to the
                            // write-back.
                            MdlValueExternalLink objQBExternalLink = objCheck.QBAddUpdateCheck(check, lstExpenseLines, "", bgWorkerTimer,0);
                            if (objQBExternalLink != null)
                            {
                                objValueLinks.valueExternalLinks.Add(objQBExternalLink);
                                idList.Add(check.Id);

                                objItemsToUpdate.ItemsToUpdate.Add(new MdlItemsToUpdate()
                                {
                                    Id = check.CheckRequest.Id,
                                    CreditAccount = check.CreditAccountCode,
                                    DebitAccount = check.CheckRequest.DebitAccount,
                                    CompanyId = Common.Settings.QBCompanyName
                                });
                            }
                        }
                    }
                    // Same order as the name section: links first, then queue deletion, then
                    // account write-back, so a failure in an earlier call stops the later ones
                    // through the catch.
                    if (objValueLinks.valueExternalLinks.Count() > 0)
                    {
                        objTran.UpdateValueLink(objValueLinks);
                    }
                    if (idList.Count() > 0)
                    {
                        objTran.DeleteCheckQueue(idList);
                    }
                    if (objItemsToUpdate.ItemsToUpdate.Count() > 0)
                    {
                        // The check section passes false here, while the deposit section passes
                        // true in its own call to UpdateCheckDeposit.
                        objTran.UpdateCheckDeposit(objItemsToUpdate, false);
                    }
                    if (lstPayload.Count() == 0)
                    {
                        bgWorkerTimer.ReportProgress(0, "There is no record.");
                    }


                }


                //-- Sync Deposits
                if (Common.Settings.AutoSyncDeposit)
                {
                    bgWorkerTimer.ReportProgress(0, "Syncing Deposits");
                    Transactions objTran = new Transactions();
                    QBDeposits objDeposits = new QBDeposits();
                    List<String> idList = new List<string>();
                    MdlPostNewValueLink objValueLinks = new MdlPostNewValueLink();
                    objValueLinks.valueExternalLinks = new List<MdlValueExternalLink>();
                    MdlUpdateCheckDeposit objItemsToUpdate = new MdlUpdateCheckDeposit();
                    objItemsToUpdate.ItemsToUpdate = new List<MdlItemsToUpdate>();
                    // Deposits are always one per request. There is no combining by payor.
                    var lstPayload = objTran.GetDepositQueue(Common.Settings.QBCompanyName, bgWorkerTimer);
                    foreach (MdlDepositPayload deposit in lstPayload)
                    {
                        string strCreditAccount = string.Empty;
                        string strPayorName = string.Empty;
                        string strDebitAccount = string.Empty;
                        double dblTotalAmount = 0.0;
                        string strPaymentValue = "";
                        if (deposit.DepositRequest != null)
                        {
                            // The roles are the reverse of checks: the debit account comes from
                            // the payload and the credit account from the request, and only the
                            // credit account is truncated.
                            strDebitAccount = deposit.DebitAccountCode;
                            strCreditAccount = Common.Truncate(deposit.DepositRequest.CreditAccount, 159);
                            dblTotalAmount = deposit.DepositRequest.Amount;

                            if (deposit.DepositRequest.ValueCode != null)
                            {
                                var ValueCode = deposit.DepositRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(deposit.DepositRequest.ValueCode["Title"]) : "";
                                if (Common.Settings.AccountLinks != null)
                                {
                                    // A matching account link replaces both accounts and writes
                                    // them back onto the deposit, so QBAddUpdateDeposit and the
                                    // write-back use the mapped codes.
                                    var vLink = Common.Settings.AccountLinks.Where(st => st.ValueCode == ValueCode).FirstOrDefault();
                                    if (vLink != null)
                                    {                                        
                                        strCreditAccount = vLink.CreditAccount;
                                        strDebitAccount = vLink.DebitAccount;
                                        deposit.DepositRequest.CreditAccount = strCreditAccount;
                                        deposit.DebitAccountCode = strDebitAccount;
                                    }
                                }
                            }

                            if (deposit.DepositRequest.Payor != null)
                            {
                                strPayorName = deposit.DepositRequest.Payor.FullName;
                            }

                            if (deposit.DepositRequest.ValuePayment != null && deposit.DepositRequest.ValuePayment.ContainsKey("Id"))
                                strPaymentValue = Convert.ToString(deposit.DepositRequest.ValuePayment["Id"]);
                        }



                        // This reads DebitAccountCode from the payload after any account-link
                        // override, so the text shows the mapped deposit account.
                        string strAccountInfo = "Deposit Account: '" + deposit.DebitAccountCode + "'";
                        strAccountInfo = strAccountInfo + ", Amount: " + dblTotalAmount.ToString("###0.00");
                        strAccountInfo = strAccountInfo + ", Payor: " + strPayorName;


                        // Unlike checks, no party is required. A missing payment id, account or
                        // payor skips the deposit and leaves it queued.
                        if (string.IsNullOrEmpty(strPaymentValue) || string.IsNullOrEmpty(strCreditAccount) || string.IsNullOrEmpty(strPayorName) || string.IsNullOrEmpty(strDebitAccount))
                        {
                            continue;
                        }
                        bgWorkerTimer.ReportProgress(0, strAccountInfo);
                        // The whole payload is passed, so the deposit is built from the codes that
                        // were written back onto it above.
                        MdlValueExternalLink objQBExternalLink = objDeposits.QBAddUpdateDeposit(deposit, "",bgWorkerTimer,0);
                        if (objQBExternalLink != null)
                        {
                            objValueLinks.valueExternalLinks.Add(objQBExternalLink);
                            idList.Add(deposit.Id);
                            objItemsToUpdate.ItemsToUpdate.Add(new MdlItemsToUpdate()
                            {
                                Id = deposit.DepositRequest.Id,
                                DebitAccount = deposit.DebitAccountCode,
                                CreditAccount = deposit.DepositRequest.CreditAccount,
                                CompanyId = Common.Settings.QBCompanyName
                            });
                        }


                    }

                    if (objValueLinks.valueExternalLinks.Count() > 0)
                    {
                        objTran.UpdateValueLink(objValueLinks);
                    }
                    if(idList.Count() > 0)
                    {
                        objTran.DeleteDepositQueue(idList);
                    }
                    if (objItemsToUpdate.ItemsToUpdate.Count() > 0)
                    {
                        // True here, while the check section passes false in its call.
                        objTran.UpdateCheckDeposit(objItemsToUpdate,true);
                    }
                    if (lstPayload.Count() == 0)
                    {
                        bgWorkerTimer.ReportProgress(0, "There is no record.");
                    }
                }

                //-- Sync Check changes from QB


                Transactions objTransaction = new Transactions();
                QBChecks objQBCheck = new QBChecks();
                QBCustomers objCustomer = new QBCustomers();
                QBVendors objVendor = new QBVendors();

                bgWorkerTimer.ReportProgress(0, "Updating Check in NEOS");
                // Changed and deleted checks are read starting from the last saved check-sync
                // time, formatted as a sortable "yyyy-MM-ddTHH:mm:ss" string in local time.
                objQBCheck.QBCheckQuery(Common.Settings.LastCheckSync.ToString("s"));
                objQBCheck.GetDeletedChecks(Common.Settings.LastCheckSync.ToString("s"));

                // The new mark is set one minute before now, so the next window overlaps this one
                // slightly. It is saved only after both queries return; if either throws, the old
                // mark stays and the next run reads the same window again.
                Common.Settings.LastCheckSync = DateTime.Now.AddMinutes(-1);
                AppSettings.SaveSettings();

                bgWorkerTimer.ReportProgress(0, "Updating Parties in NEOS");
                // Customers and vendors share one name-sync mark, read here before either query
                // and advanced only after both return.
                objCustomer.CustomerQuery(Common.Settings.LastNameSync.ToString("s"));
                bgWorkerTimer.ReportProgress(0, "Updating Providers in NEOS");
                objVendor.VendorQuery(Common.Settings.LastNameSync.ToString("s"));
                // The check mark has already been saved at this point, so a failure in the name
                // queries leaves checks advanced and names not.
                Common.Settings.LastNameSync = DateTime.Now.AddMinutes(-1);
                AppSettings.SaveSettings();

                // The session is ended only after the sync marks are saved. The catch below ends
                // it as well, so the session is closed whichever step fails.
                QBConnection.EndQBSession();
                result = true;
            }
            catch (Exception ex)
            {
                // Reached for any failure, including one from StartQBSession. The exception is
                // logged rather than rethrown, and the caller only sees false.
                QBConnection.EndQBSession();
                result = false;
                Common.Log.Error(ex.Message, ex);
            }
            return result;

        }
        /// <summary>
        /// Exports the account list, then rebuilds lstChecks from one page of the check queue. The
        /// completed handler binds that list to the grid.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                QBConnection.StartQBSession(Common.Settings.QuickBooksFile);
                Common.Log.Info("Update QB COA in NEOS");
                QBAccounts account = new QBAccounts();
                // The accounts read from the open session are sent as one export request for the
                // configured company, tagged with the current API user.
                var lstAccounts = account.GetAccountList();
                var COARequest = new MdlExportAccountRq();
                COARequest.Accounts = new List<Needles.MdlAccount>();
                COARequest.Accounts.Add(new Needles.MdlAccount()
                {
                    CompanyId = Common.Settings.QBCompanyName,
                    AccountCodes = lstAccounts,
                    StaffPerson = Common.NeedleApiUser.UserId
                });
                Accounts objAccounts = new Accounts();
                objAccounts.ExportAccounts(COARequest);
                // The session is needed only for reading accounts. It is closed before the check
                // queue is read.
                QBConnection.EndQBSession();

                //-- Checks
                lstChecks = new List<MdlCheckView>();
                Transactions objTran = new Transactions();
                var filter = new MdlQueueFilter();                
                
                // The current checkPageIndex selects the page, and the total page count comes back
                // through the out parameter for SetCheckNavigation. The filter is left at its
                // defaults.
                List<MdlCheckPayload> lst = objTran.GetCheckQueue(checkPageIndex,out checkTotalPages, filter);
                foreach (MdlCheckPayload check in lst)
                {
                    // Queue entries without a check request are not shown.
                    if (check.CheckRequest != null)
                    {

                        MdlCheckView chk = new MdlCheckView();
                        chk.Id = check.Id;
                        chk.CompanyId = check.CompanyId;
                        chk.CreditAccount = check.CreditAccountCode;
                        chk.Payee = check.CheckRequest.Payee.FullName;
                        chk.DebitAccount = check.CheckRequest.DebitAccount;
                        chk.Amount = check.CheckRequest.Amount;

                        // Party is read null-safely, so a request with no party still gets a row
                        // with an empty party.
                        chk.Party = check.CheckRequest.Party?.Name?.FullName;

                        chk.RequestDate = check.CheckRequest.RequestedDate;
                        chk.CheckPayload = check;
                        if (check.CheckRequest.ValueItem != null)
                        {
                            chk.Memo = check.CheckRequest.ValueItem.ContainsKey("Memo") ? Convert.ToString(check.CheckRequest.ValueItem["Memo"]) : "";
                        }
                        if (check.CheckRequest.ValueItem != null)
                        {
                            // The Case value holds JSON text that is parsed into a string
                            // dictionary to reach its Id. A null parse result leaves CaseId unset.
                            string strCase = check.CheckRequest.ValueItem.ContainsKey("Case") ? Convert.ToString(check.CheckRequest.ValueItem["Case"]) : "";
                            IDictionary<string, string> objCase = JsonConvert.DeserializeObject<IDictionary<string, string>>(strCase);
                            if (objCase != null)
                            {
                                chk.CaseId = objCase.ContainsKey("Id") ? Convert.ToString(objCase["Id"]) : "";
                            }
                        }
                        if (check.StaffPerson != null)
                        {
                            chk.StaffCode = check.StaffPerson.ContainsKey("StaffCode") ? Convert.ToString(check.StaffPerson["StaffCode"]) : "";
                        }

                        if (check.CheckRequest.CaseNumber != null)
                        {
                            chk.CaseNumber = check.CheckRequest.CaseNumber;
                        }

                        if (check.CheckRequest.ValuePayment != null)
                        {
                            chk.ValuePaymentId = check.CheckRequest.ValuePayment.ContainsKey("Id") ? Convert.ToString(check.CheckRequest.ValuePayment["Id"]) : "";
                        }
                            
                        if (check.CheckRequest.ValueCode != null)
                        {
                            chk.ValueCode = check.CheckRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(check.CheckRequest.ValueCode["Title"]) : "";
                            if (Common.Settings.AccountLinks != null)
                            {
                                // The grid shows the same account-link override that AutoSync
                                // applies. Here only the view row changes, and the queued payload
                                // keeps its own codes.
                                var vLink = Common.Settings.AccountLinks.Where(st => st.ValueCode == chk.ValueCode).FirstOrDefault();
                                if (vLink != null)
                                {
                                    chk.CreditAccount = vLink.CreditAccount;
                                    chk.DebitAccount = vLink.DebitAccount;
                                }
                            }
                        }

                        lstChecks.Add(chk);

                    }
                }






            }
            catch (Exception ex)
            {
                QBConnection.EndQBSession();
                // Setting Cancel makes the completed handler see Cancelled, so it logs the cancel
                // instead of binding a partial list.
                e.Cancel = true;
                Common.Log.Error(ex.Message, ex);
            }
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Common.Log.Error(ex.Message, ex);
            }
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The label is cleared first, then set again by SetCheckNavigation only on the
                // success path.
                lblCheckTotal.Text = "";
                this.Cursor = Cursors.Default;
                
                if (e.Error == null)
                {
                    if (e.Cancelled)
                    {
                        Common.Log.Info("QBNeedles Loading Canceled!");
                    }
                    else
                    {
                        // The grid is bound to the list built in bgWorker_DoWork, and the
                        // navigation state is then computed from that list's count.
                        grdChecks.DataSource = lstChecks;
                        SetCheckNavigation();                        
                    }
                }
                else if (e.Error != null)
                {
                    Common.Log.Error(e.Error.Message, e.Error);
                }
            }
            catch (Exception ex)
            {
                Common.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The IsBusy check prevents a second start while a run is in progress, because
        /// RunWorkerAsync throws on a busy worker.
        /// </summary>
        private void btnSyncNow_Click(object sender, EventArgs e)
        {
            if (!bgWorkerTimer.IsBusy)
            {
                bgWorkerTimer.RunWorkerAsync();
            }
        }
        #region "Navigation"
        /// <summary>
        /// The page index is zero-based and changed without a bounds check. It stays in range only
        /// because SetCheckNavigation disables the buttons at the ends.
        /// </summary>
        private void btnCheckNext_Click(object sender, EventArgs e)
        {
            checkPageIndex = checkPageIndex + 1;
            FillChecks();
        }

        private void btnCheckPrev_Click(object sender, EventArgs e)
        {
            checkPageIndex = checkPageIndex - 1;
            FillChecks();
        }

        /// <summary>
        /// Same pattern as the check buttons, using the deposit page index and FillDeposit.
        /// </summary>
        private void btnDepositPrev_Click(object sender, EventArgs e)
        {
            depositPageIndex = depositPageIndex - 1;
            FillDeposit();
        }

        private void btnDepositNext_Click(object sender, EventArgs e)
        {
            depositPageIndex = depositPageIndex + 1;
            FillDeposit();
        }

        /// <summary>
        /// Same pattern for names. The index is not clamped here.
        /// </summary>
        private void btnNameNext_Click(object sender, EventArgs e)
        {
            namePageIndex = namePageIndex + 1;
            FillNames();
        }

        private void btnNamePrev_Click(object sender, EventArgs e)
        {
            namePageIndex = namePageIndex - 1;
            FillNames();
        }

        /// <summary>
        /// Derives the check paging controls from checkTotalPages, checkPageIndex and the rows in
        /// lstChecks.
        /// </summary>
        private void SetCheckNavigation()
        {

            if (checkTotalPages > 1)
            {
                // Previous is enabled on every page after the first.
                if (checkPageIndex > 0)
                    btnCheckPrev.Enabled = true;
                else
                    btnCheckPrev.Enabled = false;
                // Next is disabled on the last page, where the zero-based index equals total pages
                // minus one.
                if (checkTotalPages == (checkPageIndex + 1))
                    btnCheckNext.Enabled = false;
                else
                    btnCheckNext.Enabled = true;
                // For example, with a page size of 50, index 1 and 30 rows, the label reads
                // "Showing record No. 51 to 80".
                lblCheckTotal.Text = "Showing record No. " + ((Common.Settings.PageSize * checkPageIndex) + 1) + " to " + ((Common.Settings.PageSize * checkPageIndex) + lstChecks.Count);
            }
            else
            {
                // With one page or none, the buttons keep their previous state, and the label
                // shows "No Record " for a null or empty list, otherwise "1 to" the row count.
                lblCheckTotal.Text = lstChecks == null || lstChecks.Count == 0 ? "No Record " : "Showing record No. : 1 to " + lstChecks.Count();
            }
        }

        /// <summary>
        /// Same rules as SetCheckNavigation, applied to the deposit page fields and lstDeposit.
        /// </summary>
        private void SetDepositNavigation()
        {

            if (depositTotalPages > 1)
            {
                if (depositPageIndex > 0)
                    btnDepositPrev.Enabled = true;
                else
                    btnDepositPrev.Enabled = false;
                if (depositTotalPages == (depositPageIndex + 1))
                    btnDepositNext.Enabled = false;
                else
                    btnDepositNext.Enabled = true;
                // For example, with a page size of 25, index 2 and 10 rows, the label reads
                // "Showing record No. 51 to 60".
                lblDepositTotal.Text = "Showing record No. " + ((Common.Settings.PageSize * depositPageIndex) + 1) + " to " + ((Common.Settings.PageSize * depositPageIndex) + lstDeposit.Count);
            }
            else
            {
                lblDepositTotal.Text = lstDeposit == null || lstDeposit.Count == 0 ? "No Record " : "Showing record No. : 1 to " + lstDeposit.Count();
            }
        }        

        #endregion
    }
}
