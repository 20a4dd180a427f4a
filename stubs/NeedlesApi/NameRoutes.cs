// Stand-in for the case-management web service: names, cases, the name queue and name links.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace NeedlesApi
{
    public partial class ApiServer
    {
        #region Rendering

        JObject FindById(string table, string id)
        {
            return Table(table).Children<JObject>().FirstOrDefault(o => Str(o, "Id") == id);
        }

        /// <summary>
        /// A stored name as the program reads it: for the name queue and searches (MdlParty) the
        /// prefix is its title and NameExternalLink a list; for requests (MdlTransactionNames) the
        /// prefix is the prefix record and ExtLinks the name's links.
        /// </summary>
        JObject RenderName(string nameId, bool forRequest)
        {
            JObject stored = FindById("Names", nameId);
            if (stored == null)
                return null;
            JObject name = (JObject)stored.DeepClone();
            string prefixId = Str(name, "PrefixId");
            name.Remove("PrefixId");
            JObject prefix = Data["MiniDirectories"]["Prefix"].Children<JObject>().FirstOrDefault(p => Str(p, "Id") == prefixId);
            if (forRequest)
            {
                name["Prefix"] = prefix == null ? JValue.CreateNull() : prefix.DeepClone();
                name["ExtLinks"] = new JArray(LinksOf(nameId, null).Select(RenderLink));
            }
            else
            {
                name["Prefix"] = prefix == null ? null : Str(prefix, "Title");
                name["NameExternalLink"] = new JArray();
            }
            return name;
        }

        /// <summary> A name link with LinkedEntityId and the linked name's kind and addresses. </summary>
        JObject RenderLink(JObject stored)
        {
            JObject link = (JObject)stored.DeepClone();
            string nameId = Str(link, "NameId");
            JObject name = FindById("Names", nameId);
            link["LinkedEntityId"] = nameId;
            if (name != null)
            {
                var addresses = (Get(name, "Addresses") as JArray ?? new JArray()).Children<JObject>().ToList();
                Func<string, JToken> address = type => addresses.FirstOrDefault(a => Str(a, "AddressType") == type);
                link["Name"] = new JObject(
                    new JProperty("Id", nameId),
                    new JProperty("IsPerson", Get(name, "IsPerson")),
                    new JProperty("FullName", FullName(name)),
                    new JProperty("HomeAddress", address("Home")),
                    new JProperty("BusinessAddress", address("Business")));
            }
            return link;
        }

        /// <summary> The name's links, only those of company companyId when it is given. </summary>
        IEnumerable<JObject> LinksOf(string nameId, string companyId)
        {
            return Table("NameLinks").Children<JObject>().Where(l => Str(l, "NameId") == nameId
                && (string.IsNullOrEmpty(companyId) || Str(l, "ExtProgramId") == companyId));
        }

        /// <summary> "Last, First Middle" as the program shows it; an organisation's name is its LastName. </summary>
        static string FullName(JToken name)
        {
            if (name == null || name.Type == JTokenType.Null)
                return "";
            string first = ((Str(name, "FirstName") ?? "").Trim() + " " + (Str(name, "MiddleName") ?? "").Trim()).Trim();
            string last = (Str(name, "LastName") ?? "").Trim();
            return first.Length == 0 ? last : last + ", " + first;
        }

        JObject CaseBasic(string caseId)
        {
            JObject found = caseId == null ? null : FindById("Cases", caseId);
            return found == null ? null : new JObject(
                new JProperty("Id", Str(found, "Id")),
                new JProperty("CaseNumber", Str(found, "CaseNumber")),
                new JProperty("CaseName", Str(found, "CaseName")));
        }

        static bool Contains(string text, string part)
        {
            return (text ?? "").IndexOf(part ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Search and name queue

        /// <summary>
        /// GET /Quickbooks/search/name/{text}: names whose full name contains text;
        /// /Quickbooks/search/case/{number}: the parties of cases whose number contains it. Links are
        /// those of company companyid when given.
        /// </summary>
        JToken Search(string type, string text, NameValueCollection query)
        {
            string companyId = query["companyid"];
            if (type == "name")
            {
                var found = Table("Names").Children<JObject>()
                    .Where(n => Contains(FullName(n), text) || Contains(Str(n, "FirstName") + " " + Str(n, "LastName"), text))
                    .OrderBy(n => FullName(n), StringComparer.OrdinalIgnoreCase)
                    .Select(n => new JObject(
                        new JProperty("NameBasicWithProvider", RenderName(Str(n, "Id"), false)),
                        new JProperty("NameExternalLinks", new JArray(LinksOf(Str(n, "Id"), companyId).Select(RenderLink)))));
                return Page(found, query);
            }
            if (type == "case")
            {
                var found = Table("Cases").Children<JObject>()
                    .Where(c => Contains(Str(c, "CaseNumber"), text))
                    .Select(c => new JObject(
                        new JProperty("CaseBasic", CaseBasic(Str(c, "Id"))),
                        new JProperty("PartyNames", new JArray(((JArray)c["PartyNameIds"]).Select(id => new JObject(
                            new JProperty("PartyName", RenderName((string)id, false)),
                            new JProperty("NameExternalLink", new JArray(LinksOf((string)id, companyId).Select(RenderLink)))))))));
                return Page(found, query);
            }
            throw new ApiException(404, "Unknown search type " + type);
        }

        /// <summary>
        /// GET /Quickbooks/namequeue: queued names with their case and their link (of company
        /// companyid when given, otherwise the first one).
        /// </summary>
        JToken GetNameQueue(NameValueCollection query)
        {
            string companyId = query["companyid"];
            var items = Table("NameQueue").Children<JObject>().Select(q =>
            {
                JObject link = LinksOf(Str(q, "NameId"), companyId).FirstOrDefault();
                return new JObject(
                    new JProperty("Id", Str(q, "Id")),
                    new JProperty("NameBasicWithProvider", RenderName(Str(q, "NameId"), false)),
                    new JProperty("NameExternalLink", link == null ? null : RenderLink(link)),
                    new JProperty("CaseBasic", CaseBasic(Str(q, "CaseId"))));
            });
            return Page(items, query);
        }

        /// <summary>
        /// DELETE /Quickbooks/namequeue with a JSON array of ids: queue entry ids, or name ids (the
        /// vendor code sends the name's id), leave the queue.
        /// </summary>
        JToken DeleteNameQueue(string body)
        {
            HashSet<string> ids = new HashSet<string>(ParseArray(body).Select(t => (string)t));
            JArray queue = Table("NameQueue");
            var gone = queue.Children<JObject>().Where(q => ids.Contains(Str(q, "Id")) || ids.Contains(Str(q, "NameId"))).ToList();
            gone.ForEach(q => q.Remove());
            Save();
            return new JObject(new JProperty("Deleted", gone.Count));
        }

        #endregion

        #region Name links

        /// <summary> GET /Quickbooks/namelinks?ExternalObjectId=&amp;linkType=: a bare array of links. </summary>
        JToken GetNameLinks(NameValueCollection query)
        {
            string objectId = query["ExternalObjectId"];
            string linkType = query["linkType"];
            return new JArray(Table("NameLinks").Children<JObject>()
                .Where(l => (string.IsNullOrEmpty(objectId) || Str(l, "ExternalObjectId") == objectId)
                    && (string.IsNullOrEmpty(linkType) || Str(l, "LinkType") == linkType))
                .Select(RenderLink));
        }

        /// <summary>
        /// POST /Quickbooks/namelinks {nameExternalLinks:[...]}: adds each link, or replaces the
        /// name's link of the same company and type.
        /// </summary>
        JToken AddNameLinks(string body)
        {
            JArray links = Get(JObject.Parse(body), "nameExternalLinks") as JArray;
            if (links == null)
                throw new ApiException(400, "nameExternalLinks is required.");
            JArray stored = Table("NameLinks");
            JArray result = new JArray();
            foreach (JObject link in links.Children<JObject>())
            {
                if (FindById("Names", Str(link, "NameId")) == null)
                    throw new ApiException(404, "No name " + Str(link, "NameId"));
            }
            foreach (JObject link in links.Children<JObject>())
            {
                JObject existing = LinksOf(Str(link, "NameId"), Str(link, "ExtProgramId")).FirstOrDefault(l => Str(l, "LinkType") == Str(link, "LinkType"));
                if (existing == null)
                {
                    existing = new JObject(new JProperty("Id", NewId()));
                    stored.Add(existing);
                }
                CopyLinkFields(link, existing);
                result.Add(RenderLink(existing));
            }
            Save();
            return result;
        }

        /// <summary>
        /// PUT /Quickbooks/namelinks {ItemsToUpdate:[link with Id], ItemsToDelete:[link ids]}.
        /// </summary>
        JToken UpdateNameLinks(string body)
        {
            JObject rq = JObject.Parse(body);
            var updates = (Get(rq, "ItemsToUpdate") as JArray ?? new JArray()).Children<JObject>().ToList();
            var deletes = (Get(rq, "ItemsToDelete") as JArray ?? new JArray()).Select(t => (string)t).ToList();
            foreach (string id in updates.Select(u => Str(u, "Id")).Concat(deletes))
            {
                if (FindById("NameLinks", id) == null)
                    throw new ApiException(404, "No name link " + id);
            }
            foreach (JObject update in updates)
                CopyLinkFields(update, FindById("NameLinks", Str(update, "Id")));
            foreach (string id in deletes)
                FindById("NameLinks", id).Remove();
            Save();
            return new JObject(new JProperty("Updated", updates.Count), new JProperty("Deleted", deletes.Count));
        }

        static void CopyLinkFields(JObject from, JObject to)
        {
            foreach (string field in new[] { "NameId", "LinkType", "ExternalObjectId", "EditSequenceKey", "ExtProgramType", "ExtProgramId", "SyncOption", "SyncStatus" })
            {
                JToken value = Get(from, field);
                if (value != null && value.Type != JTokenType.Null)
                    to[field] = value.DeepClone();
            }
        }

        /// <summary>
        /// PUT /Quickbooks/Integrator/Name/{ListId}?ExtProgramId=: the name linked to that
        /// QuickBooks record takes the body's Name fields (names, prefix, addresses merged by Id or
        /// type, phones and online accounts replaced).
        /// </summary>
        JToken UpdateLinkedName(string listId, string company, string body)
        {
            JObject link = Table("NameLinks").Children<JObject>().FirstOrDefault(l => Str(l, "ExternalObjectId") == listId
                && (string.IsNullOrEmpty(company) || Str(l, "ExtProgramId") == company));
            if (link == null)
                throw new ApiException(404, "No name is linked to " + listId);
            JObject name = FindById("Names", Str(link, "NameId"));
            JObject update = Get(JObject.Parse(body), "Name") as JObject;
            if (name == null || update == null)
                throw new ApiException(400, "Name is required.");
            foreach (string field in new[] { "PrefixId", "FirstName", "MiddleName", "LastName" })
            {
                JToken value = Get(update, field);
                if (value != null && value.Type != JTokenType.Null)
                    name[field] = value.DeepClone();
            }
            JArray addresses = Get(name, "Addresses") as JArray;
            if (addresses == null)
                name["Addresses"] = addresses = new JArray();
            foreach (JObject address in (Get(update, "Addresses") as JArray ?? new JArray()).Children<JObject>())
            {
                JObject target = addresses.Children<JObject>().FirstOrDefault(a => !string.IsNullOrEmpty(Str(address, "Id")) && Str(a, "Id") == Str(address, "Id"))
                    ?? addresses.Children<JObject>().FirstOrDefault(a => Str(a, "AddressType") == Str(address, "AddressType"));
                if (target == null)
                {
                    addresses.Add(target = new JObject(new JProperty("Id", NewId())));
                }
                foreach (JProperty field in address.Properties().Where(p => p.Name != "Id" && p.Value.Type != JTokenType.Null))
                    target[field.Name] = field.Value.DeepClone();
                if ((bool?)Get(address, "Default") == true)
                {
                    foreach (JObject other in addresses.Children<JObject>().Where(a => a != target))
                        other["Default"] = false;
                }
            }
            foreach (string list in new[] { "Phones", "OnlineAccounts" })
            {
                if (Get(update, list) is JArray)
                    name[list] = Get(update, list).DeepClone();
            }
            Save();
            return RenderName(Str(name, "Id"), false);
        }

        #endregion
    }
}
