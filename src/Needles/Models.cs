using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace QBNeedles.Needles
{
    #region Enums

    /// <summary>
    /// Kind of record an external link points to (LinkType on name and value links).
    /// </summary>
    public enum LinkType
    {
        Customer = 1,
        Vendor = 2,
        Check = 3,
        Deposit = 4
    }

    /// <summary>
    /// Program on the other end of an external link; 1 is QuickBooks through the SDK.
    /// </summary>
    public enum ExtProgramType
    {
        QBSDK = 1
    }

    public enum SyncStatus
    {
        Success = 0
    }

    /// <summary>
    /// QuickBooks list shown by the entity lookup dialog.
    /// </summary>
    public enum QBType
    {
        Customer = 1,
        Vendor = 2,
        Account = 3
    }

    #endregion

    #region Sign in

    /// <summary>
    /// The signed-in user, as APISignIn fills it (and as /Login returns it).
    /// </summary>
    public class MdlLogin
    {
        public string Token { get; set; }
        public bool IsAuthenticated { get; set; }
        public string Message { get; set; }
        public string CompanyId { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public bool Ishttps { get; set; }
        public string WebServiceVersion { get; set; }
        public string FirmId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string AccessToken { get; set; }
        public MdlSigninRequest SigninRequest { get; set; }
    }

    /// <summary>
    /// Reply of users/signin: metadata (status, message, ...) and result (AccessToken, SigninRequest).
    /// </summary>
    public class MdlSignIn
    {
        public Dictionary<string, object> metadata { get; set; }
        public Dictionary<string, object> result { get; set; }
    }

    /// <summary>
    /// The sign-in request echoed back by the service; the program keeps it but reads nothing in it.
    /// </summary>
    public class MdlSigninRequest
    {
    }

    #endregion

    #region Names

    /// <summary>
    /// Name fields shared by queue, search and transaction names, with the derived names the
    /// QuickBooks side uses. A person is shown "Last, First Middle"; an organisation keeps its name
    /// in LastName.
    /// </summary>
    public abstract class MdlNameBase
    {
        public string Id { get; set; }
        public bool IsPerson { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string FIN { get; set; }
        public string ReferenceID { get; set; }
        public List<MdlAddress> Addresses { get; set; }
        public List<MdlPhone> Phones { get; set; }
        public List<MdlEmail> OnlineAccounts { get; set; }

        /// <summary>"Last, First Middle", or just Last when there is no first or middle name.</summary>
        [JsonIgnore]
        public string LastFirstFullName
        {
            get
            {
                string first = Join(FirstName, MiddleName);
                return string.IsNullOrEmpty(first) ? (LastName ?? "") : Join(LastName, "") + ", " + first;
            }
        }

        [JsonIgnore]
        public string FullName { get { return LastFirstFullName; } }

        /// <summary>"First Middle Last".</summary>
        [JsonIgnore]
        public string FullNameFirstLast { get { return Join(Join(FirstName, MiddleName), LastName); } }

        [JsonIgnore]
        public MdlAddress DefaultAddress { get { return Addresses == null ? null : Addresses.FirstOrDefault(a => a.Default); } }

        [JsonIgnore]
        public MdlEmail FirstEmail { get { return OnlineAccounts == null ? null : OnlineAccounts.OrderBy(a => a.SortOrder).FirstOrDefault(); } }

        [JsonIgnore]
        public string FirstEmailAccount { get { return FirstEmail == null ? "" : FirstEmail.Account; } }

        [JsonIgnore]
        public string FirstPhoneFormatNumber
        {
            get
            {
                MdlPhone phone = Phones == null ? null : Phones.OrderBy(p => p.SortOrder).FirstOrDefault();
                return phone == null ? "" : phone.Number;
            }
        }

        private static string Join(string a, string b)
        {
            return ((a ?? "").Trim() + " " + (b ?? "").Trim()).Trim();
        }
    }

    /// <summary>
    /// A name from the name queue or a search (NameBasicWithProvider).
    /// </summary>
    public class MdlParty : MdlNameBase
    {
        public string Prefix { get; set; }
        public List<MdlNameExternalLink> NameExternalLink { get; set; } = new List<MdlNameExternalLink>();
    }

    /// <summary>
    /// Payee, payor or party of a check or deposit request.
    /// </summary>
    public class MdlTransactionNames : MdlNameBase
    {
        /// <summary>Prefix record; its "Title" is the salutation.</summary>
        public Dictionary<string, object> Prefix { get; set; }
        public List<MdlNameExternalLink> ExtLinks { get; set; }

        /// <summary>Set by the name confirmation dialog: add a new vendor even if one of this name exists.</summary>
        [JsonIgnore]
        public bool QBCreateNewRecord { get; set; }
    }

    public class MdlAddress
    {
        public string Id { get; set; }
        public string AddressType { get; set; }
        public bool Default { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// A phone; Title is Home, Business, Mobile or Fax.
    /// </summary>
    public class MdlPhone
    {
        public string Title { get; set; }
        public string Number { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// An online account; Category "Email" for e-mail addresses.
    /// </summary>
    public class MdlEmail
    {
        public string Account { get; set; }
        public string Category { get; set; }
        public OnlineAccountType Type { get; set; }
        public int SortOrder { get; set; }
    }

    public class MdlPrefix
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Name changes sent to PUT /Quickbooks/Integrator/Name/{ListId}.
    /// </summary>
    public class MdlNameUpdate
    {
        public MdlName Name { get; set; }
    }

    public class MdlName
    {
        public string Id { get; set; }
        public bool IsPerson { get; set; }
        public string PrefixId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public List<MdlAddress> Addresses { get; set; }
        public List<MdlPhone> Phones { get; set; }
        public List<MdlEmail> OnlineAccounts { get; set; }
    }

    public class MdlCaseBasic
    {
        public string CaseNumber { get; set; }
    }

    /// <summary>
    /// One page of a paged reply: Payload and TotalPages.
    /// </summary>
    public class MdlPagedRs<T>
    {
        public List<T> Payload { get; set; } = new List<T>();
        public int TotalPages { get; set; }
    }

    public class MdlNameQueueRs : MdlPagedRs<MdlNameQueuePayload>
    {
    }

    /// <summary>
    /// A queued name: with CaseBasic when it is a case party, with NameExternalLink when linked.
    /// </summary>
    public class MdlNameQueuePayload
    {
        public string Id { get; set; }
        public MdlParty NameBasicWithProvider { get; set; }
        public MdlNameExternalLink NameExternalLink { get; set; }
        public MdlCaseBasic CaseBasic { get; set; }
    }

    public class MdlSearchByCaseRs : MdlPagedRs<MdlSearchByCasePayload>
    {
    }

    public class MdlSearchByCasePayload
    {
        public List<MdlCasePartyName> PartyNames { get; set; }
    }

    public class MdlCasePartyName
    {
        public MdlParty PartyName { get; set; }
        public List<MdlNameExternalLink> NameExternalLink { get; set; }
    }

    public class MdlSearchByNameRs : MdlPagedRs<MdlSearchByNamePayload>
    {
    }

    public class MdlSearchByNamePayload
    {
        public MdlParty NameBasicWithProvider { get; set; }
        public List<MdlNameExternalLink> NameExternalLinks { get; set; }
    }

    #endregion

    #region Links

    /// <summary>
    /// Link between a name (NameId) and a QuickBooks customer or vendor (ExternalObjectId) of the
    /// company ExtProgramId. Replies also carry the link's Id, LinkedEntityId and the linked Name.
    /// </summary>
    public class MdlNameExternalLink
    {
        public string Id { get; set; }
        public string NameId { get; set; }
        public string LinkedEntityId { get; set; }
        public int LinkType { get; set; }
        public string ExternalObjectId { get; set; }
        public string EditSequenceKey { get; set; }
        public int ExtProgramType { get; set; }
        public string ExtProgramId { get; set; }
        public int SyncOption { get; set; }
        public int SyncStatus { get; set; }
        public Dictionary<string, object> Name { get; set; }
    }

    public class MdlPostNewNameLink
    {
        public List<MdlNameExternalLink> nameExternalLinks { get; set; }
    }

    public class MdlPostUpdateNameLink
    {
        public List<MdlNameExternalLink> ItemsToUpdate { get; set; }
        public List<string> ItemsToDelete { get; set; }
    }

    /// <summary>
    /// Link between a payment (ValuePayment id) and a QuickBooks check or deposit (TxnID).
    /// </summary>
    public class MdlValueExternalLink
    {
        public int LinkType { get; set; }
        public string ValuePayment { get; set; }
        public string ExternalObjectId { get; set; }
        public string EditSequenceKey { get; set; }
        public int ExtProgramType { get; set; }
        public string ExtProgramId { get; set; }
        public int SyncStatus { get; set; }
    }

    public class MdlPostNewValueLink
    {
        public List<MdlValueExternalLink> valueExternalLinks { get; set; }
    }

    #endregion
}
