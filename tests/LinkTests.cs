using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static VallaTor.Tests.Polling;

namespace VallaTor.Tests
{
    /// <summary>
    /// The editor as Program.Start joins it, its presenter given a ServerList of test servers.
    /// </summary>
    public abstract class LinkTestBase : IDisposable
    {
        /// <summary>
        /// Fields initialize in order, so the presenter is read after Program.Start has built the
        /// form. Every test gets a fresh form and an empty server list.
        /// </summary>
        protected readonly Form main = Program.Start(Path.GetDirectoryName(typeof(Program).Assembly.Location));
        protected readonly EditorPresenter presenter = (EditorPresenter)userResources.BasePresenter;
        protected readonly ServerList servers = new ServerList();

        protected LinkTestBase()
        {
            main.Show();
        }

        public virtual void Dispose()
        {
            main.Dispose();
        }

        protected MyUserControl Place(string plugin, string server, string channel)
        {
            ((ToolStrip)main.Controls[2]).Items[plugin].PerformClick();
            // The control just placed is the last one on the tile.
            MyUserControl control = (MyUserControl)presenter.Tile.Control.Controls[presenter.Tile.Control.Controls.Count - 1];
            control.Pipename = server;
            // Channel text is "module, channel". "None, None" leaves a control on no channel.
            control.IONumber = (HardwareData)new HardwareDataConverter().ConvertFrom(channel);
            return control;
        }
    }

    /// <summary>
    /// Polls until the condition holds, pumping the test thread's window messages, and fails when
    /// it still does not hold after ms milliseconds.
    /// </summary>
    internal static class Polling
    {
        internal static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // The condition is checked before each wait. With the defaults that is about 500
            // checks, 10 ms apart.
            while (!condition() && sw.ElapsedMilliseconds < ms)
            {
                // The tests run on the UI thread, so its messages must be pumped here for work
                // posted from pipe threads and timers to run.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One last check after the loop lets a condition met right at the deadline still pass.
            Assert.True(condition(), "timed out");
        }
    }

    /// <summary>
    /// A server of the list is a pipe of this test, as the USB server's pipe is to the editor.
    /// </summary>
    public class LinkTests : LinkTestBase
    {
        /// <summary>
        /// Each test gets a new pipe name, so pipes of other tests or runs never clash.
        /// </summary>
        private readonly string pipeName = "LinkTest_" + Guid.NewGuid().ToString("N");
        private readonly NamedPipeServerStream pipe;
        private readonly StringBuilder received = new StringBuilder();
        private const string Relay2 = "Main Module, Switched VBATT Relay#2";

        public LinkTests()
        {
            // This is a single-instance server pipe, so the editor's connection is its only
            // client.
            pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                int read;
                try
                {
                    pipe.WaitForConnection();
                    // Reading ends when the editor disconnects (Read returns 0) or when Dispose
                    // closes the pipe.
                    while ((read = pipe.Read(buffer, 0, buffer.Length)) > 0)
                        lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, read));
                }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            servers.AddServer(pipeName);
            servers.FixMessageHandlers();
            ((IBasePresenter)presenter).ServerList = servers;
            // The editor's AddFilter shows it has connected, so tests send only to a connected
            // client.
            WaitFor(() => Received.Contains("AddFilter"));
        }

        public override void Dispose()
        {
            base.Dispose();
            pipe.Dispose();
        }

        private string Received { get { lock (received) return received.ToString(); } }

        private void Send(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            pipe.Write(data, 0, data.Length);
            // Messages are ASCII, and each one ends in '|'.
            pipe.Flush();
        }

        [Fact]
        public void ControlsTakeTheirChannelsValuesFromTheirServerAndSendTheUsers()
        {
            MyUserControl display = Place("DigitalDisplay", pipeName, Relay2), unbound = Place("DigitalDisplay", pipeName, "None, None");
            // With a multiplier of 2, a raw 1 from the server shows as Value 2.
            display.Multiplier = 2;
            Send("Data:Main Module,Switched VBATT Relay#2,1|");
            WaitFor(() => display.HardwareRawValue == 1);
            Assert.Equal(2, display.Value);

            // What the server sent and a control on no channel are sent nothing; the user's value is.
            display.RaisePropertyChanged(null, null);
            // A value the server sent is not echoed back, and a control on no channel sends
            // nothing.
            unbound.Value = 3;
            unbound.RaisePropertyChanged(null, null);
            // The value is sent divided by the multiplier: 8 / 2 goes out as 4.
            display.Value = 8;
            display.RaisePropertyChanged(null, null);
            WaitFor(() => Received.Contains("Data:Main Module,Switched VBATT Relay#2,4|"));
            // Only the user's value went out as Data.
            Assert.Single(Received.Split('|'), m => m.StartsWith("Data:"));
        }

        [Fact]
        public void APressedSwitchSendsItsValue()
        {
            SwitchContainerObject toggle = (SwitchContainerObject)Place("Switch", pipeName, Relay2);
            // Pressing the switch sends 1 on its channel.
            SwitchTests.Mouse(toggle, "OnMouseDown");
            WaitFor(() => Received.Contains("Data:Main Module,Switched VBATT Relay#2,1|"));
        }

        [Fact]
        public void InventoryIsAskedForAndShown()
        {
            Form inventory = presenter.ShowInventory();
            WaitFor(() => Received.Contains("GetInfo:Main Module,GetAllVersionData|"));
            Send("Version:MainModule,16,258,3.4|");
            ListBox list = (ListBox)inventory.Controls[0];
            WaitFor(() => list.Items.Count == 1);
            // The line is the server name, then '?', then the version fields in order: 16, 258 and
            // 3.4 are the part, serial and firmware.
            Assert.Equal("ServerName: " + pipeName + "?Unit: MainModule,Part#: 16,Serial#: 258,Firmware: 3.4", list.Items[0]);
            inventory.Dispose();
        }
    }

    public class LayoutTests : LinkTestBase
    {
        [Fact]
        public void ToolboxOffersTheServersAndTheHardwareChannels()
        {
            servers.AddServer("Main", false);
            ((IBasePresenter)presenter).ServerList = servers;
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(Place("DigitalDisplay", "Main", "None, None"));
            // The server property offers exactly the servers in the presenter's list.
            Assert.Equal(new[] { "Main" }, properties["Pipename"].Converter.GetStandardValues().Cast<string>());
            string[] channels = properties["IONumber"].Converter.GetStandardValues().Cast<HardwareData>().Select(h => h.ToString()).ToArray();
            // The three named channels must be among those offered; other channels may be offered
            // too.
            Assert.Subset(channels.ToHashSet(), new[] { "Main Module, VBATT Relay#1", "Main Module, Switched VBATT Relay#4", "Resistive Load, Resistive Load#72" }.ToHashSet());
        }

        [Fact]
        public void LayoutSavedAndLoadedShowsTheSameControls()
        {
            MyUserControl display = Place("DigitalDisplay", "Main", "Main Module, Switched VBATT Relay#2");
            display.ControlName = "Supply";
            display.Location = new System.Drawing.Point(20, 30);
            Place("Panel", "", "None, None").TextLine = "Hello";
            string file = Path.GetTempFileName();
            IBasePresenter editor = presenter;
            editor.DefaultConfigurationFile = file;
            // The layout is saved before the rename and the extra panel, so loading must undo
            // both.
            editor.SaveConfiguration();
            display.ControlName = "Changed";
            Place("Panel", "", "None, None");

            editor.LoadConfigFromStart(file);
            File.Delete(file);
            MyUserControl[] loaded = presenter.Tile.Control.Controls.Cast<MyUserControl>().ToArray();
            Assert.Equal(new[] { "Supply", "Main", "Main Module, Switched VBATT Relay#2", "{X=20,Y=30}" },
                new[] { loaded[0].ControlName, loaded[0].Pipename, loaded[0].IONumber.ToString(), loaded[0].Location.ToString() });
            Assert.Equal("Hello", ((PanelContainerObject)loaded[1]).TextLine);
            // Loading replaces what is on the tile instead of adding to it.
            Assert.Equal(2, loaded.Length);
        }

        [Fact]
        public void LoadLeavesOutControlsWhosePlugInIsMissingAndShowsAFileThatIsNoLayout()
        {
            Place("DigitalDisplay", "Main", "None, None").ControlName = "Supply";
            Place("Switch", "Main", "None, None").ControlName = "Pump,Start";
            string file = Path.GetTempFileName();
            IBasePresenter editor = presenter;
            editor.DefaultConfigurationFile = file;
            editor.SaveConfiguration();
            // As without SwitchPlugin.dll beside the program: no Switch plug-in, its assembly not found.
            Encoding bytes = Encoding.GetEncoding(28591);
            // Code page 28591 maps every byte to one character and back. The rest of the saved
            // file is therefore written back unchanged, and only the assembly name differs.
            File.WriteAllText(file, bytes.GetString(File.ReadAllBytes(file)).Replace("SwitchPlugin,", "SwitchPlugix,"), bytes);
            presenter.ControlPlugins.RemoveAll(p => p.Name == "Switch");
            editor.LoadConfigFromStart(file);
            Assert.Equal(new[] { "Supply" }, presenter.Tile.Control.Controls.Cast<MyUserControl>().Select(c => c.ControlName));

            File.WriteAllText(file, "no layout");
            int shown = 0;
            // Loading a file that is no layout shows a modal box, which would block the test. This
            // timer closes it and counts it.
            System.Windows.Forms.Timer close = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            close.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown++;
                    form.Close();
                }
            };
            editor.LoadConfigFromStart(file);
            close.Dispose();
            File.Delete(file);
            Assert.Equal(1, shown);
            // The failed load leaves the earlier layout on the tile.
            Assert.Single(presenter.Tile.Control.Controls);
        }

        [Fact]
        public void InterlockDependentsAreTheControlsOnTheFocusedChannel()
        {
            MyUserControl relay = Place("DigitalDisplay", "Main", "Main Module, Switched VBATT Relay#2");
            MyUserControl lamp = Place("DigitalDisplay", "Main", "None, None");
            lamp.ControlName = "Lamp";
            lamp.InterlockSetup = new InterlockData { Type = "Main Module", Channel = "Switched VBATT Relay#2" };
            Place("DigitalDisplay", "Main", "None, None").InterlockSetup = new InterlockData { Type = "Main Module", Channel = "Switched VBATT Relay#3" };
            // The dependents are found for the focused control's channel.
            presenter.OnGotNewFocus(relay, null);
            frmInterlockDependent form = presenter.ShowInterlockDependents();
            // Only the control whose interlock matches both module and channel is listed; the one
            // on Relay#3 is not.
            Assert.Equal(new[] { "Lamp" }, form.Listing.Select(l => l.Name));
            form.Dispose();
        }
    }

    /// <summary>
    /// How the presenter routes what a server sends: by server, module and channel.
    /// </summary>
    public class RoutingTests : LinkTestBase
    {
        public RoutingTests()
        {
            servers.AddServer("A", false);
            servers.AddServer("B", false);
            ((IBasePresenter)presenter).ServerList = servers;
        }

        [Fact]
        public void DataReachesOnlyControlsOfThatServerModuleAndChannelWholeMessagesAtATime()
        {
            MyUserControl a2 = Place("DigitalDisplay", "A", "Main Module, Switched VBATT Relay#2"), b2 = Place("DigitalDisplay", "B", "Main Module, Switched VBATT Relay#2"),
                a3 = Place("DigitalDisplay", "A", "Main Module, Switched VBATT Relay#3"), other = Place("DigitalDisplay", "A", "Analog Output, Switched VBATT Relay#2");
            ServerInfo a = servers.GetServer("A");
            // The trailing, unfinished message is kept until the next call completes it with "7|".
            presenter.ServerMessageReceived("Data:Main Module,Switched VBATT Relay#2,1.5|Data:Main Module,Switched VBATT Relay#3,", a);
            // b2 is on server B and other is on another module, so neither takes A's Relay#2
            // value.
            Assert.Equal(new[] { 1.5, 0, 0, 0 }, new[] { a2.Value, b2.Value, a3.Value, other.Value });
            // Text that is no number, a message without a channel, and kinds other than Data leave
            // the values as they were.
            presenter.ServerMessageReceived("7|Data:Main Module,Switched VBATT Relay#2,x|Data:Main Module|Version:Short,1|Other:1|", a);
            Assert.Equal(new[] { 1.5, 0, 7, 0 }, new[] { a2.Value, b2.Value, a3.Value, other.Value });

            // From a pipe's thread the values reach the controls on the UI thread.
            new Thread(() => presenter.ServerMessageReceived("Data:Main Module,Switched VBATT Relay#2,4|", servers.GetServer("B"))).Start();
            // Values sent from another thread reach the controls through the UI thread, so the
            // wait pumps messages until b2 changes.
            WaitFor(() => b2.Value == 4);
        }

        [Fact]
        public void DataMuxExpandsThroughItsPlugIn()
        {
            MyUserControl load1 = Place("DigitalDisplay", "A", "Resistive Load, Resistive Load#1"), load2 = Place("DigitalDisplay", "A", "Resistive Load, Resistive Load#2"),
                load3 = Place("DigitalDisplay", "A", "Resistive Load, Resistive Load#3");
            ServerInfo a = servers.GetServer("A");
            // 5 is binary 101, so from offset 0 loads 1 and 3 are on and load 2 is off. A plug-in
            // that is not loaded is passed over.
            presenter.ServerMessageReceived("DataMux:ResistiveLoadAPlugin,0,5,0,0,0,0|DataMux:NoSuchPlugin,0,255,0,0,0,0|", a);
            Assert.Equal(new[] { 1.0, 0, 1 }, new[] { load1.Value, load2.Value, load3.Value });
        }
    }
}
