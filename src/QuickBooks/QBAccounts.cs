using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// The chart of accounts: lists the accounts and adds a missing one.
    /// </summary>
    public class QBAccounts
    {
        /// <summary>
        /// Adds the account name under parentFullName (empty for a top-level account) with the given
        /// qbXML AccountType (Bank, Expense, Income ...). A missing parent is added first, with the
        /// same type. Returns true when QuickBooks added it.
        /// </summary>
        public bool AddAccount(string name, string parentFullName, string accountType, BackgroundWorker bgWorker)
        {
            try
            {
                XmlDocument xmldoc = QBConnection.NewRequest("AccountAddRq");
                XmlElement accountAdd = xmldoc.CreateElement("AccountAdd");
                xmldoc.GetElementsByTagName("AccountAddRq").Item(0).AppendChild(accountAdd);
                accountAdd.AppendChild(MakeSimpleElem(xmldoc, "Name", Common.Truncate(name, 31)));
                accountAdd.AppendChild(MakeSimpleElem(xmldoc, "IsActive", "1"));
                if (!string.IsNullOrEmpty(parentFullName))
                {
                    XmlElement parentRef = xmldoc.CreateElement("ParentRef");
                    accountAdd.AppendChild(parentRef);
                    parentRef.AppendChild(MakeSimpleElem(xmldoc, "FullName", parentFullName));
                }
                accountAdd.AppendChild(MakeSimpleElem(xmldoc, "AccountType", accountType));

                XmlNode responseNode = QBConnection.Send(xmldoc, "AccountAddRs");
                if (responseNode == null) return false;
                int statusCode = Convert.ToInt32(responseNode.Attributes.GetNamedItem("statusCode").Value);
                // 3140 here means the parent account does not exist: add it ("A:B" gives B under A), then
                // this account again.
                if (statusCode == 3140 && !string.IsNullOrEmpty(parentFullName))
                {
                    int split = parentFullName.LastIndexOf(':');
                    string parentName = split < 0 ? parentFullName : parentFullName.Substring(split + 1);
                    string grandParent = split < 0 ? "" : parentFullName.Substring(0, split);
                    return AddAccount(parentName, grandParent, accountType, bgWorker) && AddAccount(name, parentFullName, accountType, bgWorker);
                }
                return statusCode == 0;
            }
            catch (Exception ex)
            {
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
                return false;
            }
        }

        /// <summary>
        /// FullNames of the active accounts, of accountType only when one is given (e.g. "Bank").
        /// </summary>
        public List<string> GetAccountList(string accountType = "")
        {
            List<string> accounts = new List<string>();
            XmlDocument xmldoc = QBConnection.NewRequest("AccountQueryRq");
            XmlNode accountQueryRq = xmldoc.GetElementsByTagName("AccountQueryRq").Item(0);
            if (!string.IsNullOrEmpty(accountType)) accountQueryRq.AppendChild(MakeSimpleElem(xmldoc, "AccountType", accountType));
            accountQueryRq.AppendChild(MakeSimpleElem(xmldoc, "IncludeRetElement", "FullName"));

            XmlNode responseNode = QBConnection.Send(xmldoc, "AccountQueryRs");
            if (responseNode != null && Convert.ToInt32(responseNode.Attributes.GetNamedItem("statusCode").Value) >= 0)
            {
                foreach (XmlNode node in responseNode.SelectNodes("./AccountRet/FullName"))
                {
                    accounts.Add(node.InnerText);
                }
            }
            return accounts;
        }

        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            XmlElement tag = doc.CreateElement(tagName);
            tag.InnerText = tagVal;
            return tag;
        }
    }
}
