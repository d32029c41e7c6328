using System;
using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// The events of a control on a layout that its plug-in forwards to the host.
    /// </summary>
    public interface IPluginContainerObject
    {
        event MouseEventHandler OnFocus;
        event ControlPopupEvent PopupEvent;
        event EventHandler DisposeRequest;
        event MouseEventHandler ButtonPressed;
        event MouseEventHandler ButtonReleased;
        event PropertyValueChangedEventHandler PropertyChanged;
        event KeyEventHandler KeyUp;
    }
}
