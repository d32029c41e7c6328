/*
 * Drives a USB device through a native DLL using P/Invoke. InitUSB opens the device handle, the
 * WinUSB handle and the pipe ids once, sets pipe policies, and registers getReadData as the native
 * read callback. The send methods write shorts to the out pipe and then, if readespera returns 0,
 * ask for a 64-byte read. The data from that read comes back asynchronously through getReadData,
 * which raises USBMessageReceived. A failed write sets the device handle back to zero, which makes
 * the next InitUSB reopen everything. A shared stopwatch paces writes with busy-wait loops.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Timers;
using System.Windows.Forms;
using System.Collections.Generic;

namespace USBServerInterface
{
    public class WaveMakerUSBInterface : IServer
    {
        /// <summary>
        /// Shared by every send method for pacing. Each method resets it before timing its own
        /// wait.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Signature the native DLL uses to hand back received data as a size and a string. It is
        /// Cdecl to match the imports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallbackDef(int size, string buffer);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void initializeDLL();

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetDeviceHandle(ref IntPtr hDeviceHandle);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetWinUSBHandle(IntPtr hDeviceHandle, ref IntPtr h_WinUSBHandle);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetUSBDeviceSpeed(IntPtr hWinUSBHandle, ref char pDeviceSpeed);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool QueryDeviceEndpoints(IntPtr hWinUSBHandle, ref char pipeInId, ref char pipeOutId);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_timeout(IntPtr h_InterfaceHandle, char pID, ref UInt32 timeoutValue);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_stall(IntPtr h_InterfaceHandle, char pID);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_rawIO(IntPtr h_InterfaceHandle, char pID);

        /// <summary>
        /// This class sets pcbWritten before each call and, in SendPacketDataToUSB, reads it
        /// afterwards to detect a zero count.
        /// </summary>
        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool WriteToBulkEndpoint(IntPtr h_WinUSBHandle, char pID, short[] szBuffer, ref UInt32 pcbWritten);

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int32 ReadFromBulkEndpoint(IntPtr h_WinUSBHandle, char rPID, ulong szRead);

        [DllImport("USBWaveMaker.dll", EntryPoint = "readEspera", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern System.Int32 readespera();

        [DllImport("USBWaveMaker.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private static extern System.Int32 SetupCallback(CallbackDef callback);

        /// <summary>
        /// IntPtr.Zero means the device is not open. InitUSB does its work only when this field is
        /// zero, and failed writes set it back to zero.
        /// </summary>
        IntPtr hDeviceHandle_Eltevel = IntPtr.Zero;
        IntPtr hWinUSBHandle_Eltevel = IntPtr.Zero;


        /// <summary>
        /// Byte count handed to the native write. Every send path puts it back to 64 after a write.
        /// </summary>
        UInt32 bWritten = 64;
        UInt32 timeoutValue = 5;

        /// <summary>
        /// These are static, so the speed and pipe ids are shared by every instance of this class.
        /// </summary>
        static char speedDev_Eltevel = '\0';
        static char pipeInId_Eltevel = '\0';
        static char pipeOutId_Eltevel = '\0';

        string clBuffer;
        int bufSize;
        /// <summary>
        /// Kept in a field so the delegate stays alive while the native DLL holds a pointer to it.
        /// A delegate held only by a local could be garbage-collected while the DLL still calls it.
        /// </summary>
        CallbackDef callback;

        /// <summary>
        /// The constructor replaces this default with the log it is given. All caught exceptions
        /// are written there.
        /// </summary>
        EventLog _eventLog = new EventLog();
        public WaveMakerUSBInterface(EventLog eventLog, IntPtr handle)
        {
            _eventLog = eventLog;
        }

        #region IServer Members

        string _netName;

        public string NetName
        {
            get
            {
                return _netName;
            }
            set
            {
                _netName = value;
            }
        }

        public event USBMessageReceivedHandler USBMessageReceived;

        public void RemoveAllFilters(string handle)
        {
        }

        public void RemoveFilter(string handle, uint filter)
        {
        }

        public void AddFilters(string handle, uint filter)
        {
        }

        public void ClearFilters()
        {
        }

        /// <summary>
        /// Called from native code through the registered callback. If the text does not start with
        /// "d", its last two characters are moved to the front. For example, "123456AB" becomes
        /// "AB123456". The result is raised as-is and size is returned unchanged.
        /// </summary>
        public int getReadData(int size, string buffer)
        {
            clBuffer = string.Copy(buffer);
            // A string shorter than two characters is passed on as it came.
            if(!clBuffer.StartsWith("d") && clBuffer.Length >= 2)
            {
                string lastTwo = clBuffer.Substring(clBuffer.Length - 2, 2);
                clBuffer =lastTwo+ clBuffer;
                clBuffer = clBuffer.Remove(clBuffer.Length-2,2);
            }
            bufSize = size;
            if (USBMessageReceived != null)
                USBMessageReceived(clBuffer);
            return size;
        }

        private void InitUSB()
        {

            try
            {


                // All the opening and callback registration happen only on the first call or after
                // a write failure has cleared the handle.
                if (hDeviceHandle_Eltevel == IntPtr.Zero)
                {
                    bool ok = GetDeviceHandle(ref hDeviceHandle_Eltevel);
                    if (ok)
                    {
                        ok = GetWinUSBHandle(hDeviceHandle_Eltevel, ref hWinUSBHandle_Eltevel);
                        if (ok)
                        {
                            ok = GetUSBDeviceSpeed(hWinUSBHandle_Eltevel, ref speedDev_Eltevel);
                            if (ok)
                            {
                                ok = QueryDeviceEndpoints(hWinUSBHandle_Eltevel, ref pipeInId_Eltevel, ref pipeOutId_Eltevel);
                                if (ok)
                                {
                                    // The timeout, stall and raw-IO policies are applied to the
                                    // out pipe only.
                                    ok = SetWinUSBPolicy_timeout(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, ref timeoutValue);
                                    if (ok)
                                    {
                                        SetWinUSBPolicy_stall(hWinUSBHandle_Eltevel, pipeOutId_Eltevel);

                                        // The stall call's result is not kept, so this still tests
                                        // the timeout call's result.
                                        if (ok)
                                            SetWinUSBPolicy_rawIO(hWinUSBHandle_Eltevel, pipeOutId_Eltevel);
                                    }
                                }
                                else
                                    return;

                            }
                            else
                                return;
                        }
                        else
                            return;
                    }
                    else
                        return;
                    // A failed timeout policy call still reaches this registration. Failures of
                    // the four earlier steps return before it.
                    callback = getReadData;
                    SetupCallback(callback);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers cannot tell from this method
                // whether opening worked.
                _eventLog.WriteEntry("Error: InitUSB: " + ex.Message);
            }


        }

        /// <summary>
        /// Makes up to five write attempts. Each one calls InitUSB, which reopens only after a
        /// failure has cleared the handle. If all five fail, the method still goes on to the read
        /// request and the wait.
        /// </summary>
        public void SendDataToUSB(short[] data, int NumberOfMessages)
        {

            Boolean ok;
            sw.Reset();
            try
            {
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    InitUSB();


                    ok = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, data, ref bWritten);
                    // Reset after every attempt, so a retry never reuses a count left by the
                    // native write.
                    bWritten = 64;
                    if (!ok)
                        hDeviceHandle_Eltevel = IntPtr.Zero;
                    else
                        break;
                }

                // The 20 ms minimum is measured from the end of the write loop and includes the
                // time spent on the read request.
                sw.Start();
                // Reads only when readespera returns 0; the data comes back through getReadData,
                // not through the return value.
                if (readespera() == 0)
                {
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendDataToUSB: " + ex.Message);
                sw.Start();
            }
            // Busy-waits until at least 20 ms have passed since the stopwatch started. If an
            // exception skipped sw.Start, the catch starts it.
            while (sw.ElapsedMilliseconds <= 20)
            { };
            sw.Stop();
        }

        /// <summary>
        /// Calls InitUSB once and gives up at once if no device handle results. Each packet is
        /// written and then followed by a busy wait of delay milliseconds. For example, three
        /// packets with delay 10 take at least 30 ms. One read request follows the last packet.
        /// </summary>
        public void SendPacketDataToUSB(System.Collections.Generic.List<VallaTor.CommandDataPacket> data, long delay)
        {

            bool ok = false;
            try
            {
                InitUSB();
                if (hDeviceHandle_Eltevel == IntPtr.Zero)
                { return; }

                foreach (VallaTor.CommandDataPacket pack in data)
                {
                    // Reset per packet, so each delay counts from that packet's own write.
                    sw.Reset();
                    // A nonzero Length copies only the first Length shorts and sets the byte count
                    // to match; after the zero check it goes back to 64.
                    if (pack.Length != 0)
                    {
                        short[] arr_Sh = new short[pack.Length];
                        for (int i = 0; i < pack.Length; i++)
                            arr_Sh[i] = pack.Data[i];


                        bWritten = Convert.ToUInt32(arr_Sh.Length);
                        ok = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, arr_Sh, ref bWritten);
                    }
                    else
                    {
                        ok = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, pack.Data, ref bWritten);
                    }
                    sw.Start();
                    // A failed write clears the handle, but the loop carries on with the next
                    // packet using the same WinUSB handle.
                    if (!ok)
                        hDeviceHandle_Eltevel = IntPtr.Zero;
                    // A zero byte count stops the batch. The device is reopened, the remaining
                    // packets are not sent and no read is requested.
                    if (bWritten == 0)
                    {
                        bWritten = 64;
                        hDeviceHandle_Eltevel = IntPtr.Zero;
                        InitUSB();
                        return;
                    }
                    bWritten = 64;
                    while (sw.ElapsedMilliseconds < delay) ;

                    sw.Stop();
                }


                if (readespera() == 0)
                {
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendPacketDataToUSB: " + ex.Message);
            }

        }

        /// <summary>
        /// Sends a single packet without calling InitUSB, so it uses whatever handles earlier calls
        /// left. The wait counts from the end of the write and includes the read request. A delay
        /// of 0 or less means no wait.
        /// </summary>
        public void SendOnePacketDataToUSB(VallaTor.CommandDataPacket data, long delay)
        {

            bool ok = false;
            sw.Reset();
            try
            {


                if (data.Length != 0)
                {
                    short[] arr_Sh = new short[data.Length];
                    for (int i = 0; i < data.Length; i++)
                        arr_Sh[i] = data.Data[i];
                    bWritten = Convert.ToUInt32(arr_Sh.Length);
                    ok = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, arr_Sh, ref bWritten);
                }
                else
                {
                    ok = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, data.Data, ref bWritten);
                }
                bWritten = 64;
                sw.Start();
                if (!ok)
                    hDeviceHandle_Eltevel = IntPtr.Zero;

                if (readespera() == 0)
                {
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
                }

                while (sw.ElapsedMilliseconds < delay) ;

                sw.Stop();
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendOnePacketDataToUSB: " + ex.Message);
            }

        }

        /// <summary>
        /// Asks for the same 64-byte read as the send methods, with no write before it and no wait
        /// after it. Data still arrives through getReadData.
        /// </summary>
        public void PerformRead()
        {
            if (readespera() == 0)
            {
                ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
            }
        }

        private long WriteToBulkEndpoint(short[] szBuffer)
        {
            bool ok = USBServerInterface.WaveMakerUSBInterface.WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, szBuffer, ref bWritten);
            if (ok)
                return 0;
            else
                return 0;
        }

        

        public void Connect()
        {
          
        }
        public void Disconnect()
        {
           
        }

        public void DeviceNotification(Message m)
        {

        }

        public void ReadFromBulkEndpoint(uint timeoutDelay)
        {
        }

        #endregion
    }
}
