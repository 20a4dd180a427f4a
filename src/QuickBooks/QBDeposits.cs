/*
 * Sends deposit transactions to QuickBooks as qbXML requests and reads back the results.
 * GetDepositById builds a DepositQueryRq for one TxnID, sends it through
 * QBConnection.ProcessRequest and maps the returned DepositRet into an MdlQBEntity.
 * QBAddUpdateDeposit calls it first to choose between an add and a modify, because a modify needs
 * the current EditSequence. Before the deposit line is built, it syncs the payor vendor and the
 * customer through QBVendors and QBCustomers, and the customer's record id goes into the line's
 * EntityRef. When QuickBooks answers status 3140 for a missing account or payment method, the
 * method creates that item and calls itself again, and a saved deposit yields an
 * MdlValueExternalLink tying the QuickBooks TxnID to the value payment.
 */
using QBNeedles.Needles;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// Holds no fields, and each call builds its own XmlDocument, so calls share no state through
    /// an instance.
    /// </summary>
    public class QBDeposits
    {
        /// <summary>
        /// Returns null when the response has no single DepositQueryRs, when its status is
        /// negative, or when no DepositRet comes back. With several DepositRet nodes, the entity
        /// for the last one is returned. TxnID and EditSequence are read from each DepositRet
        /// without a null check, while the other fields stay unset when absent. Exceptions go back
        /// to the caller.
        /// </summary>
        public MdlQBEntity GetDepositById(string Id)
        {
            MdlQBEntity depositEntity = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                // The declaration and the qbxml processing instruction must come before the QBXML
                // root element; the version text comes from Common.QuickBookVersion.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = doc.CreateElement("QBXML");
                doc.AppendChild(qbXML);

                XmlElement qbXMLMsgsRq = doc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                // With stopOnError, QuickBooks stops at the first failing request in the message
                // set.
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                XmlElement depositQueryRq = doc.CreateElement("DepositQueryRq");
                qbXMLMsgsRq.AppendChild(depositQueryRq);

                // Deposits are transactions, so the id passed in is a TxnID.
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "TxnID", Id));
                // IncludeRetElement limits which children the DepositRet carries; any of these
                // that the reply omits leave the matching entity field unset below.
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "TxnID"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "EditSequence"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "Name"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "FullName"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "IsActive"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "CompanyName"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "FirstName"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "MiddleName"));
                depositQueryRq.AppendChild(MakeSimpleElem(doc, "IncludeRetElement", "LastName"));

                string qbXMLOut = doc.OuterXml;
                // The request goes out as one XML string and the reply comes back as text; LoadXml
                // throws on malformed text, and the catch passes that on.
                string response = QBConnection.ProcessRequest(qbXMLOut);
                XmlDocument xmlResp = new XmlDocument();
                xmlResp.LoadXml(response);

                // Exactly one DepositQueryRs is expected; zero or several leave the result null.
                XmlNodeList qbDepositRsList = xmlResp.GetElementsByTagName("DepositQueryRs");
                if (qbDepositRsList.Count == 1)
                {
                    XmlNode qbDepositRs = qbDepositRsList.Item(0);
                    XmlAttributeCollection qbStatusAttribList = qbDepositRs.Attributes;

                    // GetNamedItem returns null for a missing attribute, so a reply lacking any of
                    // the three status attributes throws here.
                    string statusCode = qbStatusAttribList.GetNamedItem("statusCode").Value;
                    string statusSeverity = qbStatusAttribList.GetNamedItem("statusSeverity").Value;
                    string statusMessage = qbStatusAttribList.GetNamedItem("statusMessage").Value;
                    // Logged for every reply, success or error, before the status code is checked.
                    Common.ApplicationLog(qbDepositRs.Name + " - " + statusCode, statusMessage, statusSeverity);

                    // A status of zero or higher counts as found. A deposit has no Name or
                    // FullName of its own; its TxnID is kept in ListID.
                    if (!(Convert.ToInt32(statusCode) < 0))
                    {
                        // The leading // searches the whole response document, not only this
                        // DepositQueryRs, and a new entity is made for each node, so only the last
                        // one survives the loop.
                        XmlNodeList depositRetNodeList = qbDepositRs.SelectNodes("//DepositRet");
                        for (int i = 0; i < depositRetNodeList.Count; i++)
                        {
                            depositEntity = new MdlQBEntity();
                            XmlNode depositRetNode = depositRetNodeList.Item(i);

                            depositEntity.EntityType = "Deposit";
                            depositEntity.ListID = depositRetNode.SelectSingleNode("./TxnID").InnerText;
                            depositEntity.EditSequence = depositRetNode.SelectSingleNode("./EditSequence").InnerText;
                            depositEntity.Name = depositRetNode.SelectSingleNode("./Name")?.InnerText;
                            depositEntity.FullName = depositRetNode.SelectSingleNode("./FullName")?.InnerText;

                            if (depositRetNode.SelectSingleNode("./IsActive") != null)
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case;
                                // any other text throws FormatException.
                                depositEntity.IsActive = Convert.ToBoolean(depositRetNode.SelectSingleNode("./IsActive").InnerText);
                            }
                            if (depositRetNode.SelectSingleNode("./CompanyName") != null)
                            {
                                depositEntity.CompanyName = depositRetNode.SelectSingleNode("./CompanyName").InnerText;
                            }
                            if (depositRetNode.SelectSingleNode("./FirstName") != null)
                            {
                                depositEntity.FirstName = depositRetNode.SelectSingleNode("./FirstName").InnerText;
                            }
                            if (depositRetNode.SelectSingleNode("./MiddleName") != null)
                            {
                                depositEntity.MiddleName = depositRetNode.SelectSingleNode("./MiddleName").InnerText;
                            }
                            if (depositRetNode.SelectSingleNode("./LastName") != null)
                            {
                                depositEntity.LastName = depositRetNode.SelectSingleNode("./LastName").InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return depositEntity;
        }

        /// <summary>
        /// Returns null when the deposit has no request, when the customer sync fails, on a
        /// negative status, on a 3140 that is only reported, or after an exception, which is
        /// reported and logged instead of thrown. A non-empty qbTxnId that GetDepositById does not
        /// find falls back to an add. The index is passed unchanged to every progress report and to
        /// the vendor and customer calls.
        /// </summary>
        public MdlValueExternalLink QBAddUpdateDeposit(MdlDepositPayload deposit, string qbTxnId, BackgroundWorker bgWorker, int index)
        {
            MdlValueExternalLink valueExternalLink = null;

            try
            {
                // Nothing is sent and no vendor or customer is touched when the request is
                // missing.
                if (deposit.DepositRequest == null)
                {
                    bgWorker.ReportProgress(index, "No requests to export");
                    return null;
                }

                bool bUpdate = false;
                string qbEditSequence = "";
                // The lookup fetches the current EditSequence, which QuickBooks checks on a
                // modify; an empty id always gives an add.
                if (!String.IsNullOrEmpty(qbTxnId))
                {
                    MdlQBEntity existDeposit = GetDepositById(qbTxnId);
                    if (existDeposit != null)
                    {
                        qbEditSequence = existDeposit.EditSequence;
                        bUpdate = true;
                    }
                }

                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbXML = doc.CreateElement("QBXML");
                doc.AppendChild(qbXML);

                XmlElement qbXMLMsgsRq = doc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                // Request and body names follow the same flag, DepositModRq with DepositMod or
                // DepositAddRq with DepositAdd, and the response tag read later must match them.
                XmlElement qbDepRq = doc.CreateElement(bUpdate ? "DepositModRq" : "DepositAddRq");
                qbXMLMsgsRq.AppendChild(qbDepRq);

                XmlElement qbDeposit = doc.CreateElement(bUpdate ? "DepositMod" : "DepositAdd");
                qbDepRq.AppendChild(qbDeposit);

                if (bUpdate)
                {
                    // In a modify, TxnID and EditSequence come first in the body, ahead of the
                    // account and memo.
                    qbDeposit.AppendChild(MakeSimpleElem(doc, "TxnID", qbTxnId));
                    qbDeposit.AppendChild(MakeSimpleElem(doc, "EditSequence", qbEditSequence));
                }

                // QuickBooks Deposit Account
                string depAccount = deposit.DebitAccountCode == null ? "" : deposit.DebitAccountCode;
                // The code is trimmed, then cut to 159 characters; a null code becomes an empty
                // FullName. The 3140 handler below compares the untrimmed DebitAccountCode with
                // the name QuickBooks quotes.
                depAccount = Common.Truncate(depAccount.Trim(), 159);

                XmlElement qbDepositToAcctRef = doc.CreateElement("DepositToAccountRef");
                qbDeposit.AppendChild(qbDepositToAcctRef);
                qbDepositToAcctRef.AppendChild(MakeSimpleElem(doc, "FullName", depAccount));

                // The memo is "case / party full name / request memo", with the case part left out
                // when CaseNumber is null. For example, case "C-12", party "Party A" and memo
                // "Retainer" give "C-12 / Party A / Retainer"; with no case and an empty memo,
                // "Party A / " trims to "Party A /".
                string memo = "";
                if (deposit.DepositRequest.CaseNumber != null)
                {
                    memo = deposit.DepositRequest.CaseNumber + " / ";
                }
                // Party and Party.Name must be non-null here.
                memo += deposit.DepositRequest.Party.Name.FullName + " / ";
                memo += (deposit.DepositRequest != null ? deposit.DepositRequest.Memo : "");
                memo = Common.Truncate(memo.Trim(), 4000);
                qbDeposit.AppendChild(MakeSimpleElem(doc, "Memo", memo));


                // Vendor (PAYOR)
                QBVendors qbVendor = new QBVendors();
                // The payor vendor is synced before the deposit is sent; a non-zero status is only
                // reported and the export goes on, unlike the customer check below.
                QBAPIResponse vendorResp = qbVendor.QBAddUpdateVendor(deposit.DepositRequest.Payor, bgWorker, index);

                if (vendorResp != null && vendorResp.StatusCode != 0) // sync error
                {
                    bgWorker.ReportProgress(index, vendorResp.StatusMessage);
                }

                // QuickBooks Deposit Line Items
                // No Trim here, unlike the header account, and the name goes to Truncate as it
                // stands, so a null CreditAccount reaches Truncate unchecked.
                string creditAccount = Common.Truncate(deposit.DepositRequest.CreditAccount, 159);
                double amount = deposit.DepositRequest.Amount;

                // The line element follows the same add or modify choice as the body.
                XmlElement qbDepLine = doc.CreateElement(bUpdate ? "DepositLineMod" : "DepositLineAdd");
                qbDeposit.AppendChild(qbDepLine);

                // In qbXML a TxnLineID of -1 asks QuickBooks to add the line as new rather than
                // change an existing line.
                if (bUpdate)
                    qbDepLine.AppendChild(MakeSimpleElem(doc, "TxnLineID", "-1"));

                // Ref to Customer/job
                QBCustomers qbCustomer = new QBCustomers();
                // The customer is added or updated from the party name and case number. Its
                // QBRecordID becomes the line's EntityRef ListID, and any non-zero status ends the
                // export with null before the deposit request is sent.
                QBAPIResponse qbCustResp = qbCustomer.QBAddUpdateCustomer(deposit.DepositRequest.Party.Name, deposit.DepositRequest.CaseNumber, bgWorker, index);

                if (qbCustResp != null && qbCustResp.StatusCode == 0) // Success
                {
                    XmlElement qbEntityRef = doc.CreateElement("EntityRef");
                    qbDepLine.AppendChild(qbEntityRef);
                    qbEntityRef.AppendChild(MakeSimpleElem(doc, "ListID", qbCustResp.QBRecordID));
                }
                else
                {
                    bgWorker.ReportProgress(index, qbCustResp.StatusMessage);
                    return null;
                }

                // Line account and memo
                XmlElement qbAccountRef = doc.CreateElement("AccountRef");
                qbDepLine.AppendChild(qbAccountRef);
                qbAccountRef.AppendChild(MakeSimpleElem(doc, "FullName", creditAccount));

                // The line carries the same memo text as the header.
                memo = Common.Truncate(memo.Trim(), 4000);
                qbDepLine.AppendChild(MakeSimpleElem(doc, "Memo", memo));

                // CheckNumber is added only when it has text.
                if (!String.IsNullOrEmpty(deposit.DepositRequest.CheckNumber))
                    qbDepLine.AppendChild(MakeSimpleElem(doc, "CheckNumber", deposit.DepositRequest.CheckNumber));

                // The payment method is always "Check"; if QuickBooks lacks it, the 3140 branch
                // below adds it and retries.
                XmlElement qbPaymentRef = doc.CreateElement("PaymentMethodRef");
                qbDepLine.AppendChild(qbPaymentRef);
                qbPaymentRef.AppendChild(MakeSimpleElem(doc, "FullName", "Check"));

                // The format gives two decimals, a point and no grouping separator, whatever the
                // culture. For example, 1234.5 becomes "1234.50".
                qbDepLine.AppendChild(MakeSimpleElem(doc, "Amount", amount.ToString("###0.00", System.Globalization.CultureInfo.InvariantCulture)));

                // Send request
                string qbXMLOut = doc.OuterXml;

                // This is the second round trip for the deposit itself; the vendor and customer
                // calls above have already been made.
                string response = QBConnection.ProcessRequest(qbXMLOut);

                XmlDocument xmlResp = new XmlDocument();
                xmlResp.LoadXml(response);

                // The tag read must match the request sent, DepositAddRs for an add and
                // DepositModRs for a modify.
                XmlNodeList qbDepRsList = xmlResp.GetElementsByTagName("DepositModRs");
                if (!bUpdate)
                    qbDepRsList = xmlResp.GetElementsByTagName("DepositAddRs");
                if (qbDepRsList.Count == 1)
                {
                    XmlNode qbDepRs = qbDepRsList.Item(0);
                    XmlAttributeCollection qbStatusAttribList = qbDepRs.Attributes;

                    string statusCode = qbStatusAttribList.GetNamedItem("statusCode").Value;
                    string statusSeverity = qbStatusAttribList.GetNamedItem("statusSeverity").Value;
                    string statusMessage = qbStatusAttribList.GetNamedItem("statusMessage").Value;

                    // A negative status falls through with no progress message and leaves the
                    // result null.
                    if (!(Convert.ToInt32(statusCode) < 0)) // success
                    {
                        // The code is compared as text, so the attribute must read exactly "3140".
                        // Each branch below takes the name QuickBooks quotes in its message.
                        if (statusCode == "3140") // skip and report 
                        {
                            if (statusMessage.Contains("There is an invalid reference to QuickBooks Account"))
                            {
                                // Splitting on double quotes and dropping empty pieces puts the
                                // first quoted text at index 1; a message reading text
                                // "Bank:Trust" text yields the pieces before, inside and after the
                                // quotes.
                                string[] splitStatusMsg = statusMessage.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                                if (splitStatusMsg.Count() > 1)
                                {
                                    string fullAccNameInQB = splitStatusMsg[1];

                                    // "Bank" is the fallback type; the request's own type is used
                                    // only when the quoted name equals the debit or credit account
                                    // code exactly and that type has text.
                                    string defaultAccountType = "Bank";
                                    if (deposit.DebitAccountCode == fullAccNameInQB && !String.IsNullOrEmpty(deposit.DebitAccountType))
                                    {
                                        defaultAccountType = deposit.DebitAccountType;
                                    }
                                    else if (deposit.DepositRequest.CreditAccount == fullAccNameInQB && !String.IsNullOrEmpty(deposit.DepositRequest.CreditAccountType))
                                    {
                                        defaultAccountType = deposit.DepositRequest.CreditAccountType;
                                    }

                                    string accountName = fullAccNameInQB;
                                    // The colon-separated full name is split into leaf and parent:
                                    // "Assets:Trust:Client" gives accountName "Client" and
                                    // accParentName "Assets:Trust", and a name with no colon has
                                    // an empty parent.
                                    string[] arrAccFullName = fullAccNameInQB.Split(':');
                                    if (arrAccFullName.Count() > 1)
                                        accountName = arrAccFullName[arrAccFullName.Length - 1]; // last name

                                    string accParentName = "";
                                    //reconstruct fullname
                                    for (int j = 0; j < arrAccFullName.Length - 1; j++)
                                    {
                                        if (String.IsNullOrEmpty(accParentName))
                                            accParentName = arrAccFullName[j];
                                        else
                                            accParentName = accParentName + ":" + arrAccFullName[j];
                                    }

                                    // create account and retry
                                    QBAccounts qbAccount = new QBAccounts();
                                    // The retry passes the same transaction id, so an update is
                                    // retried as an update. Each retry can hit another missing
                                    // reference and recurse again.
                                    if (qbAccount.AddAccount(accountName, accParentName, defaultAccountType, bgWorker))
                                        valueExternalLink = QBAddUpdateDeposit(deposit, qbTxnId, bgWorker, index);
                                    else
                                    {
                                        // The account could not be created, so QuickBooks' message
                                        // is reported and the result stays null.
                                        bgWorker.ReportProgress(index, statusMessage);
                                    }
                                }
                                else
                                    bgWorker.ReportProgress(index, "Account does not exist in QuickBooks");
                            }
                            else if (statusMessage.Contains("There is an invalid reference to QuickBooks DepositLineItem Entity"))
                            {
                                // A bad line entity is only reported, never retried, and the
                                // result stays null; when the message holds no quoted name,
                                // nothing is reported.
                                string[] splitStatusMsg = statusMessage.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                                if (splitStatusMsg.Count() > 1)
                                {
                                    string entityName = splitStatusMsg[1];
                                    bgWorker.ReportProgress(index, "There is an invalid reference to Payor \"" + entityName + "\" in the Deposit line.");
                                }
                            }
                            else if (statusMessage.Contains("There is an invalid reference to QuickBooks PaymentMethod"))
                            {
                                // The payment method named in the message is added, and the whole
                                // deposit, vendor and customer syncs included, is sent again.
                                string[] splitStatusMsg = statusMessage.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                                if (splitStatusMsg.Count() > 1)
                                {
                                    string paymentMethod = splitStatusMsg[1];
                                    QBGeneral qbGeneral = new QBGeneral();
                                    // When the payment method cannot be added, the status is
                                    // reported and the method returns null.
                                    if (qbGeneral.AddPaymentMethod(paymentMethod))
                                    {
                                        valueExternalLink = QBAddUpdateDeposit(deposit, qbTxnId, bgWorker, index);
                                    }
                                    else
                                        bgWorker.ReportProgress(index, statusMessage);
                                }
                            }
                            else
                            {
                                // Any other 3140 message is passed on as QuickBooks wrote it.
                                bgWorker.ReportProgress(index, statusMessage);
                            }
                        }
                        else if (qbDepRs.SelectSingleNode("DepositRet") != null)
                        {
                            // Status 0, or a warning, with the deposit saved. The leading //
                            // searches the whole response document, not just this result. With
                            // several DepositRet nodes, the link for the last one wins.
                            XmlNodeList depositRetNodeList = qbDepRs.SelectNodes("//DepositRet");
                            for (int i = 0; i < depositRetNodeList.Count; i++)
                            {
                                XmlNode depositRetNode = depositRetNodeList.Item(i);

                                // The TxnID and EditSequence returned here are what the link
                                // stores, so a later call can pass this TxnID back to modify the
                                // deposit.
                                string qbTxnID = depositRetNode.SelectSingleNode("./TxnID").InnerText;
                                string qbEditSeq = depositRetNode.SelectSingleNode("./EditSequence").InnerText;
                                string valPayId = "";

                                // The value payment id comes from the "Id" key when present and is
                                // an empty string otherwise.
                                if (deposit.DepositRequest.ValuePayment != null && deposit.DepositRequest.ValuePayment.ContainsKey("Id"))
                                    valPayId = Convert.ToString(deposit.DepositRequest.ValuePayment["Id"]);

                                bgWorker.ReportProgress(index, "Deposit " + (bUpdate ? "updated" : "added") + " Successfully");

                                // A new link is built for each DepositRet, so the one from the
                                // last node is returned.
                                valueExternalLink = new MdlValueExternalLink()
                                {
                                    LinkType = (int)LinkType.Deposit,
                                    EditSequenceKey = qbEditSeq,
                                    ValuePayment = valPayId,
                                    ExternalObjectId = qbTxnID,
                                    ExtProgramType = (int)ExtProgramType.QBSDK,
                                    ExtProgramId = Common.Settings.QBCompanyName, // QuickBooks Company Name
                                    SyncStatus = (int)SyncStatus.Success
                                };
                            }
                        }
                        else
                        {
                            // A non-negative status with no DepositRet gets a general message and
                            // then QuickBooks' own text.
                            bgWorker.ReportProgress(index, "Error in " + (bUpdate ? "updating" : "adding") + " Deposit");
                            bgWorker.ReportProgress(index, statusMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message goes to progress and its stack trace to the application
                // log, and nothing is rethrown.
                bgWorker.ReportProgress(index, "Error:");
                bgWorker.ReportProgress(index, ex.Message);
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return valueExternalLink;
        }

        /// <summary>
        /// InnerText stores the value as text, so characters such as &amp; or &lt; in names and
        /// memos are escaped rather than parsed as XML.
        /// </summary>
        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            XmlElement newElem = doc.CreateElement(tagName);
            newElem.InnerText = tagVal;
            return newElem;
        }
    }
}
