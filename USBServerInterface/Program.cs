using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;

namespace USBServerInterface
{
    static class Program
    {
        /// <summary>
        /// Starts the server for the interface type its settings name; it runs until it is stopped.
        /// </summary>
        [STAThread]
        static void Main()
        {
            EventLog eventLog = new EventLog();
            eventLog.Source = "USBServerInterface";
            USBInterfaceTypes type = (USBInterfaceTypes)Enum.Parse(typeof(USBInterfaceTypes), ConfigurationSettings.AppSettings["InterfaceType"]);
            ELTEVELServer server = new ELTEVELServer(eventLog, type, IntPtr.Zero);
            server.StartService();
            Application.Run();
        }
    }
}
