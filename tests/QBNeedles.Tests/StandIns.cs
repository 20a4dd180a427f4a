using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NeedlesApi;
using Newtonsoft.Json.Linq;
using QBNeedles.Needles;
using QBNeedles.QuickBooks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QBNeedles.Tests
{
    /// <summary>
    /// Base of the tests: each test gets a fresh web-service stand-in (seed data) and a fresh copy of the sample
    /// company, settings in a folder of its own, the seed user signed in and a QuickBooks session open.
    /// </summary>
    public abstract class StandIns : IDisposable
    {
        private static int nextPort = 5180;

        protected readonly ApiServer Api = new ApiServer();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "qbneedles-tests", Guid.NewGuid().ToString("N"));
        protected readonly string CompanyFile;
        protected readonly List<string> Progress = new List<string>();
        protected readonly BackgroundWorker Worker = new BackgroundWorker { WorkerReportsProgress = true };

        protected StandIns()
        {
            Directory.CreateDirectory(Folder);
            string prefix = "http://127.0.0.1:" + nextPort++ + "/";
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"), Path.Combine(Folder, "needles.json"));
            Api.Start(prefix, Path.Combine(Folder, "needles.json"));
            Common.SignInProxy = prefix;
            Common.NeedleApiBaseUrl = prefix;
            AppSettings<MdlSettings>.FilePath = Path.Combine(Folder, "settings.json");
            CompanyFile = Path.Combine(Folder, "Company.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCompany.xml"), CompanyFile);
            Common.Settings = new MdlSettings { QuickBooksFile = CompanyFile, QBCompanyName = "Demo Law Firm", QBSetupWizard = true, SyncTimeInterval = 0 };
            Common.NeedleNamePrefixes = null;
            Common.NeedleApiUser = NeedleRestAPI.APISignIn("demo", "demo123", "1");
            Assert.True(Common.NeedleApiUser.IsAuthenticated);
            QBConnection.StartQBSession(CompanyFile);
            Worker.ProgressChanged += (s, e) => Progress.Add((string)e.UserState);
        }

        public virtual void Dispose()
        {
            QBConnection.EndQBSession();
            Api.Stop();
        }

        /// <summary> The records of one kind in the company file (Account, Customer, Vendor, Check, Deposit ...). </summary>
        protected List<XElement> Company(string kind)
        {
            return XDocument.Load(CompanyFile).Descendants(kind + "Ret").ToList();
        }

        protected XElement CompanyRecord(string kind, string fullName)
        {
            return Company(kind).SingleOrDefault(r => (string)r.Element("FullName") == fullName || (string)r.Element("Name") == fullName);
        }

        /// <summary> A list of the web service's state, as in its data file. </summary>
        protected List<JObject> ApiList(string name)
        {
            lock (Api.Data)
            {
                return ((JArray)Api.Data[name]).Select(t => (JObject)t.DeepClone()).ToList();
            }
        }

        protected JObject ApiRecord(string list, string id)
        {
            return ApiList(list).Single(r => (string)r["Id"] == id);
        }

        /// <summary> Changes the company file as a person using QuickBooks would; the stand-in reads it again. </summary>
        protected void EditCompany(Action<XDocument> edit)
        {
            XDocument doc = XDocument.Load(CompanyFile);
            edit(doc);
            DateTime written = File.GetLastWriteTimeUtc(CompanyFile);
            doc.Save(CompanyFile);
            File.SetLastWriteTimeUtc(CompanyFile, written.AddSeconds(2));
        }

        /// <summary> Changes the web service's data, as its own users would. </summary>
        protected void EditApi(Action<JObject> edit)
        {
            lock (Api.Data)
            {
                edit(Api.Data);
            }
        }

        /// <summary> Runs a private or public method of the program's classes, as its own handlers do. </summary>
        protected static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        protected static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
