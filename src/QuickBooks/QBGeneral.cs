/*
 * Adds an active payment method to QuickBooks by building a PaymentMethodAdd qbXML request,
 * sending it through QBConnection, and reading the status code of the reply. Any exception is
 * logged and turns into false.
 */
using System;
using System.Xml;

namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// Other QuickBooks lists: payment methods.
    /// </summary>
    public class QBGeneral
    {
        /// <summary>
        /// Adds the payment method name (e.g. "Check"). Returns true when QuickBooks added it.
        /// </summary>
        public bool AddPaymentMethod(string name)
        {
            try
            {
                XmlDocument xmldoc = QBConnection.NewRequest("PaymentMethodAddRq");
                XmlElement paymentMethodAdd = xmldoc.CreateElement("PaymentMethodAdd");
                // Item(0) is the first PaymentMethodAddRq element in the document NewRequest
                // built, so the new element is nested inside that request.
                xmldoc.GetElementsByTagName("PaymentMethodAddRq").Item(0).AppendChild(paymentMethodAdd);
                XmlElement nameElem = xmldoc.CreateElement("Name");
                // Common.Truncate limits the name to 31 characters.
                nameElem.InnerText = Common.Truncate(name, 31);
                paymentMethodAdd.AppendChild(nameElem);
                XmlElement isActive = xmldoc.CreateElement("IsActive");
                isActive.InnerText = "1";
                paymentMethodAdd.AppendChild(isActive);

                XmlNode responseNode = QBConnection.Send(xmldoc, "PaymentMethodAddRs");
                // A status code of "0" means success. A null response or any other code returns
                // false.
                return responseNode != null && responseNode.Attributes.GetNamedItem("statusCode").Value == "0";
            }
            catch (Exception ex)
            {
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return false;
        }
    }
}
