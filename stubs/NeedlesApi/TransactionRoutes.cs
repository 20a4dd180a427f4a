// Stand-in for the case-management web service: check and deposit queues, payments, value links and accounts.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace NeedlesApi
{
    public partial class ApiServer
    {
        /// <summary>
        /// The /Quickbooks/... paths of Transactions and Accounts; null when none matches.
        /// </summary>
        JToken RouteTransactions(string verb, string[] path, NameValueCollection query, string body)
        {
            string p1 = path[1].ToLowerInvariant();
            bool isDeposit = p1 == "depositqueue" || p1 == "depositrequests";
            if (path.Length == 2 && (p1 == "checkqueue" || p1 == "depositqueue"))
            {
                if (verb == "GET") return GetQueue(isDeposit, query);
                if (verb == "DELETE") return DeleteQueue(isDeposit, body);
            }
            if (verb == "PUT" && path.Length == 2 && (p1 == "checkrequests" || p1 == "depositrequests"))
                return UpdateRequests(isDeposit, body);
            if (verb == "POST" && path.Length == 2 && p1 == "valuelinks")
                return AddValueLinks(body);
            if (verb == "POST" && path.Length == 2 && p1 == "accounts")
                return ExportAccounts(body);
            if (verb == "PUT" && path.Length == 4 && p1 == "integrator" && path[2].ToLowerInvariant() == "check")
                return UpdatePayment(path[3], query["ExtProgramId"], body);
            return null;
        }

        #region Queues

        /// <summary>
        /// A queued check or deposit as the program reads it (MdlCheckPayload / MdlDepositPayload),
        /// built from the queue entry, its request, case, names and payment.
        /// </summary>
        JObject RenderQueueItem(JObject entry, bool isDeposit)
        {
            JObject request = FindById(isDeposit ? "DepositRequests" : "CheckRequests", Str(entry, "RequestId"));
            JObject item = (JObject)entry.DeepClone();
            item.Remove("RequestId");
            // An entry whose request is gone comes with a null request, which the program skips.
            item[isDeposit ? "DepositRequest" : "CheckRequest"] = JValue.CreateNull();
            if (request == null)
                return item;
            JObject caseBasic = CaseBasic(Str(request, "CaseId"));
            JObject rq = new JObject(
                new JProperty("Id", Str(request, "Id")),
                new JProperty("Amount", Get(request, "Amount")),
                new JProperty("CaseNumber", caseBasic == null ? null : Str(caseBasic, "CaseNumber")),
                new JProperty("RequestedDate", Get(request, "RequestedDate")),
                new JProperty(isDeposit ? "Payor" : "Payee", RenderName(Str(request, isDeposit ? "PayorId" : "PayeeId"), true)),
                new JProperty("Party", new JObject(new JProperty("Name", RenderName(Str(request, "PartyNameId"), true)))),
                new JProperty("ValueItem", new JObject(
                    new JProperty("Memo", Str(request, "Memo")),
                    new JProperty("Case", caseBasic))),
                new JProperty("ValueCode", Get(request, "ValueCode")),
                new JProperty("ValuePayment", FindById("Payments", Str(request, "PaymentId"))));
            foreach (string field in isDeposit ? new[] { "CreditAccount", "CreditAccountType", "CheckNumber", "Memo" } : new[] { "DebitAccount", "DebitAccountType", "QBPartyFullName", "QBPayeeFullName" })
                rq[field] = Get(request, field) == null ? JValue.CreateNull() : Get(request, field).DeepClone();
            item[isDeposit ? "DepositRequest" : "CheckRequest"] = rq;
            return item;
        }

        /// <summary>
        /// GET /Quickbooks/checkqueue or depositqueue: one page, filtered by the MdlQueueFilter
        /// fields given (text fields contain, Amount equals; CompanyId also matches items with no
        /// company) and sorted by SortBy, a field of the grid row.
        /// </summary>
        JToken GetQueue(bool isDeposit, NameValueCollection query)
        {
            string requestName = isDeposit ? "DepositRequest" : "CheckRequest";
            var items = Table(isDeposit ? "DepositQueue" : "CheckQueue").Children<JObject>()
                .Select(e => RenderQueueItem(e, isDeposit));
            var fields = new Dictionary<string, Func<JObject, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { "CompanyId", i => Str(i, "CompanyId") },
                { "StaffCode", i => Str(i["StaffPerson"], "StaffCode") },
                { "CaseNumber", i => Str(i[requestName], "CaseNumber") },
                { "ValueCode", i => Str(Get(i[requestName], "ValueCode"), "Title") },
                { "Payee", i => FullName(Get(i[requestName], isDeposit ? "Payor" : "Payee")) },
                { "Party", i => FullName(Get(Get(i[requestName], "Party"), "Name")) },
                { "Memo", i => isDeposit ? Str(i[requestName], "Memo") : Str(Get(i[requestName], "ValueItem"), "Memo") },
                { "CheckNo", i => Str(i[requestName], "CheckNumber") }
            };
            fields["Payor"] = fields["Payee"];
            foreach (string key in query.AllKeys.Where(k => k != null && !string.IsNullOrEmpty(query[k])))
            {
                string value = query[key];
                if (key.Equals("CompanyId", StringComparison.OrdinalIgnoreCase))
                    items = items.Where(i => string.IsNullOrEmpty(Str(i, "CompanyId")) || Contains(Str(i, "CompanyId"), value));
                else if (key.Equals("StaffName", StringComparison.OrdinalIgnoreCase))
                    items = items.Where(i => Contains(Str(i["StaffPerson"], "StaffCode"), value) || Contains(Str(i["StaffPerson"], "Name"), value));
                else if (key.Equals("Amount", StringComparison.OrdinalIgnoreCase))
                    items = items.Where(i => ToNumber(Get(i[requestName], "Amount")) == ToNumber(value));
                else if (new[] { "CaseNumber", "ValueCode", "Payee", "Party", "Memo" }.Contains(key, StringComparer.OrdinalIgnoreCase))
                    items = items.Where(i => Contains(fields[key](i), value));
            }
            string sortBy = query["SortBy"];
            if (!string.IsNullOrEmpty(sortBy))
            {
                Func<JObject, object> sortKey;
                if (sortBy.Equals("Amount", StringComparison.OrdinalIgnoreCase))
                    sortKey = i => ToNumber(Get(i[requestName], "Amount"));
                else if (sortBy.Equals("RequestDate", StringComparison.OrdinalIgnoreCase) || sortBy.Equals("RequestedDate", StringComparison.OrdinalIgnoreCase))
                    sortKey = i => (DateTime?)Get(i[requestName], "RequestedDate");
                else if (fields.ContainsKey(sortBy))
                    sortKey = i => (fields[sortBy](i) ?? "").ToUpperInvariant();
                else
                    throw new ApiException(400, "Cannot sort by " + sortBy);
                items = string.Equals(query["IsAscendingOrder"], "false", StringComparison.OrdinalIgnoreCase)
                    ? items.OrderByDescending(sortKey) : items.OrderBy(sortKey);
            }
            return Page(items, query);
        }

        static decimal? ToNumber(JToken value)
        {
            decimal number;
            return value != null && decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : (decimal?)null;
        }

        /// <summary> DELETE /Quickbooks/checkqueue or depositqueue with a JSON array of queue item ids. </summary>
        JToken DeleteQueue(bool isDeposit, string body)
        {
            HashSet<string> ids = new HashSet<string>(ParseArray(body).Select(t => (string)t));
            var gone = Table(isDeposit ? "DepositQueue" : "CheckQueue").Children<JObject>().Where(q => ids.Contains(Str(q, "Id"))).ToList();
            gone.ForEach(q => q.Remove());
            Save();
            return new JObject(new JProperty("Deleted", gone.Count));
        }

        #endregion

        #region Requests, payments, links and accounts

        /// <summary>
        /// PUT /Quickbooks/checkrequests or depositrequests {ItemsToUpdate:[{Id, CreditAccount,
        /// DebitAccount, CompanyId}]}: records the accounts a request was posted with.
        /// </summary>
        JToken UpdateRequests(bool isDeposit, string body)
        {
            string table = isDeposit ? "DepositRequests" : "CheckRequests";
            var items = (Get(JObject.Parse(body), "ItemsToUpdate") as JArray ?? new JArray()).Children<JObject>().ToList();
            foreach (JObject item in items)
            {
                if (FindById(table, Str(item, "Id")) == null)
                    throw new ApiException(404, "No request " + Str(item, "Id"));
            }
            foreach (JObject item in items)
            {
                JObject request = FindById(table, Str(item, "Id"));
                request["CreditAccount"] = Str(item, "CreditAccount");
                request["DebitAccount"] = Str(item, "DebitAccount");
                request["PostedCompanyId"] = Str(item, "CompanyId");
            }
            Save();
            return new JObject(new JProperty("Updated", items.Count));
        }

        /// <summary>
        /// POST /Quickbooks/valuelinks {valueExternalLinks:[...]}: links payments to QuickBooks
        /// transactions, replacing a payment's earlier link of the same company and type.
        /// </summary>
        JToken AddValueLinks(string body)
        {
            JArray links = Get(JObject.Parse(body), "valueExternalLinks") as JArray;
            if (links == null)
                throw new ApiException(400, "valueExternalLinks is required.");
            JArray stored = Table("ValueLinks");
            foreach (JObject link in links.Children<JObject>())
            {
                if (FindById("Payments", Str(link, "ValuePayment")) == null)
                    throw new ApiException(404, "No payment " + Str(link, "ValuePayment"));
            }
            foreach (JObject link in links.Children<JObject>())
            {
                JObject existing = stored.Children<JObject>().FirstOrDefault(l => Str(l, "ValuePayment") == Str(link, "ValuePayment")
                    && Str(l, "ExtProgramId") == Str(link, "ExtProgramId") && Str(l, "LinkType") == Str(link, "LinkType"));
                if (existing == null)
                    stored.Add(existing = new JObject(new JProperty("Id", NewId())));
                foreach (JProperty field in link.Properties().Where(p => p.Name != "Id"))
                    existing[field.Name] = field.Value.DeepClone();
            }
            Save();
            return new JObject(new JProperty("Added", links.Count));
        }

        /// <summary>
        /// PUT /Quickbooks/Integrator/Check/{id}?ExtProgramId=: id is a QuickBooks TxnID linked to
        /// payments of that company, or a payment id. The body's fields are set on the payment(s);
        /// IsDeleted true also takes their checks off the queue.
        /// </summary>
        JToken UpdatePayment(string id, string company, string body)
        {
            JObject fields = JObject.Parse(body);
            List<string> paymentIds = Table("ValueLinks").Children<JObject>()
                .Where(l => Str(l, "ExternalObjectId") == id && (string.IsNullOrEmpty(company) || Str(l, "ExtProgramId") == company))
                .Select(l => Str(l, "ValuePayment")).Distinct().ToList();
            if (paymentIds.Count == 0 && FindById("Payments", id) != null)
                paymentIds.Add(id);
            var payments = paymentIds.Select(p => FindById("Payments", p)).Where(p => p != null).ToList();
            if (payments.Count == 0)
                throw new ApiException(404, "No payment or linked check " + id);
            foreach (JObject payment in payments)
            {
                foreach (JProperty field in fields.Properties().Where(p => p.Name != "Id"))
                    payment[field.Name] = field.Name == "Amount" && ToNumber(field.Value).HasValue ? new JValue(ToNumber(field.Value).Value) : field.Value.DeepClone();
                payment["Modified"] = DateTime.Now.ToString("s");
            }
            if ((bool?)Get(fields, "IsDeleted") == true)
            {
                var requestIds = new HashSet<string>(Table("CheckRequests").Children<JObject>()
                    .Where(r => paymentIds.Contains(Str(r, "PaymentId"))).Select(r => Str(r, "Id")));
                Table("CheckQueue").Children<JObject>().Where(q => requestIds.Contains(Str(q, "RequestId"))).ToList().ForEach(q => q.Remove());
            }
            Save();
            return new JArray(payments.Select(p => p.DeepClone()));
        }

        /// <summary>
        /// POST /Quickbooks/accounts {Accounts:[{CompanyId, AccountCodes, StaffPerson}]}: keeps each
        /// company's chart of accounts (replacing the earlier one).
        /// </summary>
        JToken ExportAccounts(string body)
        {
            JArray accounts = Get(JObject.Parse(body), "Accounts") as JArray;
            if (accounts == null)
                throw new ApiException(400, "Accounts is required.");
            JArray stored = Table("Accounts");
            foreach (JObject account in accounts.Children<JObject>())
            {
                stored.Children<JObject>().Where(a => Str(a, "CompanyId") == Str(account, "CompanyId")).ToList().ForEach(a => a.Remove());
                JObject copy = (JObject)account.DeepClone();
                copy["Exported"] = DateTime.Now.ToString("s");
                stored.Add(copy);
            }
            Save();
            return new JObject(new JProperty("Companies", accounts.Count));
        }

        #endregion
    }
}
