using System;
using System.Windows.Forms;

namespace QBNeedles
{
    static class Program
    {
        /// <summary>
        /// Loads the settings, configures log4net from App.config and shows the sign-in window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            log4net.Config.XmlConfigurator.Configure();
            Common.Settings = MdlSettings.Load();
            Application.Run(new frmLogin());
        }
    }
}
