using System;
using System.Collections.Generic;

namespace QBNeedles.Needles
{
    #region Queue payloads

    /// <summary>
    /// Fields shared by check and deposit requests. ValueItem, ValueCode and ValuePayment are the
    /// service's records as dictionaries: ValueItem has "Memo" and "Case" (an object with "Id"),
    /// ValueCode has "Title", ValuePayment has "Id".
    /// </summary>
    public abstract class MdlRequestBase
    {
        public string Id { get; set; }
        public double Amount { get; set; }
        public string CaseNumber { get; set; }
        public DateTime RequestedDate { get; set; }
        public MdlRequestParty Party { get; set; }
        public Dictionary<string, object> ValueItem { get; set; }
        public Dictionary<string, object> ValueCode { get; set; }
        public Dictionary<string, object> ValuePayment { get; set; }
    }

    public class MdlRequestParty
    {
        public MdlTransactionNames Name { get; set; }
    }

    public class MdlCheckRequest : MdlRequestBase
    {
        public MdlTransactionNames Payee { get; set; }
        public string DebitAccount { get; set; }
        public string DebitAccountType { get; set; }
        /// <summary>QuickBooks customer to use for the line, when already known.</summary>
        public string QBPartyFullName { get; set; }
        /// <summary>QuickBooks payee to use, when already known.</summary>
        public string QBPayeeFullName { get; set; }
    }

    public class MdlDepositRequest : MdlRequestBase
    {
        public MdlTransactionNames Payor { get; set; }
        public string CreditAccount { get; set; }
        public string CreditAccountType { get; set; }
        public string CheckNumber { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>
    /// A queued check: the bank account (CreditAccountCode) and the request.
    /// </summary>
    public class MdlCheckPayload
    {
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string CreditAccountCode { get; set; }
        public string CreditAccountType { get; set; }
        public Dictionary<string, object> StaffPerson { get; set; }
        public MdlCheckRequest CheckRequest { get; set; }
    }

    /// <summary>
    /// A queued deposit: the bank account (DebitAccountCode) and the request.
    /// </summary>
    public class MdlDepositPayload
    {
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string DebitAccountCode { get; set; }
        public string DebitAccountType { get; set; }
        public Dictionary<string, object> StaffPerson { get; set; }
        public MdlDepositRequest DepositRequest { get; set; }
    }

    /// <summary>
    /// Filter and sort of a queue page; null fields don't filter. SortBy is a view field name.
    /// </summary>
    public class MdlQueueFilter
    {
        public string CompanyId { get; set; }
        public string StaffName { get; set; }
        public string CaseNumber { get; set; }
        public string ValueCode { get; set; }
        public string Payee { get; set; }
        public string Party { get; set; }
        public string Amount { get; set; }
        public string Memo { get; set; }
        public string SortBy { get; set; }
        public bool IsAscendingOrder { get; set; } = true;
    }

    /// <summary>
    /// One expense line of a QuickBooks check.
    /// </summary>
    public class MdlQBExpenseLines
    {
        public string ExpenseAccount { get; set; }
        public double Amount { get; set; }
        public string Memo { get; set; }
        public string Customer { get; set; }
        public MdlTransactionNames Party { get; set; }
        public string CaseNumber { get; set; }
    }

    /// <summary>
    /// Accounts used for posted requests (PUT /Quickbooks/checkrequests or depositrequests).
    /// </summary>
    public class MdlUpdateCheckDeposit
    {
        public List<MdlItemsToUpdate> ItemsToUpdate { get; set; }
    }

    public class MdlItemsToUpdate
    {
        public string Id { get; set; }
        public string CreditAccount { get; set; }
        public string DebitAccount { get; set; }
        public string CompanyId { get; set; }
    }

    /// <summary>
    /// Chart of accounts of one QuickBooks company (CompanyId), sent by StaffPerson.
    /// </summary>
    public class MdlAccount
    {
        public string CompanyId { get; set; }
        public List<string> AccountCodes { get; set; }
        public string StaffPerson { get; set; }
    }

    public class MdlExportAccountRq
    {
        public List<MdlAccount> Accounts { get; set; }
    }

    #endregion

    #region Grid rows

    /// <summary>
    /// Row of the Checks grid.
    /// </summary>
    public class MdlCheckView
    {
        public bool IsSelected { get; set; }
        public bool IsPosted { get; set; }
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string StaffCode { get; set; }
        public string CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string ValueCode { get; set; }
        public string ValuePaymentId { get; set; }
        public string CreditAccount { get; set; }
        public string Payee { get; set; }
        public string DebitAccount { get; set; }
        public string Party { get; set; }
        public double Amount { get; set; }
        public string Memo { get; set; }
        public DateTime RequestDate { get; set; }
        public string PostResponse { get; set; }
        public MdlCheckPayload CheckPayload { get; set; }
    }

    /// <summary>
    /// Row of the Deposit grid.
    /// </summary>
    public class MdlDepositView
    {
        public bool IsSelected { get; set; }
        public bool IsPosted { get; set; }
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string StaffCode { get; set; }
        public string CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string ValueCode { get; set; }
        public string CreditAccount { get; set; }
        public string Payor { get; set; }
        public string DebitAccount { get; set; }
        public string Party { get; set; }
        public double Amount { get; set; }
        public string CheckNo { get; set; }
        public string Memo { get; set; }
        public DateTime RequestDate { get; set; }
        public string PostResponse { get; set; }
        public MdlDepositPayload DepositPayload { get; set; }
    }

    /// <summary>
    /// Row of the Names grid; Type is Party or Provider.
    /// </summary>
    public class MdlNameView
    {
        public bool IsSelected { get; set; }
        public bool IsPosted { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string CaseNumber { get; set; }
        public string FullName { get; set; }
        public string Prefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string QBListID { get; set; }
        public string PostResponse { get; set; }
        public MdlNameQueuePayload NamePayload { get; set; }
    }

    #endregion
}
