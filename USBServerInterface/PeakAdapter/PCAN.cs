/*
 * Wraps a CAN client API: CanOpen registers a client, joins a named net, registers an ID range and
 * looks up the net's hardware, and CanClose undoes this. A 1 ms timer polls while the net is open.
 * Each poll drains incoming frames, and each frame is copied once for every filter it matches. The
 * batch goes to ReceiveMsg subscribers only when Enable is true. CanWrite sends a list of messages
 * one by one, 5 ms apart, and then clears that list. Handle fields hold 0xFF when unset, and
 * methods check for it before calling the API.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Timers;

namespace PeakAdapter
{
    internal class PCAN
    {
        /// <summary>
        /// Subscribers receive the class's own msgList instance, with one entry per
        /// frame-and-filter match.
        /// </summary>
        public delegate void CANEventHandler(object sender, List<CanAPI_Functions.CANRcvMsg> msg);
        /// <summary>
        /// The defaults register every ID from 0 to 0x1fffffff, the full 29-bit extended range. The
        /// timer starts here, but its handler does nothing until CanOpen sets isOpen.
        /// </summary>
        public PCAN()
        {
            Enable = false;
            ClientName = "PeakAdapterServer";
            NetName = "Test_Net";
            FilterFrom = 0;
            FilterTo = 0x1fffffff;
            MsgType = CanAPI_Functions.MSGTYPE_EXTENDED;

            //timer
            bufferTimer = new System.Timers.Timer(1);
            bufferTimer.Elapsed += new ElapsedEventHandler(bufferTimer_Elapsed);
            bufferTimer.Enabled = true;
        }

        #region Event波叫波洨
        
        public event CANEventHandler ReceiveMsg;

        /// <summary>
        /// A poll can fire on a thread-pool thread while an earlier one is still running. The
        /// isBusy check under the bufferTimer lock lets only one poll work at a time. An
        /// overlapping poll just returns.
        /// </summary>
        private void bufferTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                //cycle for received messages
                if (isOpen == false)
                    return;
                lock (bufferTimer)
                {
                    if (isBusy == true)
                        return;

                    isBusy = true;
                }

                err = 0;
                // Keeps reading until CAN_Read returns nonzero. That happens when the queue is
                // empty or on an error, so one poll drains all pending frames.
                while (err == 0)
                {
                    CanAPI_Functions.TCANMsg frame = new CanAPI_Functions.TCANMsg();
                    CanAPI_Functions.TCANTimestamp rcvTime = new CanAPI_Functions.TCANTimestamp();
                    byte hNet = 0xFF;
                    err = CanAPI_Functions.CAN_Read(m_hClient, ref frame, ref hNet, ref rcvTime);
                    if (err == 0)
                    {
                        lock (msgFilter)
                        {
                            foreach (var v in msgFilter)
                            {
                                // A filter matches when every bit set in it is also set in the ID.
                                // For example, filter 0x100 with ID 0x1F0 gives 0x100 & 0x1F0 =
                                // 0x100, a match. ID 0x0F0 gives 0, no match. A filter of 0
                                // matches every frame.
                                if ((v.filter & frame.ID) == v.filter)
                                {
                                    var msgRcv = new CanAPI_Functions.CANRcvMsg();
                                    msgRcv.hNet = hNet;
                                    msgRcv.msgbuff.ID = frame.ID;
                                    msgRcv.msgbuff.LEN = frame.LEN;
                                    msgRcv.msgbuff.MSGTYPE = frame.MSGTYPE;
                                    // Unpacks the 64-bit Data field little-endian, so Data[0] is
                                    // the lowest byte. This is the reverse of the packing in
                                    // CanWrite.
                                    msgRcv.msgbuff.Data[0] = (byte)frame.Data;
                                    msgRcv.msgbuff.Data[1] = (byte)(frame.Data >> 8);
                                    msgRcv.msgbuff.Data[2] = (byte)(frame.Data >> 16);
                                    msgRcv.msgbuff.Data[3] = (byte)(frame.Data >> 24);
                                    msgRcv.msgbuff.Data[4] = (byte)(frame.Data >> 32);
                                    msgRcv.msgbuff.Data[5] = (byte)(frame.Data >> 40);
                                    msgRcv.msgbuff.Data[6] = (byte)(frame.Data >> 48);
                                    msgRcv.msgbuff.Data[7] = (byte)(frame.Data >> 56);
                                    msgRcv.rcvtime = rcvTime;
                                    // Tags the copy with the handle of the filter that matched, so
                                    // a frame hitting filters of two handles is delivered once per
                                    // handle.
                                    msgRcv.handle = v.handle;
                                    lock(msgList)
                                        msgList.Add(msgRcv);
                                }
                            }  
                        }
                    }
                }

                // While Enable is false, received frames are dropped rather than kept.
                if (Enable == false)
                {
                    msgList.Clear();
                }
                else
                {
                    if (msgList.Count > 0)
                    {
                        if (this.ReceiveMsg != null)
                            this.ReceiveMsg(this, msgList);
                    }
                }
                isBusy = false;
            }
            catch 
            {
                // Any exception ends the poll but resets isBusy, so later timer ticks keep
                // polling.
                isBusy = false;
            }
        }

        #endregion

        #region 達Property達

        /// <summary>
        /// 0xFF is the "no handle" value that CanWrite, CanRegisterMsg and CanClose test against.
        /// </summary>
        private byte m_hNet = 0xFF;
        private UInt32 m_hWnd = 0xFF;
        private byte m_hClient = 0xFF;
        private byte m_hHw;
        private System.Timers.Timer bufferTimer;
        private bool isBusy = false;
        private List<CanAPI_Functions.CANRcvMsg> msgList = new List<CanAPI_Functions.CANRcvMsg>();
        private UInt32 err = 0;
        /// <summary>
        /// Set only after every step of CanOpen succeeds. It gates both the poll loop and CanWrite.
        /// </summary>
        private bool isOpen = false;
        private List<MsgFilter> msgFilter = new List<MsgFilter>();

        public string ClientName { get; set; }
        public string NetName { get; set; }
        public UInt32 FilterFrom { get; set; }
        public UInt32 FilterTo { get; set; }
        public byte MsgType { get; set; }
        public bool Enable { get; set; }


        #endregion

        #region Filter

        /// <summary>
        /// Removing from a List inside foreach would throw. So each pass removes one match, breaks
        /// out, and restarts the scan until a pass finds nothing.
        /// </summary>
        public void RemoveAllFilters(string handle)
        {
            lock (msgFilter)
            {
                bool isContinue = true;
                while (isContinue == true)
                {
                    isContinue = false;
                    foreach (var v in msgFilter)
                    {
                        if (v.handle == handle)
                        {
                            isContinue = true;
                            msgFilter.Remove(v);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only the first entry matching both handle and filter is removed. AddFilter allows
        /// duplicates, so others with the same pair stay.
        /// </summary>
        public void RemoveFilter(string handle, UInt32 filter)
        {
            lock (msgFilter)
            {
                foreach (var v in msgFilter)
                {
                    if (v.handle == handle && v.filter == filter)
                    {
                        msgFilter.Remove(v);
                        break;
                    }
                }
            }
        }
        public void AddFilter(string handle, UInt32 value)
        {
            lock (msgFilter)
            {
                var tmp = new MsgFilter(handle, value);
                msgFilter.Add(tmp);
            }
        }
        public void ClearAllFilter()
        {
            lock (msgFilter)
            {
                msgFilter.Clear();
            }
        }

        #endregion

        #region 達Client達

        /// <summary>
        /// Steps run in order: register client, connect to NetName, register the ID range, read the
        /// net's hardware. On a failed step, the steps already done are undone and the handles are
        /// reset to 0xFF, and the API error code is returned. An exception returns 5120.
        /// </summary>
        public UInt32 CanOpen()
        {
            UInt32 ret = 0;
            try
            {
                //Register a client
                ret = CanAPI_Functions.CAN_RegisterClient(ClientName, m_hWnd, ref m_hClient);
                if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                {
                    m_hClient = 0xFF;
                    return ret;
                }

                //Connect to a network
                ret = CanAPI_Functions.CAN_ConnectToNet(m_hClient, NetName, ref m_hNet);
                if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                {
                    CanAPI_Functions.CAN_RemoveClient(m_hClient);
                    m_hClient = 0xFF;
                    m_hNet = 0xFF;
                    return ret;
                }

                ret = CanRegisterMsg();
                if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                {
                    CanAPI_Functions.CAN_DisconnectFromNet(m_hClient, m_hNet);
                    CanAPI_Functions.CAN_RemoveClient(m_hClient);
                    m_hClient = 0xFF;
                    m_hNet = 0xFF;
                    return ret;
                }

                //Get hardware for network
                ret = CanAPI_Functions.CAN_GetNetParam(m_hNet, CanAPI_Functions.CAN_PARAM_NETHW, ref netHardware, 0);
                if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                {
                    CanAPI_Functions.CAN_DisconnectFromNet(m_hClient, m_hNet);
                    CanAPI_Functions.CAN_RemoveClient(m_hClient);
                    m_hClient = 0xFF;
                    m_hNet = 0xFF;
                    return ret;
                }
                else
                {
                    this.m_hHw = (byte)netHardware;
                    isOpen = true;
                    return CanAPI_Functions.nERRCODE_NOERROR;
                }
            }
            catch
            {
                return 5120;
            }
        }
        private UInt32 netHardware;

        /// <summary>
        /// Registers the range FilterFrom..FilterTo for MsgType on the current client and net. If
        /// either handle is still 0xFF, nothing is registered and no error is returned.
        /// </summary>
        public UInt32 CanRegisterMsg()
        {
            UInt32 ret = 0;
            try
            {
                CanAPI_Functions.TCANMsg fBuff = new CanAPI_Functions.TCANMsg();
                fBuff.ID = this.FilterFrom;
                fBuff.MSGTYPE = this.MsgType;

                CanAPI_Functions.TCANMsg tBuff = new CanAPI_Functions.TCANMsg();
                tBuff.ID = this.FilterTo;
                tBuff.MSGTYPE = this.MsgType;
                
                if (m_hClient != 0xFF)
                {
                    if (m_hNet != 0xFF)
                    {
                        ret = CanAPI_Functions.CAN_RegisterMsg(m_hClient, m_hNet, ref fBuff, ref tBuff);
                        if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                            return ret;
                    }
                }
                return CanAPI_Functions.nERRCODE_NOERROR;
            }
            catch
            {
                return 5120;
            }
        }
        
        /// <summary>
        /// Disconnects before removing the client, then resets all handles and isOpen. The timer
        /// keeps ticking but returns at once.
        /// </summary>
        public UInt32 CanClose()
        {
            try
            {
                if (m_hClient != 0xFF)
                {
                    if (m_hNet != 0xFF)
                        CanAPI_Functions.CAN_DisconnectFromNet(m_hClient, m_hNet);
                }
                m_hNet = 0xFF;
                if (m_hClient != 0xFF)
                    CanAPI_Functions.CAN_RemoveClient(m_hClient);
                m_hClient = 0xFF;
                m_hHw = 0xFF;
                isOpen = false;

                return CanAPI_Functions.nERRCODE_NOERROR;
            }
            catch
            {
                return 5120;
            }
        }

        /// <summary>
        /// The client is reset only when registered. The hardware reset always runs, even while
        /// m_hHw is still 0xFF after CanClose.
        /// </summary>
        public UInt32 CanReset()
        {
            try
            {
                if (m_hClient != 0xFF)
                    CanAPI_Functions.CAN_ResetClient(m_hClient);
                // m_hHw is set by CanOpen from the net's hardware parameter.
                CanAPI_Functions.CAN_ResetHardware(m_hHw);

                return CanAPI_Functions.nERRCODE_NOERROR;
            }
            catch
            {
                return 5120;
            }
        }

        public byte GetClientHnd()
        {
            return this.m_hClient;
        }

        public UInt32 CanGetStatus()
        {
            try
            {
                return CanAPI_Functions.CAN_Status(this.m_hHw);
            }
            catch
            {
                return 5120;
            }
        }

        /// <summary>
        /// Returns only the millisecond part of the API timestamp. An exception returns 5120.
        /// </summary>
        public UInt32 CanGetSystemTime()
        {
            try
            {
                CanAPI_Functions.TCANTimestamp time = new CanAPI_Functions.TCANTimestamp();
                CanAPI_Functions.CAN_GetSystemTime(ref time);

                return time.millis;
            }
            catch
            {
                return 5120;
            }
        }

        /// <summary>
        /// Returns CAN_ERR_ILLNET when the net is not open, and no error for an empty list.
        /// Otherwise each message is sent in order, and the caller's list is cleared on success, on
        /// a write error and on an exception. The lock is on the list object, so other code must
        /// lock the same list to add to it safely.
        /// </summary>
        public UInt32 CanWrite(List<CanAPI_Functions.CANMsg> msg)
        {
            UInt32 ret = 0;
            try
            {
                if (isOpen == false)
                    return CanAPI_Functions.CAN_ERR_ILLNET;

                if (msg.Count == 0)
                    return CanAPI_Functions.nERRCODE_NOERROR;

                lock (msg)
                {
                    foreach (var v in msg)
                    {
                        CanAPI_Functions.TCANMsg frame = new CanAPI_Functions.TCANMsg();
                        CanAPI_Functions.TCANTimestamp stamp = new CanAPI_Functions.TCANTimestamp();

                        frame.ID = v.ID;
                        frame.LEN = v.LEN;
                        frame.MSGTYPE = v.MSGTYPE;
                        // Packs the eight data bytes little-endian into one 64-bit value. For
                        // example, Data[0]=0x11 and Data[1]=0x22, with the rest 0, give 0x2211.
                        frame.Data = (UInt64)v.Data[0] + ((UInt64)v.Data[1] << 8) + ((UInt64)v.Data[2] << 16)
                            + ((UInt64)v.Data[3] << 24) + ((UInt64)v.Data[4] << 32) + ((UInt64)v.Data[5] << 40)
                            + ((UInt64)v.Data[6] << 48) + ((UInt64)v.Data[7] << 56);

                        //send msg via CAN
                        if (m_hClient != 0xFF)
                        {
                            if (m_hNet != 0xFF)
                                ret = CanAPI_Functions.CAN_Write(m_hClient, m_hNet, ref frame, ref stamp);
                        }

                        // On the first failed write, the remaining messages are discarded along
                        // with the sent ones, and the API error code is returned.
                        if (ret != CanAPI_Functions.nERRCODE_NOERROR)
                        {
                            msg.Clear();
                            return ret;
                        }

                        //使用stopwatch來計算時間
                        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                        // Spins rather than sleeping, so the gap between frames stays close to 5
                        // ms instead of depending on timer resolution. The calling thread is kept
                        // busy the whole time.
                        sw.Start();
                        //transfer cycle is 5ms
                        while (sw.ElapsedMilliseconds < 5)
                        {
                        }
                        sw.Stop();

                    }
                    msg.Clear();
                }
                return CanAPI_Functions.nERRCODE_NOERROR;

            }
            catch
            {
                lock (msg)
                {
                    msg.Clear();
                }
                return 5120;
            }
        }


        #endregion
    }
}
