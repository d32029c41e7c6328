namespace VallaTor
{
    /// <summary>
    /// The frame bytes of the FMET control board (rail control board, 0xF7), named as 016 names
    /// them. The FMET and Gen1 boards send and read the same layout: 0x12, a type (0xF1 version
    /// request, 0xF4 set), 0x18, 0xEF, destination, source, then length 8, 2 and the sub-command
    /// in byte 8. The PC is 0xF1 (Command.LUISGEN1_PC_ADDR).
    /// </summary>
    static class GlobalConst
    {
        public const int TARGET_ID = 0x12;
        /// <summary>
        /// Byte 2 of a reply and of a request.
        /// </summary>
        public const int SOURCE_ID = 0x18;
        public const int SOURCE_ID_UIS = 0x18;
        /// <summary>
        /// Reply bytes 3 to 5: 0xEF, to the PC, from the control board. 0xEF + 2 and + 5 are the
        /// request types 0xF1 and 0xF4.
        /// </summary>
        public const int PORT_ID_LO = 0xEF;
        public const int PORT_ID_HI = 0xF1;
        public const int PRODUCT_ID = 0xF7;
        /// <summary>
        /// Request bytes 3 to 5: 0xEF, to the control board, from the PC.
        /// </summary>
        public const int PORT_MISC_ID_LO = 0xEF;
        public const int PORT_MISC_ID_HIGH = 0xF7;
        public const int PORT_MISC_DATA = 0xF1;
        /// <summary>
        /// Reply sub-commands (byte 8): 6 answers the version request, 4 is the power-up notice.
        /// </summary>
        public const int ELTEVEL_WIRED_COMM_GET_ALL_VERSION_DATA_SUCCESS = 0x06;
        public const int ENTER_FWDL_SUCCESS = 0x04;
    }
}
