/*
 * Keeps QuickBooks customers and jobs in step with the names of the web service, in both
 * directions. Going out, the two party overloads of QBAddUpdateCustomer turn a party into an
 * MdlQBEntity with ToQBCustomer and look it up by ListID or full name through GetCustomer. They
 * then send it with the entity overload, which builds a CustomerAdd or CustomerMod request, and
 * status 3100 leads to up to two retry names built by Common. Coming in, CustomerQuery pages
 * through recently modified customers and, for each one linked to this company, posts a name
 * update built by ReadName or removes the link. Every request goes through QBConnection, so a
 * session must already be open there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using QBNeedles.Needles;
using Newtonsoft.Json;

namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// The customer side of QBVendors: parties become customers, and a party's case a job
    /// "Party:Case" under its customer. Customers are linked to names with LinkType 1.
    /// </summary>
    public class QBCustomers
    {
        /// <summary>
        /// Every customer and job whose full name contains searchName (all of them for a blank one).
        /// </summary>
        public List<MdlQBEntity> SearchCustomer(string searchName)
        {
            List<MdlQBEntity> qbCustomers = new List<MdlQBEntity>();
            XmlDocument inputXmlDoc = QBConnection.NewRequest("CustomerQueryRq");
            XmlNode custQueryRq = inputXmlDoc.GetElementsByTagName("CustomerQueryRq").Item(0);
            // The ?? catches a null searchName, so the Trim calls below only ever see a non-null
            // value; a blank name adds no NameFilter at all.
            if (!string.IsNullOrEmpty((searchName ?? "").Trim()))
            {
                XmlElement nameFilter = inputXmlDoc.CreateElement("NameFilter");
                custQueryRq.AppendChild(nameFilter);
                nameFilter.AppendChild(MakeSimpleElem(inputXmlDoc, "MatchCriterion", "Contains"));
                nameFilter.AppendChild(MakeSimpleElem(inputXmlDoc, "Name", searchName.Trim()));
            }
            // IncludeRetElement limits each CustomerRet to these fields, so address, phone and
            // contact fields of the returned entities stay null.
            foreach (string field in new[] { "ListID", "EditSequence", "Name", "FullName", "IsActive", "CompanyName", "FirstName", "MiddleName", "LastName" })
            {
                custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", field));
            }

            XmlNode custQueryRs = QBConnection.Send(inputXmlDoc, "CustomerQueryRs");
            // A missing response or a negative status gives an empty list; a status of 0 or above
            // is read, and whatever CustomerRet nodes are present are taken.
            if (custQueryRs != null && Convert.ToInt32(custQueryRs.Attributes.GetNamedItem("statusCode").Value) >= 0)
            {
                foreach (XmlNode custRet in custQueryRs.SelectNodes("./CustomerRet"))
                {
                    // IsActive is false when the element is missing; EntityType is "Customer" for
                    // jobs as well as top-level customers.
                    qbCustomers.Add(new MdlQBEntity
                    {
                        EntityType = "Customer",
                        ListID = Text(custRet, "ListID"),
                        EditSequence = Text(custRet, "EditSequence"),
                        Name = Text(custRet, "Name"),
                        FullName = Text(custRet, "FullName"),
                        IsActive = Text(custRet, "IsActive") != null && Convert.ToBoolean(Text(custRet, "IsActive")),
                        CompanyName = Text(custRet, "CompanyName"),
                        FirstName = Text(custRet, "FirstName"),
                        MiddleName = Text(custRet, "MiddleName"),
                        LastName = Text(custRet, "LastName")
                    });
                }
            }
            return qbCustomers;
        }

        /// <summary>
        /// Looks up a customer or job by its full name ("Party:Case" for a job). StatusCode 0 with
        /// APIType "Q" when found; -100 and the message on an exception.
        /// </summary>
        public QBAPIResponse GetCustomerByName(string fullName)
        {
            return GetCustomer("FullName", fullName);
        }

        /// <summary>
        /// Same as GetCustomerByName, by ListID.
        /// </summary>
        public QBAPIResponse GetCustomerByListId(string listId)
        {
            return GetCustomer("ListID", listId);
        }

        /// <summary>
        /// Pushes a name of the name queue to QuickBooks as a customer (mirrors
        /// QBVendors.QBAddUpdateVendor(MdlParty, ...)): qbListId given updates that customer,
        /// otherwise a customer of the same name is updated or a new one added, with the retry names
        /// after status 3100. Returns a LinkType 1 link when a customer was added or updated, null
        /// otherwise.
        /// </summary>
        public MdlNameExternalLink QBAddUpdateCustomer(MdlParty party, string qbListId, BackgroundWorker bgWorker, int index)
        {
            // Stays null unless a customer is added or updated, so a null result tells the caller
            // there is no link to post.
            MdlNameExternalLink nameLink = null;
            try
            {
                // A person is keyed by FullName and an organisation by LastName, cut to 41
                // characters; ToQBCustomer uses this as both the customer Name and its Addr1.
                string partyName = Common.Truncate(party.IsPerson ? party.FullName : party.LastName, 41);
                MdlQBEntity qbCustomer = ToQBCustomer(party, partyName, Convert.ToString(party.Prefix));
                // With an empty qbListId the ListID is left empty here, so the entity overload
                // adds unless the name lookup below fills it in.
                qbCustomer.ListID = qbListId;

                // With a ListID the customer is sent at once (a modify if QuickBooks still knows
                // that ListID, an add otherwise); without one the name is looked up first.
                QBAPIResponse customerResponse = string.IsNullOrEmpty(qbListId) ? GetCustomerByName(qbCustomer.Name) : QBAddUpdateCustomer(qbCustomer);
                if (string.IsNullOrEmpty(qbListId))
                {
                    // A found name gives its ListID to the entity, which turns the send into a
                    // CustomerMod of that customer, so APIType comes back "U" rather than "A".
                    if (customerResponse.StatusCode == 0) qbCustomer.ListID = customerResponse.QBRecordID;
                    customerResponse = QBAddUpdateCustomer(qbCustomer);
                }
                // After 3100 the first retry name from Common.FormatPartyName and the party's
                // ReferenceID is sent straight away, without the lookup the other overload does
                // first; only the second retry name is looked up before it is added.
                if (customerResponse.StatusCode == 3100)
                {
                    qbCustomer.Name = Common.FormatPartyName(partyName, party.ReferenceID);
                    customerResponse = QBAddUpdateCustomer(qbCustomer);
                    if (customerResponse.StatusCode == 3100)
                    {
                        qbCustomer.Name = Common.FormatPartyNameAddTwice(partyName, party.ReferenceID);
                        // A found second retry name leaves APIType "Q", which is reported as
                        // already existing and returns no link.
                        customerResponse = GetCustomerByName(qbCustomer.Name);
                        if (customerResponse.StatusCode != 0)
                        {
                            customerResponse = QBAddUpdateCustomer(qbCustomer);
                        }
                    }
                }
                // From here partyName is the name actually used, so progress messages show the
                // retry name when one was taken.
                partyName = qbCustomer.Name;

                // Only the item with index 0 reports its name as a progress line before the
                // result.
                if (index == 0) bgWorker.ReportProgress(index, partyName);
                if (customerResponse.StatusCode == 0)
                {
                    // Only "A" and "U" build a link; "Q" can only come from the second-retry
                    // lookup.
                    if (customerResponse.APIType == "A" || customerResponse.APIType == "U")
                    {
                        bgWorker.ReportProgress(index, "Customer " + ((customerResponse.APIType == "A") ? "added" : "updated") + " Successfully");
                        nameLink = NewLink(party.Id, customerResponse.QBRecordID);
                    }
                    else if (customerResponse.APIType == "Q")
                    {
                        bgWorker.ReportProgress(index, "Customer " + partyName + " already exist in QuickBooks");
                    }
                }
                else
                {
                    bgWorker.ReportProgress(index, "Error in Customer");
                    bgWorker.ReportProgress(index, customerResponse.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and logged but not rethrown, and the method returns null
                // because nameLink is set only at the last step of the success branch.
                bgWorker.ReportProgress(index, "Error:");
                bgWorker.ReportProgress(index, ex.Message);
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return nameLink;
        }

        /// <summary>
        /// The customer of a check or deposit party, or with a caseNumber its job "Party:Case" (named
        /// as QBEntity.GetQBNameId names them). The linked customer is used first, then one of the
        /// same name; otherwise the customer is added (retry names after 3100), linked and taken off
        /// the name queue. A missing job is added under the customer. Exceptions become -100.
        /// </summary>
        public QBAPIResponse QBAddUpdateCustomer(MdlTransactionNames party, string caseNumber, BackgroundWorker bgWorker, int index)
        {
            QBAPIResponse customerResponse = new QBAPIResponse();
            try
            {
                string partyName = Common.Truncate(party.IsPerson ? party.FullName : party.LastName, 41);
                // The salutation comes from the "Title" entry of the party's Prefix dictionary; a
                // missing dictionary or key sends none.
                string prefix = (party.Prefix != null && party.Prefix.ContainsKey("Title")) ? Convert.ToString(party.Prefix["Title"]) : null;
                MdlQBEntity qbCustomer = ToQBCustomer(party, partyName, prefix);

                // -1 marks the customer as not yet found, so the name lookup below runs when there
                // is no usable link.
                customerResponse.StatusCode = -1;
                // Only a link for the current company (Settings.QBCompanyName) with LinkType
                // Customer counts, and the first such link is used.
                MdlNameExternalLink externalLink = party.ExtLinks == null ? null :
                    party.ExtLinks.Where(st => st.ExtProgramId == Common.Settings.QBCompanyName && st.LinkType == (int)LinkType.Customer).FirstOrDefault();
                if (externalLink != null && !string.IsNullOrEmpty(externalLink.ExternalObjectId))
                {
                    // Any status other than 0 from the ListID lookup falls through to the name
                    // lookup.
                    customerResponse = GetCustomerByListId(externalLink.ExternalObjectId);
                }
                if (customerResponse.StatusCode != 0)
                {
                    // A customer found by name is used as it is: it is not updated and no new link
                    // is posted for it.
                    customerResponse = GetCustomerByName(partyName);
                    if (customerResponse.StatusCode != 0)
                    {
                        // ToQBCustomer sets no ListID, so this send and each retry below is a
                        // CustomerAdd.
                        customerResponse = QBAddUpdateCustomer(qbCustomer);
                        // Each retry name is looked up first, so a customer added by an earlier
                        // retry is reused.
                        if (customerResponse.StatusCode == 3100)
                        {
                            qbCustomer.Name = Common.FormatPartyName(partyName, party.ReferenceID);
                            customerResponse = GetCustomerByName(qbCustomer.Name);
                            if (customerResponse.StatusCode != 0)
                            {
                                customerResponse = QBAddUpdateCustomer(qbCustomer);
                                if (customerResponse.StatusCode == 3100)
                                {
                                    qbCustomer.Name = Common.FormatPartyNameAddTwice(partyName, party.ReferenceID);
                                    customerResponse = GetCustomerByName(qbCustomer.Name);
                                    if (customerResponse.StatusCode != 0)
                                    {
                                        customerResponse = QBAddUpdateCustomer(qbCustomer);
                                    }
                                }
                            }
                        }
                        // Only an add made here (APIType "A") posts a link and removes the party
                        // from the name queue; a customer found by lookup ("Q") does neither.
                        if (customerResponse.StatusCode == 0 && customerResponse.APIType == "A")
                        {
                            bgWorker.ReportProgress(index, "Customer added Successfully");
                            // The link takes its values from NewLink, so CustomerQuery will later
                            // carry changes to this customer back to the name.
                            Names namesController = new Names();
                            MdlPostNewNameLink nameItems = new MdlPostNewNameLink();
                            nameItems.nameExternalLinks = new List<MdlNameExternalLink> { NewLink(party.Id, customerResponse.QBRecordID) };
                            // A refused link post leaves the party queued.
                            if (namesController.AddNameLink(nameItems).IsSuccessStatusCode)
                                namesController.DeleteNameQueue(new List<string> { party.Id });
                        }
                    }
                }

                // Job step, run only when a customer was resolved and a caseNumber is given; the
                // parent's FullName is saved before customerResponse is replaced by the job
                // lookup. For customer "Party" and case "C-17" the lookup is for "Party:C-17".
                if (customerResponse.StatusCode == 0 && !string.IsNullOrEmpty(caseNumber))
                {
                    string parentFullName = customerResponse.FullName;
                    // The case number is cut to 41 characters here, the same cut the entity
                    // overload applies to Name on an add, so a job added earlier is found again.
                    customerResponse = GetCustomerByName(parentFullName + ":" + Common.Truncate(caseNumber, 41));
                    if (customerResponse.StatusCode != 0)
                    {
                        // A job entity carries only Name, parent and IsActive, and the response's
                        // FullName is then the "Parent:Case" path.
                        customerResponse = QBAddUpdateCustomer(new MdlQBEntity { Name = caseNumber, ParentFullName = parentFullName, IsActive = true });
                        if (customerResponse.StatusCode == 0) bgWorker.ReportProgress(index, "Job " + customerResponse.FullName + " added Successfully");
                    }
                }

                // A failure of either the customer or the job step is reported here once, with
                // QuickBooks' message, and the response is still returned to the caller.
                if (customerResponse.StatusCode != 0)
                {
                    bgWorker.ReportProgress(index, "Error in Customer");
                    bgWorker.ReportProgress(index, customerResponse.StatusMessage);
                }
            }
            catch (Exception err)
            {
                // A fresh response drops any record fields from earlier steps, so the caller sees
                // only -100 and the exception message.
                customerResponse = new QBAPIResponse();
                customerResponse.StatusCode = -100;
                customerResponse.StatusMessage = err.Message;
            }
            return customerResponse;
        }

        /// <summary>
        /// Sends one CustomerAdd or, when ListID names an existing customer, CustomerMod (which
        /// keeps the name). A job (ParentFullName set) is sent with its name and parent only.
        /// Exceptions become StatusCode -100.
        /// </summary>
        public QBAPIResponse QBAddUpdateCustomer(MdlQBEntity qbCustomer)
        {
            QBAPIResponse customerResponse = new QBAPIResponse();
            try
            {
                // The ListID is checked against QuickBooks first; only when it is found is its
                // current EditSequence taken and a CustomerMod sent, and an unknown ListID falls
                // back to an add under qbCustomer.Name.
                string sEditSequence = null;
                if (!string.IsNullOrEmpty(qbCustomer.ListID))
                {
                    QBAPIResponse existing = GetCustomerByListId(qbCustomer.ListID);
                    if (existing.StatusCode == 0 && !string.IsNullOrEmpty(existing.QBRecordID)) sEditSequence = existing.EditSequence;
                }
                bool isEdit = sEditSequence != null;
                XmlDocument inputXmlDoc = QBConnection.NewRequest(isEdit ? "CustomerModRq" : "CustomerAddRq");
                XmlElement custAdd = inputXmlDoc.CreateElement(isEdit ? "CustomerMod" : "CustomerAdd");
                inputXmlDoc.GetElementsByTagName(isEdit ? "CustomerModRq" : "CustomerAddRq").Item(0).AppendChild(custAdd);
                if (isEdit)
                {
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "ListID", qbCustomer.ListID));
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "EditSequence", sEditSequence));
                }
                else
                {
                    // Name is written only for an add; the 41-character cut matches the one
                    // applied to party names and job lookups.
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Name", Common.Truncate(qbCustomer.Name, 41)));
                }
                // Every caller in this class passes IsActive true, so "1" is what is sent in
                // practice.
                custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "IsActive", (qbCustomer.IsActive) ? "1" : "0"));
                // On a modify of a job only ListID, EditSequence, IsActive and ParentRef go out.
                if (!string.IsNullOrEmpty(qbCustomer.ParentFullName))
                {
                    XmlElement parentRef = inputXmlDoc.CreateElement("ParentRef");
                    custAdd.AppendChild(parentRef);
                    parentRef.AppendChild(MakeSimpleElem(inputXmlDoc, "FullName", qbCustomer.ParentFullName));
                }
                else
                {
                    // CompanyName is sent for both kinds: for a person it holds the address
                    // company, for an organisation its LastFirstFullName.
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "CompanyName", Common.Truncate(qbCustomer.CompanyName, 41)));
                    // Person fields are cut to their own limits: salutation 15, first and last
                    // name 25, middle name 5.
                    if (qbCustomer.IsPerson)
                    {
                        custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Salutation", Common.Truncate(qbCustomer.Prefix, 15)));
                        custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "FirstName", Common.Truncate(qbCustomer.FirstName, 25)));
                        custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "MiddleName", Common.Truncate(qbCustomer.MiddleName, 5)));
                        custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "LastName", Common.Truncate(qbCustomer.LastName, 25)));
                    }
                    // Addr1 is the name; CustomerQuery reads the street back from Addr2 and Addr3.
                    XmlElement billAddress = inputXmlDoc.CreateElement("BillAddress");
                    custAdd.AppendChild(billAddress);
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr1", Common.Truncate(qbCustomer.Addr1, 41)));
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr2", Common.Truncate(qbCustomer.Addr2, 41)));
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr3", Common.Truncate(qbCustomer.Addr3, 41)));
                    // Each address part has its own limit, here City 31, State 21 and PostalCode
                    // 13.
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "City", Common.Truncate(qbCustomer.City, 31)));
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "State", Common.Truncate(qbCustomer.State, 21)));
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "PostalCode", Common.Truncate(qbCustomer.PostalCode, 13)));
                    billAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Country", Common.Truncate(qbCustomer.Country, 31)));
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Phone", Common.Truncate(qbCustomer.Phone, 21)));
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "AltPhone", Common.Truncate(qbCustomer.AltPhone, 21)));
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Fax", Common.Truncate(qbCustomer.Fax, 21)));
                    // Email is the only contact field sent without a length cut.
                    custAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Email", qbCustomer.Email));
                    // The mobile number travels as the additional contact "Mobile", as for vendors.
                    XmlElement additionalElement = inputXmlDoc.CreateElement("AdditionalContactRef");
                    custAdd.AppendChild(additionalElement);
                    additionalElement.AppendChild(MakeSimpleElem(inputXmlDoc, "ContactName", "Mobile"));
                    additionalElement.AppendChild(MakeSimpleElem(inputXmlDoc, "ContactValue", Common.Truncate(qbCustomer.Mobile, 200)));
                }

                XmlNode custAddRs = QBConnection.Send(inputXmlDoc, isEdit ? "CustomerModRs" : "CustomerAddRs");
                if (custAddRs != null)
                {
                    // A negative status, or a response without a CustomerRet, leaves the record
                    // fields and APIType empty.
                    customerResponse.StatusCode = Convert.ToInt32(custAddRs.Attributes.GetNamedItem("statusCode").Value);
                    customerResponse.StatusMessage = custAddRs.Attributes.GetNamedItem("statusMessage").Value;
                    XmlNode custRet = custAddRs.SelectSingleNode("./CustomerRet");
                    if (customerResponse.StatusCode >= 0 && custRet != null)
                    {
                        customerResponse.QBRecordID = Text(custRet, "ListID");
                        customerResponse.EditSequence = Text(custRet, "EditSequence");
                        customerResponse.Name = Text(custRet, "Name");
                        customerResponse.FullName = Text(custRet, "FullName");
                        // APIType tells the party overloads whether a link is due: "A" for an add,
                        // "U" for a modify.
                        customerResponse.APIType = isEdit ? "U" : "A";
                    }
                }
            }
            catch (Exception err)
            {
                customerResponse.StatusCode = -100;
                customerResponse.StatusMessage = err.Message;
            }
            return customerResponse;
        }

        /// <summary>
        /// Pulls every customer modified since strLastRun, page by page, and carries the changes back
        /// to the web service as VendorQuery does for vendors: only for customers linked to this
        /// company with LinkType 1, SyncOption 1 and SyncStatus 0; an inactive customer is unlinked.
        /// Returns 1 once a page was read, 0 otherwise. Errors are logged, not rethrown.
        /// </summary>
        public int CustomerQuery(string strLastRun)
        {
            // Becomes 1 once a page has been read, even when none of its customers were linked.
            int status = 0;
            try
            {
                // Iterator state: the first request says Start, and later ones say Continue with
                // the iteratorID returned by the previous page.
                string iterator = "Start";
                string iteratorId = "";
                string iteratorRemainingCount = "0";
                Names objNames = new Names();
                do
                {
                    XmlDocument inputXmlDoc = QBConnection.NewRequest("CustomerQueryRq");
                    XmlElement custQueryRq = (XmlElement)inputXmlDoc.GetElementsByTagName("CustomerQueryRq").Item(0);
                    custQueryRq.SetAttribute("requestID", "1");
                    custQueryRq.SetAttribute("iterator", iterator);
                    if (!string.IsNullOrEmpty(iteratorId)) custQueryRq.SetAttribute("iteratorID", iteratorId);
                    custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "MaxReturned", QBConnection.MAX_RETURNED));
                    // All includes inactive customers, which is how a customer made inactive in
                    // QuickBooks reaches the unlink branch below.
                    custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "ActiveStatus", "All"));
                    // strLastRun is passed through as text, so it must already be in a date form
                    // qbXML accepts.
                    custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "FromModifiedDate", strLastRun));

                    iteratorRemainingCount = "0";
                    XmlNode custQueryRs = QBConnection.Send(inputXmlDoc, "CustomerQueryRs");
                    // A missing or failed response stops paging; pages already handled stay
                    // handled and status keeps its value.
                    if (custQueryRs == null || Convert.ToInt32(custQueryRs.Attributes.GetNamedItem("statusCode").Value) < 0) break;
                    XmlAttributeCollection outputAttrColl = custQueryRs.Attributes;
                    // Paging goes on while QuickBooks reports records remaining; with 100 per page
                    // and 250 changed customers, the pages hold 100, 100 and 50 with remaining
                    // counts 150, 50 and 0.
                    iteratorRemainingCount = (outputAttrColl.GetNamedItem("iteratorRemainingCount") == null) ? "0" : outputAttrColl.GetNamedItem("iteratorRemainingCount").Value;
                    iteratorId = (outputAttrColl.GetNamedItem("iteratorID") == null) ? "" : outputAttrColl.GetNamedItem("iteratorID").Value;
                    iterator = "Continue";

                    foreach (XmlNode custRet in custQueryRs.SelectNodes("./CustomerRet"))
                    {
                        string ListId = Text(custRet, "ListID");
                        NeedleAPIResponse linkResult = objNames.GetNameLink(ListId, true);
                        // A non-OK answer or an empty body from the web service skips this
                        // customer without stopping the page.
                        if (linkResult.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(linkResult.Content)) continue;
                        List<MdlNameExternalLink> nameLinks = JsonConvert.DeserializeObject<List<MdlNameExternalLink>>(linkResult.Content);
                        MdlNameExternalLink nameLink = nameLinks == null ? null :
                            nameLinks.Where(st => st.ExtProgramId == Common.Settings.QBCompanyName && st.LinkType == (int)LinkType.Customer).FirstOrDefault();
                        // Only a link with SyncOption 1 and SyncStatus Success, the values NewLink
                        // writes, is carried back; other links are left alone.
                        if (nameLink == null || nameLink.SyncOption != 1 || nameLink.SyncStatus != (int)SyncStatus.Success) continue;

                        Common.Log.Info(Text(custRet, "Name"));
                        // An active customer updates the linked name from its QuickBooks fields;
                        // an inactive one, or one with no IsActive element, has its link removed
                        // by the link's Id instead.
                        if (Text(custRet, "IsActive") != null && Convert.ToBoolean(Text(custRet, "IsActive")))
                        {
                            NeedleAPIResponse nameResult = objNames.UpdateName(ReadName(custRet, nameLink), ListId, Common.Settings.QBCompanyName);
                            Common.Log.Info("API Response " + nameResult.StatusCode.ToString());
                        }
                        else
                        {
                            NeedleAPIResponse unlinkResult = objNames.UnlinkName(nameLink.Id);
                            Common.Log.Info("API Response Unlink: " + unlinkResult.StatusCode.ToString());
                        }
                    }
                    status = 1;
                } while (Convert.ToInt32(iteratorRemainingCount) > 0);
            }
            catch (Exception err)
            {
                // An exception, including one from the web service calls, ends the whole run;
                // status stays 1 if a page was already read.
                Common.Log.Error(err);
            }
            return status;
        }

        /// <summary>
        /// The name update for a CustomerRet. IsPerson and the address id, country and county come
        /// from the linked name; the phone titles are those GetFirstNumber/GetSecondNumber wrote.
        /// </summary>
        private MdlNameUpdate ReadName(XmlNode custRet, MdlNameExternalLink nameLink)
        {
            // IsPerson is read from the link's Name dictionary; a missing dictionary or key counts
            // as an organisation.
            bool isPerson = nameLink.Name != null && nameLink.Name.ContainsKey("IsPerson") && Convert.ToBoolean(nameLink.Name["IsPerson"]);
            MdlName name = new MdlName { Id = nameLink.LinkedEntityId, IsPerson = isPerson, Phones = new List<MdlPhone>(), OnlineAccounts = new List<MdlEmail>() };
            MdlAddress objAddress = new MdlAddress { AddressType = isPerson ? "Home" : "Business", Default = true };
            string addressKey = isPerson ? "HomeAddress" : "BusinessAddress";
            if (nameLink.Name != null && nameLink.Name.ContainsKey(addressKey) && nameLink.Name[addressKey] != null)
            {
                // The stored address is JSON text, and only its Id, Country and County are kept,
                // so the update goes to the existing address and keeps values not read back from
                // QuickBooks here.
                MdlAddress linkedAddress = JsonConvert.DeserializeObject<MdlAddress>(nameLink.Name[addressKey].ToString());
                if (linkedAddress != null)
                {
                    objAddress.Id = linkedAddress.Id;
                    objAddress.Country = linkedAddress.Country;
                    objAddress.County = linkedAddress.County;
                }
            }

            if (isPerson)
            {
                string salutation = Text(custRet, "Salutation");
                // The salutation is matched to a prefix by exact title; no match leaves the
                // default value of FirstOrDefault.
                if (salutation != null && Common.NeedleNamePrefixes != null)
                {
                    name.PrefixId = Common.NeedleNamePrefixes.Where(st => st.Title == salutation).Select(st => st.Id).FirstOrDefault();
                }
                name.FirstName = Text(custRet, "FirstName");
                name.MiddleName = Text(custRet, "MiddleName");
                name.LastName = Text(custRet, "LastName");
                // For a person CompanyName goes to the address company; for an organisation it
                // becomes the name's LastName, which reverses what ToQBCustomer sent.
                objAddress.Company = Text(custRet, "CompanyName");
            }
            else
            {
                name.LastName = Text(custRet, "CompanyName");
            }
            // Addr2 and Addr3 become Address1 and Address2; Addr1 is not read back.
            objAddress.Address1 = Text(custRet, "BillAddress/Addr2");
            objAddress.Address2 = Text(custRet, "BillAddress/Addr3");
            objAddress.City = Text(custRet, "BillAddress/City");
            objAddress.State = Text(custRet, "BillAddress/State");
            objAddress.Zipcode = Text(custRet, "BillAddress/PostalCode");
            // Without a first street line no address is sent, even when city or zip code came
            // back.
            if (!string.IsNullOrEmpty(objAddress.Address1)) name.Addresses = new List<MdlAddress> { objAddress };

            // Phone and AltPhone swap titles by kind: for a person Phone is Home and AltPhone
            // Business, for an organisation the reverse.
            AddPhone(name, Text(custRet, "Phone"), isPerson ? "Home" : "Business");
            AddPhone(name, Text(custRet, "AltPhone"), isPerson ? "Business" : "Home");
            // The mobile number is taken from AdditionalContactRef entries named "Mobile", the
            // form the send side writes.
            foreach (XmlNode contact in custRet.SelectNodes("./AdditionalContactRef"))
            {
                if (Text(contact, "ContactName") == "Mobile") AddPhone(name, Text(contact, "ContactValue"), "Mobile");
            }
            AddPhone(name, Text(custRet, "Fax"), "Fax");
            // At most one email is returned, with SortOrder 1 and a Personal or Business type by
            // kind.
            if (!string.IsNullOrEmpty(Text(custRet, "Email")))
            {
                name.OnlineAccounts.Add(new MdlEmail
                {
                    Account = Text(custRet, "Email"),
                    SortOrder = 1,
                    Type = isPerson ? OnlineAccountType.Personal : OnlineAccountType.Business,
                    Category = "Email"
                });
            }
            return new MdlNameUpdate { Name = name };
        }

        /// <summary>
        /// Adds a phone with brackets, hyphens and spaces removed; nothing for a missing or empty number.
        /// </summary>
        private void AddPhone(MdlName name, string number, string title)
        {
            if (string.IsNullOrEmpty(number)) return;
            // For example "(555) 123-4567" becomes "5551234567"; other characters such as dots or
            // a leading plus are kept.
            name.Phones.Add(new MdlPhone { Number = number.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""), SortOrder = 0, Title = title });
        }

        /// <summary>
        /// The customer fields of a party, laid out as QBVendors lays out a vendor's.
        /// </summary>
        private MdlQBEntity ToQBCustomer(MdlNameBase party, string partyName, string prefix)
        {
            // The default address wins, then the first listed address; with neither, every address
            // field stays null.
            MdlAddress address = party.DefaultAddress != null ? party.DefaultAddress :
                (party.Addresses != null && party.Addresses.Count() > 0 ? party.Addresses[0] : null);
            // Addr1 repeats partyName so the bill address starts with the name, and Email is the
            // party's first email account.
            MdlQBEntity qbCustomer = new MdlQBEntity
            {
                Name = partyName,
                IsActive = true,
                IsPerson = party.IsPerson,
                CompanyName = party.IsPerson ? (address != null ? Convert.ToString(address.Company) : "") : party.LastFirstFullName,
                Prefix = prefix,
                FirstName = party.FirstName,
                MiddleName = party.MiddleName,
                LastName = party.LastName,
                Addr1 = partyName,
                Email = party.FirstEmailAccount
            };
            if (address != null)
            {
                qbCustomer.Addr2 = address.Address1;
                qbCustomer.Addr3 = address.Address2;
                qbCustomer.City = address.City;
                qbCustomer.State = address.State;
                qbCustomer.PostalCode = address.Zipcode;
                qbCustomer.Country = address.Country;
            }
            // The choice of numbers is left to Common; with no phone list all four numbers stay
            // null.
            if (party.Phones != null)
            {
                qbCustomer.Phone = Common.GetFirstNumber(party.IsPerson, party.Phones);
                qbCustomer.AltPhone = Common.GetSecondNumber(party.IsPerson, party.Phones);
                qbCustomer.Fax = Common.GetFaxNumber(party.Phones);
                qbCustomer.Mobile = Common.GetMobileNumber(party.Phones);
            }
            return qbCustomer;
        }

        /// <summary>
        /// The link of a name to its customer, with the values CustomerQuery filters on.
        /// </summary>
        private MdlNameExternalLink NewLink(string nameId, string listId)
        {
            // SyncOption 1 and SyncStatus Success are exactly what CustomerQuery filters on, so
            // every link made here is synced back later.
            return new MdlNameExternalLink
            {
                LinkType = (int)LinkType.Customer,
                EditSequenceKey = "",
                SyncOption = 1,
                NameId = nameId,
                ExternalObjectId = listId,
                ExtProgramType = (int)ExtProgramType.QBSDK,
                ExtProgramId = Common.Settings.QBCompanyName,
                SyncStatus = (int)SyncStatus.Success
            };
        }

        /// <summary>
        /// Shared lookup behind both GetCustomerBy methods: filter is the qbXML element name
        /// (FullName or ListID) placed straight into the query, and only the four identifying
        /// fields are asked for.
        /// </summary>
        private QBAPIResponse GetCustomer(string filter, string value)
        {
            QBAPIResponse qbCustomer = new QBAPIResponse();
            try
            {
                XmlDocument inputXmlDoc = QBConnection.NewRequest("CustomerQueryRq");
                XmlNode custQueryRq = inputXmlDoc.GetElementsByTagName("CustomerQueryRq").Item(0);
                custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, filter, value));
                foreach (string field in new[] { "ListID", "EditSequence", "Name", "FullName" })
                {
                    custQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", field));
                }
                XmlNode custQueryRs = QBConnection.Send(inputXmlDoc, "CustomerQueryRs");
                if (custQueryRs != null)
                {
                    qbCustomer.StatusCode = Convert.ToInt32(custQueryRs.Attributes.GetNamedItem("statusCode").Value);
                    qbCustomer.StatusMessage = custQueryRs.Attributes.GetNamedItem("statusMessage").Value;
                    XmlNode custRet = custQueryRs.SelectSingleNode("./CustomerRet");
                    // APIType "Q" is set only when a CustomerRet came back; when several match,
                    // the first is taken.
                    if (qbCustomer.StatusCode >= 0 && custRet != null)
                    {
                        qbCustomer.QBRecordID = Text(custRet, "ListID");
                        qbCustomer.EditSequence = Text(custRet, "EditSequence");
                        qbCustomer.Name = Text(custRet, "Name");
                        qbCustomer.FullName = Text(custRet, "FullName");
                        qbCustomer.APIType = "Q";
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, from building, sending or parsing, becomes -100 with its message.
                qbCustomer.StatusCode = -100;
                qbCustomer.StatusMessage = err.Message;
            }
            return qbCustomer;
        }

        /// <summary>
        /// The text of the child at path, or null when it is missing.
        /// </summary>
        private static string Text(XmlNode node, string path)
        {
            // path is relative to node and may go deeper, as in "BillAddress/City"; an element
            // that is present but empty gives an empty string rather than null.
            XmlNode child = node.SelectSingleNode("./" + path);
            return child == null ? null : child.InnerText;
        }

        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            // Setting InnerText escapes characters such as & and <, so values are sent as text,
            // not as markup.
            XmlElement ele = doc.CreateElement(tagName);
            ele.InnerText = tagVal;
            return ele;
        }
    }
}
