/*
 * Checks the hardware plug-ins found beside the test assembly, without a server: CreateCommands
 * turns command text into outgoing frames, and DecodeUSBMsg and ConvertDataMuxData turn reply
 * records back into text. Every test shares one PluginServices instance, loaded once by a static
 * initializer. Module picks a plug-in from it, and Commands and Reply build the inputs that the
 * assertions check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VallaTor.Types;
using Xunit;

namespace VallaTor.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Static, so the plug-in folder is scanned once for the type rather than once per test.
        /// </summary>
        static readonly PluginServices Plugins = Load();

        static PluginServices Load()
        {
            PluginServices services = new PluginServices();
            // Scans the folder the test assembly was loaded from, so the plug-in assemblies must
            // sit there.
            services.FindPlugins(Path.GetDirectoryName(typeof(PluginTests).Assembly.Location));
            return services;
        }

        // The plug-in the server picks for a command: the first whose ModuleName is the text's
        // module, as ELTEVELServer.DecodeMsg does.
        static IStandardHardware Module(string name)
        {
            // First throws if no loaded plug-in has that ModuleName, so a missing plug-in fails
            // the test here.
            return Plugins.AvailablePlugins.Cast<AvailablePlugin>().Select(p => p.Instance).OfType<IStandardHardware>()
                .First(h => h.ModuleName == name);
        }

        static List<CommandStructure> Commands(string text)
        {
            // For "Data:Main Module,Reset" the module is "Main Module", the text between the first
            // ':' and the next ','. The whole ':'-split array goes to CreateCommands.
            return Module(text.Split(':')[1].Split(',')[0]).CreateCommands(text.Split(':'));
        }

        static CommandStructure Reply(params int[] record)
        {
            // Copies the given values into USBData from index 0; the other elements stay as the
            // new CommandStructure leaves them.
            CommandStructure cmd = new CommandStructure();
            record.CopyTo(cmd.USBData, 0);
            return cmd;
        }

        [Fact]
        public void PluginsBuildTheFramesForCommandText()
        {
            Assert.Equal(new short[] { 31, 244, 2, 1, 255, 255, 255, 255 }, Commands("Data:Main Module,Switched VBATT Relay#2,1").Single().Data);
            Assert.Equal(new short[] { 31, 251, 0, 255, 255, 255, 255, 255 }, Commands("GetData:Main Module,VBATT Relay#1").Single().Data);
            Assert.Equal(CommandType.Control, Commands("Control:Main Module,Reset").Single().Type);
            // 1000 goes out high byte first: 3, 232.
            Assert.Equal(new short[] { 0x10, 0xF8, 5, 1, 3, 232, 0xFF, 0xFF }, Commands("Data:Analog Output,Analog Output#5,1000").Single().Data);
            Assert.Equal(new short[] { 0x10, 0xF4, 12, 0, 0xFF, 0xFF, 0xFF, 0xFF }, Commands("Data:SwitchModule,Switch#12,0").Single().Data);
            // Channels 1 to 36 are read from offset 0, 37 to 72 from offset 36.
            Assert.Equal(new short[] { 0x10, 0xF3, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, Commands("GetDataBroadcast:Resistive Load,Resistive Load#36").Single().Data);
            Assert.Equal(new short[] { 0x10, 0xF3, 36, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, Commands("GetDataBroadcast:Resistive Load,Resistive Load#40").Single().Data);
            // A channel with no number after '#' yields null, not an empty list.
            Assert.Null(Commands("Data:Main Module,Switched VBATT Relay#,1"));
        }

        [Fact]
        public void MainModuleDecodesVersionDataAndPacketReplies()
        {
            IStandardHardware main = Module("Main Module");
            // Bytes 1 and 2, read high byte first, give 1 × 256 + 2 = 258, and bytes 3 and 4
            // become the version 3.4.
            Assert.Equal("Version:MainModule,16,258,3.4|", main.DecodeUSBMsg(Reply(0x10, 242, 0, 16, 1, 2, 3, 4)));
            Assert.Equal("Data:Main Module,Switched VBATT Relay#2,1|", main.DecodeUSBMsg(Reply(31, 251, 2, 1)));
            Assert.Equal("Data:Main Module,VBATT Relay#1,0|", main.DecodeUSBMsg(Reply(31, 251, 0, 0)));
            Assert.Equal(Command.ACK_PACKET_DATA, main.DecodeUSBMsg(Reply(0x10, 0xE5, 1, 1)));
            Assert.Equal(Command.NAC_PACKET_DATA, main.DecodeUSBMsg(Reply(0x10, 0xE5, 1, 0)));
            Assert.Equal(Command.ACK_PACKET_DATA, main.DecodeUSBMsg(Reply(0x10, 0xE8, 1)));
            Assert.Null(main.DecodeUSBMsg(Reply(0x10, 0xF3, 0)));
        }

        [Fact]
        public void LoadIndicatorMuxDataExpandsToThirtySixChannels()
        {
            IStandardHardware loads = Module("Resistive Load");
            string mux = loads.DecodeUSBMsg(Reply(0x10, 0xF3, 36, 5, 0, 0, 0, 8));
            Assert.Equal("DataMux:ResistiveLoadAPlugin,36,5,0,0,0,8|", mux);
            // Substring(8) drops the 8-character "DataMux:" prefix and TrimEnd drops the closing
            // bar before the channels are expanded.
            string[] channels = loads.ConvertDataMuxData(mux.Substring(8).TrimEnd('|')).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(36, channels.Length);
            // Offset 36 makes these bytes cover channels 37 to 72, lowest bit first: 5 is binary
            // 101, giving 1, 0, 1 for channels 37 to 39.
            Assert.Equal(new[] { "Resistive Load,Resistive Load#37,1", "Resistive Load,Resistive Load#38,0", "Resistive Load,Resistive Load#39,1" }, channels.Take(3));
            // Channel 72 is bit 35, which is bit 3 of the fifth byte, and 8 sets it.
            Assert.Equal("Resistive Load,Resistive Load#72,1", channels.Last());
        }

        [Fact]
        public void DownloadFirmwareSendsTheFileBetweenAcknowledgedOpenAndClose()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            byte[] firmware = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "MA0.bin"), firmware);
            List<CommandStructure> frames;
            try
            {
                // The plug-in reads the named file from the working folder, so the working folder
                // is moved to the temporary one.
                Environment.CurrentDirectory = dir;
                frames = Commands("DownloadFirmware:Main Module,MA0.bin");
                // No SW0.bin there: the switch module gives no frames.
                Assert.Null(Commands("DownloadFirmware:SwitchModule,SW0.bin"));
            }
            finally
            {
                // Restored before the delete, so the folder is no longer the process's working
                // folder when it is removed.
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }

            // Open, 48 + 48 + 4 file bytes, close, set to download.
            Assert.Equal(new[] { true, false, false, false, true, false }, frames.Select(f => f.WaitForResponse));
            // Only the open and close frames wait for a reply, and each frame carries a single
            // packet.
            short[] open = frames[0].CommandPackets.Single().Data;
            Assert.Equal(new short[] { 0xD0, 0x11, 2, 1, 1, 0, 17, 0x10, 0xE5, 1, 255, 255, 255, 255, 255, 0xFF, 0xFF, 0 }, open.Take(18));
            CommandDataPacket first = frames[1].CommandPackets.Single();
            Assert.Equal(59, first.Length);
            Assert.Equal(new short[] { 0xD3, 0x11, 2, 1, 1, 0, 59, 0x10, 0xAD, 0, 1 }, first.Data.Take(11));
            // Each firmware byte equals its index, so the first file frame starts with bytes 0 and
            // 1 and ends with byte 47.
            Assert.Equal(new short[] { 47, 0xFF, 0xFF }, first.Data.Skip(56).Take(3));
            // The last file frame holds the remaining four bytes, 96 to 99.
            Assert.Equal(new short[] { 0xD3, 0x11, 2, 1, 1, 0, 15, 0x10, 0xAD, 96, 97, 98, 99, 0xFF, 0xFF }, frames[3].CommandPackets.Single().Data.Take(15));
            Assert.Equal(new short[] { 0x10, 0xE8 }, frames[4].CommandPackets.Single().Data.Skip(7).Take(2));
            Assert.Equal(new short[] { 0x10, 0xAA }, frames[5].CommandPackets.Single().Data.Skip(7).Take(2));
        }
    }
}
