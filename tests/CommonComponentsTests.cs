/*
 * xUnit tests for the server list, the number checker, the object copier and the pipe client. Each
 * test builds its subject directly and checks the results. The client test plays the server's side
 * of a named pipe itself. ReadAtLeast collects what the client wrote to that pipe until enough
 * characters have arrived.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VallaTor.Tests
{
    public class CommonComponentsTests
    {
        [Fact]
        public void ServerListListsServersByTypeAndTheirComponents()
        {
            ServerList list = new ServerList();
            Assert.True(list.AddServer("Main", false));
            Assert.True(list.AddServer("Wave", false));
            list.GetServer("Wave").ServerTypeName = "WaveMaker";

            Assert.Equal(new List<string> { "Main", "Wave" }, list.GetServerListing());
            Assert.Equal(new List<string> { "Wave" }, list.GetServerListingByType("WaveMaker"));
            Assert.Equal("Main", ServerTypeConverter.GetDefault());

            // A component is kept once per serial number; a second report refreshes its firmware.
            list.AddServerComponent("Main", "Main Module", "1234", "S1", "1.0");
            list.AddServerComponent("Main", "Other", "9999", "S1", "1.1");
            // The second report has the same serial number but a different unit and part number;
            // only the firmware changes, so the unit stays Main Module and the part stays 1234.
            Assert.Equal(new List<string> { "ServerName: Main?Unit: Main Module,Part#: 1234,Serial#: S1,Firmware: 1.1" },
                list.GetAllServerAndComponents());
        }

        [Fact]
        public void CheckForNumberJudgesStrings()
        {
            Assert.True(new CheckForNumber("1,234.5").IsNumeric);
            Assert.Equal(1234.5, new CheckForNumber("1,234.5").dblNumber);
            // A string that does not parse gives IsNumeric false and leaves dblNumber at 0.
            CheckForNumber bad = new CheckForNumber("12a");
            Assert.False(bad.IsNumeric);
            Assert.Equal(0, bad.dblNumber);
        }

        [Fact]
        public void CheckForNumberJudgesKeyStrokes()
        {
            KeyEventArgs keypad = new KeyEventArgs(Keys.NumPad5);
            Assert.Equal("5", new CheckForNumber(keypad).strNumber);
            // A keypad digit is turned into its character and left unhandled; a letter gives a
            // null strNumber and is marked handled.
            Assert.False(keypad.Handled);

            Assert.Equal("-", new CheckForNumber(new KeyEventArgs(Keys.Subtract)).strNumber);

            KeyEventArgs letter = new KeyEventArgs(Keys.A);
            Assert.Null(new CheckForNumber(letter).strNumber);
            Assert.True(letter.Handled);
        }

        [Fact]
        public void ObjectCopierDeepCopiesAndRefusesWhatIsNotSerializable()
        {
            HardwareData source = new HardwareData();
            source.SetChannelType("Switched VBATT Relay#2", "Main Module");
            HardwareData copy = ObjectCopier.Clone(source);
            // Changing the source after cloning must leave the copy unchanged, which shows the
            // copy shares nothing with it.
            source.SetChannelType("x", "y");
            Assert.Equal("Main Module", copy.Type);
            Assert.Equal("Switched VBATT Relay#2", copy.Channel);

            // The test expects ArgumentException for a type that cannot be serialized.
            Assert.Throws<ArgumentException>(() => ObjectCopier.Clone(new HardwareDataInterlocks()));
        }

        [Fact]
        public void ClientIntroducesItselfSendsWhatWasQueuedAndReceives()
        {
            // A fresh name for each run keeps this pipe apart from any other test's pipe.
            string name = "VallaTorTest_" + Guid.NewGuid().ToString("N");
            ELTEVELClient client = new ELTEVELClient();
            client.ConnectionName = name;
            string received = null;
            ManualResetEvent got = new ManualResetEvent(false);
            client.MessageReceived += m => { received = m; got.Set(); };

            // The message is queued before the service starts, so the test expects it to follow
            // the ClientHandle introduction, each message ending in '|'.
            client.SendMsg("Server:SetNetName,test_net");
            // The server end must exist before StartService so that the client has a pipe to
            // connect to.
            using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.InOut, 1))
            {
                client.StartService();
                server.WaitForConnection();
                string expected = "Server:ClientHandle," + client.Handle + "|Server:SetNetName,test_net|";
                Assert.Equal(expected, ReadAtLeast(server, expected.Length));
                // The handle is 32 lowercase hex digits.
                Assert.Matches("^[0-9a-f]{32}$", client.Handle);

                client.RequestResponse("QueEmpty");
                Assert.Equal("Server:ResponseRequest,QueEmpty|", ReadAtLeast(server, 31));

                byte[] reply = Encoding.ASCII.GetBytes("Version:Main Module,1|");
                server.Write(reply, 0, reply.Length);
                // MessageReceived is raised on another thread, so the test waits up to five
                // seconds for it.
                Assert.True(got.WaitOne(5000));
                Assert.Equal("Version:Main Module,1|", received);

                client.StopService();
                Assert.False(client.ConnectionToServer);
            }
        }

        private static string ReadAtLeast(NamedPipeServerStream server, int length)
        {
            StringBuilder sb = new StringBuilder();
            byte[] buffer = new byte[4096];
            // One Read may return more than is asked for; a read of zero means the pipe closed,
            // and the loop returns what it has so far.
            while (sb.Length < length)
            {
                int read = server.Read(buffer, 0, buffer.Length);
                if (read == 0)
                    break;
                sb.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            return sb.ToString();
        }
    }
}
