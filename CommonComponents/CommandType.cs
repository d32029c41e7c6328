namespace VallaTor
{
    /// <summary>
    /// The category of a command, stored in CommandStructure.Type.
    /// The server packs Control (8 values in Data), ChannelService (16 in ChannelConfig) and CCOW
    /// (16 in USBData), and sends OEMBDCommand alone, acknowledged; the plug-ins name the same
    /// kinds in their own words.
    /// </summary>
    public enum CommandType
    {
        normal,
        config,
        data,
        can,
        Control = normal,
        ChannelService,
        CCOW,
        OEMBDCommand,
        Setup = ChannelService,
        WriteCommand = CCOW, USB = CCOW, TYPE_USB_UNICAST = CCOW, Info_Command = CCOW, HIGH_PRIORITY = CCOW, ctUSBCmd = CCOW,
        SEND_USB_CMD = CCOW, USBSendOnly = CCOW, GenForCommandToModule = CCOW, ELTEVEL_DATA_FORMAT = CCOW, WRITE = CCOW,
        SENDBOARDANDGETREPLY = CCOW
    }
}
