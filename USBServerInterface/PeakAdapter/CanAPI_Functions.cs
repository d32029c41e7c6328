/*
 * Declares the native bindings to CANAPI2.DLL, together with the constants and record layouts they
 * exchange. Handles flow through ref parameters: CAN_RegisterClient yields hClient and
 * CAN_ConnectToNet yields hNet, and later reads, writes, filters and disconnects take these
 * handles. Frames cross the boundary as TCANMsg, with times as TCANTimestamp. CAN_Read_Multi fills
 * an array of TCANRcvMsg. CANMsg and CANRcvMsg are managed counterparts that hold the payload as
 * an 8-byte array instead of a packed ulong. Status results are compared against the CAN_ERR_*
 * values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PeakAdapter
{
    /// <summary>
    /// Holds only constants, nested types and static externs, with no instance state; being
    /// internal, only this assembly reaches the bindings directly.
    /// </summary>
    internal class CanAPI_Functions
    {
        /// <summary>
        /// Explicit offsets fix the native record layout: the 4-byte ID at 0, MSGTYPE at 4, LEN at
        /// 5 and the payload from byte 6. Sequential layout would have aligned the ulong to an
        /// 8-byte boundary and inserted padding after LEN.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct TCANMsg
        {
            [FieldOffset(0)]
            public uint ID;
            [FieldOffset(4)]
            public byte MSGTYPE;
            [FieldOffset(5)]
            public byte LEN;
            /// <summary>
            /// All eight payload bytes travel as one ulong spanning offsets 6 through 13, and the
            /// byte order inside it follows the host.
            /// </summary>
            [FieldOffset(6)]
            public ulong Data;
        }

        /// <summary>
        /// Default sequential layout; it is the element type of the array CAN_Read_Multi fills, so
        /// its field order must match the driver's receive record.
        /// </summary>
        public struct TCANRcvMsg
        {
            public TCANMsg msgbuff;
            /// <summary>
            /// Net handle of the net the frame arrived on, the same kind of value CAN_Read returns
            /// through its hNet parameter.
            /// </summary>
            public byte hNet;
            public TCANTimestamp rcvtime;
        }

        /// <summary>
        /// Time split into a 32-bit millis count, a 16-bit millis_overflow and a 16-bit micros
        /// part; passed by ref to CAN_Write, CAN_Read and CAN_GetSystemTime.
        /// </summary>
        public struct TCANTimestamp
        {
            public uint millis;
            public ushort millis_overflow;
            public ushort micros;
        }

        /// <summary>
        /// Managed form of TCANMsg with the payload as a byte array; no binding here accepts it, so
        /// moving data to or from TCANMsg needs an explicit copy.
        /// </summary>
        public class CANMsg
        {
            public uint ID;                    //based on 11 or 29 bit
            public byte MSGTYPE;    //msg types
            public byte LEN;       //data length
            public byte[] Data;         //CAN data 

            public CANMsg()
            {
                // Always sized 8, whatever LEN says, so indexes 0 to 7 are valid on a fresh
                // instance.
                Data = new byte[8];
            }
        }

        public class CANRcvMsg
        {
            public CANMsg msgbuff;
            public byte hNet;
            public TCANTimestamp rcvtime;
            /// <summary>
            /// Has no counterpart in TCANRcvMsg; it is extra managed data carried alongside the
            /// received frame.
            /// </summary>
            public string handle { get; set; }

            public CANRcvMsg()
            {
                // Allocates the nested message so msgbuff and its Data array are non-null on a new
                // instance; rcvtime is a struct and starts zeroed.
                msgbuff = new CANMsg();
            }
        }

        /// <summary>
        /// 2047 is 2^11-1 and 536870911 is 2^29-1, the largest 11-bit and 29-bit identifiers.
        /// Declared as double, so comparing a uint ID with them converts the ID to double, which is
        /// exact for these ranges.
        /// </summary>
        public const double CAN_MAX_STANDARD_ID = 2047;           // highest possible standard ID
        public const double CAN_MAX_EXTENDED_ID = 536870911;      // highest possible extended ID

        /// <summary>
        /// These are codes rather than bit rates, as the 1 MBit entry being 20 shows, so they
        /// cannot be used in arithmetic on speeds.
        /// </summary>
        public const uint CAN_BAUD_1M = 20;   /* 1   MBit/sec*/
        public const uint CAN_BAUD_500K = 28;
        public const uint CAN_BAUD_250K = 284;
        public const uint CAN_BAUD_125K = 796;
        public const uint CAN_BAUD_100K = 17199;
        public const uint CAN_BAUD_50K = 18223;
        public const uint CAN_BAUD_20K = 21295;
        public const uint CAN_BAUD_10K = 26415;
        public const uint CAN_BAUD_5K = 32639;     /*5k Bit/sec*/

        /// <summary>
        /// Status values are bit flags that can be set together and are tested with &amp;; 0 means
        /// no bit set, and nERRCODE_NOERROR is an alias for it.
        /// </summary>
        public const uint CAN_ERR_OK = 0;
        public const uint nERRCODE_NOERROR = CAN_ERR_OK;
        public const uint CAN_ERR_XMTFULL = 1;
        public const uint CAN_ERR_OVERRUN = 2;
        public const uint CAN_ERR_BUSLIGHT = 4;
        public const uint CAN_ERR_BUSHEAVY = 8;
        public const uint CAN_ERR_BUSOFF = 0x10;
        public const uint CAN_ERR_QRCVEMPTY = 0x20;
        public const uint CAN_ERR_QOVERRUN = 0x40;
        public const uint CAN_ERR_QXMTFULL = 0x80;
        public const uint CAN_ERR_REGTEST = 0x100;
        public const uint CAN_ERR_NOVXD = 0x200;
        /// <summary>
        /// 0x1C00 covers bits 0x400, 0x800 and 0x1000, and the codes 0x400 through 0x1C00 are
        /// values inside this field rather than independent flags. For example, ILLHW 0x1400 shares
        /// its 0x400 bit with HWINUSE, so it is matched as (status &amp; CAN_ERRMASK_ILLHANDLE) ==
        /// CAN_ERR_ILLHW.
        /// </summary>
        public const uint CAN_ERRMASK_ILLHANDLE = 0x1C00;
        public const uint CAN_ERR_HWINUSE = 0x400;
        public const uint CAN_ERR_NETINUSE = 0x800;
        public const uint CAN_ERR_ILLHW = 0x1400;
        public const uint CAN_ERR_ILLNET = 0x1800;
        public const uint CAN_ERR_ILLCLIENT = 0x1C00;
        public const uint CAN_ERR_RESOURCE = 0x2000;
        public const uint CAN_ERR_ILLPARAMTYPE = 0x4000;
        public const uint CAN_ERR_ILLPARAMVAL = 0x8000;
        public const uint CAN_ERR_UNKNOWN = 0x10000;
        /// <summary>
        /// 0x04 | 0x08 | 0x10 gives 0x1C, so one &amp; test detects any of the three bus states.
        /// </summary>
        public const uint CAN_ERR_ANYBUSERR = 
                                        (CAN_ERR_BUSLIGHT | 
                                         CAN_ERR_BUSHEAVY | 
                                         CAN_ERR_BUSOFF); 
        
        /// <summary>
        /// Distinct numbers, not flags, so they are compared with equality.
        /// </summary>
        public const uint DRIVERTYPE_UNKNOWN = 0;
        public const uint DRIVERTYPE_9X = 1;
        public const uint DRIVERTYPE_NT = 2;
        public const uint DRIVERTYPE_WDM = 3;

        /// <summary>
        /// Parameter ids are declared Int32, while every Get/Set*Param binding except
        /// CAN_GetNetParam takes the id as uint, so those calls need a cast; all ids are positive,
        /// so the cast keeps the value.
        /// </summary>
        public const Int32 CAN_PARAM_BUSERROR = 1;
        public const Int32 CAN_PARAM_HWDRIVERNR = 2;
        public const Int32 CAN_PARAM_NAME = 3;
        public const Int32 CAN_PARAM_HWPORT = 4; 
        public const Int32 CAN_PARAM_HWINT = 5;
        public const Int32 CAN_PARAM_HWNET = 6;
        public const Int32 CAN_PARAM_BAUDRATE = 7;
        public const Int32 CAN_PARAM_ACCCODE_EXTENDED = 8;
        public const Int32 CAN_PARAM_ACCMASK_EXTENDED = 9;
        public const Int32 CAN_PARAM_ACTIVE = 10;
        public const Int32 CAN_PARAM_XMTQUEUEFILL = 11;
        public const Int32 CAN_PARAM_RCVQUEUEFILL = 12;
        public const Int32 CAN_PARAM_RCVMSGCNT = 13;
        public const Int32 CAN_PARAM_RCVBITCNT = 14;
        public const Int32 CAN_PARAM_XMTMSGCNT = 15;
        public const Int32 CAN_PARAM_XMTBITCNT = 16;
        public const Int32 CAN_PARAM_MSGCNT = 17;
        public const Int32 CAN_PARAM_BITCNT = 18;
        public const Int32 CAN_PARAM_NETHW = 19;
        public const Int32 CAN_PARAM_NETCLIENTS = 20;
        public const Int32 CAN_PARAM_HWND = 21;
        public const Int32 CAN_PARAM_CLNETS = 22;
        public const Int32 CAN_PARAM_XMTBUFFSIZE = 23;
        /// <summary>
        /// Alias: XMTQUEUESIZE and XMTBUFFSIZE are the same id 23, as RCVQUEUESIZE and RCVBUFFSIZE
        /// are 24 and the DELAYXMT pair is 75.
        /// </summary>
        public const Int32 CAN_PARAM_XMTQUEUESIZE = CAN_PARAM_XMTBUFFSIZE;
        public const Int32 CAN_PARAM_RCVBUFFSIZE = 24;
        public const Int32 CAN_PARAM_RCVQUEUESIZE = CAN_PARAM_RCVBUFFSIZE;
        public const Int32 CAN_PARAM_ONRCV_TRESHOLD = 25;
        public const Int32 CAN_PARAM_ONRCV_EVENT_HANDLE = 26;
        public const Int32 CAN_PARAM_ONRCV_EVENT_PULSE = 27;
        public const Int32 CAN_PARAM_SELF_RECEIVE = 28;
        public const Int32 CAN_PARAM_DELAYED_MESSAGE_DISTRIBUTION = 29;
        public const Int32 CAN_PARAM_HW_OEM_ID = 30;
        public const Int32 CAN_PARAM_LOCATION_INFO = 31;
        public const Int32 CAN_PARAM_HWBUS = 32;
        public const Int32 CAN_PARAM_HWDEVICE = 33;
        public const Int32 CAN_PARAM_HWFUNCTION = 34;
        public const Int32 CAN_PARAM_HWCONTROLLER = 35;
        public const Int32 CAN_PARAM_UNLOCKCODE = 36;
        public const Int32 CAN_PARAM_DRIVERTYPE = 37;
        public const Int32 CAN_PARAM_BUSLOAD = 38;
        public const Int32 CAN_PARAM_ANALOG0 = 39;
        public const Int32 CAN_PARAM_ANALOG1 = 40;
        public const Int32 CAN_PARAM_ANALOG2 = 41;
        public const Int32 CAN_PARAM_ANALOG3 = 42;
        public const Int32 CAN_PARAM_ANALOG4 = 43;
        public const Int32 CAN_PARAM_ANALOG5 = 44;
        public const Int32 CAN_PARAM_ANALOG6 = 45;
        public const Int32 CAN_PARAM_ANALOG7 = 46;
        public const Int32 CAN_PARAM_CHIP_QUARTZ = 47;
        public const Int32 CAN_PARAM_CHIP_TIMING = 48;
        public const Int32 CAN_PARAM_LISTEN_ONLY = 49;
        public const Int32 CAN_PARAM_HW_DEVICENR = 50;
        public const Int32 CAN_PARAM_HW_SERNR = 51;
        public const Int32 CAN_PARAM_ISRTIMEOUT = 52;
        public const Int32 CAN_PARAM_RCVERRFRAMES = 53;
        public const Int32 CAN_PARAM_ACCCODE_STD = 54;
        public const Int32 CAN_PARAM_ACCMASK_STD = 55;
        public const Int32 CAN_PARAM_EXACT_11BIT_FILTER = 56;
        public const Int32 CAN_PARAM_USER_LOCATION_INFO = 57;
        public const Int32 CAN_PARAM_SELECT_LED = 58;
        public const Int32 CAN_PARAM_FIRMWARE_MAJOR = 59;
        public const Int32 CAN_PARAM_FIRMWARE_MINOR = 60;
        public const Int32 CAN_PARAM_FCPU = 61;
        /// <summary>
        /// Numbering skips 62-63 and 68-71, so ids are not a contiguous range to loop over.
        /// </summary>
        public const Int32 CAN_PARAM_USBACTIVATEDELAY = 64;
        public const Int32 CAN_PARAM_TIMERFIX = 65;
        public const Int32 CAN_PARAM_NET_MASTER = 66;
        public const Int32 CAN_PARAM_SDO_MODE = 67;
        public const Int32 CAN_PARAM_SDO_QUEUEFILL = 72;
        public const Int32 CAN_PARAM_SDO_STATUS = 73;
        public const Int32 CAN_PARAM_DELAYXMTQUEUEFILL = 74;
        public const Int32 CAN_PARAM_DELAYXMTBUFFSIZE = 75;
        public const Int32 CAN_PARAM_DELAYXMTQUEUESIZE = CAN_PARAM_DELAYXMTBUFFSIZE;
        public const Int32 CAN_PARAM_SDO_SUPPORT = 76;
        public const Int32 CAN_PARAM_SDO_NET_MASTER = 77;
        public const Int32 CAN_PARAM_SDO_RECEIVE = 78;

        /// <summary>
        /// Plain Int32 counts, usable directly as array lengths or StringBuilder capacities.
        /// </summary>
        public const Int32 MAX_HCANHW = 16;
        public const Int32 MAX_HCANNET = 32;
        public const Int32 MAX_HCANCLIENT = 32;
        public const Int32 MAX_HCANCLIENT_LIGHT = 3;
        public const Int32 MAX_NETNAMELEN = 20;
        public const Int32 MAX_CLIENTNAMELEN = 20;
        public const Int32 MAX_DRIVERNAMELEN = 32;
        public const Int32 CAN_DIAGBUFFLEN = 2048;

        /// <summary>
        /// Type bits combine: an extended RTR frame is 0x02 | 0x01 = 0x03, and STANDARD is 0,
        /// meaning neither bit is set, so flags are tested with &amp;. These are Int32 while
        /// TCANMsg.MSGTYPE is a byte, so assigning one needs a cast.
        /// </summary>
        public const Int32 MSGTYPE_STANDARD = 0x00;   //STANDARD CAN frame
        public const Int32 MSGTYPE_RTR = 0x01;    //RTR frame
        public const Int32 MSGTYPE_EXTENDED = 0x02;    //EXTENDED frame
        public const Int32 MSGTYPE_PARAMETER = 0x20;     //Status or operating parameter readback frame. Will be reset by reading.
        public const Int32 MSGTYPE_ERRFRAME = 0x40;     
        public const Int32 MSGTYPE_STATUS = 0x80;     //BUS State


        #region CAN-API-Function
        /// <summary>
        /// Every binding uses SetLastError so Marshal.GetLastWin32Error can be read after a failing
        /// call. The string parameters marshal as input only; text the driver writes comes back in
        /// a StringBuilder, whose capacity must hold it.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetDeviceName(StringBuilder szBuff);
        /// <summary>
        /// Returns a byte status, unlike CAN_Status and the read and write calls, which return
        /// uint.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetDeviceName(string szDeviceName);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_RegisterHardware(byte hHw, uint wDriverNo, uint wBusID, uint PortBase, uint wIntNo);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_RegisterHardwarePCI(byte hHw, uint wDriverNo,
                                                            uint dwPCIslotBus, uint dwPCIslotDevice,
                                                            uint dwPCIslotFunction, uint dwControllerNo);
        /// <summary>
        /// Here the caller chooses hNet and passes it in, whereas CAN_ConnectToNet hands a net
        /// handle back by ref.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_RegisterNet(byte hNet, string  lpszName, uint hHw, uint wBTR0BTR1);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_RemoveNet(byte hNet);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_RemoveHardware(byte hHw);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_CloseAll();
        /// <summary>
        /// Returns the uint flag set described by the CAN_ERR_* constants for one hardware handle.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_Status(byte hHw);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_ResetHardware(byte hHw);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_ResetClient(byte hClient);
        /// <summary>
        /// Message and timestamp go by ref, so the driver gets their addresses; msgbuff must
        /// already hold ID, MSGTYPE, LEN and Data.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_Write(byte hClient, byte hNet, ref TCANMsg msgbuff, ref TCANTimestamp SendTime);
        /// <summary>
        /// hNet and pRcvTime are outputs: after the call they name the source net and the receive
        /// time, and msgbuff holds the frame.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_Read(byte hClient, ref TCANMsg msgbuff, ref byte hNet, ref TCANTimestamp pRcvTime);
        /// <summary>
        /// nMaxMsgCount limits how many records are written at pMultiMsgBuff, so the array must
        /// hold at least that many; pMsgCount returns how many were read.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_Read_Multi(byte hClient, [In, Out] TCANRcvMsg[] pMultiMsgBuff, int nMaxMsgCount, ref int pMsgCount);
        /// <summary>
        /// The driver writes the new client handle into hClient, and every later read, write,
        /// connect and filter call takes that value.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_RegisterClient(string lpszName, uint hwnd, ref byte hClient);
        /// <summary>
        /// Joins the client to a net by name and returns that net's handle through hNet, which
        /// CAN_Write, CAN_RegisterMsg and CAN_SetClientFilter then take.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_ConnectToNet(byte hClient, string lpszNetName, ref byte hNet);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_RegisterMsg(byte hClient, byte hNet, ref TCANMsg pMsg1, ref TCANMsg pMsg2);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetClientFilter(byte hClient, byte hNet, int nExtended, uint dwAccCode, uint dwAccMask);
        /// <summary>
        /// Takes the same client and net pair that CAN_ConnectToNet produced.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_DisconnectFromNet(byte hClient,byte hNet);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_RemoveClient(byte hClient);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetDriverName(uint i,StringBuilder lpszNameBuff);
        /// <summary>
        /// Writes a text form of one frame into the StringBuilder; the message is passed by ref
        /// only so its address reaches the driver.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_Msg2Text(ref TCANMsg pMsgBuff,StringBuilder lpszTextBuff);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetDiagnostic(StringBuilder lpszTextBuff);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_GetSystemTime(ref TCANTimestamp pTimeBuff);

        /* 
         * Extended Functions
         * ------------------ 
         */

        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetErrText(uint dwError, StringBuilder lpszTextBuff);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetHwParam(byte hHw, uint wParam, uint dwValue);
        /// <summary>
        /// The value comes back through pBuff; with a single Int32 passed by ref, the buffer the
        /// driver writes to is 4 bytes long, and wBuffLen reports its size.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetHwParam(byte hHw, uint wParam,ref Int32 pBuff, uint wBuffLen);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetNetParam(byte hNet, uint wParam, uint dwValue);
        /// <summary>
        /// Unlike the other getters, this returns uint, takes the id as Int32 and reads into a
        /// uint, so CAN_PARAM_* constants pass without a cast.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_GetNetParam(byte hNet,Int32 wParam,ref uint pBuff, uint wBuffLen);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetClientParam(byte hClient, uint wParam, uint dwValue);
        /// <summary>
        /// Same output convention as CAN_GetHwParam, with a 4-byte Int32 as the buffer.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetClientParam(byte hClient, uint wParam, ref Int32 pBuff, uint wBuffLen);
        /// <summary>
        /// Returns a uint status, while the other text-returning calls return byte.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern uint CAN_VersionInfo(StringBuilder lpszTextBuff);
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_SetDriverParam(uint wParam, uint dwValue);
        /// <summary>
        /// Takes no handle; output comes back through pBuff as in CAN_GetHwParam.
        /// </summary>
        [DllImport("CANAPI2.DLL", SetLastError = true)]
        public static extern byte CAN_GetDriverParam(uint wParam, ref Int32 pBuff, uint wBuffLen);

        #endregion
    }
}
