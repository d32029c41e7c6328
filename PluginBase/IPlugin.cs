using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// What a plug-in is: a control type for the editor, or a hardware module for the server.
    /// </summary>
    public enum PluginType
    {
        control,
        HardwarePlugin,
        PEAKADAPTERPLUGIN
    }

    /// <summary>
    /// A plug-in as the programs that load it see it.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        PluginType Type { get; }
        IPluginHost Host { get; set; }
        System.Drawing.Image IconImage { get; }
        void CreateObject(object workingTile);
    }

    /// <summary>
    /// The program that hosts the plug-ins' controls; the plug-ins forward the controls' events
    /// to it.
    /// </summary>
    public interface IPluginHost
    {
        void OnGotNewFocus(object sender, MouseEventArgs e);
        void OnKeyUp(object sender, KeyEventArgs e);
        void OnPopupClick(object sender, MouseEventArgs e, object mainObject);
        void OnPropertyChange(object sender, PropertyValueChangedEventArgs e);
    }

    /// <summary>
    /// A tile of a layout window; its Control fills it.
    /// </summary>
    public class UltraTileComponent : Panel
    {
        private Control _control;

        public Control Control
        {
            get { return _control; }
            set
            {
                if (_control != null)
                    Controls.Remove(_control);
                _control = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    Controls.Add(value);
                }
            }
        }
    }

    /// <summary>
    /// The panel of a tile that holds the placed controls where they were put.
    /// </summary>
    public class UserLayoutPanel : Panel
    {
        public UserLayoutPanel()
        {
            AutoScroll = true;
        }
    }
}
