/*
 * Adapts a PCAN CAN-bus object to the IServer interface. Outgoing frames arrive as arrays of
 * shorts, are unpacked into CAN messages, and are written in one batch. Received frames are turned
 * back into hex text and raised through USBMessageReceived. Connect opens the channel named by
 * NetName and marks it enabled only when the open returns 0. Setting NetName while the channel is
 * enabled closes and reopens it. Dispose disables and closes the channel and detaches the receive
 * handler that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PeakAdapter;
using System.Windows.Forms;

namespace USBServerInterface
{
    class PeakAdapterUSBInterface : IServer,IDisposable
    {
        PeakAdapter.PCAN mPcan = new PeakAdapter.PCAN();

        #region IServer Members

        string _NetName = "";
        public string NetName
        {
            get
            {
                return _NetName;
            }
            set
            {
                _NetName = value;
                // A reopen happens only when a channel is already enabled. Otherwise the new name
                // just waits for the next Connect.
                if (mPcan.Enable == true)
                {
                    Disconnect();
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

                    sw.Start();
                    // Spins on the stopwatch for 500 ms instead of sleeping, so the calling thread
                    // stays busy between the close and the reopen.
                    while (sw.ElapsedMilliseconds < 500)
                    { }
                    sw.Stop();

                    Connect();
                }


            }
        }

        public void RemoveAllFilters(string handle)
        {
            mPcan.RemoveAllFilters(handle);
        }

        public void AddFilters(string handle, uint filter)
        {
            mPcan.AddFilter(handle, filter);
        }

        public void ClearFilters()
        {
            mPcan.ClearAllFilter();
        }

        public void RemoveFilter(string handle, uint filter)
        {
            mPcan.RemoveFilter(handle, filter);
        }

        #endregion

        public PeakAdapterUSBInterface(EventLog eventLog, IntPtr handle)
        {
            mPcan.ReceiveMsg += new PCAN.CANEventHandler(mPcan_ReceiveMsg);
        }

        public void Dispose()
        {
            mPcan.Enable = false;
            mPcan.CanClose();
            mPcan.ReceiveMsg -= new PCAN.CANEventHandler(mPcan_ReceiveMsg);
        }
        #region IServer Members

        /// <summary>
        /// Builds one hex record per received frame and raises it on its own. All 8 data bytes are
        /// written whatever LEN says. For example, ID 0x123 becomes "00000123" and LEN 8 becomes
        /// "08".
        /// </summary>
        void mPcan_ReceiveMsg(object sender, List<PeakAdapter.CanAPI_Functions.CANRcvMsg> msg)
        {
            string str = "";
            // The loop and the final Clear run under a lock on the list. Any other code that locks
            // the same list cannot add a frame between the two and lose it.
            lock (msg)
            {
                foreach (PeakAdapter.CanAPI_Functions.CANRcvMsg m in msg)
                {
                    str = 0xd4.ToString("X2") + 0x02.ToString("X2") + 0x13.ToString("X2");
                    str += "01010028";//No.of CAN message bytes in ASCII Hex

                    str = str + 0x12.ToString("X2") + 0x01.ToString("X2");//Header Type-1,18 msg type
                    string id = m.msgbuff.ID.ToString("X8");
                    str = str + id + m.msgbuff.LEN.ToString("X2") + m.msgbuff.MSGTYPE.ToString("X2");
                    for (int i = 0; i < 8; i++)
                    {
                        str += m.msgbuff.Data[i].ToString("X2");
                    }

                    str += m.rcvtime.millis.ToString("X8");
                    str += m.rcvtime.millis_overflow.ToString("X4");
                    str += m.rcvtime.micros.ToString("X4");

                    str += m.handle;//Handle was read
                    str += "1234";//Read OK

                    if (USBMessageReceived != null)
                        USBMessageReceived(str);
                    // The string is reset so the next frame starts a new record.
                    str = "";
                }
                msg.Clear();
            }
        }

        public void Connect()
        {
            uint state;

            // With no name set, nothing is opened and Enable keeps its current value.
            if (_NetName == "")
                return;
            mPcan.NetName = _NetName;
                state = mPcan.CanOpen();
                // CanOpen returning 0 counts as success. Any other value leaves the channel
                // disabled.
                if (state == 0)
                    mPcan.Enable = true;
                else
                    mPcan.Enable = false;
        }
        public void Disconnect()
        {
            mPcan.Enable = false;
            mPcan.CanClose();
        }

        /// <summary>
        /// Reads records of 16 shorts starting at index 8. The last index read is 16 ×
        /// NumberOfMessages + 6, so data must be at least one longer than that.
        /// </summary>
        public void SendDataToUSB(short[] data, int NumberOfMessages)
        {
            int j = 8;
            List<PeakAdapter.CanAPI_Functions.CANMsg> frames=new List<PeakAdapter.CanAPI_Functions.CANMsg>();
            for (int i = 0; i < NumberOfMessages; i++)
            {
                PeakAdapter.CanAPI_Functions.CANMsg msg = new PeakAdapter.CanAPI_Functions.CANMsg();
                // The ID is built big-endian from offsets 1 to 4 of the record. For example, 0x01,
                // 0x02, 0x03, 0x04 give 0x01020304. The values are added, not masked, so each
                // short must hold 0 to 255 for this to work.
                msg.ID = (UInt32)((data[j + 1] << 24) + (data[j + 2] << 16) + (data[j + 3] << 8) + (data[j + 4]));
                msg.LEN = (byte)data[j + 5];
                msg.MSGTYPE = (byte)data[j + 6];
                msg.Data[0] = (byte)data[j + 7];
                msg.Data[1] = (byte)data[j + 8];
                msg.Data[2] = (byte)data[j + 9];
                msg.Data[3] = (byte)data[j + 10];
                msg.Data[4] = (byte)data[j + 11];
                msg.Data[5] = (byte)data[j + 12];
                msg.Data[6] = (byte)data[j + 13];
                msg.Data[7] = (byte)data[j + 14];
                frames.Add(msg);
                // Offsets 0 and 15 of each record are skipped. For example, the second frame
                // starts reading its ID at data[25].
                j += 16;
            }
            mPcan.CanWrite(frames);
        }

        public event USBMessageReceivedHandler USBMessageReceived;

        #endregion
        #region IServer Members


        public void SendPacketDataToUSB(System.Collections.Generic.List<VallaTor.CommandDataPacket> data, long delay)
        {
            
        }

        #endregion

        #region IServer Members


        public void SendOnePacketDataToUSB(VallaTor.CommandDataPacket data, long delay)
        {
            
        }
        #endregion

        #region IServer Members


        public void ReadFromBulkEndpoint(uint timeoutDelay)
        {
        }

        #endregion

        #region IServer Members


        public void DeviceNotification(Message m)
        {
            
        }

        #endregion
    }
}
