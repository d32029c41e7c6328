/*
 * Drives the editor's main window and the controls it places, without a real mouse or keyboard.
 * EditorTests starts the program for each test and clicks toolbar buttons to place controls on the
 * presenter's tile. It reaches protected input handlers and a private popup handler through
 * reflection. The static userResources these tests read and set (BasePresenter, SnapToGrid,
 * pasteObject) is shared by every test. ControlRuleTests builds controls directly, with no window,
 * and checks several rules: the inverted value, loading from a hand-built SerializationInfo, the
 * properties a saved copy shows, and what ApplyProperties copies for each SetProperties flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Infragistics.Win;
using Xunit;

namespace VallaTor.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own main window, and
    /// Dispose closes it afterwards.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Program.Start is given the folder of the program's assembly, which is the test output
        /// folder.
        /// </summary>
        private readonly Form main = Program.Start(Path.GetDirectoryName(typeof(Program).Assembly.Location));
        /// <summary>
        /// Field initializers run in textual order, so Program.Start has already run and set
        /// userResources.BasePresenter before this cast reads it.
        /// </summary>
        private readonly EditorPresenter presenter = (EditorPresenter)userResources.BasePresenter;

        /// <summary>
        /// Shown before any test body runs, so controls and handles have a visible parent when the
        /// tests raise input on them.
        /// </summary>
        public EditorTests()
        {
            main.Show();
        }

        public void Dispose()
        {
            // Off, as the editor starts, for the tests after this one.
            userResources.SnapToGrid = false;
            main.Dispose();
        }

        /// <summary>Chooses a plug-in in the main window and returns the control it placed.</summary>
        private MyUserControl Place(string plugin)
        {
            // Single throws unless the window holds exactly one ToolStrip. Indexing Items by name
            // finds the button whose Name is the plug-in name.
            ToolStrip tools = main.Controls.OfType<ToolStrip>().Single();
            ToolStripItem button = tools.Items[plugin];
            Assert.NotNull(button.Image);
            button.PerformClick();
            // Relies on the newly placed control being the last one added to the tile's control
            // collection.
            return (MyUserControl)presenter.Tile.Control.Controls[presenter.Tile.Control.Controls.Count - 1];
        }

        /// <summary>
        /// Calls a protected On* handler by reflection, picked by the exact runtime type of e, so
        /// the control's own event logic runs as if Windows had sent the input. If no method
        /// matches, GetMethod returns null and the Invoke line throws.
        /// </summary>
        private static void Raise(object target, string method, EventArgs e)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });
        }

        /// <summary>
        /// Runs ControlPopup's private Item_MouseUp with the named menu item as sender and a single
        /// left click. This is the same path a real click on that item of the control's context
        /// menu takes.
        /// </summary>
        private void Choose(MyUserControl control, string item)
        {
            typeof(ControlPopup).GetMethod("Item_MouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control.ContextMenuStrip, new object[] { control.ContextMenuStrip.Items[item], new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        /// <summary>
        /// Collects depth-first the Text of c and of every control below it, c's own first. For a
        /// control with one child label this gives two strings.
        /// </summary>
        private static string[] Texts(Control c)
        {
            return new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts)).ToArray();
        }

        [Fact]
        public void EditorPlacesBothControlsOnItsTile()
        {
            MyUserControl display = Place("DigitalDisplay");
            MyUserControl panel = Place("Panel");
            Assert.IsType<DigitalDisplayContainerObject>(display);
            Assert.IsType<PanelContainerObject>(panel);
        }

        [Fact]
        public void ControlRaisesItsEventsAndFollowsTheMouse()
        {
            MyUserControl display = Place("DigitalDisplay");
            string events = "";
            // Each handler appends its word, so the final string records both which events fired
            // and their order.
            display.OnFocus += (s, e) => events += "focus ";
            display.ButtonPressed += (s, e) => events += "pressed ";
            display.ButtonReleased += (s, e) => events += "released ";
            display.KeyUp += (s, e) => events += "key ";
            display.PropertyChanged += (s, e) => events += "changed ";
            // Input is raised on the first child of the display's BaseComponent, not on the
            // display itself, which checks that the control passes its inner control's mouse and
            // key events on.
            Control label = ((Control)display.BaseComponent).Controls[0];

            Raise(label, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 35, 47, 0));
            Raise(label, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 35, 47, 0));
            Raise(label, "OnKeyUp", new KeyEventArgs(Keys.A));
            // The toolbox keeps its property grid in a private field. Raising that grid's
            // value-changed handler with null arguments is expected to surface as the display's
            // PropertyChanged.
            object grid = typeof(ToolBoxControlObj).GetField("ToolBoxPropertyGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(presenter.ToolBox);
            Raise(grid, "OnPropertyValueChanged", new PropertyValueChangedEventArgs(null, null));
            Assert.Equal("focus pressed released key changed ", events);
            // The expected point is the pointer's offset from where the button was pressed: 35 -
            // 10 = 25 and 47 - 10 = 37.
            Assert.Equal(new Point(25, 37), display.Location);

            // On the grid when SnapToGrid is set; not at all when moving is locked.
            userResources.SnapToGrid = true;
            // Pointer at 17,19 against the press at 10,10. With snapping on, the test expects the
            // rounded point 30,50 rather than an exact follow of the pointer.
            Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 17, 19, 0));
            Assert.Equal(new Point(30, 50), display.Location);
            display.AllowComponentMove = false;
            // After AllowComponentMove is cleared, the same kind of drag must leave Location
            // unchanged.
            Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 60, 0));
            Assert.Equal(new Point(30, 50), display.Location);
        }

        [Fact]
        public void HandlesResizeAsFarAsAllowed()
        {
            MyUserControl panel = Place("Panel");
            panel.Location = new Point(40, 40);
            // Handles are taken by index inside the first child, the highlight frame. Index 1 is
            // dragged as the bottom-right handle and index 5 as the left-top one.
            Control highlight = panel.Controls[0], bottomRight = highlight.Controls[1], leftTop = highlight.Controls[5];
            // The placed control has the focus: all eight handles show.
            Assert.Equal(8, highlight.Controls.OfType<PictureBox>().Count(h => h.Visible));
            // The cursor is placed as well as raising the events. This covers handle code that
            // reads Cursor.Position instead of the event's coordinates. The press is at 3,3 inside
            // the handle, and the move is offset by dx,dy from there.
            Action<Control, int, int> drag = (handle, dx, dy) =>
            {
                Cursor.Position = handle.PointToScreen(new Point(3, 3));
                Raise(handle, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
                Cursor.Position = handle.PointToScreen(new Point(3 + dx, 3 + dy));
                Raise(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 3 + dx, 3 + dy, 0));
            };
            drag(bottomRight, 30, 20);
            // Location stays at 40,40 while size grows by the drag. A width of 190 after +30 and a
            // height of 60 after +20 mean the panel started at 160 by 40.
            Assert.Equal(new Rectangle(40, 40, 190, 60), panel.Bounds);
            drag(leftTop, -10, -10);
            // Dragging left-top by -10,-10 moves the corner to 30,30 and grows the size by the
            // same amount, to 200 by 70, so the bottom-right corner stays fixed.
            Assert.Equal(new Rectangle(30, 30, 200, 70), panel.Bounds);

            panel.AllowComponentMove = false;
            // With moving locked, a left-top drag is refused as a whole, size included, because it
            // would shift Location.
            drag(leftTop, -10, -10);
            Assert.Equal(new Rectangle(30, 30, 200, 70), panel.Bounds);
            panel.AllowComponentResize = false;
            // With resizing locked as well, the bottom-right drag, which only changes size, is
            // refused too.
            drag(bottomRight, 30, 20);
            Assert.Equal(new Rectangle(30, 30, 200, 70), panel.Bounds);
        }

        [Fact]
        public void RightClickItemsCopyPasteDeleteAndLock()
        {
            MyUserControl source = Place("DigitalDisplay"), target = Place("DigitalDisplay");
            source.EngUnitsName = "Volts";
            source.ComponentSize = new Size(300, 120);
            // Copy stores the source in userResources.pasteObject as a separate object carrying
            // its settings. NotSame rules out a stored reference to the source itself.
            Choose(source, "Copy");
            Assert.Equal("Volts", ((DigitalDisplayContainerObject)userResources.pasteObject).EngUnitsName);
            Assert.NotSame(source, userResources.pasteObject);

            // PasteSpecial with only ControlSpecific set takes the control-specific EngUnitsName
            // but not the size.
            presenter.PasteSpecial(target, new SetProperties { ControlSpecific = true });
            Assert.Equal("Volts", target.EngUnitsName);
            Assert.NotEqual(new Size(300, 120), target.ComponentSize);

            // Each menu choice toggles its flag. Resize starts allowed here, so one choice clears
            // it.
            Choose(target, "AllowResize");
            Assert.False(target.AllowComponentResize);
            // After toggling, the item's text is changed to the matching ControlPopupText string.
            Assert.Equal(ControlPopupText.allowResize, target.ContextMenuStrip.Items["AllowResize"].Text);
            Choose(target, "AllowMove");
            Assert.Equal(ControlPopupText.allowMove, target.ContextMenuStrip.Items["AllowMove"].Text);

            bool disposeRequest = false;
            target.DisposeRequest += (s, e) => disposeRequest = true;
            Choose(target, "Delete");
            // Delete raises DisposeRequest, sets MyDisposing, and takes the control off the tile,
            // as the next line checks.
            Assert.True(disposeRequest && target.MyDisposing);
            Assert.DoesNotContain(target, presenter.Tile.Control.Controls.Cast<Control>());
        }

        [Fact]
        public void DisplayAndPanelShowTheirSettings()
        {
            MyUserControl display = Place("DigitalDisplay");
            display.ControlName = "Supply";
            // With Resolution 1, the value 12.3456 is expected to show as 12.3.
            display.Resolution = 1;
            display.Value = 12.3456;
            display.InputName = "In";
            // Assert.Subset takes the superset first, so the four strings must all appear
            // somewhere among the display's texts.
            Assert.Subset(Texts(display).ToHashSet(), new[] { "Supply", "12.3", "In", "0.0" }.ToHashSet());

            MyUserControl panel = Place("Panel");
            panel.TextLine = "Hello";
            // HAlign.Right is expected to become ContentAlignment.MiddleRight on the inner Label.
            panel.TextAlign = HAlign.Right;
            panel.TextForeColor = Color.Red;
            Label label = (Label)panel.BaseComponent;
            Assert.Equal("Hello", label.Text);
            Assert.Equal(ContentAlignment.MiddleRight, label.TextAlign);
            Assert.Equal(Color.Red, label.ForeColor);
        }
    }

    /// <summary>
    /// These tests create controls directly, with no main window or presenter.
    /// </summary>
    public class ControlRuleTests
    {
        [Fact]
        public void InvertedValueMirrorsTheRoundedValueInItsRange()
        {
            DigitalDisplayContainerObject display = new DigitalDisplayContainerObject { Min = 0, Max = 100, Resolution = 1, Value = 30.456 };
            // The value is rounded to one decimal, 30.5, and mirrored within the range as Max +
            // Min - value: 100 + 0 - 30.5 = 69.5.
            Assert.Equal(69.5, display.InvertedValue);
            display.Min = 10;
            // With Min at 10, the same rule gives 100 + 10 - 30.5 = 79.5.
            Assert.Equal(79.5, display.InvertedValue);
        }

        /// <summary>
        /// Fills a SerializationInfo through keys and calls T's non-public deserialization
        /// constructor directly, as a formatter would. This lets a test pick exactly which keys a
        /// saved layout holds.
        /// </summary>
        private static T Load<T>(Action<SerializationInfo> keys)
        {
            SerializationInfo info = new SerializationInfo(typeof(T), new FormatterConverter());
            keys(info);
            // Throws a NullReferenceException if T has no such constructor.
            return (T)typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                .Invoke(new object[] { info, new StreamingContext() });
        }

        [Fact]
        public void OlderLayoutsLoadWithoutTheKeysTheyLack()
        {
            // A display saved before Location, MoveValue and dither, with an Int16 Multiplier.
            DigitalDisplayContainerObject display = Load<DigitalDisplayContainerObject>(info =>
            {
                info.AddValue("ControlName", "Old"); info.AddValue("BackgroundColor", Color.White); info.AddValue("ComponentSize", new Size(200, 90));
                info.AddValue("BackgroundPicture", null, typeof(Image)); info.AddValue("TextFont", SystemFonts.DefaultFont); info.AddValue("TextForeColor", Color.Blue);
                info.AddValue("BorderStyle", BorderStyle.None); info.AddValue("EngUnitsName", "E"); info.AddValue("HardwareOutputName", "H"); info.AddValue("InputName", "I");
                info.AddValue("EngUnitsValue", 7.0); info.AddValue("BackgroundImageLayout", ImageLayout.None); info.AddValue("IONumber", new HardwareData());
                info.AddValue("Multiplier", (short)3); info.AddValue("TableName", "T"); info.AddValue("Resolution", (short)1); info.AddValue("Max", 10.0); info.AddValue("Min", 0.0);
                info.AddValue("Pipename", "Main"); info.AddValue("AllowComponentResize", false);
            });
            // OldControl is set when the loaded keys lack the later ones.
            Assert.True(display.OldControl);
            // Multiplier was stored as an Int16 and must still read back as 3.
            Assert.Equal(3, display.Multiplier);
            // The saved EngUnitsValue of 7.0 is expected to load as Default.
            Assert.Equal(7, display.Default);
            Assert.Equal(new Size(200, 90), display.ComponentSize);
            Assert.False(display.AllowComponentResize);
            // A layout without the dither key loads with dithering off.
            Assert.False(display.DitherEnable);

            // A panel saved before TextAlign and Location.
            PanelContainerObject panel = Load<PanelContainerObject>(info =>
            {
                info.AddValue("ComponentSize", new Size(100, 30)); info.AddValue("AllowComponentResize", true); info.AddValue("TextFont", SystemFonts.DefaultFont);
                info.AddValue("TextForeColor", Color.Green); info.AddValue("BackgroundPicture", null, typeof(Image)); info.AddValue("BackgroundColor", Color.White);
                info.AddValue("TextLine", "Old panel"); info.AddValue("BorderStyle", BorderStyle.None); info.AddValue("BackgroundImageLayout", ImageLayout.None);
            });
            Assert.True(panel.OldControl);
            // A panel without a saved TextAlign gets HAlign.Default.
            Assert.Equal(HAlign.Default, panel.TextAlign);
            Assert.Equal("Old panel", panel.TextLine);
            Assert.Equal(Color.Green, panel.TextForeColor);
        }

        [Fact]
        public void SavedControlsHideWhatNewOnesHide()
        {
            // Joins the names of the properties TypeDescriptor exposes, in order. Comparing these
            // strings checks that hidden properties stay hidden on a copy made by
            // ObjectCopier.Clone.
            Func<object, string> shown = c => string.Join(",", TypeDescriptor.GetProperties(c).Cast<PropertyDescriptor>().Select(p => p.Name));
            foreach (MyUserControl control in new MyUserControl[] { new DigitalDisplayContainerObject(), new PanelContainerObject(), new SwitchContainerObject(), new FMETContainerObject() })
                Assert.Equal(shown(control), shown(ObjectCopier.Clone<object>(control)));
        }

        [Fact]
        public void ApplyPropertiesCopiesOnlyWhatEachFlagNames()
        {
            DigitalDisplayContainerObject source = new DigitalDisplayContainerObject
            {
                Resolution = 4, Max = 50, Min = 5, Multiplier = 2, EngUnitsName = "Volts", TextForeColor = Color.Red, TextFont = new Font(FontFamily.GenericSerif, 14),
                BackgroundColor = Color.Yellow, BorderStyle = BorderStyle.None, ComponentSize = new Size(300, 150), Pipename = "Other", Default = 9, TableName = "Tab",
                AllowComponentMove = false, AllowComponentResize = false
            };
            // Each call uses a fresh target. An empty SetProperties must leave the read value
            // unchanged. Then the given flags must bring over the source's value, which the caller
            // checks.
            Func<Func<DigitalDisplayContainerObject, object>, SetProperties, object> apply = (read, flags) =>
            {
                DigitalDisplayContainerObject target = new DigitalDisplayContainerObject();
                object before = read(target);
                // The same control is passed as the receiver and as the target argument.
                target.ApplyProperties(new SetProperties(), source, target);
                Assert.Equal(before, read(target));
                target.ApplyProperties(flags, source, target);
                return read(target);
            };
            Assert.Equal("4 50 5 2", apply(t => $"{t.Resolution} {t.Max} {t.Min} {t.Multiplier}", new SetProperties { Scale = true }));
            Assert.Equal("Volts", apply(t => t.EngUnitsName, new SetProperties { ControlSpecific = true }));
            Assert.Equal(Color.Red, apply(t => t.TextForeColor, new SetProperties { TextColor = true }));
            Assert.Equal(14f, apply(t => t.TextFont.Size, new SetProperties { TextFont = true }));
            Assert.Equal(Color.Yellow, apply(t => t.BackgroundColor, new SetProperties { BackgroundColor = true }));
            Assert.Equal(BorderStyle.None, apply(t => t.BorderStyle, new SetProperties { BorderStyle = true }));
            Assert.Equal(new Size(300, 150), apply(t => t.ComponentSize, new SetProperties { Size = true }));
            Assert.Equal("Other", apply(t => t.Pipename, new SetProperties { Server = true }));
            Assert.Equal(9.0, apply(t => t.Default, new SetProperties { DefaultValue = true }));
            Assert.Equal("Tab", apply(t => t.TableName, new SetProperties { InterpolationTable = true }));
            Assert.Equal("False False", apply(t => $"{t.AllowComponentMove} {t.AllowComponentResize}", new SetProperties { AllowMove = true, AllowResize = true }));

            // The panel takes its alignment only from a panel.
            PanelContainerObject panelSource = new PanelContainerObject { TextForeColor = Color.Red, TextAlign = HAlign.Center }, panel = new PanelContainerObject();
            // A display as the source with ControlSpecific set leaves the panel's alignment at
            // HAlign.Default.
            panel.ApplyProperties(new SetProperties { ControlSpecific = true }, source, panel);
            Assert.Equal(HAlign.Default, panel.TextAlign);
            // From a panel source, ControlSpecific brings TextAlign over and TextColor brings the
            // red text color.
            panel.ApplyProperties(new SetProperties { TextColor = true, ControlSpecific = true }, panelSource, panel);
            Assert.Equal(Color.Red, panel.TextForeColor);
            Assert.Equal(HAlign.Center, panel.TextAlign);
        }
    }
}
