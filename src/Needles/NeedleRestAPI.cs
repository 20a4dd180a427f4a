/*
 * Provides the HTTP layer for the Needles API, plus two ways to sign in. Post, Get, Put and Delete
 * each create an HttpClient on Common.NeedleApiBaseUrl and add an authorization header of
 * "NeedlesToken" followed by the token when one is given. They then wait on the task's Result and
 * copy the body, status and reason phrase into a NeedleAPIResponse, leaving status checks to
 * callers. GetLogin posts credentials to /Login without a token. APISignIn instead posts an
 * encoded key/secret token to Common.SignInProxy, then fills an MdlLogin from the returned
 * metadata and from the claims of the JWT access token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;

namespace QBNeedles.Needles
{
    public class NeedleRestAPI
    {
        public void CallAPI()
        {
            var client = new RestClient(Common.NeedleApiBaseUrl + "Login");
            var request = new RestRequest(Method.POST);
            request.AddHeader("postman-token", "<postman-token>");
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            request.AddParameter("application/json", "{\r\n  \"Username\": \"<username>\",\r\n  \"Password\": \"<password>\"\r\n}", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
        }

        /// <summary>
        /// Returns null unless /Login answers 200 with a non-empty body, which is then deserialized
        /// into MdlLogin. An empty authorization is passed, so Post sends no authorization header.
        /// </summary>
        public static MdlLogin GetLogin(string strUser, string strPassword)
        {
            MdlLogin mdlLogin = null;

            //request body
            string apiPath = "/Login";
            // User and password go into the JSON text as escaped JSON strings, so a quote or
            // backslash in either stays part of the value.
            string bodyContent = "{\r\n  \"Username\": " + JsonConvert.ToString(strUser) + ",\r\n  \"Password\": " + JsonConvert.ToString(strPassword) + "\r\n}";
            NeedleAPIResponse response = NeedleRestAPI.Post(apiPath, "", bodyContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (!string.IsNullOrEmpty(response.Content))
                    mdlLogin = JsonConvert.DeserializeObject<MdlLogin>(response.Content);
            }
            return mdlLogin;
        }

        /// <summary>
        /// Always returns an MdlLogin. It starts unauthenticated with the "incorrect" message and
        /// becomes authenticated only when the proxy answers 200, the metadata status is "200" and
        /// the metadata message equals the exact forwarding text. Token holds the encoded
        /// credentials whatever the outcome.
        /// </summary>
        public static MdlLogin APISignIn(string strUser, string strPassword, string strCompanyId)
        {
            MdlLogin mdlOut = new MdlLogin();

            string apiPath = "users/signin";
            // The credentials are wrapped, as escaped JSON strings, in a key/secret text and Base64
            // encoded; the same value is stored in Token on the result.
            string sToken = Common.Base64Encode("{key:" + JsonConvert.ToString(strUser) + ", secret:" + JsonConvert.ToString(strPassword) + "}");
            // ClientKey comes from the per-user application data registry key and is empty when
            // the value is absent.
            string clientKey = System.Windows.Forms.Application.UserAppDataRegistry.GetValue("ClientKey") == null ? "" : System.Windows.Forms.Application.UserAppDataRegistry.GetValue("ClientKey").ToString();
            // sToken is Base64 text, so only letters, digits, "+", "/" and "=" go into its JSON
            // string.
            string bodyContent = @"{""token"": """ + sToken + @""",""companyId"": """ + strCompanyId + @""", ""clientkey"":""" + clientKey + @""", ""IntegrationId"":""" + Common.IntegrationId + @""" }";
            NeedleAPIResponse response = new NeedleAPIResponse();
            // Unlike the verbs below, this request goes to Common.SignInProxy, is UTF-8 encoded
            // and carries no authorization header.
            var baseAddress = new Uri(Common.SignInProxy);
            using (var httpClient = new HttpClient() { BaseAddress = baseAddress })
            {
                using (var content = new StringContent(bodyContent, System.Text.Encoding.UTF8, "application/json"))
                {
                    using (var response_Task = httpClient.PostAsync(apiPath, content))
                    {
                        response.Content = response_Task.Result.Content.ReadAsStringAsync().Result;
                        response.IsSuccessStatusCode = response_Task.Result.IsSuccessStatusCode;
                        response.StatusCode = response_Task.Result.StatusCode;
                        response.StatusMessage = response_Task.Result.ReasonPhrase;
                    }
                }
            }

            mdlOut.Token = sToken;
            mdlOut.IsAuthenticated = false;
            mdlOut.Message = "User and/or password are incorrect";

            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    MdlSignIn signin = JsonConvert.DeserializeObject<MdlSignIn>(response.Content);
                    // Every metadata read is guarded by ContainsKey. The status is compared after
                    // ToString, so a stored 200 matches the text "200".
                    if (signin != null && signin.metadata.ContainsKey("status")
                        && signin.metadata["status"].ToString() == "200")
                    {
                        if (signin.metadata.ContainsKey("message")
                            && Convert.ToString(signin.metadata["message"]) == "Login response forwarded successfully")
                        {
                            mdlOut.CompanyId = strCompanyId;
                            mdlOut.Message = Convert.ToString(signin.metadata["message"]);
                            mdlOut.IsAuthenticated = true;

                            //Get metadata
                            if (signin.metadata.ContainsKey("ip_address"))
                            {
                                // Optional fields are copied only when present. port and is_https
                                // go through Convert, which throws on a value it cannot convert,
                                // and that exception ends the sign-in.
                                mdlOut.IPAddress = signin.metadata["ip_address"].ToString();
                            }
                            if (signin.metadata.ContainsKey("port"))
                            {
                                mdlOut.Port = Convert.ToInt32(signin.metadata["port"]);
                            }
                            if (signin.metadata.ContainsKey("is_https"))
                            {
                                mdlOut.Ishttps = Convert.ToBoolean(signin.metadata["is_https"]);
                            }
                            if (signin.metadata.ContainsKey("web_service_version"))
                            {
                                mdlOut.WebServiceVersion = Convert.ToString(signin.metadata["web_service_version"]);
                            }

                            // When an access token is present, this FirmId is overwritten below by
                            // the token's FirmId claim.
                            if (signin.metadata.ContainsKey("firmId"))
                            {
                                mdlOut.FirmId = Convert.ToString(signin.metadata["firmId"]);
                            }

                            //Get sign in result
                            if (signin.result != null)
                            {
                                if (signin.result.ContainsKey("SigninRequest"))
                                {
                                    // The SigninRequest value is turned into text and deserialized
                                    // a second time into MdlSigninRequest. An empty value leaves
                                    // SigninRequest unset.
                                    string data = Convert.ToString(signin.result["SigninRequest"]);
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        mdlOut.SigninRequest = JsonConvert.DeserializeObject<MdlSigninRequest>(data);
                                    }
                                }

                                string jwtToken = "";
                                if (signin.result.ContainsKey("AccessToken"))
                                {
                                    jwtToken = Convert.ToString(signin.result["AccessToken"]);
                                    mdlOut.AccessToken = Convert.ToString(signin.result["AccessToken"]);
                                }


                                // The token is only decoded to read three claims: FirmId, the sid
                                // claim URI for UserId, and unique_name for UserName. First throws
                                // InvalidOperationException when any of them is missing.
                                if (!string.IsNullOrEmpty(jwtToken))
                                {
                                    var handler = new JwtSecurityTokenHandler();
                                    var tokend = handler.ReadToken(jwtToken) as JwtSecurityToken;

                                    mdlOut.FirmId = tokend.Claims.First(a => a.Type == "FirmId").Value;
                                    mdlOut.UserId = tokend.Claims.First(d => d.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid").Value;
                                    mdlOut.UserName = tokend.Claims.First(a => a.Type == "unique_name").Value;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                mdlOut.IsAuthenticated = false;
                mdlOut.Message = "User and/or password are incorrect";
            }

            return mdlOut;
        }

        /// <summary>
        /// PUTs an empty body to the integration enable route, using the authorization passed in
        /// rather than a stored user token.
        /// </summary>
        public static NeedleAPIResponse EnableIntegration(string authorization)
        {
            string apiPath = "/Integrations/<integration-id>/Enable";
            NeedleAPIResponse returnedData = Put(apiPath, authorization, "");
            return returnedData;
        }

        public static NeedleAPIResponse Post(string url, string authorization, string bodyContent)
        {
            NeedleAPIResponse response = new NeedleAPIResponse();
            var baseAddress = new Uri(Common.NeedleApiBaseUrl);
            using (var httpClient = new HttpClient() { BaseAddress = baseAddress })
            {
                if (!string.IsNullOrEmpty(authorization))
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("authorization", @"NeedlesToken " + authorization);
                using (var content = new StringContent(bodyContent, System.Text.Encoding.Default, "application/json"))
                {
                    using (var response_Task = httpClient.PostAsync(url, content))
                    {
                        response.Content = response_Task.Result.Content.ReadAsStringAsync().Result;
                        response.IsSuccessStatusCode = response_Task.Result.IsSuccessStatusCode;
                        response.StatusCode = response_Task.Result.StatusCode;
                        response.StatusMessage = response_Task.Result.ReasonPhrase;
                        return response;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as Post without a body and returns the response whatever its
        /// status. A network failure surfaces from Result as an AggregateException.
        /// </summary>
        public static NeedleAPIResponse Get(string url, string authorization)
        {
            NeedleAPIResponse response = new NeedleAPIResponse();
            var baseAddress = new Uri(Common.NeedleApiBaseUrl);

            using (var httpClient = new HttpClient() { BaseAddress = baseAddress })
            {
                if (!string.IsNullOrEmpty(authorization))
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("authorization", @"NeedlesToken " + authorization);

                using (var response_Task = httpClient.GetAsync(url))
                {
                    response.Content = response_Task.Result.Content.ReadAsStringAsync().Result;
                    response.IsSuccessStatusCode = response_Task.Result.IsSuccessStatusCode;
                    response.StatusCode = response_Task.Result.StatusCode;
                    response.StatusMessage = response_Task.Result.ReasonPhrase;
                    return response;
                }
            }
        }

        /// <summary>
        /// Follows the same flow as Post but uses PUT. An empty bodyContent still sends an
        /// application/json content header with a zero length.
        /// </summary>
        public static NeedleAPIResponse Put(string url, string authorization, string bodyContent)
        {
            NeedleAPIResponse response = new NeedleAPIResponse();
            var baseAddress = new Uri(Common.NeedleApiBaseUrl);

            using (var httpClient = new HttpClient() { BaseAddress = baseAddress })
            {
                if (!string.IsNullOrEmpty(authorization))
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("authorization", @"NeedlesToken " + authorization);
                using (var content = new StringContent(bodyContent, System.Text.Encoding.Default, "application/json"))
                {
                    using (var response_Task = httpClient.PutAsync(url, content))
                    {
                        response.Content = response_Task.Result.Content.ReadAsStringAsync().Result;
                        response.IsSuccessStatusCode = response_Task.Result.IsSuccessStatusCode;
                        response.StatusCode = response_Task.Result.StatusCode;
                        response.StatusMessage = response_Task.Result.ReasonPhrase;
                        return response;
                    }
                }
            }

        }

        /// <summary>
        /// DeleteAsync takes no content, so an HttpRequestMessage carries the body together with
        /// the DELETE method.
        /// </summary>
        public static NeedleAPIResponse Delete(string url, string authorization, string bodyContent)
        {
            NeedleAPIResponse response = new NeedleAPIResponse();
            var baseAddress = new Uri(Common.NeedleApiBaseUrl);
            using (var httpClient = new HttpClient() { BaseAddress = baseAddress })
            {
                if (!string.IsNullOrEmpty(authorization))
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("authorization", @"NeedlesToken " + authorization);
                using (var content = new StringContent(bodyContent, System.Text.Encoding.Default, "application/json"))
                {
                    var request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(url, UriKind.RelativeOrAbsolute),
                        Content = content
                    };
                    using (var response_Task = httpClient.SendAsync(request))
                    {
                        response.Content = response_Task.Result.Content.ReadAsStringAsync().Result;
                        response.IsSuccessStatusCode = response_Task.Result.IsSuccessStatusCode;
                        response.StatusCode = response_Task.Result.StatusCode;
                        response.StatusMessage = response_Task.Result.ReasonPhrase;
                        return response;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Carries the result of one call. IsSuccessStatusCode is true for any 2xx status, whereas the
    /// methods in Names compare StatusCode with OK.
    /// </summary>
    public class NeedleAPIResponse
    {
        public string Content { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public bool IsSuccessStatusCode { get; set; }
    }

}
