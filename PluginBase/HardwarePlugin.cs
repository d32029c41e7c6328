using System.Collections.Generic;

namespace VallaTor
{
    /// <summary>
    /// Base of the hardware plug-ins the server loads: a Plugin that turns command text into
    /// frames for its module and decodes the module's replies. A plug-in sets its module data and
    /// extra channel names, then calls Initialize, which adds ChannelName#1 to #MaxChannels.
    /// </summary>
    public abstract class HardwarePlugin : Plugin, IStandardHardware
    {
        private readonly List<string> _channelAssignmentNames = new List<string>();
        private readonly List<int> _channelAssignmentNumbers = new List<int>();

        public string ModuleName { get; set; }
        public string Identifier { get; set; }
        public int PartNumber { get; set; }
        public string Filename { get; set; }
        public int MaxChannels { get; set; }
        public string ChannelName { get; set; }
        public string ServerDescriptor { get; set; }
        public string SpecialFunction { get; set; }

        public List<string> ChannelAssignmentNames
        {
            get { return _channelAssignmentNames; }
        }

        public List<int> ChannelAssignmentNumbers
        {
            get { return _channelAssignmentNumbers; }
        }

        protected HardwarePlugin()
        {
            Type = PluginType.HardwarePlugin;
        }

        public void AddChannelAssignmentName(string name, int number)
        {
            ChannelAssignmentNames.Add(name);
            ChannelAssignmentNumbers.Add(number);
        }

        /// <summary>
        /// Channel n of the module is named ChannelName + n.
        /// </summary>
        public void Initialize()
        {
            for (int n = 1; n <= MaxChannels; n++)
                AddChannelAssignmentName(ChannelName + n, n);
        }

        /// <summary>
        /// -1 for a name not assigned.
        /// </summary>
        public int ConvertChannelNameToHardwareNumber(string name)
        {
            int i = ChannelAssignmentNames.IndexOf(name);
            return i < 0 ? -1 : ChannelAssignmentNumbers[i];
        }

        /// <summary>
        /// The first name given the number, or null.
        /// </summary>
        public string ConvertHardwareNumberToChannelName(int hardwarenumber)
        {
            int i = ChannelAssignmentNumbers.IndexOf(hardwarenumber);
            return i < 0 ? null : ChannelAssignmentNames[i];
        }

        public abstract List<CommandStructure> CreateCommands(string[] cmd);

        /// <summary>
        /// Null: the reply is not one of this module's.
        /// </summary>
        public virtual string DecodeUSBMsg(CommandStructure cmd)
        {
            return null;
        }

        public virtual string ConvertDataMuxData(string data)
        {
            return null;
        }
    }
}
