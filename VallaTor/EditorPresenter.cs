using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDock;

namespace VallaTor
{
    /// <summary>
    /// The editor's presenter: Host of every plug-in and userResources.BasePresenter. It holds
    /// the layout tile and the property toolbox, shows the focused control in the toolbox and
    /// carries out the items of the controls' right-click menu (ControlPopup). It joins the
    /// controls to the servers of its ServerList: a control takes the values its server sends for
    /// its channel (IONumber) and sends the values the user gives it.
    /// </summary>
    public class EditorPresenter : IBasePresenter, IPluginHost
    {
        private readonly List<IObserver> observers = new List<IObserver>();
        private IControlSettings focused;
        private ServerList servers;
        private string defaultConfigurationFile;
        private readonly Dictionary<ServerInfo, string> unfinished = new Dictionary<ServerInfo, string>();
        private readonly List<Plugin> controlPlugins = new List<Plugin>();
        private readonly List<IStandardHardware> hardware = new List<IStandardHardware>();
        private readonly UltraTileComponent tile = new UltraTileComponent();
        private readonly ToolBoxControlObj toolBox = new ToolBoxControlObj();

        private delegate void RouteHandler(string[] messages, ServerInfo server);

        /// <summary>
        /// The control plug-ins, which place and load the controls.
        /// </summary>
        public List<Plugin> ControlPlugins { get { return controlPlugins; } }

        /// <summary>
        /// The hardware plug-ins: the modules and channels a control can belong to.
        /// </summary>
        public List<IStandardHardware> Hardware { get { return hardware; } }

        public UltraTileComponent Tile { get { return tile; } }
        public ToolBoxControlObj ToolBox { get { return toolBox; } }

        public EditorPresenter()
        {
            tile.Control = new UserLayoutPanel();
            // A setting edited in the toolbox is raised by its control, which its plug-in passes
            // back to OnPropertyChange.
            toolBox.PropertyChanged += new PropertyValueChangedEventHandler(toolBox_PropertyChanged);
        }

        private void toolBox_PropertyChanged(object s, PropertyValueChangedEventArgs e)
        {
            MyUserControl control = focused as MyUserControl;
            if (control != null)
                control.RaisePropertyChanged(s, e);
        }

        #region IPluginHost

        /// <summary>
        /// Takes the handles off the control that had the focus and puts them on sender, which
        /// the toolbox then shows.
        /// </summary>
        public void OnGotNewFocus(object sender, MouseEventArgs e)
        {
            if (focused != null && focused != sender && !((Control)focused).IsDisposed)
                focused.ChangeHighlightStyle(HighlightStyle.None);
            focused = (IControlSettings)sender;
            focused.ChangeHighlightStyle(HighlightStyle.DotsAndLines);
            ToolBox.TargetObject = sender;
        }

        /// <summary>
        /// No key has an editor action yet.
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Carries out a right-click item (sender) on the control it was chosen on (mainObject).
        /// </summary>
        public void OnPopupClick(object sender, MouseEventArgs e, object mainObject)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            MyUserControl control = (MyUserControl)mainObject;
            ControlPopup popup = (ControlPopup)item.Owner;
            switch (item.Name)
            {
                case "Copy":
                    userResources.pasteObject = ObjectCopier.Clone<object>(control);
                    // ControlPopup enables Paste Special once the clipboard holds this format.
                    Clipboard.SetData("Serializable", userResources.pasteObject);
                    break;
                case "Paste Special":
                    SetProperties properties = AskSetProperties();
                    if (properties != null) PasteSpecial(control, properties);
                    break;
                case "Delete":
                    observers.Remove(control as IObserver);
                    control.DisposeComponent();
                    break;
                case "Properties":
                    ToolBox.TargetObject = control;
                    break;
                case "AllowResize":
                    control.AllowComponentResize = !control.AllowComponentResize;
                    popup.AllowComponentResize = control.AllowComponentResize;
                    break;
                case "AllowMove":
                    control.AllowComponentMove = !control.AllowComponentMove;
                    popup.AllowComponentMove = control.AllowComponentMove;
                    break;
            }
        }

        /// <summary>
        /// Sends a value the user gave the control (UpdateType ValueUpdated) to its server and
        /// shows the changed control afresh in the toolbox.
        /// </summary>
        public void OnPropertyChange(object sender, PropertyValueChangedEventArgs e)
        {
            IControlSettings control = (IControlSettings)sender;
            if (control.UpdateType == ValueType.ValueUpdated)
            {
                control.UpdateType = ValueType.NoUpdate;
                ServerInfo server = servers == null ? null : servers.GetServer(control.Pipename);
                // A control on no channel ("None") sends nothing.
                if (server != null && control.IONumber.Type != "None")
                    server.SendMsg("Data:" + control.IONumber.Type + "," + control.IONumber.Channel + ","
                        + (control.Value / control.Multiplier).ToString(CultureInfo.InvariantCulture));
            }
            ToolBox.TargetObject = sender;
        }

        #endregion

        /// <summary>
        /// Applies the copied control's settings chosen in properties to target.
        /// </summary>
        public void PasteSpecial(IControlSettings target, SetProperties properties)
        {
            target.ApplyProperties(properties, userResources.pasteObject, target);
        }

        /// <summary>
        /// Asks which settings Paste Special applies: one tick box for each SetProperties flag.
        /// Null when the window is closed without OK.
        /// </summary>
        private static SetProperties AskSetProperties()
        {
            SetProperties properties = new SetProperties();
            PropertyInfo[] flags = typeof(SetProperties).GetProperties();
            Form form = new Form();
            form.Text = "Paste Special";
            form.ClientSize = new Size(220, 360);
            form.StartPosition = FormStartPosition.CenterParent;
            using (form)
            {
                CheckedListBox list = new CheckedListBox();
                list.Dock = DockStyle.Fill;
                list.CheckOnClick = true;
                foreach (PropertyInfo flag in flags) list.Items.Add(flag.Name);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Bottom;
                form.Controls.Add(list);
                form.Controls.Add(ok);
                if (form.ShowDialog() != DialogResult.OK) return null;
                foreach (int i in list.CheckedIndices) flags[i].SetValue(properties, true);
            }
            return properties;
        }

        #region Servers

        /// <summary>
        /// Offers the hardware plug-ins' channels to IONumber and connects the servers of a new
        /// ServerList (InitList).
        /// </summary>
        public void ConnectServers()
        {
            List<string> channels = new List<string>();
            foreach (IStandardHardware h in Hardware)
                foreach (string name in h.ChannelAssignmentNames)
                    channels.Add(h.ModuleName + ", " + name);
            HardwareDataConverter.SetList(channels);

            ServerList list = new ServerList();
            ((IBasePresenter)this).ServerList = list;
            list.InitList();
        }

        /// <summary>
        /// What a server sent, on the pipe's thread: its '|'-ended messages are routed on the UI
        /// thread; a piece without its end waits for the rest.
        /// </summary>
        public void ServerMessageReceived(string message, ServerInfo server)
        {
            string[] messages;
            lock (unfinished)
            {
                string rest;
                unfinished.TryGetValue(server, out rest);
                messages = (rest + message).Split('|');
                unfinished[server] = messages[messages.Length - 1];
            }
            if (Tile.InvokeRequired)
                Tile.BeginInvoke(new RouteHandler(RouteAll), new object[] { messages, server });
            else
                RouteAll(messages, server);
        }

        /// <summary>
        /// Routes each whole message, the last piece (after the last '|') left out.
        /// </summary>
        private void RouteAll(string[] messages, ServerInfo server)
        {
            for (int i = 0; i < messages.Length - 1; i++)
                Route(messages[i], server);
        }

        /// <summary>
        /// "Data:module,channel,value" goes to the controls of that server and channel,
        /// "DataMux:plugin,..." through that plug-in's ConvertDataMuxData to the same, and
        /// "Version:unit,part,serial,firmware" into the server's components.
        /// </summary>
        private void Route(string message, ServerInfo server)
        {
            int colon = message.IndexOf(':');
            string kind = colon < 0 ? message : message.Substring(0, colon), text = message.Substring(colon + 1);
            string[] fields = text.Split(',');
            if (kind == "Data")
                SetValue(server.Name, fields);
            else if (kind == "DataMux")
            {
                foreach (IStandardHardware module in Hardware)
                {
                    if (((IPlugin)module).Name != fields[0])
                        continue;
                    foreach (string data in module.ConvertDataMuxData(text).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        SetValue(server.Name, data.Split(','));
                    break;
                }
            }
            else if (kind == "Version" && fields.Length >= 4)
                servers.AddServerComponent(server.Name, fields[0], fields[1], fields[2], fields[3]);
        }

        /// <summary>
        /// The value is the hardware's (HardwareRawValue); the control's Value is it times the
        /// Multiplier. It comes from the server, so it is no update of the user's.
        /// </summary>
        private void SetValue(string server, string[] data)
        {
            double value;
            if (data.Length < 3 || !double.TryParse(data[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return;
            foreach (Control c in Tile.Control.Controls)
            {
                IControlSettings control = c as IControlSettings;
                if (control == null || control.Pipename != server || control.IONumber.Type != data[0] || control.IONumber.Channel != data[1])
                    continue;
                control.HardwareRawValue = value;
                control.Value = value * control.Multiplier;
                control.UpdateType = ValueType.NoUpdate;
            }
        }

        /// <summary>
        /// Asks the servers for their components and shows them (GetAllServerAndComponents) in a
        /// window, brought up to date while it is open.
        /// </summary>
        public Form ShowInventory()
        {
            servers.RequestAllInventory();
            Form form = new Form();
            form.Text = "Inventory";
            form.ClientSize = new Size(560, 240);
            ListBox list = new ListBox();
            list.Dock = DockStyle.Fill;
            form.Controls.Add(list);
            FillInventory(list);
            Timer timer = new Timer();
            timer.Interval = 500;
            timer.Tag = list;
            timer.Tick += new EventHandler(inventoryTimer_Tick);
            timer.Enabled = true;
            form.Tag = timer;
            form.Disposed += new EventHandler(inventory_Disposed);
            form.Show();
            return form;
        }

        private void inventoryTimer_Tick(object sender, EventArgs e)
        {
            FillInventory((ListBox)((Timer)sender).Tag);
        }

        private void inventory_Disposed(object sender, EventArgs e)
        {
            ((Timer)((Form)sender).Tag).Dispose();
        }

        /// <summary>
        /// Lists the servers and their components afresh when they changed.
        /// </summary>
        private void FillInventory(ListBox list)
        {
            List<string> items = servers.GetAllServerAndComponents();
            bool same = items.Count == list.Items.Count;
            for (int i = 0; same && i < items.Count; i++)
                same = items[i] == (string)list.Items[i];
            if (!same)
            {
                list.Items.Clear();
                list.Items.AddRange(items.ToArray());
            }
        }

        #endregion

        #region Layouts and interlocks

        /// <summary>
        /// Writes each control of the tile, on its own, with the name of its plug-in to
        /// DefaultConfigurationFile, or to the file asked for while none is set.
        /// </summary>
        void IBasePresenter.SaveConfiguration()
        {
            string filename = defaultConfigurationFile;
            if (string.IsNullOrEmpty(filename))
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    filename = dialog.FileName;
                }
            }
            BinaryFormatter formatter = new BinaryFormatter();
            List<KeyValuePair<string, byte[]>> layout = new List<KeyValuePair<string, byte[]>>();
            foreach (Control control in Tile.Control.Controls)
            {
                foreach (Plugin plugin in ControlPlugins)
                {
                    if (plugin.ObjectType != control.GetType())
                        continue;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        formatter.Serialize(stream, control);
                        layout.Add(new KeyValuePair<string, byte[]>(plugin.Name, stream.ToArray()));
                    }
                    break;
                }
            }
            using (FileStream stream = File.Create(filename))
                formatter.Serialize(stream, layout);
        }

        /// <summary>
        /// Loads the layout file asked for.
        /// </summary>
        void IBasePresenter.LoadConfiguration()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
                if (dialog.ShowDialog() == DialogResult.OK)
                    ((IBasePresenter)this).LoadConfigFromStart(dialog.FileName);
        }

        /// <summary>
        /// Puts the saved controls on the tile in place of its own: each plug-in adds a new control
        /// and copies the saved one over it. A control whose plug-in is missing is left out. A file
        /// that is no layout is shown as an error and leaves the tile as it was.
        /// </summary>
        void IBasePresenter.LoadConfigFromStart(string filename)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                List<KeyValuePair<string, byte[]>> layout;
                using (FileStream stream = File.OpenRead(filename))
                    layout = (List<KeyValuePair<string, byte[]>>)formatter.Deserialize(stream);
                List<MyUserControl> old = new List<MyUserControl>();
                foreach (Control control in Tile.Control.Controls)
                    if (control is MyUserControl) old.Add((MyUserControl)control);
                foreach (MyUserControl control in old)
                {
                    observers.Remove(control as IObserver);
                    control.DisposeComponent();
                }
                foreach (KeyValuePair<string, byte[]> saved in layout)
                {
                    foreach (Plugin plugin in ControlPlugins)
                    {
                        if (plugin.Name != saved.Key)
                            continue;
                        plugin.AddNewObject(Tile);
                        using (MemoryStream stream = new MemoryStream(saved.Value))
                            plugin.CopyOverObject(formatter.Deserialize(stream));
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error unable to load " + filename + ": " + e.Message);
            }
        }

        /// <summary>
        /// The file Save writes; while none is set, Save asks for one.
        /// </summary>
        string IBasePresenter.DefaultConfigurationFile
        {
            get { return defaultConfigurationFile; }
            set { defaultConfigurationFile = value; }
        }

        /// <summary>
        /// The controls whose InterlockSetup names the focused control's channel.
        /// </summary>
        public frmInterlockDependent ShowInterlockDependents()
        {
            frmInterlockDependent form = new frmInterlockDependent();
            List<HardwareDataInterlocks> listing = new List<HardwareDataInterlocks>();
            if (focused != null && focused.IONumber.Type != "None")
            {
                foreach (Control c in Tile.Control.Controls)
                {
                    IControlSettings control = c as IControlSettings;
                    if (control == null || control.InterlockSetup.Type != focused.IONumber.Type || control.InterlockSetup.Channel != focused.IONumber.Channel)
                        continue;
                    HardwareDataInterlocks row = new HardwareDataInterlocks();
                    row.Name = control.ControlName;
                    row.HwData = control.IONumber;
                    listing.Add(row);
                }
            }
            form.Listing = listing;
            form.Show();
            return form;
        }

        #endregion

        #region IBasePresenter

        public void RegisterToolBoxObserver(object observer)
        {
            observers.Add((IObserver)observer);
        }

        /// <summary>
        /// True when the tile holds a control of ItemType.
        /// </summary>
        public bool ControlExistAlready(Type ItemType)
        {
            foreach (Control c in Tile.Control.Controls)
                if (c.GetType() == ItemType) return true;
            return false;
        }

        // The members below are called by nothing in the editor yet.
        private static NotSupportedException No { get { return new NotSupportedException(); } }

        void IBasePresenter.Dispose() { throw No; }
        object IBasePresenter.BasePresenter { get { throw No; } }
        UltraDockManager IBasePresenter.DockManager { get { throw No; } set { throw No; } }
        void IBasePresenter.CreatePropertiesToolBox(object sender, MouseEventArgs e) { throw No; }
        void IBasePresenter.LoadPresenterForm(PresenterType pt) { throw No; }
        void IBasePresenter.ListChanged() { throw No; }
        void IBasePresenter.GotNewTileFocus(object sender, System.EventArgs e) { throw No; }
        void IBasePresenter.GotNewWindowFocus(object sender, System.EventArgs e) { throw No; }
        void IBasePresenter.TileNameChange(object Tile, string NewName) { throw No; }
        object IBasePresenter.AllTables { get { throw No; } set { throw No; } }
        string IBasePresenter.GetTableUnits(string Name) { throw No; }
        List<string> IBasePresenter.Components { get { throw No; } }
        void IBasePresenter.UpdateComponentNames() { throw No; }
        void IBasePresenter.ChildWindowToolbarActivate(string Name) { throw No; }
        void IBasePresenter.AddChildWindowToToolbar(string Name, Bitmap image) { throw No; }
        void IBasePresenter.DeleteChildWindowFromToolbar(string Name) { throw No; }
        void IBasePresenter.UpdateToolbarImage(string Name, Bitmap image) { throw No; }
        void IBasePresenter.RenameChildWindow(string Oldname, string Newname, Bitmap image) { throw No; }
        void IBasePresenter.ClearConfiguration() { throw No; }
        object IBasePresenter.AllWaveforms { get { throw No; } set { throw No; } }
        object IBasePresenter.AllChannels { get { throw No; } set { throw No; } }
        void IBasePresenter.UpdateTableListing() { throw No; }
        List<string> IBasePresenter.GetPluginListing() { throw No; }
        /// <summary>
        /// The servers the controls talk to; a new list replaces (and disconnects) the old one and
        /// is given the hardware plug-ins' modules (Plugins), which its inventory asks for.
        /// </summary>
        object IBasePresenter.ServerList
        {
            get { return servers; }
            set
            {
                if (servers != null)
                {
                    servers.MessageReceived -= new ServerList.MessageReceivedHandler(ServerMessageReceived);
                    servers.DisconnectAllServers();
                }
                servers = (ServerList)value;
                List<string> modules = new List<string>();
                foreach (IStandardHardware h in Hardware)
                    modules.Add(h.ModuleName);
                servers.Plugins = modules;
                servers.MessageReceived += new ServerList.MessageReceivedHandler(ServerMessageReceived);
            }
        }
        void IBasePresenter.FixServerListAfterLoad() { throw No; }
        ConfigLoadOptions IBasePresenter.LoadOption { get { throw No; } set { throw No; } }
        void IBasePresenter.PushConfigurationToHardware() { throw No; }
        void IBasePresenter.PullConfigurationFromHardware() { throw No; }
        void IBasePresenter.ResetHardware() { throw No; }
        void IBasePresenter.NewConfiguration() { throw No; }
        void IBasePresenter.SaveAsConfiguration() { throw No; }
        void IBasePresenter.PrintConfiguration() { throw No; }
        List<ComponentDefinition> IBasePresenter.ComponentData { get { throw No; } set { throw No; } }
        void IBasePresenter.ConfigurationHasChanged() { throw No; }
        string IBasePresenter.AssemblyTitle { get { throw No; } }
        string IBasePresenter.AssemblyVersion { get { throw No; } }
        string IBasePresenter.AssemblyDescription { get { throw No; } }
        string IBasePresenter.AssemblyProduct { get { throw No; } }
        string IBasePresenter.AssemblyCopyright { get { throw No; } }
        string IBasePresenter.AssemblyCompany { get { throw No; } }
        void IBasePresenter.HelpAbout() { throw No; }
        bool IBasePresenter.LoadStartupPage { get { throw No; } set { throw No; } }
        bool IBasePresenter.LoadConfigFileOnStartUp { get { throw No; } set { throw No; } }
        string IBasePresenter.ActionAfterLoad { get { throw No; } set { throw No; } }
        void IBasePresenter.SaveDefaults() { throw No; }
        object IBasePresenter.Settings { get { throw No; } set { throw No; } }
        List<string> IBasePresenter.ServerTypeNames { get { throw No; } }
        List<string> IBasePresenter.WaveMakerServers { get { throw No; } }
        void IBasePresenter.SaveActionAfterLoad() { throw No; }
        void IBasePresenter.DownloadFirmware(string ServerName, string Filename, string PartNumber) { throw No; }
        void IBasePresenter.RefreshDevices() { throw No; }
        object IBasePresenter.TabbedMdiManager { get { throw No; } }
        bool IBasePresenter.GetTabDetails(string Name, ref bool isSelected, ref int TabIndex) { throw No; }
        void IBasePresenter.FixTabLocations() { throw No; }
        void IBasePresenter.ShowStartForm() { throw No; }
        void IBasePresenter.HideStartForm() { throw No; }
        void IBasePresenter.SaveComponentDefaults() { throw No; }
        void IBasePresenter.SendFakeControl(IControlSettings fakeControl) { throw No; }
        void IBasePresenter.UpdateComment(string filename, string comment) { throw No; }
        void IBasePresenter.SaveFile(string filename) { throw No; }
        void IBasePresenter.AttachFile() { throw No; }
        void IBasePresenter.RemoveFile(string filename) { throw No; }
        void IBasePresenter.ViewFile(string filename) { throw No; }
        List<string> IBasePresenter.GetAttachments() { throw No; }
        object IBasePresenter.Attachments { get { throw No; } set { throw No; } }
        object IBasePresenter.CANMessages { get { throw No; } set { throw No; } }
        object IBasePresenter.CANPortSettings { get { throw No; } set { throw No; } }
        void IBasePresenter.UpdateHardwareListing(object PluginTyp, List<string> Listing) { throw No; }
        void IBasePresenter.ResetToDefault() { throw No; }
        object IBasePresenter.ClipBoardData { get { throw No; } }
        void IBasePresenter.RemoveEventHandlers() { throw No; }
        void IBasePresenter.ReconnectEventHandlers() { throw No; }
        void IBasePresenter.DisconnectServers() { servers.DisconnectAllServers(); }
        List<string> IBasePresenter.PeakAdapterServers { get { throw No; } }
        List<string> IBasePresenter.DefaultChannelNames { get { throw No; } }

        #endregion
    }
}
