/*
 * Wraps the web service's check and deposit queue endpoints and the calls that report posted
 * transactions back. The public queue methods hand off to two generic helpers. One walks every
 * page of a company's queue with a fixed page size of 50 and reports failures through a
 * BackgroundWorker. The other fetches one filtered page sized by Common.Settings.PageSize and
 * shows failures in a message box. The update and delete calls send their argument as JSON and
 * return true only on HTTP 200; their exceptions reach the caller. Every request reads the token
 * from Common.NeedleApiUser at call time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Web;

namespace QBNeedles.Needles
{
    /// <summary>
    /// Check and deposit queue, value link and check update calls, all sent with the signed-in
    /// user's access token.
    /// </summary>
    public class Transactions
    {
        #region CheckQueue

        /// <summary>
        /// Every queued check for the company, all pages; errors go to the worker.
        /// </summary>
        public List<MdlCheckPayload> GetCheckQueue(string companyId, BackgroundWorker bgWorker)
        {
            // bgWorker is written to only when a page fails or an exception is caught, but it must
            // not be null in those cases.
            return GetQueue<MdlCheckPayload>("/Quickbooks/checkqueue", companyId, bgWorker);
        }

        /// <summary>
        /// One page of queued checks, filtered and sorted by filter, with the configured page size.
        /// </summary>
        public List<MdlCheckPayload> GetCheckQueue(int pageIndex, out int totalPages, MdlQueueFilter filter)
        {
            // totalPages stays 1 when the call fails or returns no content, so a pager still shows
            // a single page.
            return GetQueue<MdlCheckPayload>("/Quickbooks/checkqueue", pageIndex, out totalPages, filter);
        }

        public bool DeleteCheckQueue(List<string> queueIds)
        {
            // The ids travel as a JSON array in the body of the DELETE request, not in the query
            // string.
            return DeleteQueue("/Quickbooks/checkqueue", queueIds);
        }

        #endregion

        #region DepositQueue

        public List<MdlDepositPayload> GetDepositQueue(string companyId, BackgroundWorker bgWorker)
        {
            return GetQueue<MdlDepositPayload>("/Quickbooks/depositqueue", companyId, bgWorker);
        }

        public List<MdlDepositPayload> GetDepositQueue(int pageIndex, out int totalPages, MdlQueueFilter filter)
        {
            // Uses the same filter and paging rules as the check queue; only the endpoint differs.
            return GetQueue<MdlDepositPayload>("/Quickbooks/depositqueue", pageIndex, out totalPages, filter);
        }

        public bool DeleteDepositQueue(List<string> queueIds)
        {
            return DeleteQueue("/Quickbooks/depositqueue", queueIds);
        }

        #endregion

        #region Updates

        /// <summary>
        /// Stores the QuickBooks links of posted payments.
        /// </summary>
        public bool UpdateValueLink(MdlPostNewValueLink valueLinks)
        {
            try
            {
                string bodyContent = JsonConvert.SerializeObject(valueLinks);
                NeedleAPIResponse returnedData = NeedleRestAPI.Post("/Quickbooks/valuelinks", Common.NeedleApiUser.AccessToken, bodyContent);
                // Any status other than 200 yields false without reading the reply body.
                return returnedData.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Records the accounts used for posted check requests, or deposit requests when isDeposit.
        /// </summary>
        public bool UpdateCheckDeposit(MdlUpdateCheckDeposit items, bool isDeposit)
        {
            try
            {
                // Both endpoints take the same MdlUpdateCheckDeposit shape; isDeposit only picks
                // the path.
                string apiPath = isDeposit ? "/Quickbooks/depositrequests" : "/Quickbooks/checkrequests";
                string bodyContent = JsonConvert.SerializeObject(items);
                NeedleAPIResponse returnedData = NeedleRestAPI.Put(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Changes a payment's fields (Amount, CheckNumber, IsVoided, IsDeleted). id is the
        /// QuickBooks TxnID of its check in company companyName, or the payment id itself.
        /// </summary>
        public bool UpdateCheck(Dictionary<string, object> fields, string id, string companyName)
        {
            try
            {
                // id is escaped as a path segment, while companyName is form-encoded as a query
                // value, so "Smith & Co" becomes "Smith+%26+Co".
                string apiPath = "/Quickbooks/Integrator/Check/" + Uri.EscapeDataString(id) + "?ExtProgramId=" + HttpUtility.UrlEncode(companyName);
                string bodyContent = JsonConvert.SerializeObject(fields);
                NeedleAPIResponse returnedData = NeedleRestAPI.Put(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Walks pages from 0 until TotalPages, as Names.GetNameQueue does.
        /// </summary>
        private List<T> GetQueue<T>(string apiPath, string companyId, BackgroundWorker bgWorker)
        {
            List<T> lstItems = new List<T>();
            try
            {
                int startPage = 0;
                int pageSize = 50;
                // Starting at 1 makes the loop fetch page 0 before any reply is seen; each
                // successful page then replaces the count.
                int totalPages = 1;

                // With TotalPages 3, pages 0, 1 and 2 are fetched; after page 2 startPage is 3,
                // and 3 > 3 fails, so the loop ends.
                do
                {
                    string pagePath = apiPath + "?companyid=" + HttpUtility.UrlEncode(companyId)
                        + "&pageIndex=" + startPage.ToString() + "&pageSize=" + pageSize.ToString();
                    var returnedData = NeedleRestAPI.Get(pagePath, Common.NeedleApiUser.AccessToken);

                    if (returnedData.StatusCode == HttpStatusCode.OK)
                    {
                        if (!string.IsNullOrEmpty(returnedData.Content))
                        {
                            MdlPagedRs<T> queue = JsonConvert.DeserializeObject<MdlPagedRs<T>>(returnedData.Content);
                            if (queue != null)
                            {
                                lstItems.AddRange(queue.Payload);
                                totalPages = queue.TotalPages;
                            }
                        }
                    }
                    else
                    {
                        // A failed page is reported and skipped, not retried. totalPages keeps its
                        // last value, so the walk continues; if page 0 fails, the walk stops after
                        // it.
                        bgWorker.ReportProgress(0, "API Response Code: " + returnedData.StatusCode.ToString());
                        bgWorker.ReportProgress(0, returnedData.StatusMessage);
                    }
                    startPage++;
                } while (totalPages > startPage);
            }
            catch (Exception ex)
            {
                // An exception ends the walk, but the items gathered from earlier pages are still
                // returned.
                bgWorker.ReportProgress(0, "Error:");
                bgWorker.ReportProgress(0, ex.Message);
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return lstItems;
        }

        /// <summary>
        /// One page; every filter field that is set goes into the query under its property name.
        /// </summary>
        private List<T> GetQueue<T>(string apiPath, int pageIndex, out int totalPages, MdlQueueFilter filter)
        {
            totalPages = 1;
            List<T> lstItems = new List<T>();
            try
            {
                // pageIndex is passed through unchanged, so callers must use the service's own
                // numbering; the all-pages helper starts at 0.
                apiPath += "?pageIndex=" + pageIndex.ToString() + "&pageSize=" + Common.Settings.PageSize.ToString();
                if (filter != null)
                {
                    // JObject.FromObject includes every public property of the filter, so
                    // IsAscendingOrder, being a non-nullable bool, is always sent.
                    foreach (JProperty field in JObject.FromObject(filter).Properties())
                    {
                        // Only JSON null is skipped, so an empty string is still sent as an empty
                        // parameter such as "&Payee=".
                        if (field.Value.Type != JTokenType.Null)
                            apiPath += "&" + field.Name + "=" + HttpUtility.UrlEncode(field.Value.ToString());
                    }
                }

                var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);
                if (returnedData.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(returnedData.Content))
                {
                    MdlPagedRs<T> queue = JsonConvert.DeserializeObject<MdlPagedRs<T>>(returnedData.Content);
                    if (queue != null)
                    {
                        lstItems.AddRange(queue.Payload);
                        totalPages = queue.TotalPages;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is both logged and shown to the user, and the method then returns an
                // empty list with totalPages at 1.
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
                Common.ExceptionHandler(ex);
            }
            return lstItems;
        }

        private bool DeleteQueue(string apiPath, List<string> queueIds)
        {
            try
            {
                // A null list serializes to the JSON literal null rather than an empty array.
                string bodyContent = JsonConvert.SerializeObject(queueIds);
                NeedleAPIResponse returnedData = NeedleRestAPI.Delete(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
