using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDock;

namespace VallaTor
{
    /// <summary>
    /// The editor's presenter: Host of every plug-in and userResources.BasePresenter. It holds
    /// the layout tile and the property toolbox, shows the focused control in the toolbox and
    /// carries out the items of the controls' right-click menu (ControlPopup).
    /// </summary>
    public class EditorPresenter : IBasePresenter, IPluginHost
    {
        private readonly List<IObserver> observers = new List<IObserver>();
        private IControlSettings focused;

        public UltraTileComponent Tile { get; } = new UltraTileComponent { Control = new UserLayoutPanel() };
        public ToolBoxControlObj ToolBox { get; } = new ToolBoxControlObj();

        public EditorPresenter()
        {
            // A setting edited in the toolbox is raised by its control, which its plug-in passes
            // back to OnPropertyChange.
            ToolBox.PropertyChanged += (s, e) => (focused as MyUserControl)?.RaisePropertyChanged(s, e);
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
        /// Shows the changed control afresh in the toolbox.
        /// </summary>
        public void OnPropertyChange(object sender, PropertyValueChangedEventArgs e)
        {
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
            using (Form form = new Form { Text = "Paste Special", ClientSize = new Size(220, 360), StartPosition = FormStartPosition.CenterParent })
            {
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                foreach (PropertyInfo flag in flags) list.Items.Add(flag.Name);
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                if (form.ShowDialog() != DialogResult.OK) return null;
                foreach (int i in list.CheckedIndices) flags[i].SetValue(properties, true);
            }
            return properties;
        }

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
        void IBasePresenter.LoadConfiguration() { throw No; }
        void IBasePresenter.SaveConfiguration() { throw No; }
        object IBasePresenter.AllWaveforms { get { throw No; } set { throw No; } }
        object IBasePresenter.AllChannels { get { throw No; } set { throw No; } }
        void IBasePresenter.UpdateTableListing() { throw No; }
        List<string> IBasePresenter.GetPluginListing() { throw No; }
        private object serverList;
        object IBasePresenter.ServerList { get { return serverList; } set { serverList = value; } }
        void IBasePresenter.FixServerListAfterLoad() { throw No; }
        void IBasePresenter.LoadConfigFromStart(string filename) { throw No; }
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
        string IBasePresenter.DefaultConfigurationFile { get { throw No; } set { throw No; } }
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
        void IBasePresenter.DisconnectServers() { throw No; }
        List<string> IBasePresenter.PeakAdapterServers { get { throw No; } }
        List<string> IBasePresenter.DefaultChannelNames { get { throw No; } }

        #endregion
    }
}
