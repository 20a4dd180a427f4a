// Stand-in for the case-management web service: command line host for ApiServer.
using System;
using System.IO;
using System.Threading;

namespace NeedlesApi
{
    public class Program
    {
        /// <summary>
        /// Runs the stand-in until the process is killed: --port N (default 5080), --data file.json
        /// (default seed.json beside the exe).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 5080;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = Convert.ToInt32(args[++i]);
                else if (args[i] == "--data")
                    dataFile = Path.GetFullPath(args[++i]);
            }
            try
            {
                string prefix = "http://127.0.0.1:" + port + "/";
                ApiServer server = new ApiServer();
                server.Start(prefix, dataFile);
                Console.WriteLine("listening on " + prefix + " (data: " + dataFile + ")");
                Thread.Sleep(Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
