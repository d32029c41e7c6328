/*
 * Drives a USB device through the native USBTalk.dll. InitUSB opens the device and WinUSB handles,
 * reads the speed and pipe ids, sets policies on the out pipe and registers getReadData as the
 * native reply callback. The send methods write short arrays to the out pipe and, when readespera
 * returns 0, start a 64-byte read on the in pipe. Replies arrive later through getReadData, which
 * reorders the text and raises USBMessageReceived. All methods share the handles, pipe ids,
 * bWritten and one Stopwatch. A failure clears hDeviceHandle_Eltevel so that the next InitUSB call
 * rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

using VallaTor;

namespace USBServerInterface
{
    public class USBInterface : IServer
    {
        //================================================================ELTEVEL Variable declarations
        private static char speedDev_Eltevel = '\0';
        /// <summary>
        /// Filled by QueryDeviceEndpoints and used for every read. Being static, it is shared by
        /// all instances.
        /// </summary>
        private static char pipeInId_Eltevel = '\0';
        /// <summary>
        /// Out pipe id, also filled by QueryDeviceEndpoints; every write and every pipe policy
        /// targets it.
        /// </summary>
        private static char pipeOutId_Eltevel = '\0';
        /// <summary>
        /// Zero means not set up. InitUSB skips all setup while this is non-zero, and the send
        /// methods set it back to zero after a failed write.
        /// </summary>
        private IntPtr hDeviceHandle_Eltevel = IntPtr.Zero;
        /// <summary>
        /// Handle passed to every native policy, write and read call once GetWinUSBHandle has
        /// filled it.
        /// </summary>
        private IntPtr hWinUSBHandle_Eltevel = IntPtr.Zero;
        /// <summary>
        /// Byte count passed by reference to each write; SendDataToUSB treats anything other than
        /// 64 after a write as a failed write.
        /// </summary>
        uint bWritten = 64;
        /// <summary>
        /// Passed by reference to SetWinUSBPolicy_timeout for the out pipe during setup.
        /// </summary>
        uint timeoutValue = 5;
        /// <summary>
        /// Each send method resets and then starts this after writing, and busy-waits on it to pace
        /// the next call.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        //================================================================Global Variables
        EventLog _eventLog = new EventLog();
        /// <summary>
        /// Backing delegate for USBMessageReceived; getReadData invokes it with each reply.
        /// </summary>
        private USBMessageReceivedHandler messageReceived;
        /// <summary>
        /// The last reply, after reordering, together with the size the native side reported in
        /// bufSize.
        /// </summary>
        private string clBuffer;
        private int bufSize;
        /// <summary>
        /// Cdecl matches the calling convention of the native SetupCallback import.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallbackDef(int size, string buffer);
        /// <summary>
        /// Keeping the delegate in a field stops the garbage collector from reclaiming it while the
        /// native DLL still holds the function pointer it got from SetupCallback.
        /// </summary>
        CallbackDef callback;

        //================================================================ELTEVEL Functions declarations
        [DllImport("USBTalk.dll", EntryPoint = "initializeDLL", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void initializeDLL();

        /// <summary>
        /// InitUSB calls these imports in order, and each fills a field that the next one needs:
        /// the device handle, then the WinUSB handle, then the speed and the pipe ids.
        /// </summary>
        [DllImport("USBTalk.dll", EntryPoint = "GetDeviceHandle", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetDeviceHandle(ref IntPtr hDeviceHandle);

        [DllImport("USBTalk.dll", EntryPoint = "GetWinUSBHandle", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetWinUSBHandle(IntPtr hDeviceHandle, ref IntPtr h_WinUSBHandle);

        [DllImport("USBTalk.dll", EntryPoint = "GetUSBDeviceSpeed", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool GetUSBDeviceSpeed(IntPtr hWinUSBHandle, ref char pDeviceSpeed);

        [DllImport("USBTalk.dll", EntryPoint = "QueryDeviceEndpoints", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool QueryDeviceEndpoints(IntPtr hWinUSBHandle, ref char pipeInId, ref char pipeOutId);

        [DllImport("USBTalk.dll", EntryPoint = "SetWinUSBPolicy_timeout", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_timeout(IntPtr h_InterfaceHandle, char pID, ref uint timeoutValue);

        [DllImport("USBTalk.dll", EntryPoint = "SetWinUSBPolicy_stall", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_stall(IntPtr h_InterfaceHandle, char pID);

        [DllImport("USBTalk.dll", EntryPoint = "SetWinUSBPolicy_rawIO", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool SetWinUSBPolicy_rawIO(IntPtr h_InterfaceHandle, char pID);

        [DllImport("USBTalk.dll", EntryPoint = "WriteToBulkEndpoint", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool WriteToBulkEndpoint(IntPtr h_WinUSBHandle, char pID, [MarshalAs(UnmanagedType.LPArray)] short[] szBuffer, ref uint pcbWritten);

        /// <summary>
        /// Callers always request 64 and ignore the int result; the reply text arrives separately
        /// through the registered callback.
        /// </summary>
        [DllImport("USBTalk.dll", EntryPoint = "ReadFromBulkEndpoint", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int ReadFromBulkEndpoint(IntPtr h_WinUSBHandle, char rPID, ulong szRead);

        /// <summary>
        /// The managed name readespera maps to the entry point readEspera; every caller here starts
        /// a read only when it returns 0.
        /// </summary>
        [DllImport("USBTalk.dll", EntryPoint = "readEspera", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int readespera();

        [DllImport("USBTalk.dll", EntryPoint = "SetupCallback", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        static extern int SetupCallback(CallbackDef callback);

        string netName;
        /// <summary>
        /// Only stores the string; nothing in this class reads it.
        /// </summary>
        public string NetName { get => netName; set => netName = value; }

        /// <summary>
        /// Add and remove swap the delegate with a CompareExchange loop. If another thread changes
        /// messageReceived between the snapshot and the swap, the exchange fails and the combine or
        /// remove is retried on the new value.
        /// </summary>
        public event USBMessageReceivedHandler USBMessageReceived
        {
            add
            {
                USBMessageReceivedHandler previousHandler;

                do
                {
                    previousHandler = this.messageReceived;
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.messageReceived, (USBMessageReceivedHandler)System.Delegate.Combine(previousHandler, value), previousHandler) != previousHandler);
            }
            remove
            {
                USBMessageReceivedHandler previousHandler;

                do
                {
                    previousHandler = this.messageReceived;
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.messageReceived, (USBMessageReceivedHandler)System.Delegate.Remove(previousHandler, value), previousHandler) != previousHandler);
            }
        }

        /// <summary>
        /// The handle argument is not stored. Device setup happens lazily in InitUSB on the first
        /// send.
        /// </summary>
        public USBInterface(EventLog eventLog, IntPtr handle)
        {
            _eventLog = eventLog;
        }

        /// <summary>
        /// This and the next three filter methods have empty bodies, so calling them changes
        /// nothing.
        /// </summary>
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
        /// Reply callback. Text not starting with "d" has its last two characters moved to the
        /// front, e.g. "abcdXY" becomes "XYabcd". A reply shorter than two characters is passed on
        /// as it came.
        /// </summary>
        public int getReadData(int size, string buffer)
        {
            // Works on a copy so the reordering never touches the string handed over by the native
            // side.
            clBuffer = string.Copy(buffer);
            string lastTwo;
            // Replies beginning with "d" skip the reordering and are passed on unchanged.
            if (!clBuffer.StartsWith("d") && clBuffer.Length >= 2)
            {
                lastTwo = clBuffer.Substring(clBuffer.Length - 2, 2);
                clBuffer = lastTwo + clBuffer;
                // The prefixed text ends with the same two characters that were copied to the
                // front, so removing the last two restores the original length.
                clBuffer = clBuffer.Remove(clBuffer.Length - 2, 2);
            }
            bufSize = size;

            // Handlers run synchronously on whichever thread the native DLL uses to call back.
            if (messageReceived != null)
                messageReceived(clBuffer);

            // The size received is handed back to the native caller unchanged.
            return size;
        }

        /// <summary>
        /// Does nothing while a device handle is held; clearing hDeviceHandle_Eltevel forces full
        /// setup on the next call. Each step runs only if the one before it succeeded.
        /// </summary>
        void InitUSB()
        {
            try
            {
                if (hDeviceHandle_Eltevel == IntPtr.Zero)
                {
                    bool status_Eltevel = false;

                    status_Eltevel = GetDeviceHandle(ref hDeviceHandle_Eltevel);
                    if (status_Eltevel)
                    {
                        status_Eltevel = GetWinUSBHandle(hDeviceHandle_Eltevel, ref hWinUSBHandle_Eltevel);
                        if (status_Eltevel)
                        {
                            status_Eltevel = GetUSBDeviceSpeed(hWinUSBHandle_Eltevel, ref speedDev_Eltevel);
                            if (status_Eltevel)
                            {
                                status_Eltevel = QueryDeviceEndpoints(hWinUSBHandle_Eltevel, ref pipeInId_Eltevel, ref pipeOutId_Eltevel);
                                if (status_Eltevel)
                                {
                                    // All three policies are set on the out pipe only; the in pipe
                                    // keeps its defaults.
                                    status_Eltevel = SetWinUSBPolicy_timeout(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, ref timeoutValue);
                                    if (status_Eltevel)
                                    {
                                        SetWinUSBPolicy_stall(hWinUSBHandle_Eltevel, pipeOutId_Eltevel);
                                        if (status_Eltevel)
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
                    // This point is reached once the endpoint query succeeds, whatever the policy
                    // calls return. The four earlier failures return before the callback is
                    // registered.
                    callback = getReadData;
                    SetupCallback(callback);
                }
            }
            catch (Exception error)
            {
                // Exceptions, such as a missing USBTalk.dll, are logged and swallowed, so the
                // caller carries on with whatever handles are already set.
                _eventLog.WriteEntry("Error: InitUSB: " + error.Message);
            }
        }

        /// <summary>
        /// Tries the write up to 5 times and runs setup again between tries; a write that reports
        /// fewer than 64 bytes counts as failed. It spins until more than 20 ms have passed since
        /// the write.
        /// </summary>
        public void SendDataToUSB(short[] data, int NumberOfMessages)
        {
            sw.Reset();
            try
            {               
                int attempt;
                for (attempt = 0; attempt < 5; attempt++)
                {
                    // On the first attempt this usually returns at once. It rebuilds the handles
                    // only after a failed attempt has cleared the device handle.
                    InitUSB();
                    // For example, the native side reports 64: status stays true and the loop
                    // breaks. If it reports 32, the attempt counts as failed and the handles are
                    // rebuilt for the next try.
                    bool status_Eltevel = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, data, ref bWritten);
                    if (bWritten != 64)
                        status_Eltevel = false;
                    // Restored before the next write, so every attempt starts by passing 64.
                    bWritten = 64;
                    if (!status_Eltevel)
                        hDeviceHandle_Eltevel = IntPtr.Zero;
                    else
                        break;
                }
                // Starts even if all five attempts failed; the read request below still goes out.
                sw.Start();

                if (readespera() == 0) 
                { 
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64); 
                }
            }
            catch (Exception error)
            {
                _eventLog.WriteEntry("Error: SendDataToUSB: " + error.Message);
                // Started here as well, so that the wait below can still end after an exception.
                sw.Start();
            }
            // ElapsedMilliseconds is a whole number, so the loop exits at 21. Each call therefore
            // blocks the calling thread for at least 21 ms from the write.
            while (sw.ElapsedMilliseconds <= 20) { }
            sw.Stop();
        }

        /// <summary>
        /// Writes each packet in list order and waits delay milliseconds after each one. A write
        /// reporting zero bytes abandons the rest of the batch. A single read request follows the
        /// last packet.
        /// </summary>
        public void SendPacketDataToUSB(List<CommandDataPacket> data, long delay) 
        {
            bool status_Eltevel = false;

            try
            {
                InitUSB();
                // If setup did not produce a device handle, nothing is sent and no read is
                // requested.
                if (hDeviceHandle_Eltevel == IntPtr.Zero)
                    return;
                foreach (CommandDataPacket packet in data)
                {
                    sw.Reset();

                    // Only the first Length elements of Data are copied and sent. For example,
                    // Length 3 sends Data[0..2]. Length 0 sends the whole Data array with the
                    // count left at 64.
                    if (packet.Length != 0)
                    {
                        short[] array = new short[packet.Length];

                        for (int x = 0; x < packet.Length; x++)
                        {
                            array[x] = packet.Data[x];
                        }

                        // The byte count is set to the copied length for this write and reset to
                        // 64 after the zero check, so other senders still expect 64.
                        bWritten = Convert.ToUInt32(array.Length);
                        status_Eltevel = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, array, ref bWritten);
                    }
                    else
                    {
                        status_Eltevel = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, packet.Data, ref bWritten);
                    }

                    sw.Start();

                    // A failed write clears the device handle, but the loop still goes on with the
                    // next packet using the existing WinUSB handle.
                    if (!status_Eltevel)
                        hDeviceHandle_Eltevel = IntPtr.Zero;
                    // A zero count resets the byte count, forces full setup right away and returns
                    // without the final read.
                    if(bWritten==0)
                    {
                        bWritten = 64;
                        hDeviceHandle_Eltevel=IntPtr.Zero;
                        InitUSB();
                        return;
                    }
                    bWritten = 64;
                    // Compared with <, so a delay of 5 exits at 5 ms, and a delay of 0 or less
                    // does not wait at all.
                    while (sw.ElapsedMilliseconds < delay) { }
                    sw.Stop();
                }

                // A single read request covers the whole batch, after the last packet's wait.
                if (readespera() == 0)
                {
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
                }
            }
            catch (Exception error)
            {
                _eventLog.WriteEntry("Error: SendPacketDataToUSB: " + error.Message);
            }
        }

        /// <summary>
        /// Uses the handles as they stand, without calling InitUSB first. A failed write only
        /// clears the device handle, so setup waits until another method calls InitUSB.
        /// </summary>
        public void SendOnePacketDataToUSB(CommandDataPacket data, long delay)
        {
            bool status_Eltevel = false;
            sw.Reset();
            try
            {
                if (data.Length != 0)
                {
                    short[] array = new short[data.Length];

                    for (int x = 0; x < data.Length; x++)
                    {
                        array[x] = data.Data[x];
                    }

                    bWritten = Convert.ToUInt32(array.Length);
                    status_Eltevel = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, array, ref bWritten);
                }
                else
                {
                    status_Eltevel = WriteToBulkEndpoint(hWinUSBHandle_Eltevel, pipeOutId_Eltevel, data.Data, ref bWritten);
                }
                // Reset whatever the write reported; this method does not use the count to judge
                // failure.
                bWritten = 64;

                sw.Start();                

                if (!status_Eltevel)
                    hDeviceHandle_Eltevel = IntPtr.Zero;
                
                // Unlike the batch sender, the read is requested before the wait and even after a
                // failed write. Time spent here counts toward the delay.
                if (readespera() == 0)
                {
                    ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
                }
                while (sw.ElapsedMilliseconds < delay) { }
                sw.Stop();
            }
            catch (Exception error)
            {
                _eventLog.WriteEntry("Error: SendOnePacketDataToUSB: " + error.Message);
            }
        }

        /// <summary>
        /// Requests a 64-byte read with no write, no setup and no pacing.
        /// </summary>
        public void PerformRead()
        {
            if (readespera() == 0)
            {
                ReadFromBulkEndpoint(hWinUSBHandle_Eltevel, pipeInId_Eltevel, 64);
            }
        }

        /// <summary>
        /// Connect, Disconnect, DeviceNotification and this ReadFromBulkEndpoint overload have
        /// empty bodies.
        /// </summary>
        public void Connect() { }

        public void Disconnect() { }

        public void DeviceNotification(System.Windows.Forms.Message m) { }

        public void ReadFromBulkEndpoint(uint timeoutDelay) { }
    }
}
