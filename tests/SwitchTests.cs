/*
 * Drives the switch control inside the real editor window. The constructor starts the editor with
 * the plug-ins in the test folder, and Place clicks the toolbar's Switch item and takes the newest
 * control on the presenter's tile. Mouse and Fire call the protected mouse handlers through
 * reflection, as a user's clicks would. The tests check pressing, renaming, the property grid,
 * paste special, and restoring through BinaryFormatter or through the serialization constructor
 * called directly. xUnit builds a new instance for each test, so each test has its own window for
 * Dispose to release, while the presenter and the paste object come from the static userResources.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace VallaTor.Tests
{
    public class SwitchTests : IDisposable
    {
        readonly Form main;
        readonly EditorPresenter presenter;
        readonly ToolStrip tools;

        // The editor as Program.Start joins it to the plug-ins in bin/.
        public SwitchTests()
        {
            main = Program.Start(Path.GetDirectoryName(typeof(SwitchTests).Assembly.Location));
            // Read after Program.Start returns, from the presenter that userResources holds at
            // that point.
            presenter = (EditorPresenter)userResources.BasePresenter;
            // Single throws unless exactly one ToolStrip is among the window's direct controls.
            tools = main.Controls.OfType<ToolStrip>().Single();
        }

        // The window lets its servers go.
        public void Dispose()
        {
            main.Dispose();
        }

        // Places a switch as a click on its tool does.
        SwitchContainerObject Place()
        {
            tools.Items["Switch"].PerformClick();
            // Takes the tile's last child, so this relies on a new switch being added after any
            // earlier ones.
            return (SwitchContainerObject)presenter.Tile.Control.Controls.Cast<Control>().Last();
        }

        internal static void Mouse(SwitchContainerObject sw, string on)
        {
            // Single requires exactly one Button anywhere among the switch's descendants.
            Fire(All(sw).OfType<Button>().Single(), on);
        }

        static void Fire(Control part, string on)
        {
            // OnMouseDown and OnMouseUp are protected, so they are called by reflection with a
            // left-button click at (5, 5).
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(part, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control c)
        {
            // Yields every descendant depth first, each control before its own children, but not c
            // itself.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        [Fact]
        public void ToggleFlipsOnEachPressAndMomentaryIsClosedWhilePressed()
        {
            SwitchContainerObject toggle = Place(), momentary = Place();
            // Type takes the enum as an int.
            momentary.Type = (int)SwitchTechnology.Momentary;
            Assert.Equal("OFF", toggle.ButtonText);
            Mouse(toggle, "OnMouseDown");
            Mouse(toggle, "OnMouseUp");
            Assert.Equal(SwitchState.Closed, toggle.SwitchValue);
            Assert.Equal(1, toggle.Value);
            Assert.Equal("ON", toggle.ButtonText);
            // A release on its name, as when the switch is selected or moved, shows its state too.
            Fire(All(toggle).OfType<Label>().First(), "OnMouseUp");
            Assert.Equal("ON", toggle.ButtonText);
            Mouse(toggle, "OnMouseDown");
            // The toggle flips on the press itself: the press alone turns it off again, with no
            // release.
            Assert.Equal("OFF", toggle.ButtonText);

            // A momentary switch is closed only between press and release.
            Mouse(momentary, "OnMouseDown");
            Assert.Equal(SwitchState.Closed, momentary.SwitchValue);
            Assert.Equal("ON", momentary.ButtonText);
            Mouse(momentary, "OnMouseUp");
            Assert.Equal(SwitchState.Open, momentary.SwitchValue);
            Assert.Equal("OFF", momentary.ButtonText);
        }

        [Fact]
        public void SwitchIsRenamedOverTwoLines()
        {
            SwitchContainerObject sw = Place();
            // Placed as "Name", kept as given: a name without a comma is the first line alone.
            Assert.Equal("Name", sw.SwitchName);
            Assert.Equal(new[] { "Name", "" }, new[] { sw.TextLine1, sw.TextLine2 });
            sw.TextLine1 = "Pump";
            sw.TextLine2 = "Start";
            // ControlName joins the two lines with a space.
            Assert.Equal("Pump Start", sw.ControlName);
            Assert.Equal(new[] { "Pump", "Start" }, All(sw).OfType<Label>().Select(l => l.Text));
            sw.ControlName = "Fan,Low,High";
            // Only the first comma splits the name; everything after it, commas included, becomes
            // the second line.
            Assert.Equal(new[] { "Fan", "Low,High" }, new[] { sw.TextLine1, sw.TextLine2 });
            // Renaming marks the switch as a configuration change.
            Assert.Equal(ValueType.ConfigUpdated, sw.UpdateType);
        }

        [Fact]
        public void ToolboxShowsTheSwitchSettingsAndAnEditShowsAtOnce()
        {
            SwitchContainerObject sw = Place();
            // These are the names the property grid lists, since the grid reads properties through
            // TypeDescriptor.
            var shown = TypeDescriptor.GetProperties(sw).Cast<PropertyDescriptor>().Select(p => p.Name).ToList();
            Assert.Contains("TextLine1", shown);
            // Single with a value checks that SwitchFont appears exactly once.
            Assert.Single(shown, "SwitchFont");
            Assert.DoesNotContain("SwitchName", shown);
            Assert.DoesNotContain("ButtonText", shown);

            // Set through the descriptor, the same route the grid uses for an edit.
            TypeDescriptor.GetProperties(sw)["SwitchOpenText"].SetValue(sw, "Stop");
            PropertyGrid grid = All(presenter.ToolBox).OfType<PropertyGrid>().Single();
            // The placed switch is the grid's selection, so the grid's change event below applies
            // to it.
            Assert.Same(sw, grid.SelectedObject);
            // Calls the protected OnPropertyValueChanged as the grid does after an edit; the open
            // switch then shows its new open text.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(null, "OFF") });
            Assert.Equal("Stop", sw.ButtonText);
        }

        [Fact]
        public void PasteSpecialTakesSwitchSettingsOnlyFromAnotherSwitch()
        {
            SwitchContainerObject source = Place(), target = Place();
            source.Type = (int)SwitchTechnology.Momentary;
            source.SwitchOpenText = "Stop";
            source.SwitchFont = new System.Drawing.Font("Arial", 14);
            SetProperties specific = new SetProperties { ControlSpecific = true, ComponentFont = true };

            // The paste source here is not a switch, so its switch settings are ignored and the
            // target keeps OFF.
            userResources.pasteObject = new MyUserControl { SwitchOpenText = "Other" };
            presenter.PasteSpecial(target, specific);
            Assert.Equal("OFF", target.SwitchOpenText);

            // The source is pasted as the copy that ObjectCopier.Clone returns, not as the placed
            // control.
            userResources.pasteObject = ObjectCopier.Clone<object>(source);
            presenter.PasteSpecial(target, specific);
            // With ControlSpecific and ComponentFont set, type, open text and font all carry over.
            Assert.Equal(SwitchTechnology.Momentary, target.SwitchType);
            Assert.Equal("Stop", target.SwitchOpenText);
            Assert.Equal(14, target.SwitchFont.Size);
        }

        [Fact]
        public void SavedSwitchRestoresStartingFromItsDefault()
        {
            SwitchContainerObject sw = Place();
            sw.ControlName = "Pump,Start";
            sw.Default = 1;
            sw.Value = 0;
            sw.FreezeValue = true;
            sw.Location = new System.Drawing.Point(30, 40);
            // Value is 0 and Default is 1, and the restored switch is closed, so its state starts
            // from Default, not from the saved Value.
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, sw);
            stream.Position = 0;
            SwitchContainerObject back = (SwitchContainerObject)formatter.Deserialize(stream);
            Assert.Equal(new[] { "Pump", "Start" }, new[] { back.TextLine1, back.TextLine2 });
            Assert.Equal(SwitchState.Closed, back.SwitchValue);
            Assert.Equal("ON", back.ButtonText);
            Assert.Equal(new System.Drawing.Point(30, 40), back.Location);
            Assert.True(back.FreezeValue);
            // A save that holds every current entry is not marked as an old control.
            Assert.False(back.OldControl);
        }

        [Fact]
        public void OldLayoutWithoutLocationMoveOrDitherLoadsWithFreezeValueInverted()
        {
            SwitchContainerObject sw = Place();
            sw.FreezeValue = true;
            sw.IONumber = new HardwareData();
            sw.IONumber.SetChannelType("Relay#3", "Relay");
            // Collects the entries the switch writes when saved, so the old layout can be built
            // from them.
            SerializationInfo full = new SerializationInfo(typeof(SwitchContainerObject), new FormatterConverter());
            StreamingContext context = new StreamingContext();
            sw.GetObjectData(full, context);
            SerializationInfo old = new SerializationInfo(typeof(SwitchContainerObject), new FormatterConverter());
            // Copies every entry except Location, MoveValue and those whose names start with
            // Dither, the ones an old layout lacks.
            foreach (SerializationEntry e in full)
                if (e.Name != "Location" && e.Name != "MoveValue" && !e.Name.StartsWith("Dither")) old.AddValue(e.Name, e.Value, e.ObjectType);

            // Calls the non-public (SerializationInfo, StreamingContext) constructor directly, as
            // a formatter would.
            SwitchContainerObject back = (SwitchContainerObject)Activator.CreateInstance(typeof(SwitchContainerObject),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { old, context }, null);
            Assert.True(back.OldControl);
            // FreezeValue saved as true loads as false from an old layout.
            Assert.False(back.FreezeValue);
            // An old Relay channel maps to the switch module's channel with the same number.
            Assert.Equal("Switch#3", back.IONumber.Channel);
            Assert.Equal("SwitchModule", back.IONumber.Type);
        }
    }
}
