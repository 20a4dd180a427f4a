/*
 * Exchanges vendor records between parties from the Names API and QuickBooks. Each method builds a
 * qbXML request document, sends it through QBConnection.ProcessRequest, and reads the
 * VendorQueryRs, VendorAddRs or VendorModRs reply. The lookup methods query by a name filter, by
 * ListID or by FullName. QBAddUpdateVendor(MdlQBEntity) performs the actual add or modify,
 * fetching the current EditSequence through GetVendorById first. The two party-facing overloads
 * map a party onto an MdlQBEntity, look for an existing vendor, retry with reformatted names when
 * the add returns status 3100, and report progress on a BackgroundWorker. VendorQuery works the
 * other way, paging through recently modified vendors and pushing their fields back onto the
 * linked names.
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
    /// The class has no fields, so each call starts from scratch. All shared configuration comes
    /// from the static Common and QBConnection members, and Names API calls go through Names
    /// instances created inside the methods.
    /// </summary>
    public class QBVendors
    {
        /// <summary>
        /// Returns vendors whose name contains searchName, or every vendor when searchName is
        /// blank, each as an MdlQBEntity tagged "Vendor". An empty list comes back when the reply
        /// has no single VendorQueryRs or its status code is negative. searchName must not be null,
        /// because Trim is called on it before the emptiness test.
        /// </summary>
        public List<MdlQBEntity> SearchVendor(string searchName)
        {
            // The list is created before the try block, so any path that skips the parsing still
            // returns an empty, non-null list.
            List<MdlQBEntity> qbVendors = new List<MdlQBEntity>();
            try
            {
                // Every request document is built in the same order: XML declaration, qbxml
                // processing instruction, QBXML root, QBXMLMsgsRq, then one request element. The
                // declaration and processing instruction have to be appended before the root
                // element.
                XmlDocument inputXmlDoc = new XmlDocument();
                // The encoding comes from Common.XMLEncoding and the qbXML version from
                // Common.QuickBookVersion, so all requests in this class change together when
                // either setting changes.
                inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                inputXmlDoc.AppendChild(qbXML);
                XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                // stopOnError tells the request processor to stop at the first failing request in
                // the message set; every document built here carries only one request.
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                XmlElement vendorQueryRq = inputXmlDoc.CreateElement("VendorQueryRq");
                qbXMLMsgsRq.AppendChild(vendorQueryRq);
                // Whitespace-only input is treated as empty, so no NameFilter is added and the
                // query returns all vendors. For example, "  Acme " becomes a Contains filter on
                // "Acme".
                if (!string.IsNullOrEmpty(searchName.Trim()))
                {
                    XmlElement nameFilter = inputXmlDoc.CreateElement("NameFilter");
                    vendorQueryRq.AppendChild(nameFilter);
                    nameFilter.AppendChild(MakeSimpleElem(inputXmlDoc, "MatchCriterion", "Contains"));
                    nameFilter.AppendChild(MakeSimpleElem(inputXmlDoc, "Name", searchName.Trim()));
                }

                // IncludeRetElement limits each VendorRet to the listed children. ListID,
                // EditSequence and Name are read below without null checks, so they must stay in
                // this list or the parsing throws.
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "ListID"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "EditSequence"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "Name"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "IsActive"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "CompanyName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "FirstName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "MiddleName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "LastName"));

                // OuterXml serializes the declaration, processing instruction and root together as
                // the single string ProcessRequest takes.
                string inputXMLString = inputXmlDoc.OuterXml;
                // The reply is a complete qbXML string that is loaded into a second XmlDocument. A
                // reply that is not well-formed XML makes LoadXml throw, and that exception is
                // rethrown below.
                string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.LoadXml(qbResponse);
                // Exactly one VendorQueryRs is expected. Zero or several leave the result empty
                // without raising an error.
                XmlNodeList qbXMLVendorQueryRsList = outputXMLDoc.GetElementsByTagName("VendorQueryRs");
                if (qbXMLVendorQueryRsList.Count == 1)
                {
                    XmlNode qbXMLVendorQueryRs = qbXMLVendorQueryRsList.Item(0);
                    XmlAttributeCollection outputAttrColl = qbXMLVendorQueryRs.Attributes;
                    // GetNamedItem returns null for a missing attribute. A reply without
                    // statusCode, statusSeverity or statusMessage therefore throws a
                    // NullReferenceException here, which reaches the caller.
                    string retStatusCode = outputAttrColl.GetNamedItem("statusCode").Value;
                    string retStatusSeverity = outputAttrColl.GetNamedItem("statusSeverity").Value;
                    string retStatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                    // Every reply is logged with its element name and status code, for example
                    // "VendorQueryRs - 0", before the code is checked.
                    Common.ApplicationLog(qbXMLVendorQueryRs.Name + " - " + retStatusCode, retStatusMessage, retStatusSeverity);
                    // Positive codes are parsed just like 0; only negative codes skip the
                    // VendorRet nodes.
                    if (Convert.ToInt32(retStatusCode) >= 0)
                    {
                        // The path starts with //, so it searches the whole response document.
                        // Because exactly one VendorQueryRs was required above, this finds the
                        // VendorRet nodes of that reply.
                        XmlNodeList vendorRetNodeList = qbXMLVendorQueryRs.SelectNodes("//VendorRet");
                        for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                        {
                            MdlQBEntity vendor = new MdlQBEntity();
                            XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                            vendor.EntityType = "Vendor";
                            vendor.ListID = vendorRet.SelectSingleNode("./ListID").InnerText;
                            vendor.EditSequence = vendorRet.SelectSingleNode("./EditSequence").InnerText;
                            // Name is copied into both Name and FullName. FullName is not
                            // requested from QuickBooks.
                            vendor.Name = vendorRet.SelectSingleNode("./Name").InnerText;
                            vendor.FullName = vendorRet.SelectSingleNode("./Name").InnerText;
                            // Optional elements are assigned only when present; otherwise the
                            // MdlQBEntity keeps its own defaults for those properties.
                            if (vendorRet.SelectSingleNode("./IsActive") != null)
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case
                                // and throws FormatException for any other text.
                                vendor.IsActive = Convert.ToBoolean(vendorRet.SelectSingleNode("./IsActive").InnerText);
                            }
                            if (vendorRet.SelectSingleNode("./CompanyName") != null)
                            {
                                vendor.CompanyName = vendorRet.SelectSingleNode("./CompanyName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./FirstName") != null)
                            {
                                vendor.FirstName = vendorRet.SelectSingleNode("./FirstName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./MiddleName") != null)
                            {
                                vendor.MiddleName = vendorRet.SelectSingleNode("./MiddleName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./LastName") != null)
                            {
                                vendor.LastName = vendorRet.SelectSingleNode("./LastName").InnerText;
                            }
                            qbVendors.Add(vendor);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Failures from XML parsing, number conversion or the connection reach the caller
                // as exceptions rather than as an empty list.
                throw err;
            }

            return qbVendors;
        }

        /// <summary>
        /// Fetches one vendor by ListID with the same returned fields as SearchVendor. Returns null
        /// when the reply has no single VendorQueryRs, has a negative status, or has no VendorRet.
        /// QBAddUpdateVendor(MdlQBEntity) relies on that null to choose between an add and a
        /// modify. If several VendorRet nodes come back, each loop pass replaces vendor, so the
        /// last one is returned.
        /// </summary>
        public MdlQBEntity GetVendorById(string Id)
        {
            // Null is the "not found" signal, so it must stay the starting value.
            MdlQBEntity vendor = null;
            try
            {
                XmlDocument inputXmlDoc = new XmlDocument();
                inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                inputXmlDoc.AppendChild(qbXML);
                XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                XmlElement vendorQueryRq = inputXmlDoc.CreateElement("VendorQueryRq");
                qbXMLMsgsRq.AppendChild(vendorQueryRq);
                // A ListID element takes the place of SearchVendor's NameFilter. Assigning the
                // value as InnerText escapes any markup characters in Id.
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "ListID", Id));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "ListID"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "EditSequence"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "Name"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "IsActive"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "CompanyName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "FirstName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "MiddleName"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "LastName"));

                string inputXMLString = inputXmlDoc.OuterXml;
                string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.LoadXml(qbResponse);
                XmlNodeList qbXMLVendorQueryRsList = outputXMLDoc.GetElementsByTagName("VendorQueryRs");
                if (qbXMLVendorQueryRsList.Count == 1)
                {
                    XmlNode qbXMLVendorQueryRs = qbXMLVendorQueryRsList.Item(0);
                    XmlAttributeCollection outputAttrColl = qbXMLVendorQueryRs.Attributes;
                    string retStatusCode = outputAttrColl.GetNamedItem("statusCode").Value;
                    string retStatusSeverity = outputAttrColl.GetNamedItem("statusSeverity").Value;
                    string retStatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                    Common.ApplicationLog(qbXMLVendorQueryRs.Name + " - " + retStatusCode, retStatusMessage, retStatusSeverity);
                    // Only non-negative codes populate vendor; otherwise the method returns null
                    // just as when nothing matched.
                    if (Convert.ToInt32(retStatusCode) >= 0)
                    {
                        XmlNodeList vendorRetNodeList = qbXMLVendorQueryRs.SelectNodes("//VendorRet");
                        for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                        {
                            vendor = new MdlQBEntity();
                            XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                            vendor.EntityType = "Vendor";
                            vendor.ListID = vendorRet.SelectSingleNode("./ListID").InnerText;
                            vendor.EditSequence = vendorRet.SelectSingleNode("./EditSequence").InnerText;
                            vendor.Name = vendorRet.SelectSingleNode("./Name").InnerText;
                            vendor.FullName = vendorRet.SelectSingleNode("./Name").InnerText;
                            if (vendorRet.SelectSingleNode("./IsActive") != null)
                            {
                                vendor.IsActive = Convert.ToBoolean(vendorRet.SelectSingleNode("./IsActive").InnerText);
                            }
                            if (vendorRet.SelectSingleNode("./CompanyName") != null)
                            {
                                vendor.CompanyName = vendorRet.SelectSingleNode("./CompanyName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./FirstName") != null)
                            {
                                vendor.FirstName = vendorRet.SelectSingleNode("./FirstName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./MiddleName") != null)
                            {
                                vendor.MiddleName = vendorRet.SelectSingleNode("./MiddleName").InnerText;
                            }
                            if (vendorRet.SelectSingleNode("./LastName") != null)
                            {
                                vendor.LastName = vendorRet.SelectSingleNode("./LastName").InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions propagate, and QBAddUpdateVendor(MdlQBEntity) catches them and turns
                // them into its own -100 status.
                throw err;
            }

            return vendor;
        }

        /// <summary>
        /// Looks up a vendor by FullName and reports the result as a QBAPIResponse with APIType
        /// "Q". Callers treat StatusCode 0 as found and any other value as not found. No exception
        /// leaves this method: each one becomes StatusCode -100 with the exception's message.
        /// </summary>
        public QBAPIResponse GetVendorByName(string Name)
        {
            // The response object is created up front and filled in place, so its fields keep
            // their QBAPIResponse starting values wherever parsing stops early.
            QBAPIResponse qbVendor = new QBAPIResponse();
            try
            {
                XmlDocument inputXmlDoc = new XmlDocument();
                inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                inputXmlDoc.AppendChild(qbXML);
                XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                XmlElement vendorQueryRq = inputXmlDoc.CreateElement("VendorQueryRq");
                qbXMLMsgsRq.AppendChild(vendorQueryRq);
                // Unlike SearchVendor's NameFilter, no match criterion is sent. Name is neither
                // trimmed nor checked for null.
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "FullName", Name));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "ListID"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "EditSequence"));
                // Only ListID, EditSequence and Name are requested, which is all the callers read
                // from a lookup.
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "Name"));

                string inputXMLString = inputXmlDoc.OuterXml;
                string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.LoadXml(qbResponse);
                XmlNodeList qbXMLVendorQueryRsList = outputXMLDoc.GetElementsByTagName("VendorQueryRs");
                // When the reply lacks a single VendorQueryRs, this method never sets StatusCode
                // or StatusMessage, so they keep the values QBAPIResponse starts with.
                if (qbXMLVendorQueryRsList.Count == 1)
                {
                    XmlNode qbXMLVendorQueryRs = qbXMLVendorQueryRsList.Item(0);
                    XmlAttributeCollection outputAttrColl = qbXMLVendorQueryRs.Attributes;
                    // The status attributes are copied as returned, so a non-zero QuickBooks code
                    // reaches the caller unchanged and decides its next step.
                    qbVendor.StatusCode = Convert.ToInt32(outputAttrColl.GetNamedItem("statusCode").Value);
                    qbVendor.StatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                    if (qbVendor.StatusCode >= 0)
                    {
                        XmlNodeList vendorRetNodeList = qbXMLVendorQueryRs.SelectNodes("//VendorRet");
                        for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                        {
                            XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                            // Each VendorRet overwrites the same response object, so with several
                            // matches the last one is reported.
                            qbVendor.QBRecordID = vendorRet.SelectSingleNode("./ListID").InnerText;
                            qbVendor.EditSequence = vendorRet.SelectSingleNode("./EditSequence").InnerText;
                            qbVendor.Name = vendorRet.SelectSingleNode("./Name").InnerText;
                            qbVendor.FullName = vendorRet.SelectSingleNode("./Name").InnerText;
                            // APIType "Q" marks a query result. QBAddUpdateVendor(MdlParty, ...)
                            // reports it as an existing vendor, and neither party overload creates
                            // a link for it.
                            qbVendor.APIType = "Q";
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // -100 is this class's marker for an exception caught locally. It is non-zero, so
                // the party overloads treat it like "not found" and go on to their add path.
                qbVendor.StatusCode = -100;
                qbVendor.StatusMessage = err.Message;
            }
            return qbVendor;
        }

        /// <summary>
        /// Works the same way as GetVendorByName but filters by ListID. It is used to confirm that
        /// a stored external link still resolves to a vendor.
        /// </summary>
        public QBAPIResponse GetVendorByListId(string ListId)
        {
            QBAPIResponse qbVendor = new QBAPIResponse();
            try
            {
                XmlDocument inputXmlDoc = new XmlDocument();
                inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                inputXmlDoc.AppendChild(qbXML);
                XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                XmlElement vendorQueryRq = inputXmlDoc.CreateElement("VendorQueryRq");
                qbXMLMsgsRq.AppendChild(vendorQueryRq);
                // ListId goes into the request unchanged. The caller in this class calls it only
                // after checking that the link's ExternalObjectId is not empty.
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "ListID", ListId));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "ListID"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "EditSequence"));
                vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "IncludeRetElement", "Name"));

                string inputXMLString = inputXmlDoc.OuterXml;
                string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.LoadXml(qbResponse);
                XmlNodeList qbXMLVendorQueryRsList = outputXMLDoc.GetElementsByTagName("VendorQueryRs");
                if (qbXMLVendorQueryRsList.Count == 1)
                {
                    XmlNode qbXMLVendorQueryRs = qbXMLVendorQueryRsList.Item(0);
                    XmlAttributeCollection outputAttrColl = qbXMLVendorQueryRs.Attributes;
                    qbVendor.StatusCode = Convert.ToInt32(outputAttrColl.GetNamedItem("statusCode").Value);
                    qbVendor.StatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                    if (qbVendor.StatusCode >= 0)
                    {
                        XmlNodeList vendorRetNodeList = qbXMLVendorQueryRs.SelectNodes("//VendorRet");
                        for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                        {
                            XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                            qbVendor.QBRecordID = vendorRet.SelectSingleNode("./ListID").InnerText;
                            qbVendor.EditSequence = vendorRet.SelectSingleNode("./EditSequence").InnerText;
                            qbVendor.Name = vendorRet.SelectSingleNode("./Name").InnerText;
                            qbVendor.FullName = vendorRet.SelectSingleNode("./Name").InnerText;
                            qbVendor.APIType = "Q";
                        }
                    }
                }
            }
            catch (Exception err)
            {
                qbVendor.StatusCode = -100;
                qbVendor.StatusMessage = err.Message;
            }
            return qbVendor;
        }

        /// <summary>
        /// Pushes one MdlParty to QuickBooks as a vendor, adding or modifying it. Returns a new
        /// MdlNameExternalLink only when an add or update succeeded, and null otherwise. A
        /// non-empty qbListId targets that vendor directly; when it is empty, a name lookup
        /// supplies the ListID if a vendor with the same name exists. Progress and errors go to
        /// bgWorker under the given index, and exceptions are reported and logged rather than
        /// thrown.
        /// </summary>
        public MdlNameExternalLink QBAddUpdateVendor(MdlParty party, string qbListId, BackgroundWorker bgWorker, int index)
        {
            // Null is returned on every path except a successful add or update, so callers must
            // handle a missing link.
            MdlNameExternalLink nameLink = null;
            try
            {
                string partyName = null;
                // Persons use FullName as the vendor name, and other parties use LastName.
                if (party.IsPerson) {
                  partyName = party.FullName;
                } else {
                    partyName = party.LastName;
                }

                // The name is capped with Common.Truncate at 41 before any lookup, the same limit
                // the add request uses. This keeps the name sent to GetVendorByName consistent
                // with the one that would be created.
                partyName = Common.Truncate(partyName, 41);
                MdlQBEntity qbVendor = new MdlQBEntity();
                // The address falls back from DefaultAddress to the first entry in Addresses. It
                // is null when both are missing or the list is empty, and every later use checks
                // for null.
                MdlAddress address = party.DefaultAddress != null ? party.DefaultAddress :
                    (party.Addresses != null && party.Addresses.Count() > 0? party.Addresses[0] : null);
                // Addr1 always holds the party's display name, so the street lines start at Addr2.
                // For persons the company comes from the address; for other parties it comes from
                // LastFirstFullName, and NameOnCheck is set as well.
                if (party.IsPerson)
                {
                    qbVendor.Addr1 = party.FullName;
                    qbVendor.CompanyName = address != null ? Convert.ToString(address.Company) : "";
                }
                else
                {
                    qbVendor.Addr1 = party.LastName;
                    qbVendor.CompanyName = party.LastFirstFullName;
                    qbVendor.NameOnCheck = party.FullNameFirstLast;
                }
                // Without an address, only Addr1 and the company fields are filled, and the
                // street, city, state, postal code and country stay unset.
                if (address != null)
                {
                    qbVendor.Addr2 = address.Address1;
                    qbVendor.Addr3 = address.Address2;
                    qbVendor.City = address.City;
                    qbVendor.State = address.State;
                    qbVendor.PostalCode = address.Zipcode;
                    qbVendor.Country = address.Country;
                }
                // Choosing which phone numbers to use is left to the Common helpers. A null Phones
                // list leaves all four numbers unset.
                if (party.Phones != null)
                {
                    qbVendor.Phone = Common.GetFirstNumber(party.IsPerson, party.Phones);
                    qbVendor.AltPhone = Common.GetSecondNumber(party.IsPerson, party.Phones);
                    qbVendor.Fax = Common.GetFaxNumber(party.Phones);
                    qbVendor.Mobile = Common.GetMobileNumber(party.Phones);
                }
                qbVendor.IsPerson = party.IsPerson;
                qbVendor.Name = partyName;
                qbVendor.Prefix = Convert.ToString(party.Prefix);
                qbVendor.FirstName = party.FirstName;
                qbVendor.MiddleName = party.MiddleName;
                qbVendor.LastName = party.LastName;
                qbVendor.Email = party.FirstEmailAccount;
                // ListID carries the caller's qbListId, so QBAddUpdateVendor(MdlQBEntity) can send
                // a modify for it when it resolves to a vendor.
                qbVendor.ListID = qbListId;
                qbVendor.FIN = party.FIN;
                // Vendors pushed from here are always marked active. Note that VendorQuery unlinks
                // the name when it later finds the vendor inactive.
                qbVendor.IsActive = true;

                // With a qbListId the vendor goes straight to add or modify; without one, a lookup
                // by name runs first. For example, with qbListId empty and a vendor named "Smith"
                // already present, the lookup returns 0 with its ListID, and the next call
                // modifies that vendor instead of adding another.
                QBAPIResponse vendorResponse = (string.IsNullOrEmpty(qbListId)) ? GetVendorByName(qbVendor.Name) : QBAddUpdateVendor(qbVendor);
                if (string.IsNullOrEmpty(qbListId)) {
                    // A non-zero lookup status leaves ListID empty, so the following call sends an
                    // add.
                    if (vendorResponse.StatusCode == 0) qbVendor.ListID = vendorResponse.QBRecordID;
                    vendorResponse = QBAddUpdateVendor(qbVendor);
                }
                // On status 3100 the name is rebuilt from partyName and ReferenceID with
                // Common.FormatPartyName, and the add or modify is retried once. A second 3100
                // switches to Common.FormatPartyNameAddTwice. That name is looked up first and
                // sent only when not found, so a vendor already created under it is reused and
                // comes back as a "Q" result.
                if (vendorResponse.StatusCode == 3100)
                {
                    qbVendor.Name = Common.FormatPartyName(partyName, party.ReferenceID);
                    vendorResponse = QBAddUpdateVendor(qbVendor);
                    if (vendorResponse.StatusCode == 3100)
                    {
                        qbVendor.Name = Common.FormatPartyNameAddTwice(partyName, party.ReferenceID);
                        vendorResponse = GetVendorByName(qbVendor.Name);
                        if (vendorResponse.StatusCode != 0)
                        {
                            vendorResponse = QBAddUpdateVendor(qbVendor);
                        }
                    }
                }
                // partyName now holds the name that was actually used, possibly one of the
                // reformatted variants, for the progress messages below.
                partyName = qbVendor.Name;

                // Only index 0 reports the party name first. ReportProgress throws
                // InvalidOperationException unless the worker has WorkerReportsProgress set.
                if (index == 0) bgWorker.ReportProgress(index, partyName);
                if (vendorResponse.StatusCode == 0)
                {
                    // APIType "A" or "U" comes from QBAddUpdateVendor(MdlQBEntity) and is the only
                    // case that produces a link. A "Q" from the final name lookup means the vendor
                    // already existed, and the method returns null.
                    if (vendorResponse.APIType == "A" || vendorResponse.APIType == "U")
                    {
                        bgWorker.ReportProgress(index, "Vendor " + ((vendorResponse.APIType == "A") ? "added" : "updated") + " Successfully");
                        // VendorQuery later selects this link by ExtProgramId matching
                        // QBCompanyName and LinkType Vendor. It only syncs QuickBooks changes back
                        // when SyncOption is 1 and SyncStatus is Success, which are the values
                        // written here.
                        nameLink = new MdlNameExternalLink
                        {
                            LinkType = (int)LinkType.Vendor,
                            EditSequenceKey = "",
                            SyncOption = 1,
                            NameId = party.Id,
                            ExternalObjectId = vendorResponse.QBRecordID,
                            ExtProgramType = (int)ExtProgramType.QBSDK,
                            ExtProgramId = Common.Settings.QBCompanyName,
                            SyncStatus = (int)SyncStatus.Success
                        };
                    }
                    else if (vendorResponse.APIType == "Q")
                    {
                        bgWorker.ReportProgress(index, "Vendor " + partyName + " already exist in QuickBooks");
                    }
                }
                else
                {
                    // A non-zero final status sends two messages: a fixed label, then the
                    // QuickBooks status message or the -100 exception message.
                    bgWorker.ReportProgress(index, "Error in Vendor");
                    bgWorker.ReportProgress(index, vendorResponse.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                // On an exception, nameLink is still null, because nothing after its assignment
                // can throw. The caller gets null together with the two progress messages and a
                // log entry that includes the stack trace.
                bgWorker.ReportProgress(index, "Error:");
                bgWorker.ReportProgress(index, ex.Message);
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return nameLink;
        }

        /// <summary>
        /// Pushes a queued MdlTransactionNames party to QuickBooks and returns the final
        /// QBAPIResponse instead of a link. An existing link for the current company is checked
        /// first by ListID. Only when that fails does the method fall back to a name lookup and
        /// then an add. After a successful add it posts the new link to the Names API itself and
        /// removes the party from the name queue; any exception becomes StatusCode -100.
        /// </summary>
        public QBAPIResponse QBAddUpdateVendor(MdlTransactionNames party, BackgroundWorker bgWorker, int index)
        {
            QBAPIResponse vendorResponse = new QBAPIResponse();
            try
            {
                string partyName = party.FullName;
                // The entity built here never gets a ListID, so every call to
                // QBAddUpdateVendor(MdlQBEntity) from this overload sends an add, not a modify.
                MdlQBEntity qbVendor = new MdlQBEntity();
                MdlAddress address = party.DefaultAddress != null ? party.DefaultAddress :
                    (party.Addresses != null && party.Addresses.Count() > 0? party.Addresses[0] : null);
                // Unlike the MdlParty overload, a non-person's NameOnCheck uses LastFirstFullName.
                // Addr1 is filled only when an address exists, and then holds the truncated party
                // name.
                if (party.IsPerson)
                {
                    partyName = party.FullName;
                    qbVendor.CompanyName = address != null ? Convert.ToString(address.Company) : "";
                }
                else
                {
                    partyName = party.LastName;
                    qbVendor.CompanyName = party.LastFirstFullName;
                    qbVendor.NameOnCheck = party.LastFirstFullName;
                }
                // The cap is applied after the person check, so both branches are limited to 41
                // characters before the lookups and the add.
                partyName = Common.Truncate(partyName, 41);

                if (address != null)
                {
                    qbVendor.Addr1 = partyName;
                    qbVendor.Addr2 = address.Address1;
                    qbVendor.Addr3 = address.Address2;
                    qbVendor.City = address.City;
                    qbVendor.State = address.State;
                    qbVendor.PostalCode = address.Zipcode;
                    qbVendor.Country = address.Country;
                }
                if (party.Phones != null)
                {
                    qbVendor.Phone = Common.GetFirstNumber(party.IsPerson, party.Phones);
                    qbVendor.AltPhone = Common.GetSecondNumber(party.IsPerson, party.Phones);
                    qbVendor.Fax = Common.GetFaxNumber(party.Phones);
                    qbVendor.Mobile = Common.GetMobileNumber(party.Phones);
                }
                qbVendor.IsPerson = party.IsPerson;
                qbVendor.Name = partyName;
                // Prefix is a keyed map here, and only its "Title" entry is sent. A missing map or
                // key leaves Prefix unset, which the add request passes through Convert.ToString.
                if (party.Prefix != null && party.Prefix.ContainsKey("Title"))
                    qbVendor.Prefix = Convert.ToString(party.Prefix["Title"]);
                qbVendor.FirstName = party.FirstName;
                qbVendor.MiddleName = party.MiddleName;
                qbVendor.LastName = party.LastName;
                // A null FirstEmail gives an empty Email instead of throwing.
                qbVendor.Email = (party.FirstEmail == null) ? "" : party.FirstEmail.Account;
                qbVendor.FIN = party.FIN;
                qbVendor.IsActive = true;

                // Starting at -1 marks "not found", so a party without a usable link goes straight
                // to the name lookup.
                vendorResponse.StatusCode = -1;
                if (party.ExtLinks != null)
                {
                    // Only the first link whose ExtProgramId equals the configured QBCompanyName
                    // is used; links for other company files are ignored.
                    MdlNameExternalLink externalLink = party.ExtLinks.Where(st => st.ExtProgramId == Common.Settings.QBCompanyName).FirstOrDefault();
                    if (externalLink != null && !string.IsNullOrEmpty(externalLink.ExternalObjectId))
                    {
                        vendorResponse = GetVendorByListId(externalLink.ExternalObjectId);
                    }
                }
                // This branch is reached when there was no link, the link had no object id, or the
                // ListID lookup returned non-zero, for example -100 after an exception. When the
                // linked vendor is found, nothing is written and the "Q" result is returned as is.
                if (vendorResponse.StatusCode != 0)
                {
                    vendorResponse = GetVendorByName(partyName);
                    // QBCreateNewRecord forces an add even when a vendor with the same name
                    // exists. Otherwise a vendor found by name is returned as a "Q" result and
                    // nothing is written.
                    if (party.QBCreateNewRecord || vendorResponse.StatusCode != 0)
                    {
                        vendorResponse = QBAddUpdateVendor(qbVendor);
                        // Status 3100 leads to up to two renamed attempts, FormatPartyName first
                        // and then FormatPartyNameAddTwice. Each variant is looked up before it is
                        // added, so a vendor created under it earlier is reused. For example: the
                        // add returns 3100 and the FormatPartyName name is found with status 0, so
                        // no further add is sent and APIType stays "Q".
                        if (vendorResponse.StatusCode == 3100)
                        {
                            qbVendor.Name = Common.FormatPartyName(partyName, party.ReferenceID);
                            vendorResponse = GetVendorByName(qbVendor.Name);
                            if (vendorResponse.StatusCode != 0)
                            {
                                vendorResponse = QBAddUpdateVendor(qbVendor);
                                if (vendorResponse.StatusCode == 3100)
                                {
                                    qbVendor.Name = Common.FormatPartyNameAddTwice(partyName, party.ReferenceID);
                                    vendorResponse = GetVendorByName(qbVendor.Name);
                                    if (vendorResponse.StatusCode != 0)
                                    {
                                        vendorResponse = QBAddUpdateVendor(qbVendor);
                                    }
                                }
                            }
                        }
                    }
                }

                // Only APIType "A" creates and posts a link. A "Q" result counts as success here
                // but has no side effects and sends no progress message.
                if (vendorResponse.StatusCode == 0)
                {
                    partyName = vendorResponse.Name;
                    if (vendorResponse.APIType == "A")
                    {
                        bgWorker.ReportProgress(index, "Vendor added Successfully");
                        // The link has the same shape as the one from the MdlParty overload, so
                        // VendorQuery accepts it for syncing back.
                        MdlNameExternalLink nameLink = new MdlNameExternalLink
                        {
                            LinkType = (int)LinkType.Vendor,
                            EditSequenceKey = "",
                            SyncOption = 1,
                            NameId = party.Id,
                            ExternalObjectId = vendorResponse.QBRecordID,
                            ExtProgramType = (int)ExtProgramType.QBSDK,
                            ExtProgramId = Common.Settings.QBCompanyName,
                            SyncStatus = (int)SyncStatus.Success
                        };
                        // AddNameLink takes a wrapper holding a list of links, and DeleteNameQueue
                        // takes a list of ids; each holds just this party here.
                        Names namesController = new Names();
                        List<string> nameList = new List<string>();
                        MdlPostNewNameLink nameItems = new MdlPostNewNameLink();
                        nameItems.nameExternalLinks = new List<MdlNameExternalLink>();
                        nameItems.nameExternalLinks.Add(nameLink);
                        nameList.Add(party.Id);
                        // The link is posted before the party is removed from the name queue, and
                        // a refused post leaves the party queued.
                        NeedleAPIResponse linkResult = namesController.AddNameLink(nameItems);
                        if (linkResult.IsSuccessStatusCode) namesController.DeleteNameQueue(nameList);
                    }
                }
                else
                {
                    // A non-zero final status is reported to the worker as a fixed label followed
                    // by the status message; the response is still returned to the caller.
                    bgWorker.ReportProgress(index, "Error in Vendor");
                    bgWorker.ReportProgress(index, vendorResponse.StatusMessage);
                }
            }
            catch (Exception err)
            {
                // A fresh response replaces any partial result, so the caller sees only -100 and
                // the message, with no leftover QBRecordID or APIType.
                vendorResponse = new QBAPIResponse();
                vendorResponse.StatusCode = -100;
                vendorResponse.StatusMessage = err.Message;
            }
            return vendorResponse;
        }

        /// <summary>
        /// Adds or modifies one vendor from an MdlQBEntity. On success it returns QBRecordID,
        /// EditSequence, Name and APIType "A" for an add or "U" for a modify. A non-empty ListID
        /// that resolves through GetVendorById produces a VendorModRq with the vendor's current
        /// EditSequence. An empty or unresolved ListID produces a VendorAddRq, and any exception,
        /// including one from GetVendorById, becomes StatusCode -100.
        /// </summary>
        public QBAPIResponse QBAddUpdateVendor(MdlQBEntity qbVendor)
        {
            QBAPIResponse vendorResponse = new QBAPIResponse();
            try
            {
                bool isEdit = false;
                // The EditSequence stays empty on the add path, where it is not sent.
                string sEditSequence = "";
                if (!string.IsNullOrEmpty(qbVendor.ListID))
                {
                    // A modify must carry the vendor's current EditSequence, so it is read from
                    // QuickBooks right before the request rather than taken from the caller.
                    MdlQBEntity vendor = GetVendorById(qbVendor.ListID);
                    if (vendor != null)
                    {
                        sEditSequence = vendor.EditSequence;
                        isEdit = true;
                    }
                }
                XmlDocument inputXmlDoc = new XmlDocument();
                inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                inputXmlDoc.AppendChild(qbXML);
                XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                // The request and body element names switch together on isEdit, and the response
                // element read below follows the same flag.
                XmlElement vendorAddRq = inputXmlDoc.CreateElement(isEdit ? "VendorModRq" : "VendorAddRq");
                qbXMLMsgsRq.AppendChild(vendorAddRq);
                XmlElement vendorAdd = inputXmlDoc.CreateElement(isEdit ? "VendorMod" : "VendorAdd");
                vendorAddRq.AppendChild(vendorAdd);
                // A modify identifies the vendor by ListID and EditSequence and sends no Name, so
                // an existing vendor keeps its name. An add sends Name capped at 41.
                if (isEdit)
                {
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "ListID", qbVendor.ListID));
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "EditSequence", sEditSequence));
                }
                else
                {
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Name", Common.Truncate(qbVendor.Name, 41)));
                }
                // IsActive is sent as "1" or "0".
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "IsActive", (qbVendor.IsActive) ? "1" : "0"));
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "CompanyName", Common.Truncate(qbVendor.CompanyName, 41)));
                // Salutation, first, middle and last names go only for persons, capped at 15, 25,
                // 5 and 25 characters through Common.Truncate.
                if (qbVendor.IsPerson)
                {
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Salutation", Common.Truncate(Convert.ToString(qbVendor.Prefix), 15)));
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "FirstName", Common.Truncate(qbVendor.FirstName, 25)));
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "MiddleName", Common.Truncate(qbVendor.MiddleName, 5)));
                    vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "LastName", Common.Truncate(qbVendor.LastName, 25)));
                }
                // VendorAddress and ShipAddress get identical content built from the same entity
                // fields.
                XmlElement vendorAddress = inputXmlDoc.CreateElement("VendorAddress");
                vendorAdd.AppendChild(vendorAddress);
                vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr1", Common.Truncate(qbVendor.Addr1, 41)));
                vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr2", Common.Truncate(qbVendor.Addr2, 41)));
                vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr3", Common.Truncate(qbVendor.Addr3, 41)));
                // When Addr4 has text, Addr4 and an empty Addr5 are sent instead of City, State
                // and PostalCode. Neither party overload in this class sets Addr4, so both take
                // the City, State and PostalCode branch.
                if (!string.IsNullOrEmpty(qbVendor.Addr4))
                {
                    vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr4", Common.Truncate(qbVendor.Addr4, 41)));
                    vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr5", ""));
                }
                else
                {
                    vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "City", Common.Truncate(qbVendor.City, 31)));
                    vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "State", Common.Truncate(qbVendor.State, 21)));
                    vendorAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "PostalCode", Common.Truncate(qbVendor.PostalCode, 13)));
                }
                XmlElement shipAddress = inputXmlDoc.CreateElement("ShipAddress");
                vendorAdd.AppendChild(shipAddress);
                shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr1", Common.Truncate(qbVendor.Addr1, 41)));
                shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr2", Common.Truncate(qbVendor.Addr2, 41)));
                shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr3", Common.Truncate(qbVendor.Addr3, 41)));
                if (!string.IsNullOrEmpty(qbVendor.Addr4))
                {
                    shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr4", Common.Truncate(qbVendor.Addr4, 41)));
                    shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "Addr5", ""));
                }
                else
                {
                    shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "City", Common.Truncate(qbVendor.City, 31)));
                    shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "State", Common.Truncate(qbVendor.State, 21)));
                    shipAddress.AppendChild(MakeSimpleElem(inputXmlDoc, "PostalCode", Common.Truncate(qbVendor.PostalCode, 13)));
                }
                // Phone, AltPhone and Fax are capped at 21 characters, while Email is sent without
                // Truncate.
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Phone", Common.Truncate(qbVendor.Phone, 21)));
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "AltPhone", Common.Truncate(qbVendor.AltPhone, 21)));
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Fax", Common.Truncate(qbVendor.Fax, 21)));
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "Email", qbVendor.Email));
                // The mobile number is sent as an AdditionalContactRef named "Mobile". VendorQuery
                // recognizes that name when it turns the contact back into a Mobile phone.
                XmlElement additionalElement = inputXmlDoc.CreateElement("AdditionalContactRef");
                vendorAdd.AppendChild(additionalElement);
                additionalElement.AppendChild(MakeSimpleElem(inputXmlDoc, "ContactName", "Mobile"));
                additionalElement.AppendChild(MakeSimpleElem(inputXmlDoc, "ContactValue", Common.Truncate(qbVendor.Mobile, 200)));
                vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "NameOnCheck", Common.Truncate(qbVendor.NameOnCheck, 41)));
                // A tax identifier is sent only for non-persons, capped at 15 and then passed
                // through Common.GetValidFIN.
                if (!qbVendor.IsPerson) vendorAdd.AppendChild(MakeSimpleElem(inputXmlDoc, "VendorTaxIdent", Common.GetValidFIN(Common.Truncate(qbVendor.FIN, 15))));

                string inputXMLString = inputXmlDoc.OuterXml;
                string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.LoadXml(qbResponse);
                // Exactly one response element is expected. Any other count leaves the response
                // with the values QBAPIResponse starts with.
                XmlNodeList qbXMLVendorAddRsList = outputXMLDoc.GetElementsByTagName(isEdit ? "VendorModRs" : "VendorAddRs");
                if (qbXMLVendorAddRsList.Count == 1)
                {
                    XmlNode qbXMLVendorAddRs = qbXMLVendorAddRsList.Item(0);
                    XmlAttributeCollection outputAttrColl = qbXMLVendorAddRs.Attributes;
                    vendorResponse.StatusCode = Convert.ToInt32(outputAttrColl.GetNamedItem("statusCode").Value);
                    vendorResponse.StatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                    if (vendorResponse.StatusCode >= 0)
                    {
                        XmlNodeList vendorRetNodeList = qbXMLVendorAddRs.SelectNodes("//VendorRet");
                        for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                        {
                            vendorResponse = new QBAPIResponse();
                            XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                            vendorResponse.QBRecordID = vendorRet.SelectSingleNode("./ListID").InnerText;
                            vendorResponse.EditSequence = vendorRet.SelectSingleNode("./EditSequence").InnerText;
                            vendorResponse.Name = vendorRet.SelectSingleNode("./Name").InnerText;
                            vendorResponse.FullName = vendorRet.SelectSingleNode("./Name").InnerText;
                            // APIType records which path was taken; QBAddUpdateVendor(MdlParty,
                            // ...) uses it to word its progress message as "added" or "updated".
                            vendorResponse.APIType = isEdit ? "U" : "A";
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Errors in building the request, sending it or parsing the reply all end here
                // with -100 and the exception's message.
                vendorResponse.StatusCode = -100;
                vendorResponse.StatusMessage = err.Message;
            }
            return vendorResponse;
        }

        /// <summary>
        /// Pulls every vendor modified since strLastRun, active or not, in pages. For each linked
        /// vendor it copies contact details back to the linked name through the Names API, or
        /// unlinks the name if the vendor is inactive. Only vendors with a link for the current
        /// company file, LinkType Vendor, SyncOption 1 and SyncStatus Success are touched. Returns
        /// 1 once a page with a non-negative status has been processed and 0 otherwise; exceptions
        /// are logged, not thrown.
        /// </summary>
        public int VendorQuery(string strLastRun)
        {
            // 0 is returned when no page with a non-negative status was processed, including when
            // the first request fails.
            int status = 0;
            try
            {
                // The iterator starts as "Start" and becomes "Continue" once a reply says rows
                // remain. The iteratorID from each reply is sent with the next request so
                // QuickBooks continues the same result set.
                string iterator = "Start";
                string iteratorId = "";
                string iteratorRemainingCount = "0";
                do
                {
                    XmlDocument inputXmlDoc = new XmlDocument();
                    inputXmlDoc.AppendChild(inputXmlDoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                    inputXmlDoc.AppendChild(inputXmlDoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                    XmlElement qbXML = inputXmlDoc.CreateElement("QBXML");
                    inputXmlDoc.AppendChild(qbXML);
                    XmlElement qbXMLMsgsRq = inputXmlDoc.CreateElement("QBXMLMsgsRq");
                    qbXML.AppendChild(qbXMLMsgsRq);
                    qbXMLMsgsRq.SetAttribute("onError", "stopOnError");
                    XmlElement vendorQueryRq = inputXmlDoc.CreateElement("VendorQueryRq");
                    qbXMLMsgsRq.AppendChild(vendorQueryRq);

                    // requestID is constant because each document carries only one request.
                    vendorQueryRq.SetAttribute("requestID", "1");
                    if (!string.IsNullOrEmpty(iterator))
                        vendorQueryRq.SetAttribute("iterator", iterator);
                    if (!string.IsNullOrEmpty(iteratorId))
                        vendorQueryRq.SetAttribute("iteratorID", iteratorId);

                    // The page size comes from QBConnection.MAX_RETURNED. No IncludeRetElement is
                    // sent, so each VendorRet carries all its fields, including Contact,
                    // Salutation, phones and AdditionalContactRef.
                    vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "MaxReturned", QBConnection.MAX_RETURNED));
                    vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "ActiveStatus", "All"));
                    // strLastRun goes into FromModifiedDate unchanged, so it must already be in
                    // the date format the request accepts.
                    vendorQueryRq.AppendChild(MakeSimpleElem(inputXmlDoc, "FromModifiedDate", strLastRun));
                    // The count is reset on every pass, so a reply without a single VendorQueryRs
                    // ends the loop instead of repeating the previous count.
                    iteratorRemainingCount = "0";
                    string inputXMLString = inputXmlDoc.OuterXml;
                    string qbResponse = QBConnection.ProcessRequest(inputXMLString);
                    XmlDocument outputXMLDoc = new XmlDocument();
                    outputXMLDoc.LoadXml(qbResponse);
                    XmlNodeList qbXMLVendorQueryRsList = outputXMLDoc.GetElementsByTagName("VendorQueryRs");

                    if (qbXMLVendorQueryRsList.Count == 1)
                    {
                        XmlNode qbXMLVendorQueryRs = qbXMLVendorQueryRsList.Item(0);
                        XmlAttributeCollection outputAttrColl = qbXMLVendorQueryRs.Attributes;
                        string retStatusCode = outputAttrColl.GetNamedItem("statusCode").Value;
                        string retStatusSeverity = outputAttrColl.GetNamedItem("statusSeverity").Value;
                        string retStatusMessage = outputAttrColl.GetNamedItem("statusMessage").Value;
                        // A missing iteratorRemainingCount becomes an empty string.
                        // Convert.ToInt32 throws FormatException on an empty string, and the outer
                        // catch then logs it and ends the run.
                        iteratorRemainingCount = (outputAttrColl.GetNamedItem("iteratorRemainingCount") == null) ? "" : outputAttrColl.GetNamedItem("iteratorRemainingCount").Value;
                        iteratorId = (outputAttrColl.GetNamedItem("iteratorID") == null) ? "" : outputAttrColl.GetNamedItem("iteratorID").Value;

                        // For example, a first reply with iteratorRemainingCount 250 switches the
                        // iterator to "Continue" and the loop runs again. A later reply with 0
                        // stops the loop after that page is processed.
                        if (Convert.ToInt32(iteratorRemainingCount) > 0)
                        {
                            if (iterator == "Start")
                            {
                                iterator = "Continue";
                            }
                        }
                        // A negative status skips this page's vendors but does not stop the loop
                        // while rows are said to remain.
                        if (Convert.ToInt32(retStatusCode) >= 0)
                        {
                            XmlNodeList vendorRetNodeList = qbXMLVendorQueryRs.SelectNodes("//VendorRet");
                            // One Names instance serves every link lookup, update and unlink for
                            // this page.
                            Names objNames = new Names();

                            for (int cnt = 0; cnt < vendorRetNodeList.Count; cnt++)
                            {
                                XmlNode vendorRet = vendorRetNodeList.Item(cnt);
                                if (vendorRet == null)
                                    continue;

                                string ListId = vendorRet.SelectSingleNode("./ListID").InnerText;
                                string Name = vendorRet.SelectSingleNode("./Name").InnerText;

                                // Each vendor is matched to names by its ListID. A non-OK HTTP
                                // status or an empty body skips the vendor without logging.
                                NeedleAPIResponse linkResult = objNames.GetNameLink(ListId, false);
                                if (linkResult.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    if (!string.IsNullOrEmpty(linkResult.Content))
                                    {
                                        List<MdlNameExternalLink> nameLinks = JsonConvert.DeserializeObject<List<MdlNameExternalLink>>(linkResult.Content);
                                        if (nameLinks != null)
                                        {
                                            // Only the link for the configured company file and
                                            // the Vendor link type is considered. Its SyncOption
                                            // must be 1 and its SyncStatus Success, the values
                                            // both party overloads write when they create a link.
                                            MdlNameExternalLink nameLink = nameLinks.Where(st => st.ExtProgramId == Common.Settings.QBCompanyName && st.LinkType == (int)LinkType.Vendor).FirstOrDefault();
                                            if (nameLink != null && nameLink.SyncOption == 1 && nameLink.SyncStatus == (int)SyncStatus.Success)
                                            {
                                                // The vendor name is logged before anything is
                                                // changed on the linked name.
                                                Common.Log.Info(Name);
                                                bool IsActive = false;
                                                if (vendorRet.SelectSingleNode("./IsActive") != null)
                                                {
                                                    IsActive = Convert.ToBoolean(vendorRet.SelectSingleNode("./IsActive").InnerText);
                                                }
                                                // A vendor with no IsActive element counts as
                                                // inactive here, so its name is unlinked.
                                                if (IsActive)
                                                {
                                                    MdlNameUpdate nameItem = new MdlNameUpdate();
                                                    nameItem.Name = new MdlName();
                                                    MdlAddress objAddress = new MdlAddress();
                                                    bool IsPerson = false;

                                                    // nameLink.Name is a keyed map. IsPerson stays false
                                                    // when the map or its key is absent, which selects
                                                    // the business mapping for the address, names and
                                                    // phones below.
                                                    if(nameLink.Name != null)
                                                    {
                                                        if (nameLink.Name.ContainsKey("IsPerson"))
                                                            IsPerson = Convert.ToBoolean(nameLink.Name["IsPerson"]);
                                                        if (IsPerson)
                                                        {
                                                            // The stored address is parsed as JSON from the map
                                                            // entry's string form. Only its Id, Country and
                                                            // County are carried over; the street, city, state
                                                            // and zip come from the vendor below.
                                                            if (nameLink.Name.ContainsKey("HomeAddress") && nameLink.Name["HomeAddress"] != null)
                                                            {
                                                                string strHomeAddress = nameLink.Name["HomeAddress"].ToString();
                                                                MdlAddress HomeAddress = JsonConvert.DeserializeObject<MdlAddress>(strHomeAddress);
                                                                if(HomeAddress != null)
                                                                {
                                                                    objAddress.Id = HomeAddress.Id;
                                                                    objAddress.Country = HomeAddress.Country;
                                                                    objAddress.County = HomeAddress.County;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (nameLink.Name.ContainsKey("BusinessAddress") && nameLink.Name["BusinessAddress"] != null)
                                                            {
                                                                string strBusinessAddress = nameLink.Name["BusinessAddress"].ToString();
                                                                MdlAddress BusinessAddress = JsonConvert.DeserializeObject<MdlAddress>(strBusinessAddress);
                                                                if (BusinessAddress != null)
                                                                {
                                                                    objAddress.Id = BusinessAddress.Id;
                                                                    objAddress.Country = BusinessAddress.Country;
                                                                    objAddress.County = BusinessAddress.County;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    

                                                    // The address type follows IsPerson, and the address
                                                    // is always marked as default.
                                                    string addrType = IsPerson ? "Home" : "Business";
                                                    objAddress.AddressType = addrType;
                                                    objAddress.Default = true;
                                                    XmlNode vAddress = vendorRet.SelectSingleNode("./VendorAddress");
                                                    string Addr2 = string.Empty;
                                                    string CompanyName = string.Empty;
                                                    // Addr2 and CompanyName default to empty strings, so
                                                    // the comparison below never sees null.
                                                    if(vendorRet.SelectSingleNode("./VendorAddress/Addr2") != null)
                                                    {
                                                        Addr2 = vendorRet.SelectSingleNode("./VendorAddress/Addr2").InnerText;
                                                    }
                                                    if (vendorRet.SelectSingleNode("./CompanyName") != null)
                                                    {
                                                        CompanyName = vendorRet.SelectSingleNode("./CompanyName").InnerText;
                                                    }

                                                    if (IsPerson)
                                                    {
                                                        if (vendorRet.SelectSingleNode("./Salutation") != null)
                                                        {
                                                            string Salutation = vendorRet.SelectSingleNode("./Salutation").InnerText;
                                                            if(Common.NeedleNamePrefixes != null)
                                                            {
                                                                // The salutation must match a title in
                                                                // Common.NeedleNamePrefixes exactly. No match, or a
                                                                // null prefix list, leaves PrefixId unset.
                                                                string PrefixId = Common.NeedleNamePrefixes.Where(st => st.Title == Salutation).Select(st => st.Id).FirstOrDefault();
                                                                if (!string.IsNullOrEmpty(PrefixId))
                                                                    nameItem.Name.PrefixId = PrefixId;
                                                            }
                                                        }
                                                        if (vendorRet.SelectSingleNode("./FirstName") != null)
                                                        {
                                                            nameItem.Name.FirstName = vendorRet.SelectSingleNode("./FirstName").InnerText;
                                                        }
                                                        if (vendorRet.SelectSingleNode("./MiddleName") != null)
                                                        {
                                                            nameItem.Name.MiddleName = vendorRet.SelectSingleNode("./MiddleName").InnerText;
                                                        }
                                                        if (vendorRet.SelectSingleNode("./LastName") != null)
                                                        {
                                                            nameItem.Name.LastName = vendorRet.SelectSingleNode("./LastName").InnerText;
                                                        }
                                                        if (vAddress != null)
                                                        {
                                                            // For persons, an Addr2 equal to CompanyName is read
                                                            // as a company line, so Addr3 and Addr4 become
                                                            // Address1 and Address2. Otherwise Addr2 and Addr3
                                                            // are the street lines. For example, CompanyName
                                                            // "Acme", Addr2 "Acme" and Addr3 "1 Main St" give
                                                            // Company "Acme" and Address1 "1 Main St".
                                                            if (vendorRet.SelectSingleNode("./CompanyName") != null &&
                                                                !string.IsNullOrEmpty(Addr2) && Object.Equals(CompanyName, Addr2))
                                                            {
                                                                objAddress.Company = vendorRet.SelectSingleNode("./CompanyName").InnerText;
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr3") != null)
                                                                {
                                                                    objAddress.Address1 = vendorRet.SelectSingleNode("./VendorAddress/Addr3").InnerText;
                                                                }
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr4") != null)
                                                                {
                                                                    objAddress.Address2 = vendorRet.SelectSingleNode("./VendorAddress/Addr4").InnerText;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr2") != null)
                                                                {
                                                                    objAddress.Address1 = vendorRet.SelectSingleNode("./VendorAddress/Addr2").InnerText;
                                                                }
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr3") != null)
                                                                {
                                                                    objAddress.Address2 = vendorRet.SelectSingleNode("./VendorAddress/Addr3").InnerText;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // For businesses the QuickBooks CompanyName becomes
                                                        // the name's LastName, which mirrors the
                                                        // LastName-based vendor name used when pushing.
                                                        if (vendorRet.SelectSingleNode("./CompanyName") != null)
                                                        {
                                                            nameItem.Name.LastName = vendorRet.SelectSingleNode("./CompanyName").InnerText;
                                                        }
                                                        if (vAddress != null)
                                                        {
                                                            // For businesses a Contact element marks Addr2 as a
                                                            // contact line, so Addr3 and Addr4 become Address1
                                                            // and Address2.
                                                            if (vendorRet.SelectSingleNode("./Contact") != null)
                                                            {
                                                                objAddress.Company = vendorRet.SelectSingleNode("./Contact").InnerText;
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr3") != null)
                                                                {
                                                                    objAddress.Address1 = vendorRet.SelectSingleNode("./VendorAddress/Addr3").InnerText;
                                                                }
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr4") != null)
                                                                {
                                                                    objAddress.Address2 = vendorRet.SelectSingleNode("./VendorAddress/Addr4").InnerText;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr2") != null)
                                                                {
                                                                    objAddress.Address1 = vendorRet.SelectSingleNode("./VendorAddress/Addr2").InnerText;
                                                                }
                                                                if (vendorRet.SelectSingleNode("./VendorAddress/Addr3") != null)
                                                                {
                                                                    objAddress.Address2 = vendorRet.SelectSingleNode("./VendorAddress/Addr3").InnerText;
                                                                }
                                                            }
                                                        }

                                                    }

                                                    // City, State and PostalCode are read straight from
                                                    // VendorAddress whichever branch was taken above.
                                                    if (vendorRet.SelectSingleNode("./VendorAddress/City") != null)
                                                    {
                                                        objAddress.City = vendorRet.SelectSingleNode("./VendorAddress/City").InnerText;
                                                    }
                                                    if (vendorRet.SelectSingleNode("./VendorAddress/State") != null)
                                                    {
                                                        objAddress.State = vendorRet.SelectSingleNode("./VendorAddress/State").InnerText;
                                                    }
                                                    if (vendorRet.SelectSingleNode("./VendorAddress/PostalCode") != null)
                                                    {
                                                        objAddress.Zipcode = vendorRet.SelectSingleNode("./VendorAddress/PostalCode").InnerText;
                                                    }
                                                    // The address is attached only when Address1 has
                                                    // text, so a vendor with only a city, state or
                                                    // postal code sends no address.
                                                    if (!string.IsNullOrEmpty(objAddress.Address1))
                                                    {
                                                        nameItem.Name.Addresses = new List<MdlAddress>();
                                                        nameItem.Name.Addresses.Add(objAddress);
                                                    }

                                                    // The phone list is always created, even if it stays
                                                    // empty.
                                                    nameItem.Name.Phones = new List<MdlPhone>();
                                                    // Phone maps to Home for persons and Business
                                                    // otherwise, and AltPhone gets the opposite type.
                                                    string strPhoneType = IsPerson ? "Home" : "Business";
                                                    if (vendorRet.SelectSingleNode("./Phone") != null)
                                                    {
                                                        // Numbers are stripped of parentheses, hyphens and
                                                        // spaces; for example, "(555) 123-4567" becomes
                                                        // "5551234567". Every phone here gets SortOrder 0.
                                                        MdlPhone objPhone = new MdlPhone
                                                        {
                                                            Number = vendorRet.SelectSingleNode("./Phone").InnerText.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                                            SortOrder = 0,
                                                            Title = strPhoneType
                                                        };
                                                        nameItem.Name.Phones.Add(objPhone);
                                                    }
                                                    strPhoneType = IsPerson ? "Business" : "Home";
                                                    if (vendorRet.SelectSingleNode("./AltPhone") != null)
                                                    {
                                                        MdlPhone objPhone = new MdlPhone
                                                        {
                                                            Number = vendorRet.SelectSingleNode("./AltPhone").InnerText.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                                            SortOrder = 0,
                                                            Title = strPhoneType
                                                        };
                                                        nameItem.Name.Phones.Add(objPhone);
                                                    }
                                                    strPhoneType = "Mobile";
                                                    // Every AdditionalContactRef named "Mobile" adds a
                                                    // Mobile phone, and other contact names are ignored.
                                                    // ContactName and ContactValue are read without null
                                                    // checks, so a contact missing either element
                                                    // throws, and the outer catch ends the run.
                                                    XmlNodeList additionalContacts = vendorRet.SelectNodes("./AdditionalContactRef");
                                                    for (int i = 0; i < additionalContacts.Count; i++)
                                                    {
                                                        XmlNode contact = additionalContacts.Item(i);
                                                        if (contact.Name == "AdditionalContactRef")
                                                        {
                                                            string ContactName = contact.SelectSingleNode("./ContactName").InnerText;
                                                            string ContactValue = contact.SelectSingleNode("./ContactValue").InnerText;
                                                            if (ContactName == "Mobile")
                                                            {
                                                                MdlPhone objPhone = new MdlPhone
                                                                {
                                                                    Number = ContactValue.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                                                    SortOrder = 0,
                                                                    Title = strPhoneType
                                                                };
                                                                nameItem.Name.Phones.Add(objPhone);
                                                            }
                                                        }
                                                    }
                                                    strPhoneType = "Fax";
                                                    if (vendorRet.SelectSingleNode("./Fax") != null)
                                                    {
                                                        MdlPhone objPhone = new MdlPhone
                                                        {
                                                            Number = vendorRet.SelectSingleNode("./Fax").InnerText.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                                            SortOrder = 0,
                                                            Title = strPhoneType
                                                        };
                                                        nameItem.Name.Phones.Add(objPhone);
                                                    }

                                                    // An email becomes a Personal or Business online
                                                    // account, depending on IsPerson, with Category
                                                    // "Email" and SortOrder 1.
                                                    nameItem.Name.OnlineAccounts = new List<MdlEmail>();
                                                    if (vendorRet.SelectSingleNode("./Email") != null)
                                                    {
                                                        MdlEmail objEmail = new MdlEmail
                                                        {
                                                            Account = vendorRet.SelectSingleNode("./Email").InnerText,
                                                            SortOrder = 1,
                                                            Type = IsPerson ? OnlineAccountType.Personal : OnlineAccountType.Business,
                                                            Category = "Email"
                                                        };
                                                        nameItem.Name.OnlineAccounts.Add(objEmail);
                                                    }

                                                    nameItem.Name.IsPerson = IsPerson;
                                                    // The update targets the name stored in the link's
                                                    // LinkedEntityId and also passes the vendor ListID
                                                    // and the company name. Its status is only logged,
                                                    // so a failed update does not stop the loop.
                                                    nameItem.Name.Id = nameLink.LinkedEntityId;
                                                    NeedleAPIResponse nameResult = objNames.UpdateName(nameItem, ListId, Common.Settings.QBCompanyName);
                                                    Common.Log.Info("API Response " + nameResult.StatusCode.ToString());
                                                }
                                                else
                                                {
                                                    // An inactive vendor removes the link by its Id
                                                    // instead of updating the name, which also stops
                                                    // later runs from matching that link.
                                                    NeedleAPIResponse unlinkResult = objNames.UnlinkName(nameLink.Id);
                                                    Common.Log.Info("API Response Unlink: " + unlinkResult.StatusCode.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // status only signals that a page was processed. It is not a
                            // count of the vendors read or updated.
                            status = 1;

                        }
                    }
                } while (Convert.ToInt32(iteratorRemainingCount) > 0);
            }
            catch (Exception err)
            {
                // Errors are only logged. status keeps its value, so a failure after a processed
                // page still returns 1.
                Common.Log.Error(err);
            }
            return status;
        }

        /// <summary>
        /// Creates a detached element whose text is tagVal, escaped by InnerText; callers append it
        /// where it belongs in the request.
        /// </summary>
        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            XmlElement ele = doc.CreateElement(tagName);
            ele.InnerText = tagVal;
            return ele;
        }
    }
}
