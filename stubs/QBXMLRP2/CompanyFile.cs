// Stand-in for the QuickBooks company that QuickBooks' request processor talks to. The company is an XML file:
// <Company Name="..."> holding <Accounts>, <Customers>, <Vendors>, <PaymentMethods>, <Checks>, <Deposits> and
// <DeletedTxns>, each record stored in the shape of its qbXML *Ret element, so answering a query is mostly copying.
// A person may edit the file, during a session or between two: before each request a file whose last-write time
// changed is read again. A record whose content changed (TimeModified and EditSequence aside) is modified now; a CheckRet or
// DepositRet removed, or moved into <DeletedTxns>, is deleted now; a record without TimeModified is completed as
// new (ids, times, FullName, IsActive). So: void a check = Amount 0 (RefNumber VOID if wanted), rename a vendor =
// change its Name, make it inactive = IsActive false, delete a check = remove its CheckRet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QBXMLRP2Lib
{
    /// <summary>
    /// The status QuickBooks answers a failed request with (3100 name in use, 3120 no such record, 3140 bad
    /// reference, 3200 stale EditSequence).
    /// </summary>
    internal class QBStatusException : Exception
    {
        public int StatusCode { get; private set; }

        public QBStatusException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    /// <summary>
    /// One company file: loads it, answers qbXML requests from it and saves it after every change.
    /// </summary>
    internal class CompanyFile
    {
        private const string NotFound = "A query request did not find a matching object in QuickBooks";

        /// <summary>
        /// The element that holds each kind of record; Check and Deposit are transactions (TxnID), the rest lists.
        /// </summary>
        private static readonly Dictionary<string, string> Containers = new Dictionary<string, string>
        {
            { "Account", "Accounts" }, { "Customer", "Customers" }, { "Vendor", "Vendors" },
            { "PaymentMethod", "PaymentMethods" }, { "Check", "Checks" }, { "Deposit", "Deposits" },
            { "TxnDeleted", "DeletedTxns" }
        };

        /// <summary>
        /// The kinds of record each reference element may name (ParentRef names the record's own kind).
        /// </summary>
        private static readonly Dictionary<string, string[]> RefKinds = new Dictionary<string, string[]>
        {
            { "AccountRef", new[] { "Account" } }, { "DepositToAccountRef", new[] { "Account" } },
            { "PayeeEntityRef", new[] { "Customer", "Vendor" } }, { "EntityRef", new[] { "Customer", "Vendor" } },
            { "CustomerRef", new[] { "Customer" } }, { "PaymentMethodRef", new[] { "PaymentMethod" } },
            { "ParentRef", null }
        };

        /// <summary>
        /// What a 3140 message calls a reference, by line and element; QBChecks and QBDeposits search these words.
        /// </summary>
        private static readonly Dictionary<string, string> RefLabels = new Dictionary<string, string>
        {
            { "AccountRef", "Account" }, { "DepositToAccountRef", "Account" }, { "PayeeEntityRef", "Entity" },
            { "EntityRef", "Entity" }, { "CustomerRef", "Customer" }, { "PaymentMethodRef", "PaymentMethod" },
            { "ExpenseLine/AccountRef", "CheckExpenseLineItem Account" },
            { "ExpenseLine/CustomerRef", "CheckExpenseLineItem Customer" },
            { "DepositLine/EntityRef", "DepositLineItem Entity" }
        };

        private readonly string path;
        private XDocument doc;
        private DateTime lastWrite;
        private readonly Dictionary<string, List<XElement>> iterators = new Dictionary<string, List<XElement>>();
        private long lastId = 0x80000000;

        /// <summary>
        /// The company of each file as this process last read or wrote it, so edits made between sessions count too.
        /// </summary>
        private static readonly Dictionary<string, XDocument> LastSeen = new Dictionary<string, XDocument>();

        /// <summary>
        /// Loads the file, or starts an empty company named after it, and completes hand-written records.
        /// </summary>
        public CompanyFile(string path)
        {
            this.path = Path.GetFullPath(path);
            bool exists = File.Exists(path);
            XDocument old;
            LastSeen.TryGetValue(this.path, out old);
            Load(exists ? XDocument.Load(path) : new XDocument(new XElement("Company", new XAttribute("Name", Path.GetFileNameWithoutExtension(path)))), old, !exists);
        }

        /// <summary>
        /// Takes the company just read in place of the one in memory (old, null at first) and applies the
        /// hand-edit rules; saves when that changed anything. On failure the company in memory stays.
        /// </summary>
        private void Load(XDocument loaded, XDocument old, bool save)
        {
            doc = loaded;
            try
            {
                foreach (string container in Containers.Values.Where(c => doc.Root.Element(c) == null))
                {
                    doc.Root.Add(new XElement(container));
                }
                foreach (XElement id in doc.Descendants().Where(e => e.Name == "ListID" || e.Name == "TxnID" || e.Name == "TxnLineID"))
                {
                    long serial;
                    if (long.TryParse(id.Value.Split('-')[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out serial))
                    {
                        lastId = Math.Max(lastId, serial);
                    }
                }
                if (CompleteRecords(old) || save)
                {
                    Save();
                }
                else
                {
                    lastWrite = File.GetLastWriteTimeUtc(path);
                }
                LastSeen[path] = doc;
            }
            catch
            {
                doc = old;
                throw;
            }
        }

        /// <summary>
        /// Answers a QBXML/QBXMLMsgsRq message; with onError="stopOnError" the first failing request ends it.
        /// </summary>
        public string Process(string request)
        {
            if (File.Exists(path) && File.GetLastWriteTimeUtc(path) != lastWrite)
            {
                Load(XDocument.Load(path), doc, false);
            }
            XElement msgsRq = XDocument.Parse(request).Root.Element("QBXMLMsgsRq");
            XElement msgsRs = new XElement("QBXMLMsgsRs");
            foreach (XElement rq in msgsRq.Elements())
            {
                string type = rq.Name.LocalName.Substring(0, rq.Name.LocalName.Length - 2);
                XElement rs = new XElement(type + "Rs");
                if (rq.Attribute("requestID") != null)
                {
                    rs.Add(new XAttribute("requestID", rq.Attribute("requestID").Value));
                }
                msgsRs.Add(rs);
                try
                {
                    List<object> result = Handle(type, rq);
                    bool found = result.OfType<XElement>().Any();
                    rs.Add(new XAttribute("statusCode", found ? "0" : "1"), new XAttribute("statusSeverity", "Info"),
                        new XAttribute("statusMessage", found ? "Status OK" : NotFound), result);
                }
                catch (QBStatusException e)
                {
                    rs.Add(new XAttribute("statusCode", e.StatusCode), new XAttribute("statusSeverity", "Error"), new XAttribute("statusMessage", e.Message));
                    if ((string)msgsRq.Attribute("onError") == "stopOnError")
                    {
                        break;
                    }
                }
            }
            return "<?xml version=\"1.0\"?>\r\n" + new XElement("QBXML", msgsRs).ToString();
        }

        /// <summary>
        /// Runs one *Rq element and returns the *Ret elements (and iterator attributes) of its answer.
        /// </summary>
        private List<object> Handle(string type, XElement rq)
        {
            if (type == "CompanyQuery")
            {
                return new List<object> { new XElement("CompanyRet", new XElement("CompanyName", (string)doc.Root.Attribute("Name"))) };
            }
            if (type == "EntityQuery")
            {
                return Query(rq, "Customer", "Vendor");
            }
            foreach (string verb in new[] { "Add", "Mod", "Query" })
            {
                string kind = type.EndsWith(verb) ? type.Substring(0, type.Length - verb.Length) : null;
                if (kind == null || !Containers.ContainsKey(kind) || (kind == "TxnDeleted" && verb != "Query"))
                {
                    continue;
                }
                if (verb == "Query")
                {
                    return Query(rq, kind);
                }
                XElement ret = verb == "Add" ? Add(kind, rq.Element(type)) : Mod(kind, rq.Element(type));
                Save();
                return new List<object> { ret };
            }
            throw new QBStatusException(-1, "The stand-in for QuickBooks does not support " + type + "Rq.");
        }

        /// <summary>
        /// Adds a record from an *Add element: new ids and times, references resolved, totals and FullName set.
        /// </summary>
        private XElement Add(string kind, XElement add)
        {
            bool isTxn = IsTxn(kind);
            string stamp = Now();
            XElement ret = new XElement(kind + "Ret",
                new XElement(isTxn ? "TxnID" : "ListID", NewId()),
                new XElement("TimeCreated", stamp),
                new XElement("TimeModified", stamp),
                new XElement("EditSequence", NewEditSequence(null)),
                add.Elements().Select(e => Copy(kind, e, null)));
            if (isTxn)
            {
                if (ret.Element("TxnDate") == null)
                {
                    ret.Element("EditSequence").AddAfterSelf(new XElement("TxnDate", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                }
                SetTotal(kind, ret);
            }
            else
            {
                SetName(kind, ret);
                if (ret.Element("IsActive") == null)
                {
                    ret.Add(new XElement("IsActive", "true"));
                }
            }
            doc.Root.Element(Containers[kind]).Add(ret);
            return ret;
        }

        /// <summary>
        /// Changes the fields a *Mod element names (lines replace all lines) when its EditSequence is current.
        /// </summary>
        private XElement Mod(string kind, XElement mod)
        {
            string idName = IsTxn(kind) ? "TxnID" : "ListID";
            string id = (string)mod.Element(idName);
            XElement ret = Records(kind).FirstOrDefault(r => (string)r.Element(idName) == id);
            if (ret == null)
            {
                throw new QBStatusException(3120, "Object \"" + id + "\" specified in the request cannot be found.");
            }
            if ((string)mod.Element("EditSequence") != (string)ret.Element("EditSequence"))
            {
                throw new QBStatusException(3200, "The provided edit sequence \"" + (string)mod.Element("EditSequence") + "\" is out-of-date.");
            }
            // The changes go to a copy, so a request that fails leaves the record as it was.
            XElement changed = new XElement(ret);
            foreach (IGrouping<XName, XElement> field in mod.Elements().Where(e => e.Name != idName && e.Name != "EditSequence").GroupBy(e => e.Name))
            {
                List<XElement> values = field.Select(e => Copy(kind, e, null)).ToList();
                List<XElement> old = changed.Elements(values[0].Name).ToList();
                if (old.Count > 0)
                {
                    old[0].AddBeforeSelf(values);
                    old.Remove();
                }
                else
                {
                    changed.Add(values);
                }
            }
            if (IsTxn(kind))
            {
                SetTotal(kind, changed);
            }
            else
            {
                SetName(kind, changed);
            }
            changed.SetElementValue("TimeModified", Now());
            changed.SetElementValue("EditSequence", NewEditSequence(ret));
            ret.ReplaceWith(changed);
            return changed;
        }

        /// <summary>
        /// Copies one request field into a *Ret: *LineAdd/*LineMod become *LineRet, references get ListID and
        /// FullName, and 1/0 flags become true/false.
        /// </summary>
        private XElement Copy(string kind, XElement field, string line)
        {
            string name = field.Name.LocalName;
            if (name.EndsWith("LineAdd") || name.EndsWith("LineMod"))
            {
                string lineName = name.Substring(0, name.Length - 3);
                string lineId = (string)field.Element("TxnLineID");
                return new XElement(lineName + "Ret",
                    new XElement("TxnLineID", string.IsNullOrEmpty(lineId) || lineId == "-1" ? NewId() : lineId),
                    field.Elements().Where(e => e.Name != "TxnLineID").Select(e => Copy(kind, e, lineName)));
            }
            if (RefKinds.ContainsKey(name))
            {
                return Resolve(kind, line, field);
            }
            if (name.StartsWith("Is") && (field.Value == "1" || field.Value == "0"))
            {
                return new XElement(name, field.Value == "1" ? "true" : "false");
            }
            return new XElement(field);
        }

        /// <summary>
        /// Finds the record a reference names by ListID or FullName, or fails with 3140 quoting the name.
        /// </summary>
        private XElement Resolve(string kind, string line, XElement reference)
        {
            string name = reference.Name.LocalName;
            string listId = (string)reference.Element("ListID");
            string fullName = (string)reference.Element("FullName");
            XElement target = (RefKinds[name] ?? new[] { kind }).SelectMany(Records)
                .FirstOrDefault(r => listId != null ? (string)r.Element("ListID") == listId : Same((string)r.Element("FullName"), fullName));
            if (target == null)
            {
                string label;
                if (!RefLabels.TryGetValue(line + "/" + name, out label) && !RefLabels.TryGetValue(name, out label))
                {
                    label = kind;
                }
                throw new QBStatusException(3140, "There is an invalid reference to QuickBooks " + label + " \"" + (fullName ?? listId) + "\" in the " + kind + ".");
            }
            return new XElement(name, new XElement("ListID", (string)target.Element("ListID")), new XElement("FullName", (string)target.Element("FullName")));
        }

        /// <summary>
        /// Sets a list record's FullName ("Parent:Name" under a ParentRef) and Sublevel; fails with 3100 when
        /// the name is taken. Customers and vendors share their names, as in QuickBooks.
        /// </summary>
        private void SetName(string kind, XElement ret)
        {
            string name = (string)ret.Element("Name") ?? "";
            XElement parent = ret.Element("ParentRef");
            string fullName = parent == null ? name : (string)parent.Element("FullName") + ":" + name;
            string[] kinds = kind == "Customer" || kind == "Vendor" ? new[] { "Customer", "Vendor" } : new[] { kind };
            if (kinds.SelectMany(Records).Any(r => r != ret && (string)r.Element("ListID") != (string)ret.Element("ListID") && Same((string)r.Element("FullName"), fullName)))
            {
                throw new QBStatusException(3100, "The name \"" + fullName + "\" of the list element is already in use.");
            }
            if (ret.Element("FullName") == null)
            {
                ret.Element("Name").AddAfterSelf(new XElement("FullName", fullName));
            }
            ret.SetElementValue("FullName", fullName);
            if (kind == "Customer" || kind == "Account")
            {
                ret.SetElementValue("Sublevel", fullName.Count(c => c == ':'));
            }
        }

        /// <summary>
        /// A check's Amount and a deposit's DepositTotal are the sum of its lines' amounts.
        /// </summary>
        private static void SetTotal(string kind, XElement ret)
        {
            List<XElement> lines = ret.Elements().Where(e => e.Name.LocalName.EndsWith("LineRet")).ToList();
            if (lines.Count == 0)
            {
                return;
            }
            string totalName = kind == "Deposit" ? "DepositTotal" : "Amount";
            string total = lines.Sum(l => decimal.Parse((string)l.Element("Amount") ?? "0", CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture);
            if (ret.Element(totalName) == null)
            {
                lines[0].AddBeforeSelf(new XElement(totalName, total));
            }
            ret.SetElementValue(totalName, total);
        }

        /// <summary>
        /// Answers a query: filters, IncludeLineItems, IncludeRetElement, MaxReturned and iterators.
        /// </summary>
        private List<object> Query(XElement rq, params string[] kinds)
        {
            string iterator = (string)rq.Attribute("iterator");
            string iteratorId = iterator == "Continue" ? (string)rq.Attribute("iteratorID") : "{" + Guid.NewGuid() + "}";
            List<XElement> found;
            if (iterator == "Continue")
            {
                if (!iterators.TryGetValue(iteratorId, out found))
                {
                    throw new QBStatusException(-1, "The iterator \"" + iteratorId + "\" has no more records.");
                }
                iterators.Remove(iteratorId);
            }
            else
            {
                found = kinds.SelectMany(Records).Where(r => Matches(r, rq)).ToList();
            }
            int max = rq.Element("MaxReturned") != null ? int.Parse(rq.Element("MaxReturned").Value) : int.MaxValue;
            List<object> result = new List<object>();
            List<XElement> rest = found.Skip(max).ToList();
            if (iterator != null)
            {
                result.Add(new XAttribute("iteratorRemainingCount", rest.Count));
                result.Add(new XAttribute("iteratorID", iteratorId));
                if (rest.Count > 0)
                {
                    iterators[iteratorId] = rest;
                }
            }
            result.AddRange(found.Take(max).Select(r => Shape(r, rq)));
            return result;
        }

        /// <summary>
        /// True when a record passes every filter the query sends.
        /// </summary>
        private static bool Matches(XElement r, XElement rq)
        {
            XElement idFilter = rq.Elements().FirstOrDefault(e => e.Name == "ListID" || e.Name == "TxnID");
            if (idFilter != null)
            {
                return rq.Elements(idFilter.Name).Any(e => e.Value == (string)r.Element(idFilter.Name));
            }
            List<string> names = rq.Elements("FullName").Select(e => e.Value).ToList();
            if (names.Count > 0)
            {
                return names.Any(n => Same(n, (string)r.Element("FullName")));
            }
            string active = (string)rq.Element("ActiveStatus") ?? "ActiveOnly";
            if (r.Element("IsActive") != null && active != "All" && ((string)r.Element("IsActive") == "true") != (active == "ActiveOnly"))
            {
                return false;
            }
            XElement nameFilter = rq.Element("NameFilter");
            if (nameFilter != null)
            {
                string fullName = ((string)r.Element("FullName") ?? "").ToUpperInvariant();
                string part = ((string)nameFilter.Element("Name") ?? "").ToUpperInvariant();
                string criterion = (string)nameFilter.Element("MatchCriterion");
                if (!(criterion == "StartsWith" ? fullName.StartsWith(part) : criterion == "EndsWith" ? fullName.EndsWith(part) : fullName.Contains(part)))
                {
                    return false;
                }
            }
            foreach (string field in new[] { "AccountType", "TxnDelType" })
            {
                List<string> wanted = rq.Elements(field).Select(e => e.Value).ToList();
                if (wanted.Count > 0 && !wanted.Contains((string)r.Element(field)))
                {
                    return false;
                }
            }
            return InRange(r, "TimeModified", rq, "FromModifiedDate", "ToModifiedDate")
                && InRange(r, "TxnDate", rq, "FromTxnDate", "ToTxnDate")
                && InRange(r, "TimeDeleted", rq, "FromDeletedDate", "ToDeletedDate");
        }

        /// <summary>
        /// Compares a record's date with the query's From/To dates, sent directly or inside a *RangeFilter.
        /// A To date without a time takes in the whole day.
        /// </summary>
        private static bool InRange(XElement r, string field, XElement rq, string fromName, string toName)
        {
            string from = (string)rq.Descendants(fromName).FirstOrDefault();
            string to = (string)rq.Descendants(toName).FirstOrDefault();
            if (from == null && to == null)
            {
                return true;
            }
            if (r.Element(field) == null)
            {
                return false;
            }
            DateTime value = ParseDate(r.Element(field).Value);
            return (from == null || value >= ParseDate(from))
                && (to == null || value <= (to.Contains("T") ? ParseDate(to) : ParseDate(to).AddDays(1).AddTicks(-1)));
        }

        /// <summary>
        /// The answer's copy of a record: line items only with IncludeLineItems, and only the IncludeRetElement
        /// fields when any are named.
        /// </summary>
        private static XElement Shape(XElement r, XElement rq)
        {
            XElement ret = new XElement(r);
            string lines = (string)rq.Element("IncludeLineItems");
            if (lines != "true" && lines != "1")
            {
                ret.Elements().Where(e => e.Name.LocalName.EndsWith("LineRet")).Remove();
            }
            List<string> keep = rq.Elements("IncludeRetElement").Select(e => e.Value).ToList();
            if (keep.Count > 0)
            {
                ret.Elements().Where(e => !keep.Contains(e.Name.LocalName)).Remove();
            }
            return ret;
        }

        /// <summary>
        /// Applies the hand-edit rules to the company just read, against old (the company in memory, null at
        /// first): completes records without TimeModified, marks records that differ from old modified now, and
        /// turns checks and deposits moved into DeletedTxns, or gone since old, into TxnDeletedRets deleted now.
        /// Returns whether anything changed.
        /// </summary>
        private bool CompleteRecords(XDocument old)
        {
            bool changed = false;
            XElement deleted = doc.Root.Element("DeletedTxns");
            foreach (XElement moved in deleted.Elements().Where(e => e.Name != "TxnDeletedRet").ToList())
            {
                moved.ReplaceWith(Deleted(moved));
                changed = true;
            }
            foreach (string kind in Containers.Keys.Where(k => k != "TxnDeleted"))
            {
                string idName = IsTxn(kind) ? "TxnID" : "ListID";
                List<XElement> before = old == null ? new List<XElement>() : old.Root.Element(Containers[kind]).Elements(kind + "Ret").ToList();
                foreach (XElement r in Records(kind).ToList())
                {
                    XElement mine = before.FirstOrDefault(b => (string)b.Element(idName) == (string)r.Element(idName));
                    if (r.Element("TimeModified") == null)
                    {
                        string stamp = Now();
                        string id = (string)r.Element(idName) ?? NewId();
                        string created = (string)r.Element("TimeCreated") ?? stamp;
                        string sequence = NewEditSequence(mine ?? r);
                        r.Elements().Where(e => e.Name == idName || e.Name == "TimeCreated" || e.Name == "EditSequence").Remove();
                        r.AddFirst(new XElement(idName, id), new XElement("TimeCreated", created), new XElement("TimeModified", stamp), new XElement("EditSequence", sequence));
                        if (!IsTxn(kind) && r.Element("FullName") == null)
                        {
                            SetName(kind, r);
                        }
                        if (!IsTxn(kind) && r.Element("IsActive") == null)
                        {
                            r.Add(new XElement("IsActive", "true"));
                        }
                        changed = true;
                    }
                    else if (old != null && (mine == null || Content(mine) != Content(r)))
                    {
                        r.SetElementValue("TimeModified", Now());
                        r.SetElementValue("EditSequence", NewEditSequence(mine ?? r));
                        if (!IsTxn(kind))
                        {
                            SetName(kind, r);
                        }
                        changed = true;
                    }
                }
                foreach (XElement gone in before.Where(b => IsTxn(kind) && !Records(kind).Concat(deleted.Elements()).Any(r => (string)r.Element("TxnID") == (string)b.Element("TxnID"))).ToList())
                {
                    deleted.Add(Deleted(gone));
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// The TxnDeletedRet of a check or deposit deleted now.
        /// </summary>
        private static XElement Deleted(XElement txn)
        {
            return new XElement("TxnDeletedRet", new XElement("TxnDelType", txn.Name.LocalName.Replace("Ret", "")), txn.Element("TxnID"),
                txn.Element("TimeCreated"), new XElement("TimeDeleted", Now()), txn.Element("RefNumber"));
        }

        /// <summary>
        /// A record's content without TimeModified and EditSequence, to see whether a person edited it.
        /// </summary>
        private static string Content(XElement r)
        {
            XElement copy = new XElement(r);
            copy.Elements().Where(e => e.Name == "TimeModified" || e.Name == "EditSequence").Remove();
            return copy.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The records of one kind, e.g. Checks/CheckRet.
        /// </summary>
        private IEnumerable<XElement> Records(string kind)
        {
            return doc.Root.Element(Containers[kind]).Elements(kind + "Ret");
        }

        private static bool IsTxn(string kind)
        {
            return kind == "Check" || kind == "Deposit";
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new ListID, TxnID or TxnLineID shaped like QuickBooks': a hex serial above every id in the file,
        /// a dash and the time.
        /// </summary>
        private string NewId()
        {
            lastId++;
            return lastId.ToString("X8") + "-" + DateTimeOffset.Now.ToUnixTimeSeconds();
        }

        /// <summary>
        /// The time in seconds, always above the record's previous EditSequence.
        /// </summary>
        private static string NewEditSequence(XElement old)
        {
            long sequence = DateTimeOffset.Now.ToUnixTimeSeconds();
            long previous;
            if (old != null && long.TryParse((string)old.Element("EditSequence"), out previous) && previous >= sequence)
            {
                sequence = previous + 1;
            }
            return sequence.ToString(CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            doc.Save(path);
            lastWrite = File.GetLastWriteTimeUtc(path);
        }
    }
}
