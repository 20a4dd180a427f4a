// Stand-in for the case-management web service: listener, routing, sign-in, tokens and the data file.
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading;

namespace NeedlesApi
{
    /// <summary>
    /// The web service on an HttpListener. State is the data file's JSON, kept in memory and
    /// written back (indented) after each change.
    /// </summary>
    public partial class ApiServer
    {
        const string SidClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid";
        static readonly SymmetricSecurityKey SigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("QBNeedles web-service stand-in HMAC key (not a secret)"));

        HttpListener listener;
        Thread loop;
        string dataFile;

        /// <summary> The service's state as in the data file (lock it while reading from another thread). </summary>
        public JObject Data { get; private set; }

        /// <summary>
        /// Loads dataFile (a missing file starts from seed.json beside this assembly) and listens
        /// on prefix, for example http://127.0.0.1:5080/.
        /// </summary>
        public void Start(string prefix, string dataFile)
        {
            this.dataFile = dataFile;
            if (!File.Exists(dataFile))
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ApiServer).Assembly.Location), "seed.json"), dataFile);
            Data = JObject.Parse(File.ReadAllText(dataFile));
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true };
            loop.Start();
        }

        public void Stop()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (Exception)
            {
            }
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            int status = 200;
            JToken body;
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    text = reader.ReadToEnd();
                // The raw path, as sent and up to a "?" or "#": Mono's Request.Url unescapes it first, so an escaped
                // "#" or "?" would cut it there.
                string[] path = context.Request.RawUrl.Split('?', '#')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => Uri.UnescapeDataString(s)).ToArray();
                lock (Data)
                    body = Route(context.Request.HttpMethod.ToUpperInvariant(), path, context.Request.QueryString, text, context.Request.Headers["authorization"]);
            }
            catch (Exception ex)
            {
                // ApiException carries its status; a body that doesn't parse is 400, anything else 500.
                status = ex is ApiException ? ((ApiException)ex).Status : ex is JsonException ? 400 : 500;
                body = new JObject(new JProperty("message", ex.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body == null ? "" : body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Dispatches on verb and path (case-insensitive); every call but sign-in and /Login needs
        /// a valid "NeedlesToken &lt;AccessToken&gt;" header.
        /// </summary>
        JToken Route(string verb, string[] path, NameValueCollection query, string body, string authorization)
        {
            string route = verb + " " + string.Join("/", path.Take(3)).ToLowerInvariant();
            if (route == "POST users/signin")
                return SignIn(body);
            if (route == "POST login")
                return Login(body);
            Authorize(authorization);
            string p0 = path.Length > 0 ? path[0].ToLowerInvariant() : "";
            string p1 = path.Length > 1 ? path[1].ToLowerInvariant() : "";
            if (verb == "PUT" && p0 == "integrations" && path.Length == 3 && path[2].ToLowerInvariant() == "enable")
                return EnableIntegration(path[1]);
            if (verb == "GET" && p0 == "minidirectory" && path.Length == 2)
                return MiniDirectory(path[1]);
            if (p0 == "quickbooks")
            {
                if (verb == "GET" && p1 == "search" && path.Length >= 4)
                    return Search(path[2].ToLowerInvariant(), string.Join("/", path.Skip(3)), query);
                if (p1 == "namequeue" && path.Length == 2 && (verb == "GET" || verb == "DELETE"))
                    return verb == "GET" ? GetNameQueue(query) : DeleteNameQueue(body);
                if (p1 == "namelinks" && path.Length == 2)
                {
                    if (verb == "GET") return GetNameLinks(query);
                    if (verb == "POST") return AddNameLinks(body);
                    if (verb == "PUT") return UpdateNameLinks(body);
                }
                if (verb == "PUT" && p1 == "integrator" && path.Length == 4 && path[2].ToLowerInvariant() == "name")
                    return UpdateLinkedName(path[3], query["ExtProgramId"], body);
                JToken result = RouteTransactions(verb, path, query, body);
                if (result != null)
                    return result;
            }
            throw new ApiException(404, "No such resource: " + verb + " /" + string.Join("/", path));
        }

        #region Sign-in and tokens

        /// <summary>
        /// POST users/signin: the token is Base64 of {key:"user", secret:"password"} (JSON strings
        /// under unquoted names). A refused password, or a token that doesn't read, still answers
        /// 200, with metadata status "401".
        /// </summary>
        JToken SignIn(string body)
        {
            JObject rq = JObject.Parse(body);
            JObject credentials = null;
            try
            {
                credentials = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Str(rq, "token"))));
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
            }
            JObject found = credentials != null ? FindUser(Str(credentials, "key"), Str(credentials, "secret")) : null;
            if (found == null)
            {
                return new JObject(
                    new JProperty("metadata", new JObject(new JProperty("status", "401"), new JProperty("message", "Invalid user name or password"))),
                    new JProperty("result", JValue.CreateNull()));
            }
            return new JObject(
                new JProperty("metadata", new JObject(
                    new JProperty("status", "200"),
                    new JProperty("message", "Login response forwarded successfully"),
                    new JProperty("ip_address", "127.0.0.1"),
                    new JProperty("port", listener.Prefixes.Select(p => new Uri(p).Port).First()),
                    new JProperty("is_https", false),
                    new JProperty("web_service_version", "1.0"),
                    new JProperty("firmId", Str(found, "FirmId")))),
                new JProperty("result", new JObject(
                    new JProperty("AccessToken", IssueToken(found)),
                    new JProperty("SigninRequest", new JObject(
                        new JProperty("Token", Str(rq, "token")),
                        new JProperty("CompanyId", Str(rq, "companyId")),
                        new JProperty("ClientKey", Str(rq, "clientkey")),
                        new JProperty("IntegrationId", Str(rq, "IntegrationId")))))));
        }

        /// <summary> POST /Login with {Username, Password}: an MdlLogin-shaped answer, or 401. </summary>
        JToken Login(string body)
        {
            JObject rq = JObject.Parse(body);
            JObject found = FindUser(Str(rq, "Username"), Str(rq, "Password"));
            if (found == null)
                throw new ApiException(401, "Invalid user name or password");
            return new JObject(
                new JProperty("UserId", Str(found, "UserId")),
                new JProperty("UserName", Str(found, "UserName")),
                new JProperty("FirmId", Str(found, "FirmId")),
                new JProperty("AccessToken", IssueToken(found)),
                new JProperty("IsAuthenticated", true),
                new JProperty("Message", "Login successful"));
        }

        JObject FindUser(string userName, string password)
        {
            return Data["Users"].Children<JObject>().FirstOrDefault(u =>
                string.Equals(Str(u, "UserName"), userName, StringComparison.OrdinalIgnoreCase) && Str(u, "Password") == password);
        }

        string IssueToken(JObject user)
        {
            var claims = new[]
            {
                new Claim("FirmId", Str(user, "FirmId")),
                new Claim(SidClaim, Str(user, "UserId")),
                new Claim("unique_name", Str(user, "UserName"))
            };
            var token = new JwtSecurityToken("NeedlesApi", "QBNeedles", claims, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(12),
                new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        void Authorize(string authorization)
        {
            const string scheme = "NeedlesToken ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                throw new ApiException(401, "Authorization has been denied for this request.");
            try
            {
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = "NeedlesApi",
                    ValidAudience = "QBNeedles",
                    IssuerSigningKey = SigningKey
                };
                SecurityToken validated;
                new JwtSecurityTokenHandler().ValidateToken(authorization.Substring(scheme.Length).Trim(), parameters, out validated);
            }
            catch (Exception)
            {
                throw new ApiException(401, "Authorization has been denied for this request.");
            }
        }

        #endregion

        #region Integrations and mini directories

        /// <summary> PUT /Integrations/{id}/Enable: records the id as enabled. </summary>
        JToken EnableIntegration(string id)
        {
            JArray enabled = Table("EnabledIntegrations");
            if (!enabled.Any(t => (string)t == id))
            {
                enabled.Add(id);
                Save();
            }
            return new JObject(new JProperty("IntegrationId", id), new JProperty("Enabled", true));
        }

        /// <summary> GET /minidirectory/{entity}: the list kept under MiniDirectories (such as Prefix). </summary>
        JToken MiniDirectory(string entity)
        {
            JProperty list = ((JObject)Data["MiniDirectories"]).Properties().FirstOrDefault(p => string.Equals(p.Name, entity, StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new ApiException(404, "No mini directory " + entity);
            return list.Value;
        }

        #endregion

        #region Helpers

        /// <summary> Writes the state back to the data file, indented. </summary>
        void Save()
        {
            File.WriteAllText(dataFile, Data.ToString(Formatting.Indented));
        }

        /// <summary> The array under name in the data, created when missing. </summary>
        JArray Table(string name)
        {
            if (!(Data[name] is JArray))
                Data[name] = new JArray();
            return (JArray)Data[name];
        }

        /// <summary> A property by name, ignoring case (the program's bodies mix cases). </summary>
        static JToken Get(JToken obj, string name)
        {
            JObject o = obj as JObject;
            return o == null ? null : o.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        static string Str(JToken obj, string name)
        {
            JToken t = Get(obj, name);
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        static JArray ParseArray(string body)
        {
            JToken t = JToken.Parse(string.IsNullOrWhiteSpace(body) ? "[]" : body);
            if (t is JArray) return (JArray)t;
            throw new ApiException(400, "A JSON array was expected.");
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// One page of items: {PageIndex, PageSize, TotalCount, TotalPages, Payload}. pageIndex
        /// counts from 0; pageSize defaults to 50.
        /// </summary>
        static JObject Page(IEnumerable<JToken> items, NameValueCollection query)
        {
            List<JToken> all = items.ToList();
            int pageIndex, pageSize;
            if (!int.TryParse(query["pageIndex"], out pageIndex) || pageIndex < 0) pageIndex = 0;
            if (!int.TryParse(query["pageSize"], out pageSize) || pageSize <= 0) pageSize = 50;
            return new JObject(
                new JProperty("PageIndex", pageIndex),
                new JProperty("PageSize", pageSize),
                new JProperty("TotalCount", all.Count),
                new JProperty("TotalPages", (all.Count + pageSize - 1) / pageSize),
                new JProperty("Payload", new JArray(all.Skip(pageIndex * pageSize).Take(pageSize).Select(t => t.DeepClone()))));
        }

        #endregion
    }

    /// <summary> Ends a call with an HTTP status and message. </summary>
    public class ApiException : Exception
    {
        public int Status { get; private set; }

        public ApiException(int status, string message) : base(message)
        {
            Status = status;
        }
    }
}
