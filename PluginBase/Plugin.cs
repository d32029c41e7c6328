/*
 * Plugin describes one kind of toolbox control and places new instances of it on a tile's
 * UserLayoutPanel. CreateObject or AddNewObject has CreateContainerObject build an instance of
 * ObjectType, subscribe to its events and hand it focus through Host, and then adds it to the
 * panel. CopyOverObject can then copy the settings of a master instance onto that new PluginObject
 * and dispose of the master. PluginObject is shared state: each creation replaces it, or sets it
 * to null on failure, and the add and copy steps act on whatever it holds then. Host must be set
 * before any creation, because creation calls it.
 */
using System;

namespace VallaTor
{
    public class Plugin : IPlugin
    {
        #region Properties

        public string Baud { get; set; }

        public string ServerPipename { get; set; }

        public System.Drawing.Image IconImage { get; set; }
        public IPluginHost Host { get; set; }
        public PluginType Type { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public string ContainerObjectName { get; set; }

        public object PluginDetails { get; set; }
        public string IconImageName
        {
            // The name is kept in IconImage.Tag, so IconImage must be assigned before this
            // property is used; a null Tag reads back as an empty string.
            get => Convert.ToString(IconImage.Tag);
            set => IconImage.Tag = value;
        }

        public object PluginObject { get; set; }

        public Type ObjectType { get; set; }

        public bool RegisterObserver { get; set; }
        public bool ExclusiveObject { get; set; }


        #endregion Properties

        #region Constructors

        public Plugin()
        {
            // Host starts as null and must be supplied by the caller. By default a plugin is
            // neither exclusive nor registered as a toolbox observer.
            Host = null;
            Type = PluginType.control;
            Author = "Alex Example";

            ExclusiveObject = false;
            RegisterObserver = false;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Nothing happens unless both MasterCopy and PluginObject are non-null. Both must
        /// implement IControlSettings, and the master must also be a Control, because it is
        /// disposed at the end.
        /// </summary>
        public void CopyOverObject(object MasterCopy)
        {
            try
            {
                if (MasterCopy != null && PluginObject != null)
                {
                    IControlSettings tempObject;
                    IControlSettings workingObject;

                    tempObject = (IControlSettings)MasterCopy;
                    workingObject = (IControlSettings)PluginObject;

                    // For an old control, the master's Location is moved before it is copied, so
                    // the new control sits to the right of the control before it on the same
                    // panel.
                    if (tempObject.OldControl)
                    {
                        System.Windows.Forms.Control tempControl = (System.Windows.Forms.Control)PluginObject;
                        UserLayoutPanel layout = (UserLayoutPanel)tempControl.Parent;

                        int controlCount = layout.Controls.Count;

                        if (controlCount > 1)
                        {
                            // Controls.Add appends, so while PluginObject is the most recently
                            // added control, the one at index count-2 is its left neighbour.
                            System.Windows.Forms.Control lastControl = layout.Controls[controlCount - 2];

                            // The neighbour's width is rounded down to a multiple of the grid
                            // spacing, and one more grid step is added as a gap. For example,
                            // width 130 with spacing 20 gives 120, so X becomes neighbour X + 120
                            // + 20.
                            int lastControlWidth = (lastControl.Width / userResources.GridXSpacing) * userResources.GridXSpacing;
                            tempObject.Location = new System.Drawing.Point(lastControl.Location.X + lastControlWidth + userResources.GridXSpacing, lastControl.Location.Y);
                        }
                    }

                    // These two flags are overwritten further down by the master's own values, so
                    // the master's settings are what finally remain.
                    workingObject.AllowComponentResize = true;
                    workingObject.AllowComponentMove = true;
                    workingObject.Type = tempObject.Type;
                    workingObject.ComponentSize = tempObject.ComponentSize;
                    workingObject.Max = tempObject.Max;
                    workingObject.Min = tempObject.Min;
                    workingObject.Resolution = tempObject.Resolution;
                    workingObject.IONumber = tempObject.IONumber;
                    workingObject.Default = tempObject.Default;
                    workingObject.HardwareRawValue = tempObject.HardwareRawValue;
                    workingObject.TableValue = tempObject.TableValue;
                    workingObject.Multiplier = tempObject.Multiplier;
                    workingObject.InterlockSetup = tempObject.InterlockSetup;
                    workingObject.TableName = tempObject.TableName;
                    workingObject.Unit = tempObject.Unit;
                    workingObject.SwitchClosedText = tempObject.SwitchClosedText;
                    workingObject.SwitchOpenText = tempObject.SwitchOpenText;
                    workingObject.CanIndex = tempObject.CanIndex;
                    workingObject.Optional1 = tempObject.Optional1;
                    workingObject.Optional2 = tempObject.Optional2;
                    workingObject.Pipename = tempObject.Pipename;
                    workingObject.UpdateType = tempObject.UpdateType;

                    workingObject.BackgroundColor = tempObject.BackgroundColor;
                    workingObject.FreezeValue = tempObject.FreezeValue;
                    workingObject.BackgroundPicture = tempObject.BackgroundPicture;
                    workingObject.BackgroundImageLayout = tempObject.BackgroundImageLayout;
                    workingObject.LabelFont = tempObject.LabelFont;
                    workingObject.ForeColor = tempObject.ForeColor;
                    workingObject.BorderStyle = tempObject.BorderStyle;
                    workingObject.GaugeFont = tempObject.GaugeFont;
                    // If the old-control branch ran, this copies the shifted location rather than
                    // the master's original one.
                    workingObject.Location = tempObject.Location;
                    workingObject.TextLine1 = tempObject.TextLine1;
                    workingObject.TextLine2 = tempObject.TextLine2;
                    workingObject.SwitchDefault = tempObject.SwitchDefault;
                    workingObject.SwitchValue = tempObject.SwitchValue;
                    workingObject.SwitchFont = tempObject.SwitchFont;
                    workingObject.SwitchForeColor = tempObject.SwitchForeColor;
                    workingObject.SwitchType = tempObject.SwitchType;
                    workingObject.ButtonText = tempObject.ButtonText;
                    workingObject.TextFont = tempObject.TextFont;
                    workingObject.TextForeColor = tempObject.TextForeColor;
                    workingObject.TextLine = tempObject.TextLine;
                    workingObject.TextAlign = tempObject.TextAlign;
                    workingObject.EngUnitsName = tempObject.EngUnitsName;
                    workingObject.HardwareOutputName = tempObject.HardwareOutputName;
                    workingObject.InputName = tempObject.InputName;
                    workingObject.ComponentName = tempObject.ComponentName;
                    workingObject.EngUnitsValue = tempObject.EngUnitsValue;
                    workingObject.HardwareOutputValue = tempObject.HardwareOutputValue;
                    workingObject.InputValue = tempObject.InputValue;
                    // A NaN on the master is replaced with 0 before copying, so the working object
                    // never receives NaN for this value or for GainValue.
                    if (double.IsNaN(tempObject.PercentLoadValue))
                        tempObject.PercentLoadValue = 0;
                    workingObject.PercentLoadValue = tempObject.PercentLoadValue;
                    if (double.IsNaN(tempObject.GainValue))
                        tempObject.GainValue = 0;
                    workingObject.GainValue = tempObject.GainValue;
                    workingObject.AllowComponentMove = tempObject.AllowComponentMove;
                    workingObject.AllowComponentResize = tempObject.AllowComponentResize;
                    workingObject.IndicatorType = tempObject.IndicatorType;
                    workingObject.GaugeUnits = tempObject.GaugeUnits;
                    workingObject.ControlName = tempObject.ControlName;
                    workingObject.GaugeName = tempObject.GaugeName;
                    workingObject.SwitchName = tempObject.SwitchName;
                    workingObject.ECMSourceID = tempObject.ECMSourceID;
                    // After this group of copies, the master is disposed, so callers must not use
                    // MasterCopy after this method returns.
                    workingObject.OldControl = tempObject.OldControl;
                    workingObject.DitherBaseValue = tempObject.DitherBaseValue;
                    workingObject.DitherEnable = tempObject.DitherEnable;
                    workingObject.DitherRange = tempObject.DitherRange;
                    workingObject.DitherType = tempObject.DitherType;
                    workingObject.DitherUpdateTime = tempObject.DitherUpdateTime;


                    ((System.Windows.Forms.Control)MasterCopy).Dispose();
                }
            }
            catch (Exception e)
            {
                // Any exception ends up here, including a failed cast. Properties already copied
                // before the failure stay on the working object.
                System.Windows.Forms.MessageBox.Show("Error unable to make a Copy of Object: " + e.Message);
            }
        }

        /// <summary>
        /// A null tile is ignored. For an exclusive plugin, the presenter is asked whether a
        /// control of ObjectType already exists, and if so the user is told and nothing is created.
        /// </summary>
        public virtual void CreateObject(object workingTile)
        {

            if (workingTile == null)
            {
                return;
            }

            try
            {
                if (ExclusiveObject)
                {
                    if (userResources.BasePresenter.ControlExistAlready(ObjectType))
                    {
                        System.Windows.Forms.MessageBox.Show("Only one copy of this control can exist at a time.");
                        return;
                    }
                }

                // The tile must be an UltraTileComponent whose Control is a UserLayoutPanel;
                // otherwise the catch below shows a generic error.
                UltraTileComponent tile = (UltraTileComponent)workingTile;
                UserLayoutPanel flow;
                flow = (UserLayoutPanel)tile.Control;

                CreateContainerObject("Name");
                // If creation failed, PluginObject is null here. Any exception thrown while adding
                // is swallowed inside AddComponentToFlowLayout.
                AddComponentToFlowLayout(flow, (System.Windows.Forms.Control)PluginObject);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Error Creating New Control");
            }
        }

        /// <summary>
        /// ObjectType needs a public parameterless constructor and must implement both
        /// IControlSettings and IPluginContainerObject; a failed cast leaves PluginObject null
        /// through the catch.
        /// </summary>
        private void CreateContainerObject(string controlName)
        {
            try
            {
                PluginObject = Activator.CreateInstance(ObjectType);
                {
                    IControlSettings controlSettings = (IControlSettings)PluginObject;
                    controlSettings.ControlName = controlName;
                    // Every new control starts with Value 0, so ob_ButtonPressed treats it as open
                    // until Value changes.
                    controlSettings.Value = 0;

                    IPluginContainerObject containerObject = (IPluginContainerObject)PluginObject;

                    // These are the same seven handlers that ob_DisposeRequest removes, so the two
                    // lists must be kept in step.
                    containerObject.OnFocus += ob_OnFocus;
                    containerObject.PopupEvent += ob_PopupEvent;
                    containerObject.DisposeRequest += ob_DisposeRequest;
                    containerObject.ButtonPressed += ob_ButtonPressed;
                    containerObject.ButtonReleased += ob_ButtonReleased;
                    containerObject.PropertyChanged += ob_PropertyChanged;
                    containerObject.KeyUp += ob_KeyUp;

                    if (RegisterObserver)
                        userResources.BasePresenter.RegisterToolBoxObserver(PluginObject);

                    // If Host is null, the exception is caught below, and the newly built object,
                    // with its events already wired, is dropped.
                    Host.OnGotNewFocus(PluginObject, null);
                }
            }
            catch (Exception e)
            {
                // No earlier control is left behind for the caller to add or copy onto.
                PluginObject = null;
                System.Windows.Forms.MessageBox.Show(e.Message + " Unable to create ContainerObject");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This handler and the next two pass the container's events to Host unchanged.
        /// </summary>
        private void ob_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Host.OnKeyUp(sender, e);
        }

        private void ob_PopupEvent(object sender, System.Windows.Forms.MouseEventArgs e, object mainObject)
        {
            Host.OnPopupClick(sender, e, mainObject);
        }

        private void ob_OnFocus(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Host.OnGotNewFocus(sender, e);
        }

        /// <summary>
        /// Only the seven subscriptions made in CreateContainerObject are removed; the object
        /// itself is not disposed here. The sender must be an IPluginContainerObject.
        /// </summary>
        private void ob_DisposeRequest(object sender, EventArgs e)
        {
            try
            {
                IPluginContainerObject containerObject = (IPluginContainerObject)sender;

                containerObject.OnFocus -= ob_OnFocus;
                containerObject.PopupEvent -= ob_PopupEvent;
                containerObject.DisposeRequest -= ob_DisposeRequest;
                containerObject.ButtonPressed -= ob_ButtonPressed;
                containerObject.ButtonReleased -= ob_ButtonReleased;
                containerObject.PropertyChanged -= ob_PropertyChanged;
                containerObject.KeyUp -= ob_KeyUp;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message + " Unable to Dispose of object");
            }
        }

        /// <summary>
        /// On release, the button always shows the open text, whatever the current Value is.
        /// </summary>
        private void ob_ButtonReleased(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (sender != null)
            {
                IControlSettings RefObject;
                RefObject = (IControlSettings)sender;
                RefObject.ButtonText = RefObject.SwitchOpenText;
            }
        }

        private void ob_ButtonPressed(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            IControlSettings refObject;

            if (sender != null)
            {
                refObject = (IControlSettings)sender;

                //check for open/close first
                if (Convert.ToBoolean(refObject.Value))
                {
                    refObject.ButtonText = refObject.SwitchClosedText;
                }
                else
                {
                    refObject.ButtonText = refObject.SwitchOpenText;
                }
            }
        }

        private void ob_PropertyChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            Host.OnPropertyChange(s, e);
        }

        /// <summary>
        /// Failures while adding are ignored, so the control is simply not placed on the panel.
        /// </summary>
        private void AddComponentToFlowLayout(UserLayoutPanel flow, System.Windows.Forms.Control obj)
        {
            try
            {
                flow.Controls.Add(obj);
            }
            catch { }
        }

        /// <summary>
        /// Unlike CreateObject, this method has no null check, no exclusive check and no catch, so
        /// cast failures reach the caller. It names the control DefaultName.
        /// </summary>
        public void AddNewObject(object workingTile)
        {
            UltraTileComponent tile = (UltraTileComponent)workingTile;

            // The control is created before the panel is read, so a bad tile.Control throws after
            // PluginObject has already been replaced.
            CreateContainerObject("DefaultName");

            UserLayoutPanel flow;
            flow = (UserLayoutPanel)tile.Control;


            AddComponentToFlowLayout(flow, (System.Windows.Forms.Control)PluginObject);
        }








        #endregion Private Methods
        /// <summary>
        /// The base class ignores every command; subclasses override this method to act on one.
        /// </summary>
        public virtual void PluginCommand(string command)
        {

        }
    }
}
