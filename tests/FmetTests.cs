/*
 * Checks the FMET tool end to end: placing it in the editor, the command text it writes to its
 * server's named pipe, the data frames the FMET board plug-ins build from those commands, and that
 * only one tool is allowed and its server is saved. Each test gets a fresh main window from
 * Program.Start. Plugins loads a new set of plug-ins from the test output folder on each call, so
 * any state a board keeps lives only as long as that PluginServices instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VallaTor.Types;
using Xunit;
using static VallaTor.Tests.Polling;

namespace VallaTor.Tests
{
    public class FmetTests : IDisposable
    {
        /// <summary>
        /// Computed once for the class, then shared by Program.Start and by every plug-in search.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        private readonly Form main = Program.Start(Bin);
        private readonly EditorPresenter presenter = (EditorPresenter)userResources.BasePresenter;

        public FmetTests()
        {
            main.Show();
        }

        public void Dispose()
        {
            main.Dispose();
        }

        /// <summary>Chooses the FMET tool in the main window and returns the tool it placed.</summary>
        private FMETContainerObject Place()
        {
            // Single throws unless the window holds exactly one ToolStrip. The newly placed tool
            // is taken as the last control on the tile.
            main.Controls.OfType<ToolStrip>().Single().Items["FMETControl"].PerformClick();
            return (FMETContainerObject)presenter.Tile.Control.Controls[presenter.Tile.Control.Controls.Count - 1];
        }

        /// <summary>
        /// A new PluginServices each time, so a board's stored relay pattern does not carry over
        /// between calls to this method.
        /// </summary>
        private static PluginServices Plugins()
        {
            PluginServices plugins = new PluginServices();
            plugins.FindPlugins(Bin);
            return plugins;
        }

        /// <summary>The board the server picks for a command: the first whose ModuleName is the text's module.</summary>
        private static IStandardHardware Board(PluginServices plugins, string text)
        {
            // The module name is the text between the first colon and the next comma. For
            // "FMETControl:Relay Board 2 (FMET),SetFault" it is "Relay Board 2 (FMET)". First
            // throws if no loaded board has that name.
            return plugins.AvailablePlugins.Cast<AvailablePlugin>().Select(p => p.Instance).OfType<IStandardHardware>()
                .First(h => h.ModuleName == text.Split(':')[1].Split(',')[0]);
        }

        private static void Press(Control tool, string name)
        {
            ((Button)tool.Controls.Find(name, true).Single()).PerformClick();
        }

        [Fact]
        public void FmetToolSetsAndClearsAFaultAndSetsTheMaxCurrentThroughItsServer()
        {
            // A pipe of the tool's server that keeps what comes in (the Peak server as the tool sees it).
            string name = "FmetTest_" + Guid.NewGuid().ToString("N"), text = "";
            // A fresh GUID in the name keeps runs apart, and one instance lets only the tool's
            // connection in.
            NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    pipe.WaitForConnection();
                    // Appends every read as ASCII to text under the pipe's lock, until Read
                    // returns 0 at end of stream. The empty catch ends the thread quietly when the
                    // pipe is disposed in the finally block.
                    for (int n; (n = pipe.Read(buffer, 0, buffer.Length)) > 0;) lock (pipe) text += Encoding.ASCII.GetString(buffer, 0, n);
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            ServerList list = new ServerList();
            ServerInfo info = new ServerInfo { Name = name };
            try
            {
                // The tool finds its server through the presenter's ServerList, so the server is
                // registered before the tool is placed and given the pipe name.
                list.AddServer(info);
                ((IBasePresenter)presenter).ServerList = list;
                FMETContainerObject tool = Place();
                tool.Pipename = name;
                // Commands are only sent after the ServerInfo reports a connection.
                WaitFor(() => info.Connected);
                ((ComboBox)tool.Controls.Find("FaultType", true).Single()).SelectedItem = "VBATT";
                ((ComboBox)tool.Controls.Find("FaultPlace", true).Single()).SelectedItem = "Harness";
                Press(tool, "SetFault");
                Press(tool, "ClearFault");
                ((NumericUpDown)tool.Controls.Find("MaxCurrent", true).Single()).Value = 2.5M;
                Press(tool, "SetMaxCurrent");
                // SetFault and ClearFault each go to all four boards. SetMaxCurrent is a Data
                // command to the control board alone.
                string[] boards = { "Control Board (FMET)", "Relay Board 2 (FMET)", "Relay Board 3 (FMET)", "Relay Board 5 (FMET)" };
                string[] sent = boards.Select(b => "FMETControl:" + b + ",SetFault,VBATT,Harness").Concat(boards.Select(b => "FMETControl:" + b + ",ClearFault"))
                    .Concat(new[] { "Data:Control Board (FMET),SetMaxCurrent,2.5" }).ToArray();
                // Messages are joined with "|" and each ends with one. EndsWith tolerates any
                // earlier text the tool sent on connecting.
                WaitFor(() => { lock (pipe) return text.EndsWith(string.Join("|", sent) + "|"); });
                // Each goes to the board the server picks by its module name, which builds a frame of it.
                Assert.All(sent, m => Assert.NotNull(Board(Plugins(), m).CreateCommands(m.Split(':'))));
            }
            finally
            {
                // Runs even when an assertion fails, so the connection and the pipe are always
                // released.
                list.DisconnectAllServers();
                pipe.Dispose();
            }
        }

        [Fact]
        public void BoardsTakeTheFaultFromTypeAndPlaceAndTheRelaysTheSwitchesChose()
        {
            // One plug-in set for the whole test, so the relay patterns stored by Data and Reset
            // commands carry over to the later SetFault calls.
            PluginServices plugins = Plugins();
            // Returns bytes 9 to 12 of the single command's USBData. The null-conditional gives
            // null when CreateCommands builds nothing, and Single throws if it builds more than
            // one.
            Func<string, int[]> fault = text => Board(plugins, text).CreateCommands(text.Split(':'))?.Single().USBData.Skip(9).Take(4).ToArray();
            Assert.Equal(new[] { 0x21, 0, 0, 0 }, fault("FMETControl:Control Board (FMET),SetFault,Fault 2,Both"));
            // A place replaces the earlier bits; an unknown place keeps them and adds the type.
            Assert.Equal(new[] { 0xC0, 0, 0, 0 }, fault("FMETControl:Control Board (FMET),SetFault,Open,ECM"));
            Assert.Equal(new[] { 0xD0, 0, 0, 0 }, fault("FMETControl:Control Board (FMET),SetFault,Fault 1,Nowhere"));
            // Short is not accepted with ECM, and SetFault with neither type nor place builds no
            // frame.
            Assert.Null(fault("FMETControl:Control Board (FMET),SetFault,Short,ECM"));
            Assert.Null(fault("FMETControl:Control Board (FMET),SetFault"));
            // Relay 1-8 go to byte 12, 9-16 to 11, 17-24 to 10, 25-32 to 9; ClearFault keeps them for the next SetFault.
            Assert.Null(fault("Data:Relay Board 2 (FMET),Relay#2,1"));
            fault("Data:Relay Board 2 (FMET),Relay#32,1");
            // Relay 32 is the top bit of byte 9 (0x80) and relay 2 is bit 1 of byte 12 (0x02). The
            // frame carries the stored pattern, not the GND and ECM arguments.
            Assert.Equal(new[] { 0x80, 0, 0, 0x02 }, fault("FMETControl:Relay Board 2 (FMET),SetFault,GND,ECM"));
            Assert.Equal(new[] { 0, 0, 0, 0 }, fault("FMETControl:Relay Board 2 (FMET),ClearFault"));
            fault("Data:Relay Board 3 (FMET),Relay#17,1");
            Assert.Equal(new[] { 0x80, 0, 0, 0x02 }, fault("FMETControl:Relay Board 2 (FMET),SetFault"));
            // Relay 17 is bit 0 of byte 10. Setting it on board 3 leaves board 2's stored pattern
            // as it was.
            Assert.Equal(new[] { 0, 1, 0, 0 }, fault("FMETControl:Relay Board 3 (FMET),SetFault"));
            // Reset forgets them.
            fault("Control:Relay Board 3 (FMET),Reset");
            Assert.Equal(new[] { 0, 0, 0, 0 }, fault("FMETControl:Relay Board 3 (FMET),SetFault"));
        }

        [Fact]
        public void OnlyOneFmetToolOnALayoutAndItSavesItsServer()
        {
            // Finds the FMETControl plug-in by name in a freshly loaded set.
            Plugin plugin = (Plugin)Plugins().AvailablePlugins.Find("FMETControl").Instance;
            Assert.True(plugin.ExclusiveObject);
            Assert.False(presenter.ControlExistAlready(typeof(FMETContainerObject)));
            // Placing the first tool flips ControlExistAlready to true.
            FMETContainerObject tool = Place();
            // CreateObject refuses a second one (with a box) because of this.
            Assert.True(presenter.ControlExistAlready(typeof(FMETContainerObject)));
            // A newly placed tool starts on PeakAdapter_#1 with an IONumber of the control board
            // type.
            Assert.Equal(new[] { "PeakAdapter_#1", "Control Board (FMET)" }, new[] { tool.Pipename, tool.IONumber.Type });
            tool.Pipename = "PeakAdapter_#2";
            tool.Location = new System.Drawing.Point(40, 50);
            // The clone must keep the changed server name, the board type and the location.
            FMETContainerObject loaded = ObjectCopier.Clone(tool);
            Assert.Equal(new object[] { "PeakAdapter_#2", "Control Board (FMET)", tool.Location }, new object[] { loaded.Pipename, loaded.IONumber.Type, loaded.Location });
            // The toolbox shows the server but hides what the tool does not use.
            var shown = System.ComponentModel.TypeDescriptor.GetProperties(tool).Cast<System.ComponentModel.PropertyDescriptor>().Select(p => p.Name).ToList();
            Assert.Contains("Pipename", shown);
            Assert.DoesNotContain("Value", shown);
        }
    }
}
