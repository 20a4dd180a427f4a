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
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
                xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
                XmlElement qbxml = xmldoc.CreateElement("QBXML");
                xmldoc.AppendChild(qbxml);
                XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
                qbxml.AppendChild(qbxmlmsgsrq);
                qbxmlmsgsrq.SetAttribute("onError", "stopOnError");
                XmlElement paymentMethodAddRq = xmldoc.CreateElement("PaymentMethodAddRq");
                qbxmlmsgsrq.AppendChild(paymentMethodAddRq);
                XmlElement paymentMethodAdd = xmldoc.CreateElement("PaymentMethodAdd");
                paymentMethodAddRq.AppendChild(paymentMethodAdd);
                XmlElement nameElem = xmldoc.CreateElement("Name");
                nameElem.InnerText = Common.Truncate(name, 31);
                paymentMethodAdd.AppendChild(nameElem);
                XmlElement isActive = xmldoc.CreateElement("IsActive");
                isActive.InnerText = "1";
                paymentMethodAdd.AppendChild(isActive);

                XmlDocument responseXmlDoc = new XmlDocument();
                responseXmlDoc.LoadXml(QBConnection.ProcessRequest(xmldoc.OuterXml));
                XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName("PaymentMethodAddRs");
                if (responseNodeList.Count == 1)
                {
                    XmlAttributeCollection rsAttributes = responseNodeList.Item(0).Attributes;
                    string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    Common.ApplicationLog("PaymentMethodAddRs - " + statusCode, rsAttributes.GetNamedItem("statusMessage").Value, rsAttributes.GetNamedItem("statusSeverity").Value);
                    return statusCode == "0";
                }
            }
            catch (Exception ex)
            {
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return false;
        }
    }
}
