/*
 * Declares the shared contracts of the VallaTor namespace: views that expose UI surfaces and
 * mostly write-only display properties, presenters that expose menu, tile, pane and hardware
 * commands, hardware plugin and server interfaces, an observer/subject pair, delegates for
 * component mouse events, and enums with fixed numeric values. Several interfaces declare members
 * with identical signatures (FormClosed, GetWindowPanes, DockManager, ServerDescriptor, the
 * toolbar methods), so one class implementing two of them satisfies both with a single member
 * unless it uses explicit interface implementation. Many presenter properties are typed object, so
 * callers must cast, and a wrong cast throws at run time.
 */
namespace VallaTor
{
    /// <summary>
    /// Lets a popup control be torn down through DisposeComponent and have its resize and move
    /// updating switched on or off through two independent flags.
    /// </summary>
    public interface IControlPopup
    {
        void DisposeComponent();
        bool AllowResizeUpdate { get; set; }
        bool AllowMoveUpdate { get; set; }

        System.Windows.Forms.TableLayoutPanel TableLayoutPanel { get; }
    }
    /// <summary>
    /// Settings contract for a single on-screen control, covering gauge, switch, text, dither and
    /// hardware-mapping fields in one interface, so every implementer must provide all of them even
    /// where a kind of control ignores most.
    /// </summary>
    public interface IControlSettings
    {
        IndicatorColor IndicatorType { get; set; }
        byte ECMSourceID { get; set; }
        string ControlName { get; set; }
        double Min { get; set; }
        double Max { get; set; }
        int Resolution { get; set; }
        HardwareData IONumber { get; set; }
        double Default { get; set; }
        double Value { get; set; }
        /// <summary>
        /// Get-only, so it is derived rather than stored; setting Value is the way to change it.
        /// </summary>
        double InvertedValue { get; }
        double HardwareRawValue { get; set; }
        double TableValue { get; set; }
        double Multiplier { get; set; }
        InterlockData InterlockSetup { get; set; }
        string TableName { get; set; }
        string Unit { get; set; }
        /// <summary>
        /// Get-only, unlike Location below, so callers can read this point but cannot move the
        /// control through it.
        /// </summary>
        System.Drawing.Point fPoint { get; }
        int Type { get; set; }
        string SwitchClosedText { get; set; }
        string SwitchOpenText { get; set; }
        bool AllowComponentResize { get; set; }
        bool CanIndex { get; set; }
        string Optional1 { get; set; }
        string Optional2 { get; set; }
        string Pipename { get; set; }
        /// <summary>
        /// Resolves to the VallaTor.ValueType enum below, not System.ValueType.
        /// </summary>
        ValueType UpdateType { get; set; }
        bool CurrentMaster { get; set; }
        System.Drawing.Size ComponentSize { get; set; }
        System.Drawing.Color BackgroundColor { get; set; }
        bool FreezeValue { get; set; }
        System.Drawing.Image BackgroundPicture { get; set; }
        System.Windows.Forms.ImageLayout BackgroundImageLayout { get; set; }
        System.Drawing.Font LabelFont { get; set; }
        System.Drawing.Color ForeColor { get; set; }
        System.Windows.Forms.BorderStyle BorderStyle { get; set; }
        System.Drawing.Font GaugeFont { get; set; }
        System.Drawing.Point Location { get; set; }
        bool AllowComponentMove { get; set; }
        bool OldControl { get; set; }
        string TextLine1 { get; set; }
        string TextLine2 { get; set; }
        SwitchState SwitchDefault { get; set; }
        SwitchState SwitchValue { get; set; }
        System.Drawing.Font SwitchFont { get; set; }
        System.Drawing.Color SwitchForeColor { get; set; }
        string ButtonText { get; set; }
        System.Drawing.Font TextFont { get; set; }
        System.Drawing.Color TextForeColor { get; set; }
        string TextLine { get; set; }
        Infragistics.Win.HAlign TextAlign { get; set; }
        string EngUnitsName { get; set; }
        string HardwareOutputName { get; set; }
        string InputName { get; set; }
        string ComponentName { get; set; }

        double EngUnitsValue { get; set; }
        double HardwareOutputValue { get; set; }
        double InputValue { get; set; }
        double PercentLoadValue { get; set; }
        double GainValue { get; set; }
        string GaugeName { get; set; }
        string GaugeUnits { get; set; }
        string SwitchName { get; set; }
        double DitherBaseValue { get; set; }
        bool DitherEnable { get; set; }
        int DitherRange { get; set; }
        DitherType DitherType { get; set; }
        int DitherUpdateTime { get; set; }
        SwitchTechnology SwitchType { get; set; }
        void ApplyProperties(SetProperties properties, object source, object target);
        void ChangeHighlightStyle(HighlightStyle style);
    }
    public interface IControlOptions
    {
        /// <summary>
        /// Typed object, so callers must cast to the concrete component before using it.
        /// </summary>
        object BaseComponent { get; }
    }
    /// <summary>
    /// ToolImage, ConfigurationFileName and StatusMsg are setter-only: a presenter can push values
    /// into the view but cannot read them back through this interface.
    /// </summary>
    public interface IUserView
    {
        System.Drawing.Image ToolImage { set; }
        Infragistics.Win.UltraWinDock.UltraDockManager DockManager { get; }
        Infragistics.Win.UltraWinTabbedMdi.UltraTabbedMdiManager TabbedMdiManager { get; }
        void AddChildWindowToToolbar(string Name, System.Drawing.Bitmap image);
        void DeleteChildWindowFromToolbar(string Name);
        void UpdateToolbarImage(string Name, System.Drawing.Bitmap image);
        void RenameChildWindow(string Oldname, string Newname, System.Drawing.Bitmap image);
        string ConfigurationFileName { set; }

        string StatusMsg { set; }

        void AddRecentConfig(int location, string value);

        System.Drawing.Point AppLocation { get; set; }
        System.Drawing.Size AppSize { get; set; }
        bool ToolBarMin { get; set; }
    }

    public interface IBasePresenter
    {
        /// <summary>
        /// Declared directly rather than by inheriting IDisposable, so a using statement will not
        /// accept an IBasePresenter and callers must call Dispose themselves.
        /// </summary>
        void Dispose();

        object BasePresenter { get; }
        Infragistics.Win.UltraWinDock.UltraDockManager DockManager { get; set; }

        void CreatePropertiesToolBox(object sender, System.Windows.Forms.MouseEventArgs e);

        void LoadPresenterForm(PresenterType pt);

        //Setup tile and window stuff
        void ListChanged();
        void GotNewTileFocus(object sender, System.EventArgs e);
        void GotNewWindowFocus(object sender, System.EventArgs e);
        void TileNameChange(object Tile, string NewName);

        //Manage hardware
        object AllTables { get; set; }
        string GetTableUnits(string Name);
        System.Collections.Generic.List<string> Components { get; }
        void UpdateComponentNames();
        void ChildWindowToolbarActivate(string Name);
        void AddChildWindowToToolbar(string Name, System.Drawing.Bitmap image);
        void DeleteChildWindowFromToolbar(string Name);
        void UpdateToolbarImage(string Name, System.Drawing.Bitmap image);
        void RenameChildWindow(string Oldname, string Newname, System.Drawing.Bitmap image);

        //Menu Activations
        void ClearConfiguration();
        void LoadConfiguration();
        void SaveConfiguration();
        object AllWaveforms { get; set; }
        object AllChannels { get; set; }
        void UpdateTableListing();

        System.Collections.Generic.List<string> GetPluginListing();

        object ServerList { get; set; }
        void FixServerListAfterLoad();

        void LoadConfigFromStart(string filename);
        /// <summary>
        /// ConfigLoadOptions is read and written here alongside LoadConfigFromStart; how an
        /// implementation combines the two is left to that implementation.
        /// </summary>
        ConfigLoadOptions LoadOption{get;set;}

        void PushConfigurationToHardware();
        void PullConfigurationFromHardware();
        void ResetHardware();
        void NewConfiguration();
        void SaveAsConfiguration();
        void PrintConfiguration();
        
        
        System.Collections.Generic.List<ComponentDefinition> ComponentData { get; set; }

        void ConfigurationHasChanged();

        //HelpAbout stuff
        string AssemblyTitle { get; }
        string AssemblyVersion { get; }
        string AssemblyDescription { get; }
        string AssemblyProduct { get; }
        string AssemblyCopyright { get; }
        string AssemblyCompany { get; }
        void HelpAbout();

        string DefaultConfigurationFile { get; set; }
        bool LoadStartupPage { get; set; }

        bool LoadConfigFileOnStartUp { get; set; }
        string ActionAfterLoad { get; set; }

        void SaveDefaults();

        object Settings { get; set; }

        System.Collections.Generic.List<string> ServerTypeNames { get;  }
        System.Collections.Generic.List<string> WaveMakerServers { get; }

        void SaveActionAfterLoad();
        void DownloadFirmware(string ServerName, string Filename, string PartNumber);
        void RefreshDevices();
        /// <summary>
        /// Typed object here but typed as the MDI manager in IUserView, so code holding only an
        /// IBasePresenter must cast.
        /// </summary>
        object TabbedMdiManager { get; }
        /// <summary>
        /// Returns a bool and also reports two values through ref parameters; C# requires both
        /// arguments to be assigned before the call.
        /// </summary>
        bool GetTabDetails(string Name, ref bool isSelected, ref int TabIndex);
        void FixTabLocations();
        void ShowStartForm();
        void HideStartForm();

        void SaveComponentDefaults();

        void SendFakeControl(IControlSettings fakeControl);
        void UpdateComment(string filename, string comment);
        void SaveFile(string filename);
        void AttachFile();
        void RemoveFile(string filename);
        void ViewFile(string filename);
        System.Collections.Generic.List<string> GetAttachments();
        object Attachments { get; set; }
        object CANMessages { get; set; }
        object CANPortSettings { get; set; }

        void UpdateHardwareListing(object PluginTyp, System.Collections.Generic.List<string> Listing);
        void ResetToDefault();

        object ClipBoardData { get; }

        void RegisterToolBoxObserver(object observer);
        bool ControlExistAlready(System.Type ItemType);
        void RemoveEventHandlers();
        void ReconnectEventHandlers();
        void DisconnectServers();
        System.Collections.Generic.List<string> PeakAdapterServers { get; }

        System.Collections.Generic.List<string> DefaultChannelNames { get; }
    }

    public interface IMainPresenterCommands
    {
        void DisposeItem();
    }

    //Functions
    public interface ITileFunctions
    {
        /// <summary>
        /// Shares GetWindowPanes and FormClosed with IPaneFunctions, so a class implementing both
        /// gets one body for each unless it implements them explicitly.
        /// </summary>
        void GetWindowPanes();
        void GetTileList(string PaneName, string TileName);
        void FormClosed( );
        /// <summary>
        /// Takes both the tile name and its number, so an implementation can tell apart tiles in
        /// one pane that share a name.
        /// </summary>
        void DeleteTile(string PaneName, string TileName, int TileNumber);
        void AddTile(string PaneName, string TileName);
        void ModifyTile(string PaneName, string TileName, string NewTileName);
    }
    /// <summary>
    /// Offers only a setter for list items and a ResetList method; a presenter can add to and clear
    /// the view's list but cannot read it back.
    /// </summary>
    public interface ITileView
    {
        string ListItem { set; }

        void Exception();
    
        void ResetList();
    }

    public interface IPaneFunctions
    {
        /// <summary>
        /// UnpinOption, TileColumns and TileRows arrive as plain ints with no range enforced by the
        /// interface.
        /// </summary>
        void AddPane(string Name, string Location, int UnpinOption, int TileColumns, int TileRows);
        void DeleteWindow(string WindowName);
        void FormClosed( );
        void GetWindowPanes();
        void ApplyChange(string Name, string NewName, int TileColumns, int TileRows);
        void WindowPaneSelectedChange(string WindowPaneName);
    }
    /// <summary>
    /// TileColumns and TileRows are setter-only here, in the same way as ListItem.
    /// </summary>
    public interface IPaneView
    {
        string ListItem { set; }

        int TileColumns { set; }

        int TileRows { set; }
    
        void ResetList();
    }

    public interface IModifyTileView
    {
        string ListItem { set; }

        string TileListItem { set; }

        void Exception();

        /// <summary>
        /// The only readable member, so it is the interface's single way for a presenter to learn
        /// the view's tile count before calling ChangeTileIndex.
        /// </summary>
        int NumberOfTiles { get; }

        void ChangeTileIndex(int Index);

        void ResetList();
    }

        //Interface Plugins for standard hardware
    public interface IStandardHardware
    {
        /// <summary>
        /// Contract for a hardware plugin: identification, channel name and number conversion in
        /// both directions, and command building and decoding.
        /// </summary>
        string ModuleName { get; }
        string Identifier { get; }
        System.Collections.Generic.List<string> ChannelAssignmentNames { get; }
        System.Collections.Generic.List<int> ChannelAssignmentNumbers { get; }

        int ConvertChannelNameToHardwareNumber(string name);
        string ConvertHardwareNumberToChannelName(int hardwarenumber);

        /// <summary>
        /// Turns a string array into a list of CommandStructure values, while DecodeUSBMsg goes the
        /// other way for a single CommandStructure and returns a string.
        /// </summary>
        System.Collections.Generic.List <CommandStructure> CreateCommands(string[] cmd);
        string DecodeUSBMsg(CommandStructure cmd);

        int PartNumber { get; }
        string Filename{get;}

        string ConvertDataMuxData(string data);

        int MaxChannels { get; }
        string ChannelName { get; }
        string ServerDescriptor { get; }

        string SpecialFunction { get; }

    }

    //New Interfaces for observer patterns
    public interface IObserver
    {
        /// <summary>
        /// Called by an ISubject's NotifyObservers to tell each registered observer to refresh its
        /// lists.
        /// </summary>
        void UpdateLists();
    }
    /// <summary>
    /// Holds the registration side of the observer pair: observers are added and removed here, and
    /// NotifyObservers pushes UpdateLists to them.
    /// </summary>
    public interface ISubject
    {
        void RegisterObserver(IObserver observer);
        void RemoveObserver(IObserver observer);

        void NotifyObservers();
    }

    /// <summary>
    /// Its ServerDescriptor has the same signature as IStandardHardware.ServerDescriptor, so a
    /// plugin implementing both needs only one property.
    /// </summary>
    public interface IServerInfo
    {
        string ServerDescriptor { get; }
    }

    /// <summary>
    /// A get-only DockManager; IBasePresenter's get/set property of the same type and name also
    /// satisfies this contract.
    /// </summary>
    public interface IDockComponent
    {
        Infragistics.Win.UltraWinDock.UltraDockManager DockManager { get; }
    }

    /// <summary>
    /// Green is 0, so a newly created field of this type defaults to Green.
    /// </summary>
    public enum IndicatorColor
    {
        Green = 0,
        Red = 1,
        Yellow = 2,
        White = 3
    }

    /// <summary>
    /// Each member has an explicit value, so reordering members does not change the numbers that
    /// code casting integers to this enum relies on.
    /// </summary>
    public enum InterlockOp
    {
        None = 0,
        NonInverting = 1,
        Inverting = 2,
        Table = 3
    }

    public enum InterlockValue
    {
        Engineering = 0,
        Hardware = 1
    }

    /// <summary>
    /// Both delegates are declared here for components to expose as events; only the edge event
    /// carries a location.
    /// </summary>
    public delegate void MouseOnEdgeOfComponentEvent(object sender, System.Drawing.Point location);
    public delegate void MouseOutOfRangeOnComponentEvent();

    public enum PanelType
    {
        Horizontal = 0,
        Vertical = 1
    }

    /// <summary>
    /// Matches the shape of MouseEventHandler but is a distinct delegate type, so a
    /// MouseEventHandler instance cannot be assigned to it without wrapping.
    /// </summary>
    public delegate void PopupEvent(object sender, System.Windows.Forms.MouseEventArgs e);

    /// <summary>
    /// Passed to IBasePresenter.LoadPresenterForm to choose which form to open.
    /// </summary>
    public enum PresenterType
    {
        AddTile = 0,
        ModifyTile = 1,
        AddWindow = 2,
        ModifyWindow = 3,
        TableManagement = 4,
        WaveformManagement = 5,
        PluginManager = 6,
        Status = 7,
        Diagnostic = 8,
        Firmware = 9,
        PrintConfiguration = 10,
        Defaults = 11,
        Attachments = 12,
        CANSensors = 13
    }

    public enum ResizeType
    {
        WidthHeight = 0,
        Location = 1
    }

    /// <summary>
    /// Pipe is 0, so an unset field of this type reads as Pipe.
    /// </summary>
    public enum ServerType
    {
        Pipe = 0,
        TCP = 1,
        HTTP = 2
    }

    /// <summary>
    /// Open is 0, so a default SwitchState is Open (also Off).
    /// </summary>
    public enum SwitchState
    {
        Open = 0,
        Closed = 1,
        /// <summary>
        /// Off and On are aliases with the same values as Open and Closed, so they compare equal
        /// and parse to the same value; converting such a value to a string may produce either
        /// name.
        /// </summary>
        Off = Open, On = Closed // the names SwitchPlugin gives them
    }

    public enum SwitchTechnology
    {
        Toggle = 0,
        Momentary = 1
    }

    public enum TableTypes
    {
        Hardware = 0,
        Interlock = 1
    }

    /// <summary>
    /// Carried by IControlSettings.UpdateType; NoUpdate is 0, so a newly created value of this type
    /// reads as NoUpdate.
    /// </summary>
    public enum ValueType
    {
        NoUpdate = 0,
        ValueUpdated = 1,
        TableValueUpdated = 2,
        HardwareRawUpdated = 3,
        ConfigUpdated = 4,
        Other = 5,
        RequestUpdate = 6,
        ResetUpdate = 7,
        RequestRec = 8,
        DefaultUpdate = 9
    }
}
