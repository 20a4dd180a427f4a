/*
 * Sends check requests to QuickBooks as qbXML strings through QBConnection.ProcessRequest and
 * parses each reply. It reads one check, creates or modifies a check, and pulls back checks that
 * were changed or deleted in QuickBooks. Every public method builds its own request with the same
 * header, then reads exactly one response element and branches on its statusCode attribute.
 * QBAddUpdateCheck calls GetCheckById first, because a found check's EditSequence decides whether
 * an add or a modify is sent. It gets payee and customer references from QBCustomers and
 * QBVendors, and on an invalid account reference creates the account through QBAccounts and runs
 * itself again. QBCheckQuery and GetDeletedChecks hand what they find to
 * Needles.Transactions.UpdateCheck, keyed by the check's TxnID.
 */
using System;
using System.Windows.Forms;

namespace QBNeedles.QuickBooks
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using QBNeedles.Needles;

    public class QBChecks
    {
        /// <summary>
        /// function to get check info by id
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public MdlQBEntity GetCheckById(string Id)
        {
            // Stays null unless the reply holds at least one CheckRet; QBAddUpdateCheck reads a
            // null result as "no existing check" and sends an add instead of a modify.
            MdlQBEntity checkData = null;
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                // Construct Header
                xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                // The qbxml processing instruction carries the schema version from
                // Common.QuickBookVersion; every request in this class repeats this same header.
                xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbxml = xmldoc.CreateElement("QBXML");
                xmldoc.AppendChild(qbxml);
                XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
                qbxml.AppendChild(qbxmlmsgsrq);
                // With stopOnError QuickBooks stops at the first failing request in the message
                // set; this set holds only the one query.
                qbxmlmsgsrq.SetAttribute("onError", "stopOnError");

                XmlElement checkqueryrq = xmldoc.CreateElement("CheckQueryRq");
                qbxmlmsgsrq.AppendChild(checkqueryrq);

                // Checks are transactions, so the id passed in, from the stored link, is a TxnID.
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "TxnID", Id));
                // IncludeRetElement limits which children come back in each CheckRet. The parsing
                // below reads only these names, so a field added to the parsing must also be
                // listed here, or it will always be absent.
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "TxnID"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "EditSequence"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "Name"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "FullName"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "IsActive"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "CompanyName"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "FirstName"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "MiddleName"));
                checkqueryrq.AppendChild(this.MakeSimpleElem(xmldoc, "IncludeRetElement", "LastName"));

                string requestXml = xmldoc.OuterXml;
                // The reply string is parsed as XML; a malformed reply makes LoadXml throw, and
                // the catch passes that on to the caller.
                string strQbResponse = QBConnection.ProcessRequest(requestXml);
                XmlDocument responseXmlDoc = new XmlDocument();
                responseXmlDoc.LoadXml(strQbResponse);
                XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName("CheckQueryRs");
                // Only a reply with exactly one CheckQueryRs element is examined; any other count
                // returns null.
                if (responseNodeList.Count == 1)
                {
                    XmlNode responseNode = responseNodeList.Item(0);
                    XmlAttributeCollection rsAttributes = responseNode.Attributes;
                    // The three status attributes are read without null checks, so a reply missing
                    // any of them throws NullReferenceException to the caller.
                    string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    string statusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                    string statusMessage = rsAttributes.GetNamedItem("statusMessage").Value;
                    // The status is logged before it is checked, so failed lookups also appear in
                    // the application log.
                    Common.ApplicationLog(responseNode.Name + " - " + statusCode, statusMessage, statusSeverity);

                    // Any non-negative code leads to parsing, including 0; a negative code leaves
                    // checkData null.
                    if (Convert.ToInt32(statusCode) >= 0)
                    {
                        // The "//CheckRet" path searches from the document root, not only under
                        // responseNode. That is the same set here, since exactly one CheckQueryRs
                        // was accepted.
                        XmlNodeList nodes = responseNode.SelectNodes("//CheckRet");

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            // A new entity is made for each CheckRet and overwrites the last, so
                            // with several matches the last one in document order is returned.
                            checkData = new MdlQBEntity();
                            XmlNode node = nodes.Item(i);
                            checkData.EntityType = "Check";
                            // A check has no Name or FullName of its own; its TxnID is kept in
                            // ListID.
                            checkData.ListID = node.SelectSingleNode("./TxnID").InnerText;
                            // TxnID and EditSequence are read without null checks, so a CheckRet
                            // lacking either throws; every field after them is optional and left
                            // unset when absent.
                            checkData.EditSequence = node.SelectSingleNode("./EditSequence").InnerText;
                            checkData.Name = node.SelectSingleNode("./Name")?.InnerText;
                            checkData.FullName = node.SelectSingleNode("./FullName")?.InnerText;
                            if (node.SelectSingleNode("./IsActive") != null)
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case;
                                // any other text throws FormatException.
                                checkData.IsActive = Convert.ToBoolean(node.SelectSingleNode("./IsActive").InnerText);
                            }

                            if (node.SelectSingleNode("./CompanyName") != null)
                            {
                                checkData.CompanyName = node.SelectSingleNode("./CompanyName").InnerText;
                            }

                            if (node.SelectSingleNode("./FirstName") != null)
                            {
                                checkData.FirstName = node.SelectSingleNode("./FirstName").InnerText;
                            }

                            if (node.SelectSingleNode("./MiddleName") != null)
                            {
                                checkData.MiddleName = node.SelectSingleNode("./MiddleName").InnerText;
                            }

                            if (node.SelectSingleNode("./LastName") != null)
                            {
                                checkData.LastName = node.SelectSingleNode("./LastName").InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors reach the caller. When the caller is QBAddUpdateCheck, its own catch
                // reports them as progress and it returns null.
                throw e;
            }
            return checkData;
        }

        /// <summary>
        /// function to add/update check
        /// </summary>
        /// <param name="check"></param>
        /// <returns></returns>
        public MdlValueExternalLink QBAddUpdateCheck(Needles.MdlCheckPayload check, List<MdlQBExpenseLines> expenseLines, string qbTxnId, System.ComponentModel.BackgroundWorker bgWorker, int index)
        {
            // Set only when QuickBooks returns a CheckRet, or by a recursive retry after a missing
            // account is created; every other path returns null.
            MdlValueExternalLink externalLink = null;
            try
            {
                // With no check request, progress is reported and null is returned before any
                // QuickBooks call is made.
                if (check.CheckRequest == null)
                {
                    bgWorker.ReportProgress(index, "No requests to export");
                    return null;
                }

                // A non-empty qbTxnId means the check was exported before. If the lookup finds no
                // check, isUpdate stays false and a brand-new check is added instead of modifying
                // the old one.
                bool isUpdate = false;
                string qbCtrlEditSeq = "";
                if (!string.IsNullOrEmpty(qbTxnId))
                {
                    MdlQBEntity checkDet = this.GetCheckById(qbTxnId);
                    if (checkDet != null)
                    {
                        qbCtrlEditSeq = checkDet.EditSequence;
                        isUpdate = true;
                    }
                }

                XmlDocument xmldoc = new XmlDocument();

                // Construct Header
                xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbxml = xmldoc.CreateElement("QBXML");
                xmldoc.AppendChild(qbxml);
                XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
                qbxml.AppendChild(qbxmlmsgsrq);
                qbxmlmsgsrq.SetAttribute("onError", "stopOnError");

                // The element names switch between CheckModRq/CheckMod and CheckAddRq/CheckAdd;
                // the variable names keep "Add" in both cases.
                XmlElement CheckAddRq = xmldoc.CreateElement(isUpdate ? "CheckModRq" : "CheckAddRq");
                qbxmlmsgsrq.AppendChild(CheckAddRq);

                XmlElement CheckAdd = xmldoc.CreateElement(isUpdate ? "CheckMod" : "CheckAdd");
                CheckAddRq.AppendChild(CheckAdd);

                if (isUpdate)
                {
                    // TxnID and EditSequence are written first inside CheckMod, ahead of
                    // AccountRef, because qbXML checks child elements in schema order. The
                    // EditSequence must be the one just read by GetCheckById.
                    CheckAdd.AppendChild(this.MakeSimpleElem(xmldoc, "TxnID", qbTxnId));
                    CheckAdd.AppendChild(this.MakeSimpleElem(xmldoc, "EditSequence", qbCtrlEditSeq));
                }

                // The credit account is trimmed and then cut to 159 characters; a null
                // CreditAccountCode throws at Trim and ends in the catch below.
                string checkAccount = check.CreditAccountCode;

                /*
                 * using 159 chars to be allowed for trust entry i.e "Client Trust:Domestic:Settlement - Payment Account"
                 * this is maximum length limitation provided by quickbooks
                 */
                checkAccount = Common.Truncate(checkAccount.Trim(), 159);

                // Account
                XmlElement accountRef = xmldoc.CreateElement("AccountRef");
                // The account is referenced by FullName only. If that name does not exist,
                // QuickBooks answers with status 3140, and the branch further down creates the
                // account and retries.
                CheckAdd.AppendChild(accountRef);
                accountRef.AppendChild(this.MakeSimpleElem(xmldoc, "FullName", checkAccount));

                // payee
                QBCustomers customer = new QBCustomers();
                // First() throws on an empty expenseLines, which lands in the catch. When the
                // payee is the first line's party, the payee is sent as a customer, added or
                // updated with an empty case number.
                if (expenseLines.First().Party.Id == check.CheckRequest.Payee.Id) // payee is same as party
                {
                    QBAPIResponse custRes = customer.QBAddUpdateCustomer(expenseLines.First().Party, "", bgWorker, index);

                    // If the customer call does not return status 0, no PayeeEntityRef is written
                    // and the check is still sent without a payee.
                    if (custRes.StatusCode == 0)
                    {
                        XmlElement PayeeEntityRef = xmldoc.CreateElement("PayeeEntityRef");
                        CheckAdd.AppendChild(PayeeEntityRef);
                        PayeeEntityRef.AppendChild(this.MakeSimpleElem(xmldoc, "ListID", custRes.QBRecordID));
                    }
                }
                else
                {
                    // A payee full name already known for QuickBooks is sent by FullName as it is,
                    // with no vendor call.
                    if (!string.IsNullOrEmpty(check.CheckRequest.QBPayeeFullName))
                    {
                        XmlElement PayeeEntityRef = xmldoc.CreateElement("PayeeEntityRef");
                        CheckAdd.AppendChild(PayeeEntityRef);
                        PayeeEntityRef.AppendChild(this.MakeSimpleElem(xmldoc, "FullName", check.CheckRequest.QBPayeeFullName));
                    }
                    else
                    {
                        // Otherwise the payee is added or updated as a vendor and referenced by
                        // ListID. If that fails, the vendor's status message is reported and no
                        // check request is sent.
                        QBVendors vendor = new QBVendors();
                        QBAPIResponse vendRes = vendor.QBAddUpdateVendor(check.CheckRequest.Payee, bgWorker, index);
                        string vendorName = "";
                        if (vendRes != null && vendRes.StatusCode == 0)
                        {
                            vendorName = vendRes.Name;
                            XmlElement PayeeEntityRef = xmldoc.CreateElement("PayeeEntityRef");
                            CheckAdd.AppendChild(PayeeEntityRef);
                            PayeeEntityRef.AppendChild(this.MakeSimpleElem(xmldoc, "ListID", vendRes.QBRecordID));
                        }
                        else
                        {
                            bgWorker.ReportProgress(index, vendRes.StatusMessage);
                            return null;
                        }
                    }
                }

                // txn date
                DateTime addDate = DateTime.Now;
                // TxnDate is the local date at export time, written as year-month-day with
                // hyphens, not the date of the check request.
                CheckAdd.AppendChild(this.MakeSimpleElem(xmldoc, "TxnDate", addDate.ToString("yyyy-MM-dd")));

                // memo
                string strPymtMemo = "";
                // With one expense line the header memo is "case / party / memo". For example,
                // CaseNumber "C1", party "P" and Memo "Fee" give "C1 / P / Fee". With no Memo key
                // it becomes "C1 / P / ", and Trim below leaves "C1 / P /".
                if (expenseLines.Count == 1)
                {
                    if (check.CheckRequest.CaseNumber != null)
                    {
                        strPymtMemo = check.CheckRequest.CaseNumber + " / ";
                    }

                    // The party name here comes from CheckRequest.Party, not from the expense
                    // line.
                    strPymtMemo = strPymtMemo + check.CheckRequest.Party.Name.FullName + " / ";

                    if (check.CheckRequest.ValueItem != null)
                    {
                        strPymtMemo +=
                            check.CheckRequest.ValueItem.ContainsKey("Memo")
                                ? Convert.ToString(check.CheckRequest.ValueItem["Memo"])
                                : "";
                    }
                }
                else
                {
                    // With several lines the header memo is only the Memo value, or empty if there
                    // is none; each line's own memo below carries its case number and party.
                    if (check.CheckRequest.ValueItem != null)
                    {
                        strPymtMemo =
                            check.CheckRequest.ValueItem.ContainsKey("Memo")
                                ? Convert.ToString(check.CheckRequest.ValueItem["Memo"])
                                : "";
                    }
                }

                /*
                 * using 4000 chars to be allowed for full memo
                 * this is maximum length limitation provided by quickbooks
                 */
                strPymtMemo = Common.Truncate(strPymtMemo.Trim(), 4000);
                // Trim runs before the 4000-character cut, so the limit applies to the trimmed
                // text.
                CheckAdd.AppendChild(this.MakeSimpleElem(xmldoc, "Memo", strPymtMemo));

                CheckAdd.AppendChild(MakeSimpleElem(xmldoc, "IsToBePrinted", "1"));

                // Writes one expense element per entry, in list order. The check's total in
                // QuickBooks comes from these line amounts, since no amount is set on the check
                // itself.
                foreach (var expenseLine in expenseLines)
                {
                    string memo = "";
                    if (expenseLine.CaseNumber != null)
                    {
                        // Each line memo follows the header pattern, but uses the line's own case
                        // number and Party.FullName, for example "C1 / P / Fee".
                        memo = expenseLine.CaseNumber + " / ";
                    }
                    memo = memo + expenseLine.Party.FullName + " / ";

                    memo += expenseLine.Memo;
                    // The expense account is cut to 159 characters but not trimmed, unlike the
                    // credit account above.
                    string expenseAccountCode = Common.Truncate(expenseLine.ExpenseAccount, 159);
                    double amount = expenseLine.Amount;

                    XmlElement ExpenseLineAdd = xmldoc.CreateElement(isUpdate ? "ExpenseLineMod" : "ExpenseLineAdd");
                    CheckAdd.AppendChild(ExpenseLineAdd);
                    // In a modify, a TxnLineID of -1 asks QuickBooks to add the line as a new line
                    // rather than edit an existing one.
                    if(isUpdate) ExpenseLineAdd.AppendChild(this.MakeSimpleElem(xmldoc, "TxnLineID", "-1"));

                    XmlElement AccountRef = xmldoc.CreateElement("AccountRef");
                    ExpenseLineAdd.AppendChild(AccountRef);
                    AccountRef.AppendChild(this.MakeSimpleElem(xmldoc, "FullName", expenseAccountCode));
                    // Written with two decimals, a point and no thousands separator, whatever the
                    // culture, e.g. 1234.5 becomes "1234.50".
                    ExpenseLineAdd.AppendChild(this.MakeSimpleElem(xmldoc, "Amount", amount.ToString("###0.00", System.Globalization.CultureInfo.InvariantCulture)));

                    /*
                     * using 4000 chars to be allowed for full memo
                     * this is maximum length limitation provided by quickbooks
                     */
                    memo = Common.Truncate(memo.Trim(), 4000);
                    ExpenseLineAdd.AppendChild(this.MakeSimpleElem(xmldoc, "Memo", memo));

                    // A line with a Customer name is referenced by FullName. Otherwise the line's
                    // party is added or updated as a customer together with the line's case
                    // number, unlike the payee call, which passes an empty one.
                    if (!string.IsNullOrEmpty(expenseLine.Customer))
                    {
                        XmlElement customerRef = xmldoc.CreateElement("CustomerRef");
                        ExpenseLineAdd.AppendChild(customerRef);
                        customerRef.AppendChild(this.MakeSimpleElem(xmldoc, "FullName", expenseLine.Customer));
                    }
                    else
                    {
                        QBAPIResponse custRes = customer.QBAddUpdateCustomer(expenseLine.Party, expenseLine.CaseNumber, bgWorker, index);

                        // If that customer call does not return status 0, the line is sent without
                        // a CustomerRef.
                        if (custRes.StatusCode == 0)
                        {
                            XmlElement customerRef = xmldoc.CreateElement("CustomerRef");
                            ExpenseLineAdd.AppendChild(customerRef);
                            customerRef.AppendChild(this.MakeSimpleElem(xmldoc, "ListID", custRes.QBRecordID));
                        }
                    }
                }

                string requestXml = xmldoc.OuterXml;
                // The whole check, with all its lines, goes to QuickBooks in this single round
                // trip.
                string strQbResponse = QBConnection.ProcessRequest(requestXml);
                XmlDocument responseXmlDoc = new XmlDocument();
                responseXmlDoc.LoadXml(strQbResponse);
                // The response element name matches the request type, so a modify reads CheckModRs
                // and an add reads CheckAddRs.
                XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName(isUpdate ? "CheckModRs" : "CheckAddRs");
                if (responseNodeList.Count == 1)
                {
                    XmlNode responseNode = responseNodeList.Item(0);
                    XmlAttributeCollection rsAttributes = responseNode.Attributes;
                    string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    string statusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                    string statusMessage = rsAttributes.GetNamedItem("statusMessage").Value;

                    // A negative status code skips every branch below, so nothing is reported and
                    // null is returned.
                    if (Convert.ToInt32(statusCode) >= 0)
                    {
                        // Status 3140 marks an invalid reference. The message text decides whether
                        // the credit account or an expense-line account is missing; any other 3140
                        // message is only reported.
                        if (statusCode == "3140")
                        {
                           if (statusMessage.Contains("There is an invalid reference to QuickBooks Account"))
                            {
                                string[] spliter = new string[] { "\"" };
                                // The message puts the missing name in double quotes, so after
                                // splitting on quotes the second piece is that name. For a message
                                // shaped like prefix "Bank:Main" suffix, the pieces are prefix,
                                // Bank:Main and suffix.
                                string[] spltAccount = statusMessage.Split(spliter, StringSplitOptions.RemoveEmptyEntries);

                                if (spltAccount.Count() > 1)
                                {
                                    // BANK account doesn't exist
                                    string bnkAccFull = spltAccount[1];
                                    string accountType = "Bank";

                                    // The type defaults to Bank. CreditAccountType is used only
                                    // when the missing name equals the raw CreditAccountCode, so a
                                    // code that was changed by trimming or cutting keeps the
                                    // default.
                                    if (check.CreditAccountCode == bnkAccFull && !string.IsNullOrEmpty(check.CreditAccountType)) accountType = check.CreditAccountType;

                                    string bnkAcc = bnkAccFull;

                                    // The name is split on colons: the last piece becomes the
                                    // account name and the rest, joined again, the parent. For
                                    // "Client Trust:Domestic:Settlement - Payment Account" that
                                    // gives "Settlement - Payment Account" under "Client
                                    // Trust:Domestic"; a name with no colon gets an empty parent.
                                    string[] bnkAccArr = bnkAccFull.Split(':');

                                    if (bnkAccArr.Count() > 1)
                                        bnkAcc = bnkAccArr[bnkAccArr.Length - 1]; // last element

                                    string bnkparent = "";

                                    for (int i = 0; i < bnkAccArr.Length - 1; i++)
                                    {
                                        if (string.IsNullOrEmpty(bnkparent))
                                            bnkparent = bnkAccArr[i];
                                        else
                                            bnkparent = bnkparent + ":" + bnkAccArr[i];
                                    }

                                    QBAccounts objAcct = new QBAccounts();
                                    // After the account is created, the whole method runs again
                                    // with the same arguments, repeating the lookup and the payee
                                    // and customer calls. Each round fixes one missing account,
                                    // and the recursion goes on as long as AddAccount succeeds and
                                    // another 3140 comes back.
                                    if (objAcct.AddAccount(bnkAcc, bnkparent, accountType, bgWorker))
                                        externalLink =
                                            this.QBAddUpdateCheck(check, expenseLines, qbTxnId, bgWorker, index);
                                    else
                                    {
                                        // If the account cannot be created, the original
                                        // QuickBooks message is reported and null is returned.
                                        bgWorker.ReportProgress(index, statusMessage);
                                    }
                                }
                                else
                                    bgWorker.ReportProgress(index, "Bank Account does not exist in QuickBooks");
                            }
                            else if (statusMessage.Contains("There is an invalid reference to QuickBooks CheckExpenseLineItem Account"))
                            {
                                string[] spliter = new string[] { "\"" };
                                string[] spltAccount = statusMessage.Split(spliter, StringSplitOptions.RemoveEmptyEntries);

                                if (spltAccount.Count() > 1)
                                {
                                    // Expense account doesn't exist

                                    string expAccFull = spltAccount[1];
                                    // This mirrors the credit-account case with the default type
                                    // Expense. Only the first quoted name in the message is
                                    // created per round.
                                    string accountType = "Expense";

                                    // DebitAccountType is used only when the missing name equals
                                    // CheckRequest.DebitAccount; a line account with any other
                                    // name is created as Expense.
                                    if (check.CheckRequest.DebitAccount == expAccFull && !string.IsNullOrEmpty(check.CheckRequest.DebitAccountType)) accountType = check.CheckRequest.DebitAccountType;

                                    string expAcc = expAccFull;

                                    string[] expAccArr = expAccFull.Split(':');

                                    if (expAccArr.Count() > 1)
                                        expAcc = expAccArr[expAccArr.Length - 1]; // last element

                                    string expparent = "";

                                    for (int i = 0; i < expAccArr.Length - 1; i++)
                                    {
                                        if (string.IsNullOrEmpty(expparent))
                                            expparent = expAccArr[i];
                                        else
                                            expparent = expparent + ":" + expAccArr[i];
                                    }

                                    QBAccounts objAcct = new QBAccounts();
                                    if (objAcct.AddAccount(expAcc, expparent, accountType, bgWorker))
                                        externalLink = this.QBAddUpdateCheck(check, expenseLines, qbTxnId, bgWorker, index);
                                    else
                                    {
                                        bgWorker.ReportProgress(index, statusMessage);
                                    }
                                }
                                else
                                    bgWorker.ReportProgress(index, "Expense Account does not exist in QuickBooks");
                            }
                            else
                            {
                                // Any other 3140 message is reported word for word and no link is
                                // returned.
                                bgWorker.ReportProgress(index, statusMessage);
                            }
                        }
                        else if (responseNode.SelectSingleNode("CheckRet") != null)
                        {
                            // Status 0, or a warning, with the check saved.
                            XmlNodeList nodes = responseNode.SelectNodes("//CheckRet");
                            // Progress is reported for each CheckRet, and the link is rebuilt each
                            // time, so with several results the last one is kept.
                            for (int i = 0; i < nodes.Count; i++)
                            {
                                XmlNode node = nodes.Item(i);
                                string qbTxnID = node.SelectSingleNode("./TxnID").InnerText;
                                string qbEditSequenceKey = node.SelectSingleNode("./EditSequence").InnerText;
                                // The payment Id from ValuePayment is copied into the link as
                                // text; it is empty when the dictionary or its Id key is missing.
                                string valuePayment = check.CheckRequest.ValuePayment != null && check.CheckRequest.ValuePayment.ContainsKey("Id") ? Convert.ToString(check.CheckRequest.ValuePayment["Id"]) : "";
                                bgWorker.ReportProgress(index, "Check " + (isUpdate ? "updated" : "added") + " Successfully");
                                // ExternalObjectId keeps the check's TxnID, which is later passed
                                // back as qbTxnId so that a rerun modifies this check instead of
                                // adding another.
                                externalLink = new MdlValueExternalLink()
                                {
                                    LinkType = (int)LinkType.Check,
                                    EditSequenceKey = qbEditSequenceKey,
                                    ValuePayment = valuePayment,
                                    ExternalObjectId = qbTxnID,
                                    ExtProgramType = (int)ExtProgramType.QBSDK,
                                    ExtProgramId = Common.Settings.QBCompanyName,
                                    SyncStatus = (int)SyncStatus.Success
                                };
                            }
                        }
                        else
                        {
                            // Reached when no check came back; no link is returned.
                            bgWorker.ReportProgress(index, "Error in " + (isUpdate ? "updating" : "adding") + " Check");
                            // Two progress messages are sent: a general one naming the operation,
                            // then QuickBooks' own status message.
                            bgWorker.ReportProgress(index, statusMessage);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from above ends here, including ones GetCheckById passes on and a
                // First() on an empty list. It is reported in two progress messages, logged with
                // its stack trace, and the method returns null.
                bgWorker.ReportProgress(index, "Error:");
                bgWorker.ReportProgress(index, e.Message);
                Common.ApplicationLog(e.Message, e.StackTrace, "System Error");
            }
            return externalLink;
        }

        
       /// <summary>
       /// QB Check Query
       /// </summary>
       /// <param name="strLastRun"></param>
       /// <returns></returns>
        public int QBCheckQuery(string strLastRun)
        {
            // Becomes 1 once any page returns a non-negative status. It stays 0 if none does or if
            // the first request throws, and it keeps 1 if a later page throws.
            int status = 0;
            try
            {
                // The query pages with an iterator: the first request sends "Start", later ones
                // send "Continue" and the iteratorID from the reply. The loop runs while the reply
                // reports a remaining count above zero.
                string iterator = "Start";
                string iteratorID = "";
                string remainingCount = "0";

                do
                {
                    XmlDocument xmldoc = new XmlDocument();

                    // Construct Header
                    xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                    xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                    XmlElement qbxml = xmldoc.CreateElement("QBXML");
                    xmldoc.AppendChild(qbxml);
                    XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
                    qbxml.AppendChild(qbxmlmsgsrq);
                    qbxmlmsgsrq.SetAttribute("onError", "stopOnError");


                    XmlElement CheckQueryRq = xmldoc.CreateElement("CheckQueryRq");
                    qbxmlmsgsrq.AppendChild(CheckQueryRq);
                    // The requestID is always "1", because each message set holds only this one
                    // request.
                    CheckQueryRq.SetAttribute("requestID", "1");

                    if (!string.IsNullOrEmpty(iterator)) CheckQueryRq.SetAttribute("iterator", iterator);
                    if (!string.IsNullOrEmpty(iteratorID)) CheckQueryRq.SetAttribute("iteratorID", iteratorID);

                    // MaxReturned caps how many CheckRet elements one page holds. If it were 100
                    // and 250 checks matched, the replies would report 150, then 50, then 0
                    // remaining, giving three requests.
                    CheckQueryRq.AppendChild(MakeSimpleElem(xmldoc, "MaxReturned", QBConnection.MAX_RETURNED));

                    XmlElement ModifiedDateRangeFilter = xmldoc.CreateElement("ModifiedDateRangeFilter");
                    CheckQueryRq.AppendChild(ModifiedDateRangeFilter);

                    // strLastRun is sent as it is, so it must already be a date text QuickBooks
                    // accepts for FromModifiedDate.
                    ModifiedDateRangeFilter.AppendChild(MakeSimpleElem(xmldoc, "FromModifiedDate", strLastRun));

                    string requestXml = xmldoc.OuterXml;
                    string strQbResponse = QBConnection.ProcessRequest(requestXml);
                    XmlDocument responseXmlDoc = new XmlDocument();
                    responseXmlDoc.LoadXml(strQbResponse);
                    XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName("CheckQueryRs");
                    if (responseNodeList.Count == 1)
                    {
                        XmlNode responseNode = responseNodeList.Item(0);
                        XmlAttributeCollection rsAttributes = responseNode.Attributes;
                        string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                        string statusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                        string statusMessage = rsAttributes.GetNamedItem("statusMessage").Value;
                        // A missing iteratorRemainingCount becomes an empty string, which ends the
                        // loop just as "0" does.
                        remainingCount = rsAttributes.GetNamedItem("iteratorRemainingCount") == null ? "" : rsAttributes.GetNamedItem("iteratorRemainingCount").Value;
                        iteratorID = rsAttributes.GetNamedItem("iteratorID") == null ? "" : rsAttributes.GetNamedItem("iteratorID").Value;
                        // The iterator switches to Continue even when the status is negative, so
                        // paging goes on as long as a remaining count above zero is reported.
                        iterator = "Continue";

                        if (Convert.ToInt32(statusCode) >= 0)
                        {
                            XmlNodeList nodes = responseNode.SelectNodes("//CheckRet");

                            for (int i = 0; i < nodes.Count; i++)
                            {
                                XmlNode node = nodes.Item(i);

                                string txnId = node.SelectSingleNode("./TxnID").InnerText;
                                
                                Dictionary<string, object> valueItems = new Dictionary<string, object>();
                                // Amount and TxnID are required; a CheckRet lacking either throws,
                                // which ends all paging through the catch. Amount is parsed with
                                // the current culture below.
                                string amount = node.SelectSingleNode("./Amount").InnerText;
                                string memo = "";
                                if (node.SelectSingleNode("./Memo") != null)
                                {
                                    memo = node.SelectSingleNode("./Memo").InnerText;
                                }
                                string refNumber ="";
                                if (node.SelectSingleNode("./RefNumber") != null)
                                {
                                    refNumber = node.SelectSingleNode("./RefNumber").InnerText;
                                }
                                // A zero amount is treated as a voided check. Its check number
                                // becomes "VOID", or for RefNumber "1045" it becomes "1045 VOID",
                                // and IsVoided and the amount text are sent too. Any other amount
                                // syncs only the check number.
                                if (Convert.ToDouble(amount) == 0)
                                {
                                    valueItems.Add("CheckNumber",string.IsNullOrEmpty(refNumber)?"VOID":refNumber+" VOID");
                                    valueItems.Add("IsVoided", true);
                                    valueItems.Add("Amount", amount);
                                }
                                else
                                    valueItems.Add("CheckNumber", refNumber);

                                DateTime TxnDate = Convert.ToDateTime(node.SelectSingleNode("./TxnDate").InnerText);

                                Needles.Transactions objPaymnt = new Needles.Transactions();
                                // The Needles record is updated by this TxnID under the configured
                                // company name; the returned value is ignored.
                                objPaymnt.UpdateCheck(valueItems, txnId, Common.Settings.QBCompanyName);                                
                            }
                            status = 1;
                        }
                    }
                }
                while (!string.IsNullOrEmpty(remainingCount) && Convert.ToInt32(remainingCount) > 0);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown. Paging stops at the failing page, and status
                // keeps whatever it had reached.
                Common.Log.Error(e);
            }
            return status;
        }

        /// <summary>
        /// QB deleted checks
        /// </summary>
        /// <param name="strLastRun"></param>
        public void GetDeletedChecks(string strLastRun)
        {
            // Sends a single request with no iterator, so every deleted check since strLastRun
            // must come back in one reply.
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                // Construct Header
                xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbxml = xmldoc.CreateElement("QBXML");
                xmldoc.AppendChild(qbxml);
                XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
                qbxml.AppendChild(qbxmlmsgsrq);
                // continueOnError lets QuickBooks go on past a failing request in the set; here
                // the set holds only one request.
                qbxmlmsgsrq.SetAttribute("onError", "continueOnError");

                XmlElement TxnDelQryRq = xmldoc.CreateElement("TxnDeletedQueryRq");
                qbxmlmsgsrq.AppendChild(TxnDelQryRq);

                TxnDelQryRq.SetAttribute("requestID", "1");
                // TxnDelType limits the query to deleted checks; the TxnDelType test below checks
                // each result again.
                TxnDelQryRq.AppendChild(this.MakeSimpleElem(xmldoc, "TxnDelType", "Check"));

                XmlElement deletedDateRangeFilter = xmldoc.CreateElement("DeletedDateRangeFilter");
                TxnDelQryRq.AppendChild(deletedDateRangeFilter);

                deletedDateRangeFilter.AppendChild(this.MakeSimpleElem(xmldoc, "FromDeletedDate", strLastRun));

                string requestXml = xmldoc.OuterXml;
                string strQbResponse = QBConnection.ProcessRequest(requestXml);
                XmlDocument responseXmlDoc = new XmlDocument();
                responseXmlDoc.LoadXml(strQbResponse);
                XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName("TxnDeletedQueryRs");
                if (responseNodeList.Count == 1)
                {
                    XmlNode responseNode = responseNodeList.Item(0);
                    XmlAttributeCollection rsAttributes = responseNode.Attributes;
                    string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    string statusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                    string statusMessage = rsAttributes.GetNamedItem("statusMessage").Value;

                    if (Convert.ToInt32(statusCode) >= 0)
                    {
                        XmlNodeList nodes = responseNode.SelectNodes("//TxnDeletedRet");

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            XmlNode node = nodes.Item(i);
                            string txnDeltype = node.SelectSingleNode("./TxnDelType").InnerText;
                            string txnID = node.SelectSingleNode("./TxnID").InnerText;
                            if (txnDeltype == "Check")
                            {
                                Dictionary<string, object> valueItems = new Dictionary<string, object>();
                                // A deleted check is marked in Needles with amount 0, the check
                                // number "DELETED" and IsDeleted set, keyed by the TxnID it was
                                // exported under.
                                valueItems.Add("Amount", 0);
                                valueItems.Add("CheckNumber", "DELETED");
                                valueItems.Add("IsDeleted", true);
                                Needles.Transactions objPaymnt = new Needles.Transactions();
                                objPaymnt.UpdateCheck(valueItems, txnID, Common.Settings.QBCompanyName);                                
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the caller gets no sign that the deleted-check
                // sync failed.
                Common.Log.Error(e);
            }
        }


        /// <summary>
        /// Shared by every request builder here. Setting InnerText stores the value as text, so
        /// characters such as &amp; or &lt; are escaped in OuterXml instead of being read as
        /// markup.
        /// </summary>
        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            XmlElement tag = doc.CreateElement(tagName);
            tag.InnerText = tagVal;
            return tag;
        }
    }
}
