using System.Xml;
using QBXMLRP2Lib;

namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// The one session with the QuickBooks company file, through the qbXML request processor.
    /// </summary>
    public static class QBConnection
    {
        /// <summary> Page size of the iterated queries (MaxReturned).
        /// </summary>
        public const string MAX_RETURNED = "100";

        private static readonly object sync = new object();
        private static RequestProcessor2 processor;
        private static string ticket;
        private static string openFile;

        /// <summary> Opens the company file; a session already open on that file stays in use.
        /// </summary>
        public static void StartQBSession(string companyFile)
        {
            lock (sync)
            {
                if (ticket != null && openFile == companyFile) return;
                EndQBSession();
                RequestProcessor2 rp = new RequestProcessor2();
                rp.OpenConnection2("", Common.ApplicationName, QBXMLRPConnectionType.localQBD);
                try
                {
                    ticket = rp.BeginSession(companyFile, QBFileMode.qbFileOpenDoNotCare);
                }
                catch
                {
                    rp.CloseConnection();
                    throw;
                }
                processor = rp;
                openFile = companyFile;
            }
        }

        /// <summary> Ends the session; does nothing when none is open.
        /// </summary>
        public static void EndQBSession()
        {
            lock (sync)
            {
                if (processor == null) return;
                try
                {
                    processor.EndSession(ticket);
                    processor.CloseConnection();
                }
                finally
                {
                    processor = null;
                    ticket = null;
                }
            }
        }

        /// <summary> Sends one qbXML request and returns the response qbXML.
        /// </summary>
        public static string ProcessRequest(string requestXml)
        {
            lock (sync)
            {
                if (processor == null) throw new System.InvalidOperationException("No QuickBooks session is open.");
                return processor.ProcessRequest(ticket, requestXml);
            }
        }

        /// <summary> A qbXML message holding one empty request element.
        /// </summary>
        internal static XmlDocument NewRequest(string requestName)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.AppendChild(xmldoc.CreateXmlDeclaration("1.0", Common.XMLEncoding, null));
            xmldoc.AppendChild(xmldoc.CreateProcessingInstruction("qbxml", "version=\"" + Common.QuickBookVersion + "\""));
            XmlElement qbxml = xmldoc.CreateElement("QBXML");
            xmldoc.AppendChild(qbxml);
            XmlElement qbxmlmsgsrq = xmldoc.CreateElement("QBXMLMsgsRq");
            qbxml.AppendChild(qbxmlmsgsrq);
            qbxmlmsgsrq.SetAttribute("onError", "stopOnError");
            qbxmlmsgsrq.AppendChild(xmldoc.CreateElement(requestName));
            return xmldoc;
        }

        /// <summary> Sends the request and returns its one response element (logged), or null.
        /// </summary>
        internal static XmlNode Send(XmlDocument xmldoc, string responseName)
        {
            XmlDocument responseXmlDoc = new XmlDocument();
            responseXmlDoc.LoadXml(ProcessRequest(xmldoc.OuterXml));
            XmlNodeList responseNodeList = responseXmlDoc.GetElementsByTagName(responseName);
            if (responseNodeList.Count != 1) return null;
            XmlNode responseNode = responseNodeList.Item(0);
            XmlAttributeCollection rsAttributes = responseNode.Attributes;
            Common.ApplicationLog(responseNode.Name + " - " + rsAttributes.GetNamedItem("statusCode").Value,
                rsAttributes.GetNamedItem("statusMessage").Value, rsAttributes.GetNamedItem("statusSeverity").Value);
            return responseNode;
        }
    }
}
