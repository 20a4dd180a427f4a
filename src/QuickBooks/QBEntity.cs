/*
 * Finds a QuickBooks customer or vendor by full name with one EntityQueryRq and returns its
 * ListID, EditSequence and name as an MdlQBEntity, or null when nothing matches. The name searched
 * for is built from the party and, for customers, from the case number. The request uses the same
 * qbXML header as the check requests.
 */
using System;
using System.Xml;
using QBNeedles.Needles;

namespace QBNeedles.QuickBooks
{
    public class QBEntity
    {
        public MdlQBEntity GetQBNameId(MdlTransactionNames party, string QBType, string caseNumber, System.ComponentModel.BackgroundWorker bgWorker, int index)
        {
            MdlQBEntity qbEntity = null;
            try
            {
                // Vendors are searched by FullName. A customer person uses FullName, or
                // "FullName:case" when there is a case number. A customer that is not a person
                // uses LastName without a case and "FullName:case" with one; for example, party
                // "P" and case "C1" give "P:C1".
                string strQBEntityName = party.FullName;
                if (QBType == "Customer")
                {

                    if (party.IsPerson)
                    {
                        strQBEntityName = string.IsNullOrEmpty(caseNumber) ? party.FullName : party.FullName + ":" + caseNumber;
                    }
                    else
                    {
                        strQBEntityName = string.IsNullOrEmpty(caseNumber) ? party.LastName : party.FullName + ":" + caseNumber;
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

                XmlElement EntityQueryRq = xmldoc.CreateElement("EntityQueryRq");
                qbxmlmsgsrq.AppendChild(EntityQueryRq);

                EntityQueryRq.AppendChild(this.MakeSimpleElem(xmldoc, "FullName", strQBEntityName));

                string requestXml = xmldoc.OuterXml;
                string strQbResponse = QBConnection.ProcessRequest(requestXml);
                XmlDocument responseXmlDoc = new XmlDocument();
                responseXmlDoc.LoadXml(strQbResponse);
                XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName("EntityQueryRs");
                // Only a reply with exactly one EntityQueryRs is examined; any other count returns
                // null.
                if (responseNodeList.Count == 1)
                {
                    XmlNode responseNode = responseNodeList.Item(0);
                    XmlAttributeCollection rsAttributes = responseNode.Attributes;
                    string statusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    string statusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                    string statusMessage = rsAttributes.GetNamedItem("statusMessage").Value;
                    Common.ApplicationLog(responseNode.Name + " - " + statusCode, statusMessage, statusSeverity);

                    // Only status 0 is accepted here, stricter than the non-negative test in
                    // QBChecks, so any warning or informational code returns null.
                    if (Convert.ToInt32(statusCode) == 0)
                    {
                        if (QBType == "Customer")
                        {
                            XmlNodeList nodes = responseNode.SelectNodes("//CustomerRet");

                            // Each match overwrites the last, so the last CustomerRet is returned.
                            // Name and FullName must be present, or the read throws.
                            for (int i = 0; i < nodes.Count; i++)
                            {
                                qbEntity = new MdlQBEntity();
                                XmlNode node = nodes.Item(i);
                                qbEntity.EntityType = "Customer";
                                qbEntity.ListID = node.SelectSingleNode("./ListID").InnerText;
                                qbEntity.EditSequence = node.SelectSingleNode("./EditSequence").InnerText;
                                qbEntity.Name = node.SelectSingleNode("./Name").InnerText;
                                qbEntity.FullName = node.SelectSingleNode("./FullName").InnerText;
                            }
                        }

                        if (QBType == "Vendor")
                        {
                            XmlNodeList nodes = responseNode.SelectNodes("//VendorRet");

                            for (int i = 0; i < nodes.Count; i++)
                            {
                                // Vendor results fill ListID, EditSequence and Name but leave
                                // FullName unset.
                                qbEntity = new MdlQBEntity();
                                XmlNode node = nodes.Item(i);
                                qbEntity.EntityType = "Vendor";
                                qbEntity.ListID = node.SelectSingleNode("./ListID").InnerText;
                                qbEntity.EditSequence = node.SelectSingleNode("./EditSequence").InnerText;
                                qbEntity.Name = node.SelectSingleNode("./Name").InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every error, including a reply missing a status attribute, reaches the caller.
                throw e;
            }
            return qbEntity;
        }

        /// <summary>
        /// Builds a text-only element; InnerText escapes special characters in the value when the
        /// document is written out.
        /// </summary>
        private XmlElement MakeSimpleElem(XmlDocument doc, string tagName, string tagVal)
        {
            XmlElement tag = doc.CreateElement(tagName);
            tag.InnerText = tagVal;
            return tag;
        }        
    }
}
