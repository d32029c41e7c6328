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
using Xunit;
using static VallaTor.Tests.Polling;

namespace VallaTor.Tests
{
    /// <summary>
    /// The server as its program starts it (settings from the test assembly's App.config), on the
    /// USB64Talk stand-in, with the hardware plug-ins beside the tests.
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
            Server.StartService();
        }

        public void Dispose()
        {
            Server.StopService();
            Server.Dispose();
            Directory.Delete(Dir, true);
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
        public void ServerRunsABatchSplitOnBarsOnceEachCarriesAPartOverAndEndsItAtABadCommand()
        {
            using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "VallaTor_Test", PipeDirection.InOut))
            {
                raw.Connect(5000);
                int sent = Sent().Length;
                const string relay = "Data:Main Module,Switched VBATT Relay#";
                Write(raw, relay + "1,1|" + relay + "1,1|" + relay + "2,1|" + relay + "3");
                WaitFor(() => Sent().Length > sent);
                Assert.Equal(Pad("d01102010100191ff40101ffffffff1ff40201ffffffffffff"), Sent()[sent]);
                Write(raw, ",1|");
                WaitFor(() => Sent().Length > sent + 1);
                Assert.Equal(Pad("d01102010100111ff40301ffffffffffff"), Sent()[sent + 1]);

                // The part carried over repeats the batch's first command: the second still runs.
                Write(raw, relay + "1,0|" + relay + "2,0|" + relay + "1,0");
                WaitFor(() => Sent().Length > sent + 2 && !(bool)Field(f.Server, "_pipeMessageBusy"));
                Assert.Equal(Pad("d01102010100191ff40100ffffffff1ff40200ffffffffffff"), Sent()[sent + 2]);
                Write(raw, "|");
                WaitFor(() => Sent().Length > sent + 3);
                sent += 2;

                // A command without ',' (ClearFilters without its x) ends the batch; what came before it goes.
                Write(raw, relay + "4,1|Server:ClearFilters|" + relay + "4,0|");
                WaitFor(() => Sent().Length > sent + 2);
                Thread.Sleep(300);
                Write(raw, relay + "3,0|");
                WaitFor(() => Sent().Length > sent + 3);
                Assert.Equal(new[] { Pad("d01102010100111ff40401ffffffffffff"), Pad("d01102010100111ff40300ffffffffffff") }, Sent().Skip(sent + 2));
            }
        }

        [Fact]
        public void ServerOfNoKnownInterfaceTypeIsDisposed()
        {
            new ELTEVELServer(new EventLog(), (USBInterfaceTypes)3, IntPtr.Zero).Dispose();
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
        /// Connects a client and waits until the server has named it and ended that batch: text
        /// that arrives while a batch runs waits in the buffer for the next message.
        /// </summary>
        private ELTEVELClient Connect(List<string> inbox)
        {
            ELTEVELClient c = new ELTEVELClient { ConnectionName = "VallaTor_Test" };
            c.MessageReceived += m => { lock (inbox) inbox.Add(m); };
            c.StartService();
            WaitFor(() => Clients.Any(k => k.ClientHandle == c.Handle) && !(bool)Field(f.Server, "_pipeMessageBusy"));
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
    }
}
