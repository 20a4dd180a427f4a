// Stand-in for QuickBooks' qbXML request processor (QBXMLRP2Lib.RequestProcessor2). QuickBooks Desktop can't
// be had here, so a session keeps the company in an XML file (see CompanyFile.cs) and answers qbXML from it.
using System;

namespace QBXMLRP2Lib
{
    /// <summary>
    /// How the processor reaches QuickBooks; only a local QuickBooks Desktop is used.
    /// </summary>
    public enum QBXMLRPConnectionType
    {
        localQBD = 1
    }

    /// <summary>
    /// How the company file is opened; the stand-in always opens it the same way.
    /// </summary>
    public enum QBFileMode
    {
        qbFileOpenDoNotCare = 2
    }

    /// <summary>
    /// Opens a connection, begins a session on a company file and passes qbXML requests to it.
    /// </summary>
    public class RequestProcessor2
    {
        private bool connected;
        private string sessionTicket;
        private CompanyFile company;

        /// <summary>
        /// Opens the connection; the application id and name are not checked.
        /// </summary>
        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connType)
        {
            connected = true;
        }

        /// <summary>
        /// Loads the company file (a missing file starts an empty company) and returns the session's ticket.
        /// </summary>
        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            if (!connected)
            {
                throw new InvalidOperationException("OpenConnection2 must be called before BeginSession.");
            }
            company = new CompanyFile(qbFileName);
            sessionTicket = Guid.NewGuid().ToString("B");
            return sessionTicket;
        }

        /// <summary>
        /// Answers one qbXML request message with its qbXML response message, first rereading the company
        /// file when it was edited since the stand-in last read or wrote it.
        /// </summary>
        public string ProcessRequest(string ticket, string inputRequest)
        {
            if (company == null || ticket != sessionTicket)
            {
                throw new InvalidOperationException("The ticket does not belong to an open session.");
            }
            return company.Process(inputRequest);
        }

        /// <summary>
        /// Ends the session; every change is already saved.
        /// </summary>
        public void EndSession(string ticket)
        {
            if (ticket == sessionTicket)
            {
                company = null;
                sessionTicket = null;
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void CloseConnection()
        {
            connected = false;
            company = null;
            sessionTicket = null;
        }
    }
}
