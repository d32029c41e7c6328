using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace VallaTor
{
    /// <summary>
    /// The hardware channel a control belongs to: the module (Type, a plug-in's ModuleName) and
    /// the channel on it.
    /// </summary>
    [Serializable]
    public class HardwareData
    {
        public string Type { get; set; }
        public string Channel { get; set; }

        /// <summary>
        /// The defaults are set here rather than in fields of their own, so that a saved layout
        /// holds the members under the names it always had.
        /// </summary>
        public HardwareData()
        {
            Type = "None";
            Channel = "None";
        }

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
    /// Offers the hardware channels ("module, channel", set by the editor from the hardware
    /// plug-ins) as the choices of an IONumber in the property toolbox.
    /// </summary>
    public class HardwareDataConverter : StringConverter
    {
        private static List<string> _list = new List<string>();

        public static void SetList(List<string> list)
        {
            _list = list;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<object> values = new List<object>();
            foreach (string s in _list)
                values.Add(ConvertFrom(context, null, s));
            return new StandardValuesCollection(values);
        }

        /// <summary>
        /// "module, channel" to its HardwareData; neither name holds a comma.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = ((string)value).Split(new[] { ", " }, 2, StringSplitOptions.None);
            HardwareData data = new HardwareData();
            data.SetChannelType(parts[1], parts[0]);
            return data;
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
        public string Type { get; set; }
        public string Channel { get; set; }

        /// <summary>
        /// The defaults are set here, as in HardwareData.
        /// </summary>
        public InterlockData()
        {
            Type = "None";
            Channel = "None";
        }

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
