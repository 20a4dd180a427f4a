using System;
using System.Collections.Generic;

namespace QBNeedles
{
    /// <summary> QuickBooks Connect integration settings.
    /// </summary>
    public class MdlSettings : AppSettings<MdlSettings>
    {
           
        public MdlSettings()
        {
            // SyncTimeInterval defaults to 30; the unit is set by whatever code reads it.
            // NEOSCompanyId and ClientKey get no default and stay null until assigned.
            SyncTimeInterval = 30;
            QBSetupWizard = false;
            QuickBooksFile = "";
            QBCompanyName = "";
            // Starting seven days back means the first check sync after a fresh install reaches
            // back one week rather than only picking up items from this moment on. The value is
            // local time from DateTime.Now.
            LastCheckSync = DateTime.Now.AddDays(-7);
            LastNameSync = DateTime.Now.AddDays(-7);
            // The list starts empty, never null, so callers can add or search mappings without a
            // null check before any are saved.
            AccountLinks = new List<MdlAccount>();
            PageSize = 25;
        }


        /// <summary> Interval between automatic sync runs.
        /// </summary>
        public int SyncTimeInterval { get; set; }

        /// <summary> File path to QuickBooks data-file when using file mode.
        /// </summary>
        public string QuickBooksFile { get; set; }

        /// <summary> Name of the company in QuickBooks as detected after QuickBooks connects. Helps ensure correct account connection.
        /// </summary>
        public string QBCompanyName { get; set; }

        /// <summary>True after Quickbooks initalization process first completes.
        /// </summary>
        public bool QBSetupWizard { get; set; }

        /// <summary> ID for this neeldes integarion.
        /// </summary>
        public string NEOSCompanyId { get; set; }

        /// <summary> True to automatically sync new checks and transactions.
        /// </summary>
        public bool AutuSyncChecks { get; set; }
        
        /// <summary> True to automatically sync new bank deposits to QuickBooks.
        /// </summary>
        public bool AutoSyncDeposit { get; set; }
        
        /// <summary> True to automatically sync names.
        /// </summary>
        public bool AutoSyncNames { get; set; }

        /// <summary> True to combine the multiple transaction on the same QuickBooks Check with matching payees into one transaction.
        /// </summary>
        public bool QBTransactionCombinePayee { get; set; }

        /// <summary> Date of last sync attempt for checks.
        /// </summary>
        public DateTime LastCheckSync { get; set; }

        /// <summary> Date of last sync attempt for names like customers, vendors, and workers.
        /// </summary>
        public DateTime LastNameSync { get; set; }

        /// <summary> Account names in QuickBooks that correspond to NEOS Tier 2 value codes.
        /// </summary>
        public List<MdlAccount> AccountLinks { get; set; }

        /// <summary> Number of items per page.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary> Client Key sent by current applciation for validation.
        /// </summary>
        public string ClientKey { get; set; }
    }

    /// <summary>
    /// One entry maps a single value code to its credit and debit accounts. Nothing here stops two
    /// entries from sharing the same ValueCode.
    /// </summary>
    public class MdlAccount
    {
        /// <summary>Tier 2 value code.
        /// </summary>
        public string ValueCode { get; set; }

        public string CreditAccount { get; set; }
        public string DebitAccount { get; set; }
    }
}
