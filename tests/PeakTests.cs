using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using USBServerInterface;
using Xunit;
using static VallaTor.Tests.Polling;

namespace VallaTor.Tests
{
    /// <summary>
    /// A PeakAdapter server started as its program starts it, with the settings of PeakTests.config
    /// (as 030's PeakAdapter1.config, on its own pipe) and the plug-ins of bin/, on the CANAPI2
    /// stand-in. It runs in an application domain of its own: ServerTests' server reads other
    /// values of the same settings keys from the test assembly's config, and each domain keeps its
    /// own static ELTEVELServer.Plugins.
    /// </summary>
    public class PeakFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "canapi2_" + Guid.NewGuid().ToString("N"));
        public readonly PeakHost Host;

        public PeakFixture()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("CANAPI2_DIR", Dir);
            // The program beside its plug-ins in a folder of its own, PeakTests.config as its config:
            // Mono maps CANAPI2.DLL only from the config beside the assembly that imports it.
            string bin = Path.GetDirectoryName(typeof(PeakHost).Assembly.Location), server = Path.Combine(Dir, "bin");
            Directory.CreateDirectory(server);
            foreach (string file in Directory.GetFiles(bin))
                File.Copy(file, Path.Combine(server, Path.GetFileName(file)));
            File.Copy(Path.Combine(bin, "PeakTests.config"), Path.Combine(server, "USBServerInterface.exe.config"), true);
            AppDomain domain = AppDomain.CreateDomain("PeakAdapter", null, new AppDomainSetup { ApplicationBase = server, ConfigurationFile = Path.Combine(server, "PeakTests.config") });
            Host = (PeakHost)domain.CreateInstanceAndUnwrap(typeof(PeakHost).Assembly.FullName, typeof(PeakHost).FullName);
            Host.Start();
        }

        public void Dispose()
        {
            Host.Stop();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The server in its domain, and what the tests read of its state.
    /// </summary>
    public class PeakHost : MarshalByRefObject
    {
        private ELTEVELServer server;

        public void Start()
        {
            EventLog log = new EventLog();
            log.Source = "VallaTor.Tests";
            server = new ELTEVELServer(log, (USBInterfaceTypes)Enum.Parse(typeof(USBInterfaceTypes), ConfigurationSettings.AppSettings["InterfaceType"]), IntPtr.Zero);
            // The runner does not start from bin/, where the server finds its plug-ins.
            ELTEVELServer.Plugins.FindPlugins(AppDomain.CurrentDomain.BaseDirectory);
            server.StartService();
        }

        public void Stop()
        {
            server.StopService();
            server.Dispose();
        }

        /// <summary>
        /// A field or property reached from the server through the names in path, as text.
        /// </summary>
        public string Get(string path)
        {
            object o = server;
            foreach (string name in path.Split('.'))
            {
                FieldInfo field = o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                o = field != null ? field.GetValue(o) : o.GetType().GetProperty(name).GetValue(o);
            }
            if (o is string || !(o is System.Collections.IEnumerable))
                return Convert.ToString(o);
            lock (o)
                return string.Join(" ", ((System.Collections.IEnumerable)o).Cast<object>().Select(m => $"{Get(m, "handle")}{Get(m, "ClientHandle")}:{Get(m, "filter")}"));
        }

        private static object Get(object o, string name) => o.GetType().GetProperty(name)?.GetValue(o) ?? o.GetType().GetField(name)?.GetValue(o);
    }

    public class PeakTests : IClassFixture<PeakFixture>
    {
        // ServerList's filter 0x18EFF100 (PGN 0xEF00 to the PC, 0xF1), and the IDs the Gen1 Parent
        // Main (0xF2) and Child 2 Main (0xF4) answer the PC with.
        const string All = "418377984", Main = "418378226", Child2 = "418378228";
        const string MainUp = "18EFF1F2 02 08 04 00 00 00 00 00 00 00", Child2Up = "18EFF1F4 02 08 04 00 00 00 00 00 00 00";
        const string MainText = "PowerUp:Parent Main (ELTEVELGen1)||", Child2Text = "PowerUp:Child 2 Main (ELTEVELGen1)||";
        private readonly PeakFixture f;
        private readonly List<string> a = new List<string>(), b = new List<string>();

        public PeakTests(PeakFixture fixture)
        {
            f = fixture;
            WaitFor(() => Clients == "" && Pcan("isOpen") == "False");
        }

        [Fact]
        public void FiltersSendAFrameOnlyToTheClientsWhoseFilterItMatchesDecoded()
        {
            using (ELTEVELClient ca = Connect(a))
            using (ELTEVELClient cb = Connect(b))
            {
                Send(ca, "Server:AddFilter," + ca.Handle + "," + Child2, "Server:AddFilter," + cb.Handle + "," + Main);
                WaitFor(() => Filters() == ca.Handle + ":" + Child2 + " " + cb.Handle + ":" + Main);
                Expect(a, Child2Text, b, MainText);

                Send(ca, "Server:RemoveFilter," + cb.Handle + "," + Main, "Server:AddFilter," + cb.Handle + "," + Child2,
                     "Server:RemoveAllFilters," + ca.Handle);
                WaitFor(() => Filters() == cb.Handle + ":" + Child2);
                Expect(a, "", b, Child2Text);

                // A filter's set bits must all be set in the ID; 0 matches every frame, and each
                // matching filter gets its own copy.
                Send(ca, "Server:ClearFilters,x", "Server:AddFilter," + ca.Handle + ",0", "Server:AddFilter," + ca.Handle + "," + All);
                WaitFor(() => Filters() == ca.Handle + ":0 " + ca.Handle + ":" + All);
                Expect(a, MainText + MainText + Child2Text + Child2Text, b, "");
            }
        }

        [Fact]
        public void Gen1ModulesGetVersionRequestsResetsRelayPatternsAndAnalogOutputsAndAnswerWithVersionAndLamps()
        {
            using (ELTEVELClient ca = Connect(a, All))
            {
                Assert.Equal(new[] {
                    "18EFF2F1 02 08 06 FF FF FF FF FF FF FF", "18EFF2F1 02 08 05 03 00 00 00 00 00 00",
                    // Switches 1-8 go in byte 4, 25-32 in byte 1; each Data sends the whole pattern.
                    "18EFF3F1 02 08 01 00 00 00 04 00 00 00", "18EFF3F1 02 08 01 20 00 00 04 00 00 00",
                    "18EFF3F1 02 08 01 20 00 00 00 00 00 00",
                    // Channel, then the value high byte first.
                    "18EFF4F1 02 08 02 02 01 2C 01 00 00 00" },
                    Run(ca, "GetInfoNoWait:Parent Main (ELTEVELGen1),GetAllVersionData", "Control:Parent Main (ELTEVELGen1),HardReset",
                        "Data:Child 1 Switch (ELTEVELGen1),Switch#3,1", "Data:Child 1 Switch (ELTEVELGen1),Switch#30,1",
                        "Data:Child 1 Switch (ELTEVELGen1),Switch#3,0", "Data:Child 2 Analog Output (ELTEVELGen1),Analog Output#2,300"));
                Feed("18EFF1F2 02 08 06 00 01 03 00 15 00 00");
                string main = "Data:Parent Main (ELTEVELGen1),LampStatus#";
                WaitFor(() => Text(a) == "Version:Parent Main (ELTEVELGen1),N/A,Main,1.3|" + main + "1,1|" + main + "2,0|" + main + "3,1|" + main + "4,0|" + main + "5,1||");
            }
        }

        [Fact]
        public void FmetRelayBoardSendsItsPatternWithSetFaultAndReportsAMismatchOnlyWhileTheFaultIsSet()
        {
            using (ELTEVELClient ca = Connect(a, All))
            {
                string board = "Relay Board 2 (FMET)", error = "Data:Relay Board 2 (FMET),RelayErrorBoard#2,";
                Assert.Equal(new[] { "18EFF9F1 02 08 01 20 00 00 04 00 00 00" },
                    Run(ca, "Data:" + board + ",Relay#3,1", "Data:" + board + ",Relay#30,1", "FMETControl:" + board + ",SetFault"));
                Feed("18EFF1F9 02 08 01 20 00 00 04 00 00 00");
                Feed("18EFF1F9 02 08 01 00 00 00 04 00 00 00");
                WaitFor(() => Text(a) == error + "0||" + error + "1||");
                Assert.Equal(new[] { "18EFF9F1 02 08 01 00 00 00 00 00 00 00" }, Run(ca, "FMETControl:" + board + ",ClearFault"));
                Feed("18EFF1F9 02 08 01 00 00 00 04 00 00 00");
                // Current feedback: (1 * 256 + 0x40) * 0.0125 A.
                Feed("18EFF1F9 02 08 06 00 03 01 00 00 01 40");
                WaitFor(() => Text(a) == error + "0||" + error + "1||" + error + "0||Version:" + board + ",N/A,RelayBoard2,3.1|Data:" + board + ",CurrentFeedbackBoard#2,4||");
            }
        }

        [Fact]
        public void FmetControlBoardSetsTheMaxCurrentAndFaultsAndAnswersTheVersionRequest()
        {
            using (ELTEVELClient ca = Connect(a, All))
            {
                // 2.5 A in 0.0125 A steps is 200; GND (0x08) at the ECM (0x80) is 0x88.
                Assert.Equal(new[] { "18EFF7F1 02 08 08 00 C8 FF FF FF FF FF", "18EFF7F1 02 08 01 88 00 00 00 00 00 00", "18EFF7F1 02 08 06 FF FF FF FF FF FF FF" },
                    Run(ca, "Data:Control Board (FMET),SetMaxCurrent,2.5", "FMETControl:Control Board (FMET),SetFault,GND,ECM",
                        "GetInfoNoWait:Control Board (FMET),GetAllVersionData"));
                Feed("18EFF1F7 02 08 06 00 02 07 00 00 00 00");
                Feed("18EFF1F7 02 08 04 00 00 00 00 00 00 00");
                WaitFor(() => Text(a) == "Version:Control Board (FMET),N/A,ControlBoard,2.7||PowerUp:Control Board (FMET)||");
            }
        }

        [Fact]
        public void IxsatoRelayBoardTakesIxsatoControlAndAnswersPowerUp()
        {
            using (ELTEVELClient ca = Connect(a, All))
            {
                Assert.Equal(new[] { "18EFFBF1 02 08 01 00 00 80 00 00 00 00" },
                    Run(ca, "Data:Relay Board 4 (IXSATO),Relay#16,1", "IXSATOControl:Relay Board 4 (IXSATO),SetFault"));
                Feed("18EFF1FB 02 08 04 00 00 00 00 00 00 00");
                WaitFor(() => Text(a) == "PowerUp:Relay Board 4 (IXSATO)||");
            }
        }

        [Fact]
        public void PeakAdapterPluginDecodesTheParametersOfAnAddedPgnUntilItIsRemoved()
        {
            const string eec1 = "0CF00400 02 08 00 00 7D 40 1F 00 00 00";
            using (ELTEVELClient ca = Connect(a, "217056256"))
            {
                // Bits count from 1 at the low bit of byte 0: bits 25-40 are bytes 3-4, 0x1F40; bits
                // 1-40 are 0x1F407D0000, past the 32-bit range.
                Send(ca, "PGNData:PeakAdapterPlugin,AddPGN,217056256,Speed,25,16,0.125,0,Torque,17,8,1,-125,Total,1,40,1,0");
                Feed(eec1);
                WaitFor(() => Text(a) == "Data:PeakAdapterPlugin,Speed,1000|Data:PeakAdapterPlugin,Torque,0|Data:PeakAdapterPlugin,Total,134225920000||");
                foreach (string end in new[] { "RemovePGN,217056256", "ClearList,x" })
                {
                    Send(ca, "PGNData:PeakAdapterPlugin,AddPGN,217056256,Speed,25,16,0.125,0", "PGNData:PeakAdapterPlugin," + end);
                    lock (a) a.Clear();
                    Feed(eec1);
                    WaitFor(() => Text(a) == "|");
                }
            }
        }

        [Fact]
        public void TheFirstClientOpensTheAdapterSetNetNameReopensItOnTheNewNetAndTheLastClientClosesIt()
        {
            Assert.Equal("False", Pcan("Enable"));
            using (ELTEVELClient ca = Connect(a, All))
            {
                Assert.Equal("True", Pcan("Enable"));
                Send(ca, "Server:SetNetName,other_net");
                WaitFor(() => Pcan("NetName") == "other_net" && Pcan("Enable") == "True");
                Feed(MainUp);
                WaitFor(() => Text(a) == MainText);
            }
            WaitFor(() => Pcan("Enable") == "False" && Filters() == "");
        }

        private string Pcan(string property) => f.Host.Get("usb.mPcan." + property);
        private string Filters() => f.Host.Get("usb.mPcan.msgFilter");
        private string Clients => f.Host.Get("pipeserver.Clients");
        private bool Busy => f.Host.Get("_pipeMessageBusy") == "True";

        private string[] Sent()
        {
            string path = Path.Combine(f.Dir, "sent.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private void Feed(string line) => File.AppendAllText(Path.Combine(f.Dir, "feed.txt"), line + "\n");

        /// <summary>
        /// Feeds the Parent Main and Child 2 power-up notices and waits for what each client gets.
        /// </summary>
        private void Expect(List<string> x, string xText, List<string> y, string yText)
        {
            lock (x) x.Clear();
            lock (y) y.Clear();
            Feed(MainUp);
            Feed(Child2Up);
            WaitFor(() => Text(x) == xText && Text(y) == yText);
            Thread.Sleep(100);
            Assert.Equal(xText, Text(x));
            Assert.Equal(yText, Text(y));
        }

        /// <summary>
        /// Sends the commands and waits until the server has run them.
        /// </summary>
        private void Send(ELTEVELClient c, params string[] commands)
        {
            foreach (string command in commands)
                c.SendMsg(command);
            Thread.Sleep(200);
            WaitFor(() => !Busy);
        }

        /// <summary>
        /// The CAN frames the commands send.
        /// </summary>
        private string[] Run(ELTEVELClient c, params string[] commands)
        {
            int sent = Sent().Length;
            Send(c, commands);
            Thread.Sleep(100);
            return Sent().Skip(sent).ToArray();
        }

        /// <summary>
        /// Connects a client, waits until the server has named it, and sets its filter if one is given.
        /// </summary>
        private ELTEVELClient Connect(List<string> inbox, string filter = null)
        {
            ELTEVELClient c = new ELTEVELClient { ConnectionName = "PeakAdapter_Test" };
            c.MessageReceived += m => { lock (inbox) inbox.Add(m); };
            c.StartService();
            WaitFor(() => Clients.Contains(c.Handle) && !Busy);
            if (filter != null)
                Send(c, "Server:AddFilter," + c.Handle + "," + filter);
            return c;
        }

        private static string Text(List<string> inbox) { lock (inbox) return string.Concat(inbox); }

    }
}
