using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using USBServerInterface;
using VallaTor.Types;
using Xunit;

namespace VallaTor.Tests
{
    /// <summary>
    /// The server as its program starts it (settings from the test assembly's App.config), on the
    /// USB64Talk stand-in, with the hardware plug-ins and one more: "Set:Echo,n" becomes one CCOW
    /// command carrying n, and a device record starting with 0x42 decodes to "Echo:" and its second byte.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "usb64_" + Guid.NewGuid().ToString("N"));
        public readonly ELTEVELServer Server;

        public ServerFixture()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("USB64_DEVICE_DIR", Dir);
            EventLog log = new EventLog();
            log.Source = "VallaTor.Tests";
            Server = new ELTEVELServer(log, USBInterfaceTypes.ELTEVEL, IntPtr.Zero);
            // The hardware plug-ins beside the tests, as the server finds them beside its program.
            ELTEVELServer.Plugins.FindPlugins(Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location));
            ELTEVELServer.Plugins.AvailablePlugins.Add(new AvailablePlugin { Instance = new EchoModule() });
            Server.StartService();
        }

        public void Dispose()
        {
            Server.StopService();
            Server.Dispose();
            Directory.Delete(Dir, true);
        }

        class EchoModule : Plugin, IStandardHardware
        {
            public EchoModule() { Name = "Echo"; }
            public string ModuleName => "Echo";
            public string Identifier => "Echo";
            public List<string> ChannelAssignmentNames => null;
            public List<int> ChannelAssignmentNumbers => null;
            public int ConvertChannelNameToHardwareNumber(string name) => 0;
            public string ConvertHardwareNumberToChannelName(int number) => null;
            public List<CommandStructure> CreateCommands(string[] cmd)
            {
                CommandStructure c = new CommandStructure { Type = CommandType.CCOW };
                c.USBData[0] = int.Parse(cmd[1].Split(',')[1]);
                return new List<CommandStructure> { c };
            }
            public string DecodeUSBMsg(CommandStructure cmd) => cmd.USBData[0] == 0x42 ? "Echo:" + cmd.USBData[1] : null;
            public int PartNumber => 0;
            public string Filename => null;
            public string ConvertDataMuxData(string data) => data;
            public int MaxChannels => 0;
            public string ChannelName => null;
            public string ServerDescriptor => null;
            public string SpecialFunction => null;
        }
    }

    public partial class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture f;

        public ServerTests(ServerFixture fixture)
        {
            f = fixture;
            WaitFor(() => Clients.Count == 0);
        }

        [Fact]
        public void ServerCommandsNameClientsSetTheNetAnswerQueEmptyForwardDataAndDisconnect()
        {
            List<string> a = new List<string>();
            using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "VallaTor_Test", PipeDirection.InOut))
            {
                raw.Connect(5000);
                WaitFor(() => Clients.Count == 1);
                using (ELTEVELClient ca = Connect(a))
                {
                    // The handle goes to the first client that has none: the one that never named itself.
                    Assert.Equal(ca.Handle, Clients[0].ClientHandle);
                    Assert.Equal("", Clients[1].ClientHandle);

                    ca.SendMsg("Server:SetNetName,other_net");
                    WaitFor(() => (string)Field(f.Server, "usb").GetType().GetProperty("NetName").GetValue(Field(f.Server, "usb")) == "other_net");

                    // Data goes to the other clients only.
                    Write(raw, "Data:d,1|");
                    WaitFor(() => Text(a).Contains("Data:d,1|"));
                    ca.SendMsg("Data:e,1");
                    Assert.Equal("Data:e,1|", Read(raw, 9));

                    ca.RequestResponse("QueEmpty");
                    Assert.Equal("Server:ResponseRequest,QueEmpty|", Read(raw, 32));
                    WaitFor(() => Text(a).Contains("Server:ResponseRequest,QueEmpty|"));
                    Assert.DoesNotContain("Data:e", Text(a));

                    // Disconnect ends the client holding the handle after its next message.
                    ca.SendMsg("Server:Disconnect," + ca.Handle);
                    Thread.Sleep(300);
                    Write(raw, "Data:f,1|");
                    WaitFor(() => Text(a).Contains("Data:f,1|") && Clients.Count == 1);
                    Assert.Equal(0, raw.Read(new byte[8], 0, 8));
                }
            }
        }

        [Fact]
        public void ServerRunsABatchSplitOnBarsOnceEachCarriesAPartOverAndDropsABatchWithABadCommand()
        {
            using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "VallaTor_Test", PipeDirection.InOut))
            {
                raw.Connect(5000);
                int sent = Sent().Length;
                Write(raw, "Set:Echo,1|Set:Echo,1|Set:Echo,2|Set:Echo,3");
                WaitFor(() => Sent().Length > sent);
                Assert.Equal(Frame(1, 2), Sent()[sent]);
                Write(raw, "|");
                WaitFor(() => Sent().Length > sent + 1);
                Assert.Equal(Frame(3), Sent()[sent + 1]);

                // A command without ',' ends the whole batch.
                Write(raw, "Set:Echo|Set:Echo,4|");
                Thread.Sleep(300);
                Write(raw, "Set:Echo,6|");
                WaitFor(() => Sent().Length > sent + 2);
                Assert.Equal(Frame(6), Sent()[sent + 2]);
            }
        }

        private List<Client> Clients => ((USBServer)Field(f.Server, "pipeserver")).Clients.ToList();

        private static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private string[] Sent(string device = "USB64Talk")
        {
            string path = Path.Combine(f.Dir, device + "-sent.hex");
            if (!File.Exists(path))
                return new string[0];
            // Shared with the stand-in writing it; only whole lines count.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split('\n').Where(l => l.Length == 128).ToArray();
        }

        /// <summary>
        /// The 64-byte frame the server builds for CCOW commands carrying these values.
        /// </summary>
        private static string Frame(params int[] values) =>
            ("d01102010100" + (values.Length * 16 + 9).ToString("x2") +
             string.Concat(values.Select(v => v.ToString("x2") + new string('0', 30))) + "ffff").PadRight(128, '0');

        /// <summary>
        /// Connects a client and waits until the server has named it and ended that batch: text
        /// that arrives while a batch runs waits in the buffer for the next message.
        /// </summary>
        private ELTEVELClient Connect(List<string> inbox)
        {
            ELTEVELClient c = new ELTEVELClient { ConnectionName = "VallaTor_Test" };
            c.MessageReceived += m => { lock (inbox) inbox.Add(m); };
            c.StartService();
            WaitFor(() => Clients.Any(k => k.ClientHandle == c.Handle) && !(bool)Field(f.Server, "_busy5"));
            return c;
        }

        private static string Text(List<string> inbox) { lock (inbox) return string.Concat(inbox); }

        private static void Write(Stream s, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            s.Write(data, 0, data.Length);
            s.Flush();
        }

        private static string Read(Stream s, int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
                read += s.Read(buffer, read, length - read);
            return Encoding.ASCII.GetString(buffer);
        }

        private static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
