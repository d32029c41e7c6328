/*
 * Writes short arrays to a USB device through IUSB64Type bulk transfers and, when readEspera
 * reports a reply, starts an asynchronous read whose completion hex-encodes the buffer and raises
 * USBMessageReceived. The constructor picks the implementation and runs Init, which stores the
 * speed and pipe ids in fields that the send methods read later. Send methods run Init again when
 * deviceDetected is false, sleep 2 ms after each write and pace themselves with a shared
 * Stopwatch. Exceptions in the send, read and notification methods are written to the event log
 * instead of propagating.
 */
using USB64Talk;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace USBServerInterface
{
    /// <summary>
    /// IServer that works through IUSB64Type; type 1 selects WaveMakerUSB64Interface and any other
    /// value selects USB64Interface.
    /// </summary>
    public class USB64MainClass : IServer
    {
        /// <summary>
        /// 64 bytes is both the read buffer size and the value the write byte count is reset to
        /// before and after each write.
        /// </summary>
        private const int VID_MAX_PACKET_SIZE_EPBULK = 64;

        /// <summary>
        /// Matches IUSB64Type.ReadViaBulkTransfer so BeginInvoke can run it asynchronously; its ref
        /// results come back through EndInvoke.
        /// </summary>
        private delegate void ReadFromDeviceDelegate(byte pipeId, uint bufferLength, ref byte[] Buffer, ref uint Length, uint readTimeoutDelay, ref bool success);
        /// <summary>
        /// Set once in the constructor; every device call in this class goes through this
        /// reference.
        /// </summary>
        IUSB64Type device;
        /// <summary>
        /// The handle from the constructor, passed both to InitializeDLL and as the handle argument
        /// of every bulk write.
        /// </summary>
        IntPtr handleValue;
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

        EventLog _eventLog = new EventLog();
        public USB64MainClass(EventLog eventLog, IntPtr handle, int type)
        {
            if(type==1)
                device = new WaveMakerUSB64Interface();
            else
                device = new USB64Interface();

            _eventLog = eventLog;
            handleValue = handle;
            // Runs in the constructor, so building the object touches the device straight away.
            Init();
        }

        /// <summary>
        /// Stops at the first step that fails and returns false; callers in this class ignore the
        /// returned bool.
        /// </summary>
        private bool Init()
        {
            if (device.deviceDetected())
            {
                bool res = device.InitializeDLL(handleValue);
                if (res)
                {
                    res = device.GetUSBDeviceSpeed(speeddev_eltevel);
                    if (res)
                    {
                        speedDev_Eltevel = (char)speeddev_eltevel[0];

                        // The pipe ids are taken from the arrays even when the query fails.
                        res = device.QueryDeviceEndpoints(ref pipeIn, ref pipeOut);

                        // pipeOutId_Eltevel is the pipe every send writes to; it stays '\0' until
                        // Init reaches this line.
                        pipeInId_Eltevel = (char)pipeIn[0];
                        pipeOutId_Eltevel = (char)pipeOut[0];

                        return res;
                    }
                    else
                    {
                        return res;
                    }
                }
                else
                {
                    return res;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Async completion, running on a thread-pool thread. The delegate comes back through
        /// AsyncState and EndInvoke fills locals, so overlapping reads keep their own results.
        /// </summary>
        void GetReceivedData(IAsyncResult ar)
        {
            try
            {
                ReadFromDeviceDelegate deleg = (ReadFromDeviceDelegate)ar.AsyncState;
                byte[] receivedDataBuffer = null;
                uint bytesRead = 0;
                bool success = false;
                deleg.EndInvoke(ref receivedDataBuffer, ref bytesRead, ref success, ar);
                // A read that reports no success raises nothing.
                if (ar.IsCompleted && success)
                {
                    // The whole buffer is hex-encoded, not just the bytes read: 64 bytes give 128
                    // lowercase hex characters, e.g. 0x0A becomes "0a".
                    StringBuilder sb = new StringBuilder(receivedDataBuffer.Length * 2);
                    foreach (byte b in receivedDataBuffer)
                        sb.AppendFormat("{0:x2}", b);

                    string clBuffer = sb.ToString();
                    // Handlers run on the thread-pool thread that completed the read.
                    if (USBMessageReceived != null)
                        USBMessageReceived(clBuffer);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: GetReceivedData: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a read of up to 64 bytes and returns at once; the result comes to
        /// GetReceivedData.
        /// </summary>
        public void ReadFromBulkEndpoint(uint timeoutDelay)
        {
            IAsyncResult ar = null;

            // The buffer the handler sees comes from EndInvoke, not from this local.
            byte[] dataIn = new byte[VID_MAX_PACKET_SIZE_EPBULK];
            UInt32 numBytesRead = 0;
            UInt32 bufferLength = VID_MAX_PACKET_SIZE_EPBULK;

            bool success = false;
            byte[] pipeInId = new byte[1], pipeOutId = new byte[1];
            // rfd is also passed as the async state, so GetReceivedData can call EndInvoke on the
            // same delegate.
            ReadFromDeviceDelegate rfd = new ReadFromDeviceDelegate(device.ReadViaBulkTransfer);
            try
            {
                // Only pipeInId[0] is used.
                device.QueryDeviceEndpoints(ref pipeInId, ref pipeOutId);
                ar = rfd.BeginInvoke(pipeInId[0], bufferLength, ref dataIn, ref numBytesRead, timeoutDelay, ref success, new AsyncCallback(GetReceivedData), rfd);
            }
            catch(Exception ex)
            {
                _eventLog.WriteEntry("Error: ReadFromBulkEndpoint: " + ex.Message);
            }
        }

        public void SendDataToUSB(short[] data, int NumberOfMessages)
        {
            // One-element array passed by ref to the write; it is set to 64 again afterwards so
            // the next call starts from the same count.
            uint[] bWritten = new uint[1];
            bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;

            // Reset stops and zeroes the shared stopwatch; the later Start marks the point from
            // which the 20 ms minimum is measured.
            sw.Reset();
            // Every short is cut to its low byte: 0x1234 becomes 0x34.
            byte[] modbuf = Array.ConvertAll(data, new Converter<short, byte>(Int16ToByte));

            try
            {
                // Init's result is not checked, so the write goes ahead with whatever pipe id is
                // stored.
                if (!device.deviceDetected())
                    Init();

                // The window handle from the constructor is what gets passed as the write handle.
                device.WriteToBulkEndpoint(handleValue, (byte)pipeOutId_Eltevel, ref modbuf, ref bWritten);

                bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;

                // TimeSpan ticks are 100 ns each, so 20000 ticks is 2 ms.
                System.Threading.Thread.Sleep(new TimeSpan(20000));

                sw.Start();
                // ReadFromBulkEndpoint returns at once, so the wait below does not include the
                // read itself.
                if (device.readEspera())
                {
                    ReadFromBulkEndpoint(20);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendDataToUSB: " + ex.Message);

                // Without this Start, an exception thrown before the earlier Start would leave the
                // reset stopwatch at 0 and the loop below would never end; Start on an already
                // running stopwatch keeps it running.
                sw.Start();
            }

            // The call lasts at least about 20 ms after the 2 ms sleep, e.g. about 22 ms in total
            // when the write itself is instant.
            while (sw.ElapsedMilliseconds <= 20) { }
            sw.Stop();
        }

        /// <summary>
        /// Plain narrowing cast, so values above 255 or below 0 wrap around.
        /// </summary>
        public byte Int16ToByte(short item)
        {
            return (byte)item;
        }
        /// <summary>
        /// delay is in milliseconds and is busy-waited after each packet, in addition to the 2 ms
        /// sleep.
        /// </summary>
        public void SendPacketDataToUSB(System.Collections.Generic.List<VallaTor.CommandDataPacket> data, long delay)
        {
            uint[] bWritten = new uint[1];
            bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;
            try
            {

                // Per packet: convert, write, sleep 2 ms, then busy-wait delay ms; only one read
                // is started, after the last packet, and an exception skips the remaining packets.
                foreach (VallaTor.CommandDataPacket pack in data)
                {
                    sw.Reset();
                    // All of Data is sent; pack.Length is not used here.
                    byte[] modbuf = Array.ConvertAll(pack.Data, new Converter<short, byte>(Int16ToByte)); 
                    if (!device.deviceDetected())
                        Init();

                    device.WriteToBulkEndpoint(handleValue, (byte)pipeOutId_Eltevel, ref modbuf, ref bWritten);
                    bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;
                    System.Threading.Thread.Sleep(new TimeSpan(20000));
                    sw.Start();
                    while (sw.ElapsedMilliseconds < delay) ;
                    sw.Stop();
                }
                if (device.readEspera())
                {
                    ReadFromBulkEndpoint(20);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendPacketDataToUSB: " + ex.Message);
            }

        }

        /// <summary>
        /// Here the read is started before the delay wait, so the delay overlaps the read instead
        /// of coming between the write and it.
        /// </summary>
        public void SendOnePacketDataToUSB(VallaTor.CommandDataPacket data, long delay)
        {
            uint[] bWritten = new uint[1];
            bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;
            sw.Reset();

            try
            {
  
                    byte[] modbuf = Array.ConvertAll(data.Data, new Converter<short, byte>(Int16ToByte)); 
                    if (!device.deviceDetected())
                        Init();

                    device.WriteToBulkEndpoint(handleValue, (byte)pipeOutId_Eltevel, ref modbuf, ref bWritten);
                    bWritten[0] = VID_MAX_PACKET_SIZE_EPBULK;
                    System.Threading.Thread.Sleep(new TimeSpan(20000));

                    sw.Start();

                if (device.readEspera())
                {
                    ReadFromBulkEndpoint(20);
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
        /// The message's WParam is narrowed to Int32 and passed after LParam, the order
        /// OnDeviceChange takes.
        /// </summary>
        public void DeviceNotification(Message m)
        {
            try
            {
                device.OnDeviceChange(m.LParam, m.WParam.ToInt32());
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: DeviceNotification: " + ex.Message);
            }
        }

        /// <summary>
        /// Connect, Disconnect and the filter methods have no effect for this device.
        /// </summary>
        public void Connect()
        {
        }
        public void Disconnect()
        {
        }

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
        #endregion

        /// <summary>
        /// The pipe ids are stored as chars and cast back to byte when writing.
        /// </summary>
        char pipeInId_Eltevel = '\0';
        char pipeOutId_Eltevel = '\0';
        char speedDev_Eltevel = '\0';
        /// <summary>
        /// One-element arrays that Init passes to the device calls; only element 0 is read
        /// afterwards.
        /// </summary>
        byte[] speeddev_eltevel = new byte[1], pipeIn = new byte[1], pipeOut = new byte[1];

        /// <summary>
        /// One stopwatch serves all send methods, and each of them resets it before use.
        /// </summary>
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
    }
}
