using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json.Linq;
using QBNeedles.Needles;

namespace QBNeedles
{
    /// <summary>
    /// Program-wide state (settings, signed-in user, log) and the small helpers the QuickBooks and
    /// web-service classes share.
    /// </summary>
    public static class Common
    {
        public const string ApplicationName = "QBNeedles";

        /// <summary> Encoding named in every qbXML request's declaration.
        /// </summary>
        public const string XMLEncoding = "utf-8";

        /// <summary> qbXML version sent in every request.
        /// </summary>
        public const string QuickBookVersion = "13.0";

        public static readonly string CurrentVersion = typeof(Common).Assembly.GetName().Version.ToString();

        public static readonly ILog Log = LogManager.GetLogger(typeof(Common));

        public static MdlSettings Settings = new MdlSettings();

        /// <summary> The signed-in user of the web service.
        /// </summary>
        public static MdlLogin NeedleApiUser = new MdlLogin();

        /// <summary> Name prefixes of the web service (/minidirectory/Prefix), loaded once by the auto sync.
        /// </summary>
        public static List<MdlPrefix> NeedleNamePrefixes;

        /// <summary> True stops the timer from starting another auto sync.
        /// </summary>
        public static bool StopAutoSync;

        // Read from App.config's appSettings; tests may set them.
        public static string IntegrationId = ConfigurationManager.AppSettings["IntegrationId"];
        public static string SignInProxy = ConfigurationManager.AppSettings["SignInProxy"];
        public static string NeedleApiBaseUrl = ConfigurationManager.AppSettings["NeedleApiBaseUrl"];

        /// <summary> Writes a log line; a severity naming an error logs as error, anything else as info.
        /// </summary>
        public static void ApplicationLog(string message, string detail, string severity)
        {
            string line = message + (string.IsNullOrEmpty(detail) ? "" : " : " + detail);
            if (severity != null && severity.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0)
                Log.Error(line);
            else if (severity != null && severity.StartsWith("Warn", StringComparison.OrdinalIgnoreCase))
                Log.Warn(line);
            else
                Log.Info(line);
        }

        /// <summary> Logs the exception and shows its message.
        /// </summary>
        public static void ExceptionHandler(Exception ex)
        {
            Log.Error(ex.Message, ex);
            MessageBox.Show(ex.Message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary> First length characters of text; null stays null.
        /// </summary>
        public static string Truncate(string text, int length)
        {
            return (text == null || text.Length <= length) ? text : text.Substring(0, length);
        }

        /// <summary> First retry name after status 3100: "Name (ReferenceID)", the name cut so the whole fits 41 characters.
        /// </summary>
        public static string FormatPartyName(string name, string referenceId)
        {
            return WithSuffix(name, " (" + referenceId + ")");
        }

        /// <summary> Second retry name: "Name (ReferenceID) (ReferenceID)", within 41 characters.
        /// </summary>
        public static string FormatPartyNameAddTwice(string name, string referenceId)
        {
            return WithSuffix(name, " (" + referenceId + ") (" + referenceId + ")");
        }

        private static string WithSuffix(string name, string suffix)
        {
            suffix = Truncate(suffix, 41);
            return (Truncate(name ?? "", 41 - suffix.Length) ?? "").TrimEnd() + suffix;
        }

        /// <summary> Main phone: Home for a person, Business otherwise.
        /// </summary>
        public static string GetFirstNumber(bool isPerson, List<MdlPhone> phones)
        {
            return GetNumber(phones, isPerson ? "Home" : "Business");
        }

        /// <summary> Alternate phone: Business for a person, Home otherwise.
        /// </summary>
        public static string GetSecondNumber(bool isPerson, List<MdlPhone> phones)
        {
            return GetNumber(phones, isPerson ? "Business" : "Home");
        }

        public static string GetFaxNumber(List<MdlPhone> phones)
        {
            return GetNumber(phones, "Fax");
        }

        public static string GetMobileNumber(List<MdlPhone> phones)
        {
            return GetNumber(phones, "Mobile");
        }

        private static string GetNumber(List<MdlPhone> phones, string title)
        {
            MdlPhone phone = phones == null ? null : phones.Where(p => string.Equals(p.Title, title, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.SortOrder).FirstOrDefault();
            return phone == null ? "" : phone.Number;
        }

        /// <summary> Tax id with only its digits and hyphens; empty for null.
        /// </summary>
        public static string GetValidFIN(string fin)
        {
            return new string((fin ?? "").Where(c => char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary> Parses a JSON object; false when the text is not one. Empty text parses to null.
        /// </summary>
        public static bool TryParseJSON(string text, out JObject json)
        {
            json = null;
            if (string.IsNullOrEmpty(text)) return true;
            try
            {
                json = JObject.Parse(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
