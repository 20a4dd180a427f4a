using Newtonsoft.Json;
using System;
using System.Net;

namespace QBNeedles.Needles
{
    /// <summary>
    /// Chart-of-accounts call, sent with the signed-in user's access token.
    /// </summary>
    public class Accounts
    {
        /// <summary>
        /// Sends each company's QuickBooks account names; true only on 200.
        /// </summary>
        public bool ExportAccounts(MdlExportAccountRq accounts)
        {
            try
            {
                string bodyContent = JsonConvert.SerializeObject(accounts);
                NeedleAPIResponse returnedData = NeedleRestAPI.Post("/Quickbooks/accounts", Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
