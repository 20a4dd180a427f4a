/*
 * Wraps the Needles REST routes under /Quickbooks and /minidirectory for party search, the name
 * queue, name links and name updates. Each method builds a relative path and query string, calls a
 * static NeedleRestAPI verb with Common.NeedleApiUser.AccessToken, and then either returns the raw
 * NeedleAPIResponse or deserializes the JSON body with Json.NET. SearchProviders and the company
 * GetNameQueue read 50 items per page and keep fetching until the server's TotalPages is reached,
 * appending each page to one list. No state is kept between calls, and Common.NeedleApiUser must
 * be set before any method runs, since each one reads its AccessToken.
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
    public class Names
    {
        #region SearchProvider

        /// <summary>
        /// Returns every party that matches search, across all pages. searchType picks the response
        /// shape. With "case", the party names attached to each matching case are added. With
        /// "name", one party is added per payload item. Any other type fetches only page 0 and adds
        /// nothing, because totalPages stays 1. When an item has at least one external link, those
        /// links are appended to the party's own NameExternalLink list.
        /// </summary>
        public List<MdlParty> SearchProviders(string companyId, string searchType, string search)
        {
            List<MdlParty> lstNames = new List<MdlParty>();
            try
            {
                int startPage = 0;
                int pageSize = 50;
                // totalPages starts at 1 so the do/while runs at least once; each parsed page then
                // replaces it with the server's TotalPages. Example: TotalPages 3 fetches pages 0,
                // 1 and 2, then startPage reaches 3 and the loop ends.
                int totalPages = 1;

                do
                {
                    // search is escaped, so spaces, slashes, "&", "?" or "#" in it stay part of
                    // the searched text.
                    string apiPath = "/Quickbooks/search/" + searchType + "/" + Uri.EscapeDataString(search) + "?pageIndex=" + startPage.ToString() + "&pageSize=" + pageSize.ToString();
                    // Without a companyId the query carries only the paging parameters. With one,
                    // the URL-encoded companyid parameter is placed ahead of them.
                    if (!string.IsNullOrEmpty(companyId))
                        apiPath = "/Quickbooks/search/" + searchType + "/" + Uri.EscapeDataString(search) + "?companyid=" + System.Web.HttpUtility.UrlEncode(companyId)
                            + "&pageIndex=" + startPage.ToString() + "&pageSize=" + pageSize.ToString();

                    var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);

                    if (returnedData.StatusCode == HttpStatusCode.OK)
                    {
                        JObject json = null;
                        // A status-OK page whose body does not parse as JSON ends the whole search
                        // with null, discarding parties gathered from earlier pages.
                        if (!Common.TryParseJSON(returnedData.Content, out json))
                            return null;

                        if (!string.IsNullOrEmpty(returnedData.Content))
                        {
                            if (searchType == "case")
                            {
                                MdlSearchByCaseRs mdlSearchByCase = JsonConvert.DeserializeObject<MdlSearchByCaseRs>(returnedData.Content);
                                if (mdlSearchByCase != null)
                                {
                                    totalPages = mdlSearchByCase.TotalPages;

                                    foreach (var item in mdlSearchByCase.Payload)
                                    {
                                        if (item.PartyNames != null)
                                        {
                                            foreach (var partyName in item.PartyNames)
                                            {
                                                MdlParty party = partyName.PartyName;
                                                if (partyName.NameExternalLink != null && partyName.NameExternalLink.Count > 0)
                                                    party.NameExternalLink.AddRange(partyName.NameExternalLink);
                                                lstNames.Add(party);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (searchType == "name")
                            {
                                MdlSearchByNameRs mdlSearchByType = JsonConvert.DeserializeObject<MdlSearchByNameRs>(returnedData.Content);
                                if (mdlSearchByType != null)
                                {
                                    totalPages = mdlSearchByType.TotalPages;

                                    foreach (var item in mdlSearchByType.Payload)
                                    {
                                        MdlParty party = item.NameBasicWithProvider;
                                        if (item.NameExternalLinks != null && item.NameExternalLinks.Count > 0)
                                            party.NameExternalLink.AddRange(item.NameExternalLinks);
                                        lstNames.Add(party);
                                    }
                                }
                            }
                        }
                    }
                    // startPage advances even when the status was not OK, so a failed page is
                    // skipped rather than retried, and the loop bound keeps its last value.
                    startPage++;
                } while (totalPages > startPage);
            }
            catch (Exception)
            {
                throw;
            }
            return lstNames;
        }

        #endregion

        #region NameQueue

        /// <summary>
        /// Collects the name queue for one company, 50 items per page. A non-OK page reports its
        /// status code and reason through bgWorker at 0 percent and moves on. An exception is
        /// reported the same way and written to Common.ApplicationLog, and the items gathered so
        /// far are returned instead of the exception being thrown. An OK body that is not JSON
        /// still returns null. ReportProgress needs WorkerReportsProgress set on bgWorker.
        /// </summary>
        public List<MdlNameQueuePayload> GetNameQueue(string companyId, BackgroundWorker bgWorker)
        {
            List<MdlNameQueuePayload> lstNames = new List<MdlNameQueuePayload>();
            try
            {
                int startPage = 0;
                int pageSize = 50;
                int totalPages = 1;

                do
                {
                    string apiPath = "/Quickbooks/namequeue?companyid=" + System.Web.HttpUtility.UrlEncode(companyId)
                            + "&pageIndex=" + startPage.ToString() + "&pageSize=" + pageSize.ToString();

                    var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);

                    if (returnedData.StatusCode == HttpStatusCode.OK)
                    {
                        JObject json = null;
                        if (!Common.TryParseJSON(returnedData.Content, out json))
                            return null;

                        if (!string.IsNullOrEmpty(returnedData.Content))
                        {
                            MdlNameQueueRs mdlNameQueue = JsonConvert.DeserializeObject<MdlNameQueueRs>(returnedData.Content);
                            if (mdlNameQueue != null)
                            {
                                // Payload is appended before TotalPages is read, so the loop bound
                                // always comes from the latest page the server returned.
                                lstNames.AddRange(mdlNameQueue.Payload);
                                totalPages = mdlNameQueue.TotalPages;
                            }
                        }
                    }
                    else
                    {
                        bgWorker.ReportProgress(0, "API Response Code: " + returnedData.StatusCode.ToString());
                        bgWorker.ReportProgress(0, returnedData.StatusMessage);
                    }
                    startPage++;
                } while (totalPages > startPage);
            }
            catch (Exception ex)
            {
                bgWorker.ReportProgress(0, "Error:");
                bgWorker.ReportProgress(0, ex.Message);
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
            }
            return lstNames;
        }

        /// <summary>
        /// Fetches a single page of the queue with no company filter, sized by
        /// Common.Settings.PageSize, for callers that step through pages themselves. totalPages
        /// stays 1 unless an OK response is parsed, so a caller looping while pageIndex &lt;
        /// totalPages stops after page 0 on failure. Exceptions are logged and passed to
        /// Common.ExceptionHandler, after which the list, possibly empty, is returned. An OK body
        /// that is not JSON returns null.
        /// </summary>
        public List<MdlNameQueuePayload> GetNameQueue(int pageIndex, out int totalPages)
        {
            totalPages = 1;
            List<MdlNameQueuePayload> lstNames = new List<MdlNameQueuePayload>();
            try
            {
                int pageSize = Common.Settings.PageSize;

                string apiPath = "/Quickbooks/namequeue?pageIndex=" + pageIndex.ToString() + "&pageSize=" + pageSize.ToString();

                var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);

                if (returnedData.StatusCode == HttpStatusCode.OK)
                {
                    JObject json = null;
                    if (!Common.TryParseJSON(returnedData.Content, out json))
                        return null;

                    if (!string.IsNullOrEmpty(returnedData.Content))
                    {
                        MdlNameQueueRs mdlNameQueue = JsonConvert.DeserializeObject<MdlNameQueueRs>(returnedData.Content);
                        if (mdlNameQueue != null)
                        {
                            lstNames.AddRange(mdlNameQueue.Payload);
                            totalPages = mdlNameQueue.TotalPages;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
                Common.ExceptionHandler(ex);
            }
            return lstNames;
        }

        #endregion

        #region NameLink

        /// <summary>
        /// Returns the raw response for the links of one list entry. linkType is "1" for a customer
        /// and "2" for anything else. Checking the status and parsing Content is left to the
        /// caller.
        /// </summary>
        public NeedleAPIResponse GetNameLink(string listId, bool isCustomer)
        {
            try
            {
                string apiPath = "/Quickbooks/namelinks?ExternalObjectId=" + listId
                    + "&linkType=" + (isCustomer ? "1" : "2");

                var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);

                return returnedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Serializes the model with Json.NET default settings and POSTs it to
        /// /Quickbooks/namelinks. The response is returned unchecked, so status handling belongs to
        /// the caller.
        /// </summary>
        public NeedleAPIResponse AddNameLink(MdlPostNewNameLink newNameLinks)
        {
            try
            {
                string apiPath = "/Quickbooks/namelinks";
                string bodyContent = JsonConvert.SerializeObject(newNameLinks);
                NeedleAPIResponse returnedData = NeedleRestAPI.Post(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same path as AddNameLink but with PUT. UnlinkName also PUTs to this path, with
        /// an ItemsToDelete body.
        /// </summary>
        public NeedleAPIResponse UpdateNameLink(MdlPostUpdateNameLink updateNameLinks)
        {
            try
            {
                string apiPath = "/Quickbooks/namelinks";
                string bodyContent = JsonConvert.SerializeObject(updateNameLinks);
                NeedleAPIResponse returnedData = NeedleRestAPI.Put(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// PUTs the serialized name model to the integrator Name route for ListId, passing
        /// qbCompanyName URL-encoded as ExtProgramId.
        /// </summary>
        public NeedleAPIResponse UpdateName(MdlNameUpdate updateName, string ListId, string qbCompanyName)
        {
            try
            {
                string apiPath = "/Quickbooks/Integrator/Name/" + ListId + "?ExtProgramId=" + System.Web.HttpUtility.UrlEncode(qbCompanyName);
                string bodyContent = JsonConvert.SerializeObject(updateName);
                NeedleAPIResponse returnedData = NeedleRestAPI.Put(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the JSON body as text, with nameLinkId as the only element of ItemsToDelete, and
        /// PUTs it to the namelinks path.
        /// </summary>
        public NeedleAPIResponse UnlinkName(string nameLinkId)
        {
            try
            {
                string apiPath = "/Quickbooks/namelinks";
                string bodyContent = "{\"ItemsToDelete\": [\"" + nameLinkId + "\"],}";
                NeedleAPIResponse returnedData = NeedleRestAPI.Put(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                return returnedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region NameQueue

        /// <summary>
        /// Sends the ids as a JSON array of strings in the body of a DELETE request. The result is
        /// true only for status 200 OK, so another 2xx status such as 204 returns false. Exceptions
        /// propagate to the caller.
        /// </summary>
        public bool DeleteNameQueue(List<string> queueIds)
        {
            bool success = false;
            try
            {
                string apiPath = "/Quickbooks/namequeue";
                string bodyContent = JsonConvert.SerializeObject(queueIds);
                NeedleAPIResponse returnedData = NeedleRestAPI.Delete(apiPath, Common.NeedleApiUser.AccessToken, bodyContent);
                if (returnedData.StatusCode == HttpStatusCode.OK)
                {
                    success = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return success;
        }

        #endregion

        #region Preferences

        /// <summary>
        /// Reads the mini directory named by entity as a list of MdlPrefix. A non-OK status or an
        /// empty body gives an empty list rather than null, while deserialization errors propagate.
        /// </summary>
        public List<MdlPrefix> GetMiniDirectories(string entity)
        {
            List<MdlPrefix> directories = new List<MdlPrefix>();
            try
            {
                string apiPath = @"/minidirectory/" + entity;
                var returnedData = NeedleRestAPI.Get(apiPath, Common.NeedleApiUser.AccessToken);
                if (returnedData.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(returnedData.Content))
                    {
                        directories = JsonConvert.DeserializeObject<List<MdlPrefix>>(returnedData.Content);
                    }
                }
                return directories;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion


    }
}
