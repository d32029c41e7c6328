/*
 * Sends command text through the fixture's server to USB64Talk and checks both ends. The first end
 * is the frames recorded as 128-hex-character lines in <device>-sent.hex under the fixture folder,
 * and the second is the decoded replies that reach clients. A reply is queued by appending a frame
 * to USB64Talk-replies.hex before the command that should draw it is sent. Each test first counts
 * the frames already sent, because the whole class shares the fixture's server and files. One test
 * starts a WaveMaker server in its own AppDomain, and another calls both driver interfaces
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using USBServerInterface;
using Xunit;
using static VallaTor.Tests.Polling;

namespace VallaTor.Tests
{
    /// <summary>
    /// The jobs of the USB server with the real hardware plug-ins: the frames their commands become
    /// on the USB64Talk stand-in, and the replies they decode going back to the clients.
    /// </summary>
    public partial class ServerTests
    {
        [Fact]
        public void MainModuleCommandReachesTheDeviceAsItsFrameAndItsRepliesEveryClientOrTheOneNamed()
        {
            List<string> a = new List<string>(), b = new List<string>();
            using (ELTEVELClient ca = Connect(a))
            using (ELTEVELClient cb = Connect(b))
            {
                int sent = Sent().Length;
                // Two 8-byte records: a relay state and a version.
                Reply("d01102010100191ffb0201ffffffff10f2001001020304ffff");
                ca.SendMsg("Data:Main Module,Switched VBATT Relay#2,1");
                WaitFor(() => Sent().Length > sent);
                Assert.Equal(Pad("d01102010100111ff40201ffffffffffff"), Sent()[sent]);
                // The sending client gets the relay reply and the version record, and the other
                // client gets the version too, since that record names no client.
                WaitFor(() => Text(a).Contains("Data:Main Module,Switched VBATT Relay#2,1|Version:MainModule,16,258,3.4|")
                    && Text(b).Contains("Version:MainModule,16,258,3.4|"));

                // A 40-byte record whose last 16 bytes name b.
                Reply("d41102010100311ffb0100" + new string('0', 40) + cb.Handle + "ffff");
                // This record carries b's handle, so only b receives the decoded reply, even
                // though a sent the command.
                ca.SendMsg("GetData:Main Module,Switched VBATT Relay#1");
                WaitFor(() => Text(b).Contains("Data:Main Module,Switched VBATT Relay#1,0|"));
                Assert.DoesNotContain("Relay#1", Text(a));

                // The first packet of a frame whose length (73) runs past it: the records it holds.
                Reply("d01102010200491ffb0301ffffffff");
                // The header gives a frame length of 73 but only this packet arrives, and the
                // record it holds is still decoded.
                ca.SendMsg("Data:Main Module,Switched VBATT Relay#3,1");
                WaitFor(() => Text(a).Contains("Data:Main Module,Switched VBATT Relay#3,1|"));
            }
        }

        [Fact]
        public void J1939SetupCommandsTakeSixteenBytesEachAndFramesCarryFortyEightAtMost()
        {
            using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "VallaTor_Test", PipeDirection.InOut))
            {
                raw.Connect(5000);
                int sent = Sent().Length;
                // Four bar-separated commands in one write are batched into frames.
                Write(raw, "CANConfig:MainModuleJ1939PortAPlugin,65226,0,6,1|SetBusSpeed:MainModuleJ1939PortAPlugin,500k|" +
                    "Data:MainModuleJ1939PortAPlugin,65226,1,2,3,4,5,6,7,8|StartBroadcast:MainModuleJ1939PortAPlugin,x|");
                // The first three commands fill 48 bytes at 16 each, so StartBroadcast goes into a
                // second frame.
                WaitFor(() => Sent().Length > sent + 1);
                Assert.Equal(Pad("d011020101003910f9000000feca00000601ffffffffff10f9040007a120ffffffffffffffffff" +
                    "10f9020000feca0102030405060708ffffff"), Sent()[sent]);
                Assert.Equal(Pad("d011020101001110f90302ffffffffffff"), Sent()[sent + 1]);
            }
        }

        [Fact]
        public void ClosedLoopCommandReachesTheWaveMakerUnderItsHeader()
        {
            // A second server, of the WaveMaker type with its own settings, in a domain of its own.
            string config = Path.Combine(f.Dir, "WaveMaker.config");
            // Settings for the second server: its pipe name, protocol ID, destination address and
            // net name.
            File.WriteAllText(config, "<configuration><appSettings><add key='Pipename' value='WaveMaker_Test'/>" +
                "<add key='ProtocolID' value='209'/><add key='DestAddr' value='18'/><add key='NetName' value='n'/></appSettings></configuration>");
            // The new domain reads this file as its configuration and has its own statics,
            // ELTEVELServer.Plugins among them. The environment variable naming the device folder
            // is process-wide, so this server also writes under f.Dir.
            AppDomain wave = AppDomain.CreateDomain("WaveMaker", null, new AppDomainSetup
            { ApplicationBase = Path.GetDirectoryName(GetType().Assembly.Location), ConfigurationFile = config });
            try
            {
                // StartWaveMaker runs inside the new domain, so the waveMaker field it sets is
                // that domain's copy.
                wave.DoCallBack(StartWaveMaker);
                using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "WaveMaker_Test", PipeDirection.InOut))
                {
                    raw.Connect(5000);
                    Write(raw, "Data:ClosedLoopPluginHardware,Gain,300|");
                    // The WaveMaker device records into its own USB64Wave file.
                    WaitFor(() => Sent("USB64Wave").Length > 0);
                    Assert.Equal(Pad("d112020101001111ef0201012cffffffff"), Sent("USB64Wave").Single());
                }
            }
            finally
            {
                // Stopped through DoCallBack because only the WaveMaker domain holds the server;
                // unloading the domain then releases it.
                wave.DoCallBack(() => waveMaker.StopService());
                AppDomain.Unload(wave);
            }
        }

        [Fact]
        public void FirmwareDownloadReportsAnErrorWhenTheModuleStopsAnsweringAndCompletesWithItsAcks()
        {
            List<string> a = new List<string>();
            string cwd = Environment.CurrentDirectory;
            // 100 zero bytes make three file frames of 48, 48 and 4 bytes.
            File.WriteAllBytes(Path.Combine(f.Dir, "MA0.bin"), new byte[100]);
            try
            {
                // The plug-in reads its Filename from the working folder.
                Environment.CurrentDirectory = f.Dir;
                using (ELTEVELClient ca = Connect(a))
                {
                    int sent = Sent().Length;
                    ca.SendMsg("DownloadFirmware:Main Module,MA0.bin");
                    // No ACK for opening the file: 250 polls of 20 ms, then the error.
                    WaitFor(() => Text(a).Contains("Server:ResponseRequest,error|"), 15000);
                    // Only the open frame went out before the error; no file data follows a
                    // missing ACK.
                    Assert.Equal(sent + 1, Sent().Length);

                    // The ACK comes late, drawn by the next frame; the next download starts all the same.
                    Reply("d011020101001110e50101ffffffffffff");
                    // Any frame draws the queued reply, so this relay command takes the late ACK.
                    ca.SendMsg("Data:Main Module,Switched VBATT Relay#2,1");
                    WaitFor(() => Sent().Length == sent + 2);
                    // A fresh ACK is queued for the second download's open.
                    Reply("d011020101001110e50101ffffffffffff");
                    ca.SendMsg("DownloadFirmware:Main Module,MA0.bin");
                    // Open, three frames of the file, close: the close waits for its ACK.
                    WaitFor(() => Sent().Length == sent + 7);
                    // Queued once the close is sent; this ACK lets the download finish and report
                    // FirmwareXferComplete.
                    Reply("d011020101001110e801ffffffffffffff");
                    WaitFor(() => Text(a).Contains("Server:ResponseRequest,FirmwareXferComplete|"));
                    // Characters 16 and 17 of each hex line are byte 8, the command: open, three
                    // file frames, close, set to download.
                    Assert.Equal(new[] { "e5", "ad", "ad", "ad", "e8", "aa" }, Sent().Skip(sent + 2).Select(l => l.Substring(16, 2)));
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void SwitchModuleRepliesUnderTheModuleAndChannelItsCommandsName()
        {
            List<string> a = new List<string>();
            using (ELTEVELClient ca = Connect(a))
            {
                int sent = Sent().Length;
                // Queued first, so the command's frame draws this reply.
                Reply("d011020101001110fb0501ffffffffffff");
                ca.SendMsg("Data:SwitchModule,Switch#5,1");
                WaitFor(() => Sent().Length > sent);
                Assert.Equal(Pad("d011020101001110f40501ffffffffffff"), Sent()[sent]);
                WaitFor(() => Text(a).Contains("Data:SwitchModule,Switch#5,1|"));
            }
        }

        [Fact]
        public void DriverInterfacesEndASendWhoseDriverFailsAndPassOnAOneCharacterReply()
        {
            EventLog log = new EventLog();
            log.Source = "VallaTor.Tests";
            USBInterface talk = new USBInterface(log, IntPtr.Zero);
            WaveMakerUSBInterface wave = new WaveMakerUSBInterface(log, IntPtr.Zero);
            // Neither USBTalk.dll nor USBWaveMaker.dll is here, so each write throws.
            Task sends = Task.Run(() => { talk.SendDataToUSB(new short[64], 1); wave.SendDataToUSB(new short[64], 1); });
            WaitFor(() => sends.IsCompleted);
            // Each interface still passes on a one-character reply after its failed send.
            Assert.Equal(1, talk.getReadData(1, "e"));
            Assert.Equal(1, wave.getReadData(1, "e"));
        }

        /// <summary>
        /// Set only inside the WaveMaker domain; the test domain's copy stays null.
        /// </summary>
        private static ELTEVELServer waveMaker;

        private static void StartWaveMaker()
        {
            EventLog log = new EventLog();
            log.Source = "VallaTor.Tests";
            waveMaker = new ELTEVELServer(log, USBInterfaceTypes.WaveMaker, IntPtr.Zero);
            // This domain's base folder is the test folder given as ApplicationBase, so the
            // plug-ins beside the tests are found.
            ELTEVELServer.Plugins.FindPlugins(AppDomain.CurrentDomain.BaseDirectory);
            waveMaker.StartService();
        }

        /// <summary>
        /// Appends one hex frame per line to the reply file in the fixture folder.
        /// </summary>
        private void Reply(string frame) => File.AppendAllText(Path.Combine(f.Dir, "USB64Talk-replies.hex"), frame + "\n");

        /// <summary>
        /// Pads a frame to 128 hex characters, the only line length that Sent keeps.
        /// </summary>
        private static string Pad(string frame) => frame.PadRight(128, '0');
    }
}
