using System;

namespace VallaTor
{
    /// <summary>
    /// The hardware channel a control belongs to: the module (Type, a plug-in's ModuleName) and
    /// the channel on it.
    /// </summary>
    [Serializable]
    public class HardwareData
    {
        public string Type { get; set; } = "None";
        public string Channel { get; set; } = "None";

        public void SetChannelType(string channel, string type)
        {
            Channel = channel;
            Type = type;
        }

        public override string ToString()
        {
            return Type + ", " + Channel;
        }
    }

    /// <summary>
    /// One row of frmInterlockDependent: a control's name and its channel.
    /// </summary>
    public class HardwareDataInterlocks
    {
        public string Name { get; set; }
        public HardwareData HwData { get; set; }
    }

    /// <summary>
    /// The channel whose value interlocks a control.
    /// </summary>
    [Serializable]
    public class InterlockData
    {
        public string Type { get; set; } = "None";
        public string Channel { get; set; } = "None";

        /// <summary>
        /// Renames an old relay link to the switch module, as an old IONumber is renamed.
        /// </summary>
        public void UpdateToNewName()
        {
            Channel = Channel.Replace("Relay", "Switch");
            Type = "SwitchModule";
        }
    }

    /// <summary>
    /// A component the presenter keeps in IBasePresenter.ComponentData.
    /// </summary>
    [Serializable]
    public class ComponentDefinition
    {
    }
}
