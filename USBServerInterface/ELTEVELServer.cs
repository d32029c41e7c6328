/*
 * Bridges named-pipe clients and a USB device. Pipe text is buffered until it ends in '|'. Each
 * piece is then decoded either as a "Server" command or by a plugin into commands, which are
 * packed into 64-short frames for the device. Device replies arrive as hex text, are split into
 * fixed-size records and decoded by plugins, and each result is either forwarded to pipe clients
 * or recorded as an ACK. Three timers share the flags _ack_packet, _xmitDataPacketInProcess and
 * _packetSendStatus: a 100 ms one sends queued OEMBD packets with ACK waits and retries, a 20 ms
 * one steps through multi-command lists, and a 500 ms one answers QueEmpty requests once sending
 * has stayed idle. StartService must run before pipe traffic, since it creates pipeserver.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.IO.Pipes;
using System.Windows.Forms;

using System.Diagnostics;
using VallaTor;
using VallaTor.Types;
using USB64Talk;
using USB64Wave;

namespace USBServerInterface
{
    public class ELTEVELServer : IDisposable
    {
        /// <summary>
        /// Created in StartService, so it is null until then.
        /// </summary>
        private USBServer pipeserver;
        /// <summary>
        /// Chosen by the constructor from the interface type; stays null for an unknown type.
        /// </summary>
        private IServer usb;
        /// <summary>
        /// 100 ms timer that moves staged OEMBD packets into the transmit list and drives their
        /// send, ACK wait and retry cycle.
        /// </summary>
        System.Timers.Timer timer;
        /// <summary>
        /// 500 ms timer that sends the ResponseRequest reply once the send status has stayed idle.
        /// </summary>
        System.Timers.Timer queTimer;
        /// <summary>
        /// 20 ms timer that walks multipacketList one command at a time; it is enabled only while
        /// such a list is pending.
        /// </summary>
        System.Timers.Timer multipacket_timer;
        string decodeProgress = "";
        /// <summary>
        /// Read from the ProtocolID app setting in StartService and written as byte 0 of every
        /// frame built by SendCommandToUSB.
        /// </summary>
        short protocolID = 0;
        /// <summary>
        /// Read from the DestAddr app setting and written as byte 1 of every frame.
        /// </summary>
        short destAddr = 0;
        /// <summary>
        /// Set when a plugin decodes an ACK_PACKET_DATA reply, and cleared by whichever timer uses
        /// that ACK to advance.
        /// </summary>
        private bool _ack_packet = false;
        /// <summary>
        /// Counts 100 ms ticks spent waiting for an ACK; reset on every send.
        /// </summary>
        int timer_cnt = 0;
        /// <summary>
        /// Counts resends of the current OEMBD packet; more than 2 abandons the whole transmit
        /// list.
        /// </summary>
        int retry_cnt = 0;
        /// <summary>
        /// Holds pipe text that has not yet been split, including a trailing piece with no closing
        /// '|'; guarded by _busyLock.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Guards sb in the pipe handler and the busy check in the multipacket timer.
        /// </summary>
        private object _busyLock = new object();
        /// <summary>
        /// Static, so every instance sees the same plugins; it is filled by LoadPlugins.
        /// </summary>
        public static PluginServices Plugins = new PluginServices();
        /// <summary>
        /// Empty means idle and "Sending" means busy; queTimer counts consecutive idle ticks from
        /// this value.
        /// </summary>
        private string _packetSendStatus = "";
        /// <summary>
        /// Set by a QueEmpty request or by the end of a multipacket run; while true, queTimer
        /// counts idle ticks.
        /// </summary>
        private bool _checkForQueEmpty = false;
        private int _queEmptyCntr = 0;
        /// <summary>
        /// True while timer_Elapsed runs; the pipe handler spins until it clears before framing new
        /// commands.
        /// </summary>
        bool isBusy = false;

        /// <summary>
        /// Staging list for OEMBD commands; PumpMultiPacketMsgToUSB adds to it and timer_Elapsed
        /// drains it.
        /// </summary>
        private List<CommandStructure> _packetListData = new List<CommandStructure>();
        /// <summary>
        /// Packets in flight, each Queued, Sent or Polled; cleared when none is Sent or Queued, or
        /// after too many retries.
        /// </summary>
        private List<CommandStructure> _packetListToTransmitData = new List<CommandStructure>();
        /// <summary>
        /// True while a sent packet awaits its ACK; both the 100 ms and 20 ms timers use it.
        /// </summary>
        private bool _xmitDataPacketInProcess = false;
        private int _ackCount = 0;
        List<CommandStructure> decodedCommands = new List<CommandStructure>();
        private EventLog _eventLog = new EventLog();
        /// <summary>
        /// Commands from one plugin call that produced more than one command; they are sent in
        /// order by multipacket_timer_Elapsed.
        /// </summary>
        List<CommandStructure> multipacketList = new List<CommandStructure>();
        /// <summary>
        /// Index into multipacketList of the command being sent or awaited.
        /// </summary>
        private int _multimsgcounter = 0;
        /// <summary>
        /// Counts 20 ms ticks waiting for a multipacket ACK; more than 250 ends the run with an
        /// error.
        /// </summary>
        private int timeout = 0;
        /// <summary>
        /// Guards against overlapping ticks, since System.Timers.Timer raises Elapsed on
        /// thread-pool threads.
        /// </summary>
        private bool _multipacketTimerBusy = false;
        private bool _queTimerBusy = false;
        private bool _usbMessageBusy = false;
        private bool _pipeMessageBusy = false;
        /// <summary>
        /// Picks which ResponseRequest reply queTimer sends: "FirmwareXferComplete", "error", or
        /// anything else for QueEmpty.
        /// </summary>
        private string _serverResponseCode = "";
        private bool disposed = false;


        /// <summary>
        /// An unknown interface type returns before any handler or timer is set up, leaving usb and
        /// all three timers null.
        /// </summary>
        public ELTEVELServer(System.Diagnostics.EventLog eventLog, USBInterfaceTypes type, IntPtr handle)
        {
            _eventLog = eventLog;
            if(type == USBInterfaceTypes.ELTEVEL) usb = new USB64MainClass(eventLog, handle, 0);
            else if (type == USBInterfaceTypes.WaveMaker) usb = new USB64MainClass(eventLog, handle, 1);
            else if (type == USBInterfaceTypes.PeakAdapter) usb = new PeakAdapterUSBInterface(eventLog, handle);
            else return;

            // Replies from the device are parsed by usb_USBMessageReceived, which needs the
            // plugins loaded on the next line.
            usb.USBMessageReceived += new USBMessageReceivedHandler(usb_USBMessageReceived);
            LoadPlugins();

            timer = new System.Timers.Timer(100);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);

            queTimer = new System.Timers.Timer(500);
            queTimer.Elapsed += new System.Timers.ElapsedEventHandler(queTimer_Elapsed);

            multipacket_timer = new System.Timers.Timer(20);
            multipacket_timer.Elapsed += new System.Timers.ElapsedEventHandler(multipacket_timer_Elapsed);
            // MultiControlMsg enables this timer when a multi-command list arrives, and the timer
            // turns itself off at the end of the list.
            multipacket_timer.Enabled = false;

            // These two run from construction on, before StartService has created pipeserver.
            timer.Enabled = true;
            queTimer.Enabled = true;
        }

        #region Dispose
        // Destructor (finalizer)
        ~ELTEVELServer()
        {
            // Since this is a finalizer, it means that the Dispose() method was not called
            // so we'll pass false to it
            Dispose(false);
        }

        public void Dispose()
        {
            // pass true as parameter since normal execution
            Dispose(true);

            // Since we've already cleaned up by calling Dispose, 
            //   tell the Garbage Collector to not bother calling the finalizer
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths unhook the event handlers and dispose the timers, and each null check lets an
        /// early-returning constructor be disposed. The disposed flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }

                if (pipeserver != null)
                {
                    pipeserver.MessageReceived -= new USBServer.MessageReceivedHandler(pipeserver_MessageReceived);
                    pipeserver.ClientListChanged -= new EventHandler(pipeserver_ClientListChanged);
                }
                if (usb != null) usb.USBMessageReceived -= new USBMessageReceivedHandler(usb_USBMessageReceived);
                if (timer != null) timer.Elapsed -= new System.Timers.ElapsedEventHandler(timer_Elapsed);
                if (multipacket_timer != null) multipacket_timer.Elapsed -= new System.Timers.ElapsedEventHandler(multipacket_timer_Elapsed);
                if (timer != null) timer.Dispose();
                if (queTimer != null) queTimer.Dispose();
                if (multipacket_timer != null) multipacket_timer.Dispose();
            }
            disposed = true;
        }
        #endregion

        /// <summary>
        /// Passes a window message to the USB interface; usb must exist, so this throws after a
        /// constructor that returned early.
        /// </summary>
        public void DeviceNotification(Message m)
        {
            usb.DeviceNotification(m);
        }

        /// <summary>
        /// A QueEmpty request, or the end of a multipacket run, arms this check. The reply goes out
        /// only after _packetSendStatus has been empty on four consecutive ticks (counter above 3,
        /// about two seconds at 500 ms). Any tick that sees "Sending" starts the count again, so
        /// the reply follows the last send activity.
        /// </summary>
        private void queTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_queTimerBusy)
                return;
            _queTimerBusy = true;
            if (_checkForQueEmpty)
            {
                if (_packetSendStatus == "")
                {
                    _queEmptyCntr++;
                }
                else
                {
                    _queEmptyCntr = 0;
                }

                if (_queEmptyCntr > 3)
                {
                    _checkForQueEmpty = false;
                    _queEmptyCntr = 0;

                    // Only one reply is sent for each armed check, and its text is chosen by the
                    // code left by the multipacket timer.
                    if (_serverResponseCode == "FirmwareXferComplete")
                        pipeserver.SendMessage(null, "Server:ResponseRequest,FirmwareXferComplete|", true);
                    else if (_serverResponseCode == "error")
                        pipeserver.SendMessage(null, "Server:ResponseRequest,error|", true);
                    else 
                        pipeserver.SendMessage(null, "Server:ResponseRequest,QueEmpty|", true);
                    // Cleared so that a later plain QueEmpty request gets the QueEmpty reply.
                    _serverResponseCode = "";
                }
            }
            _queTimerBusy = false;
        }

        private void usb_USBMessageReceived(string message)
        {
            if (message.Length == 0)
                return;
            // A message that arrives while one is still being parsed is dropped, not queued. Every
            // exit must clear _usbMessageBusy, or all later messages are dropped.
            if (_usbMessageBusy)
                return;
            _usbMessageBusy = true;

            // Each byte arrives as two hex characters. An odd-length message makes the last
            // Substring call throw, so it is logged and dropped, and a one-character message gives
            // an empty array.
            int[] response = new int[message.Length / 2];

            if(response.Length == 0)
            {
                _usbMessageBusy = false;
                return;
            }

            int x = 0;
            int i = 0;
            int k = 0;
            int l = 0;
            int recordLength = 0;
            

                try
                {
                    for (i = 0; i < message.Length; i += 2)
                    {
                        string hexPair = message.Substring(i, 2);
                        if (x < response.Length)
                            response[x] = int.Parse(hexPair, System.Globalization.NumberStyles.AllowHexSpecifier);
                        x++;
                    }
                    List<CommandStructure> list = new List<CommandStructure>();
                    // Bytes 5 and 6 hold the total frame length (high, low), with the same 7-byte
                    // header and 2-byte trailer that SendCommandToUSB builds, so the payload runs
                    // from byte 7 to the length minus 2. Example: 0x00,0x19 gives length 25 and
                    // payload bytes 7 to 22, which is 16 bytes. A length beyond the bytes received
                    // ends the payload at the last byte received.
                    for (k = 7; k < response[6] + (response[5] * 256) - 2 && k < response.Length; )
                    {
                        CommandStructure data = new CommandStructure();
                        // Records are 40 bytes when the first byte is the Peak adapter protocol
                        // ID, and 8 bytes otherwise.
                        if (response[0] == Command.PEAK_ADAPTER_PROTOCOL_ID) recordLength = 40;
                        else recordLength = 8;
                        for (l = 0; l < recordLength; l++)
                        {
                            // If the record buffer is shorter than the record length, the whole
                            // message is abandoned here.
                            if (data.USBData.Length == l)
                            {
                                _usbMessageBusy = false;
                                return;
                            }
                            // A record cut short by the end of the received bytes is still added,
                            // holding only the bytes that arrived.
                            if (k >= response.Length)
                            {
                                break;
                            }
                            data.USBData[l] = response[k];
                            k++;
                        }

                        list.Add(data);

                    }

                    // Each record goes to the plugins in order, and the first one whose
                    // DecodeUSBMsg returns non-null handles it; every branch below then breaks.
                    foreach (var item in list)
                    {
                        foreach (AvailablePlugin p in Plugins.AvailablePlugins)
                        {
                            if (p.Instance is IStandardHardware)
                            {
                                IStandardHardware ap = (IStandardHardware)p.Instance;
                                string msg = ap.DecodeUSBMsg(item);
                                if (msg != null)
                                {
                                    string status = "";
                                    // Bytes 24 to 39 as two-digit lowercase hex; an all-zero
                                    // status gives 32 '0' characters, which selects the branch
                                    // below.
                                    for (i = 24; i < 40; i++)
                                    {
                                        status = (status + item.USBData[i].ToString("x2"));
                                    }
                                    // ACK replies are not forwarded; they release whichever timer
                                    // is waiting on _ack_packet.
                                    if (msg.Contains("ACK_PACKET_DATA"))
                                    {
                                        _ack_packet = true;
                                        _ackCount++;
                                        break;
                                        
                                    }
                                    else if (status == "00000000000000000000000000000000")
                                    {
                                        // Send Acknowledge to client
                                        pipeserver.SendMessage(null, msg, true);
                                        break;
                                    }
                                    else if (status != "00000000000000000000000000000000")
                                    {
                                        // A non-zero status goes as the first argument and the
                                        // text gets a closing '|', unlike the all-zero case.
                                        pipeserver.SendMessage(status, msg+"|");
                                        break;
                                    }
                                    

                                }
                            }
                        }
                    }

                    _usbMessageBusy = false;
                }
                catch (Exception ex)
                {
                    // Any exception discards the rest of the message, and the busy flag is cleared
                    // so later messages are parsed.
                    _eventLog.WriteEntry("Error: usb_USBMessageReceived: " + ex.Message);
                    _usbMessageBusy = false;
                }
            
        }

        public void LoadPlugins()
        {
            // Searches the application's startup folder.
            Plugins.FindPlugins(Application.StartupPath);
        }

        /// <summary>
        /// Must run before pipe traffic. A missing Pipename, ProtocolID or DestAddr setting throws
        /// on ToString, and a non-numeric ID throws in Convert.ToInt16.
        /// </summary>
        public void StartService()
        {
            pipeserver = new USBServer(_eventLog);
            pipeserver.MessageReceived += new USBServer.MessageReceivedHandler(pipeserver_MessageReceived);

            pipeserver.ClientListChanged += new EventHandler(pipeserver_ClientListChanged);


            pipeserver.PipeName = System.Configuration.ConfigurationSettings.AppSettings["Pipename"].ToString();
            protocolID = Convert.ToInt16(System.Configuration.ConfigurationSettings.AppSettings["ProtocolID"].ToString());
            destAddr = Convert.ToInt16(System.Configuration.ConfigurationSettings.AppSettings["DestAddr"].ToString());

            // The NetName setting is used only when the USB interface has no name yet; a later
            // SetNetName command can replace it.
            if (usb.NetName == "")
                usb.NetName = System.Configuration.ConfigurationSettings.AppSettings["NetName"];
            // Started last, so handlers, pipe name and frame header values are in place before any
            // client connects.
            pipeserver.Start();
        }

        /// <summary>
        /// No clients clears filters and disconnects the device; exactly one client connects it.
        /// Two or more leave the connection as it is.
        /// </summary>
        void pipeserver_ClientListChanged(object sender, EventArgs e)
        {



            if (pipeserver.Clients != null)
            {
                // Check for connections otherwise turn off AAP Hardware
                if (pipeserver.Clients.Count == 0)
                {
                    usb.ClearFilters();
                    usb.Disconnect();
                }
                // Otherwise if there is only one person connected turn on AAP Hardware
                else if (pipeserver.Clients.Count == 1)
                {
                        usb.Connect();
                }
            }
        }

        /// <summary>
        /// Messages end in '|' and may arrive in pieces. For "A|B", end is false, que is ["A","B"],
        /// "B" stays in sb for the next call and que becomes ["A",""]. A lone "A" is only buffered,
        /// and "A|B|" yields ["A","B",""].
        /// </summary>
        void pipeserver_MessageReceived(Client client, string message)
        {
            bool end = false;
            try
            {
                
                string[] que;
                // Held from the append to the new sb, so text another client's thread appends
                // meanwhile is not lost.
                lock (_busyLock)
                {
                    sb.Append(message);

                    // Text is appended before this check, so a message arriving mid-processing
                    // stays in sb until the next message arrives.
                    if (_pipeMessageBusy)
                        return;
                    _pipeMessageBusy = true;

                    if (sb.ToString().EndsWith("|"))
                        end = true;
                    else
                        end = false;

                    que = sb.ToString().Split('|');

                    if (!end && que.Length == 1)
                    {
                        _pipeMessageBusy = false;
                        return;
                    }


                    sb = new StringBuilder();
                    if (!end)
                        sb.Append(que[que.Length - 1]);
                }


                if (!end)
                    que[que.Length - 1] = "";
                // Identical commands within one batch are decoded and sent only once.
                que = que.Distinct().ToArray();


                
                
                lock (decodedCommands)
                {
                    decodedCommands = DecodeMsg(que);
                    if (decodedCommands != null)
                    {
                        
                        // Waits for timer_Elapsed to finish before framing; DoEvents keeps window
                        // messages flowing during the wait.
                        while (isBusy)
                            Application.DoEvents();
                        PumpMultiPacketMsgToUSB(decodedCommands);
                    }
                }
                // The catch path also clears the flag, so a failed batch does not block later
                // messages.
                _pipeMessageBusy = false;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: pipeserver_MessageReceived: " + ex.Message);
                _pipeMessageBusy = false;
            }
        }

        public void StopService()
        {
            pipeserver.Stop();
        }

        /// <summary>
        /// Payload bytes per command type: Control 8, ChannelService 16, CCOW 16, and any other
        /// type 0. Example: two Control and one CCOW give 8+8+16 = 32.
        /// </summary>
        private int CountBytesInFullDataLoad(List<CommandStructure> data)
        {
            int bytes = 0;
            foreach (CommandStructure strc in data)
            {
                if (strc.Type == CommandType.Control) bytes += 8;
                if (strc.Type == CommandType.ChannelService) bytes += 16;
                if (strc.Type == CommandType.CCOW) bytes += 16;
            }
            return bytes;
        }

        /// <summary>
        /// The 100 ms timer is stopped during the call and restarted at the end on both the normal
        /// and the exception path. OEMBD commands move to the staging list for that timer, and the
        /// rest are packed into frames of at most 48 payload bytes.
        /// </summary>
        private void PumpMultiPacketMsgToUSB(List<CommandStructure> data)
        {

            try
            {
                timer.Enabled = false;
                List<CommandStructure> sendList = new List<CommandStructure>();
                lock (_packetListData)
                {
                    lock (data)
                    {
                        foreach (CommandStructure strc in data)
                        {
                            if (strc.Type == CommandType.OEMBDCommand)
                            {
                                _packetListData.Add(strc);
                            }
                        }
                        // Removes from data, for each staged entry, the first command whose Data
                        // compares equal with ==.
                        foreach (CommandStructure strc in _packetListData)
                        {
                            foreach (CommandStructure tstc in data)
                            {
                                if (tstc.Data == strc.Data)
                                {
                                    data.Remove(tstc);
                                    break;
                                }
                            }
                        }
                    }
                }



                // Builds one frame per pass while more than 48 bytes remain. Example: seven
                // Control commands (56 bytes) send six in a first frame, and the last one goes as
                // the final frame below.
                while (CountBytesInFullDataLoad(data) > 48)
                {
                    sendList = new List<CommandStructure>();
                    lock (data)
                    {
                        foreach (CommandStructure dt in data)
                        {
                            // A fresh copy holding only the field that matches its type is framed,
                            // and the source entry is marked for removal.
                            CommandStructure cmd = new CommandStructure();
                            if (!dt.FlagForDispose)
                            {
                                if (dt.Type == CommandType.Control)
                                {
                                    // Stops at the first command that does not fit, so commands
                                    // keep their order across frames.
                                    if (CountBytesInFullDataLoad(sendList) + 8 <= 48)
                                    {
                                        for (int x = 0; x < 8; x++) cmd.Data[x] = dt.Data[x];
                                        cmd.Type = CommandType.Control;
                                        sendList.Add(cmd);
                                        dt.FlagForDispose = true;
                                    }
                                    else break;
                                }
                                if (dt.Type == CommandType.ChannelService)
                                {
                                    if (CountBytesInFullDataLoad(sendList) + 16 <= 48)
                                    {
                                        for (int x = 0; x < 16; x++) cmd.ChannelConfig[x] = dt.ChannelConfig[x];
                                        cmd.Type = CommandType.ChannelService;
                                        sendList.Add(cmd);
                                        dt.FlagForDispose = true;
                                    }
                                    else break;
                                }
                                if (dt.Type == CommandType.CCOW)
                                {
                                    if (CountBytesInFullDataLoad(sendList) + 16 <= 48)
                                    {
                                        for (int x = 0; x < 16; x++) cmd.USBData[x] = dt.USBData[x];
                                        cmd.Type = CommandType.CCOW;
                                        sendList.Add(cmd);
                                        dt.FlagForDispose = true;
                                    }
                                    else break;
                                }
                            }
                        }
                        bool flag = true;
                        bool removedFlag = false;
                        // Removes one flagged entry per scan and then rescans, since a foreach
                        // cannot continue after the list changes.
                        while (flag)
                        {
                            removedFlag = false;
                            foreach (CommandStructure dt in data)
                            {
                                if (dt.FlagForDispose)
                                {
                                    data.Remove(dt);
                                    removedFlag = true;
                                    break;
                                }
                            }
                            if(!removedFlag) flag = false;
                            

                        }
                        SendCommandToUSB(sendList);
                        
                    }
                }
                // The remainder, 48 bytes or fewer, goes out as the last frame.
                if(data.Count > 0)
                {
                    lock (data)
                    {
                        SendCommandToUSB(data);
                    }
                }
                lock (data)
                {
                    // Empties the caller's list, which is decodedCommands in the pipe handler.
                    data.Clear();
                }
            }

            catch (Exception ex)
            {
                // After a failure isBusy is cleared and the status left as "Sending", so a
                // QueEmpty reply waits for the 100 ms timer to find the queue idle.
                isBusy = false;
                _packetSendStatus = "Sending";
                _eventLog.WriteEntry("Error: PumpMultiPacketMsgToUSB: " + ex.Message);
            }

            timer.Enabled = true;
        }

        /// <summary>
        /// Frame layout: protocol ID, destination, packet type 2, sequence 1 of 1, a two-byte
        /// length, the payload, then two 0xff bytes. Example: 48 payload bytes give length 57 (hi
        /// 0, lo 57), the payload fills indexes 7 to 54, and 0xff goes at 55 and 56, which fits the
        /// 64-short buffer.
        /// </summary>
        private void SendCommandToUSB(List<CommandStructure> list)
        {
            short length = Convert.ToInt16(CountBytesInFullDataLoad(list));
            // An empty list, or one with only zero-byte types, sends nothing.
            if (length == 0) return;
            
            short[] USB64_SendData = new short[64];

            // The length counts the 7 header bytes and the 2 trailer bytes along with the payload.
            short dataLenHi = Convert.ToInt16((length + 9) / 256);
            short dataLenLo = Convert.ToInt16((length + 9) & 0xff);
            USB64_SendData[0] = protocolID;
            USB64_SendData[1] = destAddr;
            USB64_SendData[2] = 2; // Packet type
            USB64_SendData[3] = 1; // Sequence #
            USB64_SendData[4] = 1; // Sequence Total
            USB64_SendData[5] = dataLenHi;
            USB64_SendData[6] = dataLenLo;
            int ptr = 7;
            foreach(CommandStructure strc in list)
            {
                if (strc.Type == CommandType.Control)
                {
                    for(int x = 0; x < 8; x++)
                    {
                        USB64_SendData[ptr] = strc.Data[x];
                        ptr++;
                    }
                }
                if (strc.Type == CommandType.ChannelService)
                {
                    for (int x = 0; x < 16; x++)
                    {
                        USB64_SendData[ptr] = strc.ChannelConfig[x];
                        ptr++;
                    }
                }
                if (strc.Type == CommandType.CCOW)
                {
                    for (int x = 0; x < 16; x++)
                    {
                        USB64_SendData[ptr] = (short)strc.USBData[x];
                        ptr++;
                    }
                }
            }

            USB64_SendData[ptr] = 0xff;
            ptr++;
            USB64_SendData[ptr] = 0xff;

            // The command count is passed along with the frame.
            usb.SendDataToUSB(USB64_SendData, list.Count);
            
        }

        

        /// <summary>
        /// Each item has the form "Target:Command,arg,...". Plugins are matched on the first comma
        /// field, not on the target. "Server" items are handled here first and then still offered
        /// to the plugins, and the commands returned are those from plugins that gave exactly one.
        /// </summary>
        private List<CommandStructure> DecodeMsg(string[] que)
        {
            // decodeProgress records how far decoding got, and it is written to the event log on
            // an exception.
            decodeProgress = "Start";
            List<CommandStructure> ret = new List<CommandStructure>();
            try
            {
                foreach (string value in que)
                {
                    decodeProgress = "foreach";
                    // Empty items, such as the "" left by a trailing '|', and items without ':'
                    // are skipped.
                    if (value != "" && value.Contains(':'))
                    {
                        string[] split = value.Split(':');
                        // More than one ':' stops the whole batch (break, not continue), so later
                        // items are not decoded.
                        if (split.Length > 2)
                            break;
                        decodeProgress = "foreach1";
                        // A command with no comma also stops the batch, so argument-less commands
                        // such as ClearFilters need a trailing comma.
                        if (!split[1].Contains(','))
                            break;
                        string[] partsplit = split[1].Split(',');
                        decodeProgress = "foreach2";
                        if (split[0] == "Server")
                        {
                            if (partsplit[0] == "Disconnect")
                            {
                                // Finds the client whose handle matches, removes its filters and
                                // disables its reader.
                                lock (pipeserver.Clients)
                                {
                                    foreach (Client client in pipeserver.Clients)
                                    {
                                        if (client.ClientHandle == partsplit[1].Trim())
                                        {
                                            usb.RemoveAllFilters(partsplit[1].Trim());
                                            client.Reader.Enable = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (partsplit[0] == "ResponseRequest")
                            {
                                decodeProgress = "foreach3";
                                if (partsplit[1] == "QueEmpty")
                                {
                                    // Sets the status to "Sending" before arming the idle check,
                                    // so the reply waits until the 100 ms timer finds the queue
                                    // idle and clears it.
                                    _packetSendStatus = "Sending";
                                    _checkForQueEmpty = true;
                                }
                            }

                            if (partsplit[0] == "AddFilter")
                            {
                                // The third field is a UInt32, as in "Server:AddFilter,h1,256". A
                                // missing field throws, so the batch ends and the commands decoded
                                // so far are returned.
                                usb.AddFilters(partsplit[1].Trim(), Convert.ToUInt32(partsplit[2].Trim()));
                            }


                            if (partsplit[0] == "RemoveAllFilters")
                            {
                                usb.RemoveAllFilters(partsplit[1].Trim());
                            }
                            if (partsplit[0] == "RemoveFilter")
                            {
                                usb.RemoveFilter(partsplit[1].Trim(), Convert.ToUInt32(partsplit[2].Trim()));
                            }
                            if (partsplit[0] == "ClearFilters")
                            {
                                usb.ClearFilters();
                            }
                            if (partsplit[0] == "SetNetName")
                            {
                                if (partsplit[1].Trim() != "")
                                    usb.NetName = partsplit[1].Trim();
                            }
                            if (partsplit[0] == "ClientHandle")
                            {
                                // Gives the handle to the first client that does not yet have one.
                                foreach (Client client in pipeserver.Clients)
                                {
                                    if (client.ClientHandle == "")
                                    {
                                        client.ClientHandle = partsplit[1].Trim();
                                        break;
                                    }
                                }
                            }
                        }
                        decodeProgress = "foreach4";
                        foreach (AvailablePlugin p in Plugins.AvailablePlugins)
                        {
                            decodeProgress = "foreach5";
                            if (p.Instance is IStandardHardware)
                            {
                                IStandardHardware ap = (IStandardHardware)p.Instance;
                                if (ap.ModuleName == partsplit[0])
                                {
                                    decodeProgress = "foreach6";
                                    // The plugin gets the full split, target and all.
                                    List<CommandStructure> resList = ap.CreateCommands(split);
                                    if (resList == null)
                                        break;
                                    // A single command joins the batch framed by
                                    // PumpMultiPacketMsgToUSB; several go to the multipacket timer
                                    // instead; null ends the plugin search for this item.
                                    if (resList.Count == 1)
                                    {
                                        foreach (CommandStructure strc in resList) ret.Add(strc);
                                    }
                                    else if (resList.Count > 1)
                                    {
                                        MultiControlMsg(resList);
                                    }
                                    
                                    break;
                                }
                            }
                        }
                    }


                }
                return ret;
            }
            catch (Exception ex)
            {
                // The progress marker shows the step that failed, and the commands decoded before
                // the failure are still returned.
                _eventLog.WriteEntry("Error: DecodeMsg: " + ex.Message + " : " + decodeProgress);
                return ret;
            }

        }

        /// <summary>
        /// An empty list leaves any pending multipacket run untouched.
        /// </summary>
        private void MultiControlMsg(List<CommandStructure> list)
        {
            if (list.Count > 0)
            {
                // Replaces any list still pending, with its ACK and in-process state.
                multipacketList = new List<CommandStructure>();
                _multimsgcounter = 0;
                _ack_packet = false;
                _xmitDataPacketInProcess = false;
                foreach (CommandStructure strc in list)
                    multipacketList.Add(strc);
                // Each following 20 ms tick sends or awaits one command of the list.
                multipacket_timer.Enabled = true;
            }
            list = new List<CommandStructure>();
        }

        /// <summary>
        /// Each tick does one of three things. When nothing is in flight it sends the next command,
        /// or finishes at the end of the list. When a command is in flight without an ACK it polls
        /// the bulk endpoint and counts toward the timeout. When an ACK has come for the command in
        /// flight it advances the index. Every return must clear _multipacketTimerBusy, or all
        /// later ticks exit at once.
        /// </summary>
        private void multipacket_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            // The check and set happen under the lock so two overlapping ticks cannot both pass.
            lock (_busyLock)
            {
                if (_multipacketTimerBusy)
                    return;
                _multipacketTimerBusy = true;
            }

            try
            {
                if (!_ack_packet && !_xmitDataPacketInProcess)
                {
                        if (_multimsgcounter < multipacketList.Count)
                        {
                            _packetSendStatus = "Sending";
                            if (_multimsgcounter > multipacketList.Count)
                            {
                                multipacket_timer.Enabled = false;
                                _ack_packet = false;
                                _xmitDataPacketInProcess = false;
                                timeout = 0;
                                _multimsgcounter = 0;

                                _multipacketTimerBusy = false;
                                return;
                            }
                            CommandStructure dtBase = multipacketList[_multimsgcounter];
                            // A command that needs no response is sent and the index advanced at
                            // once; the next command goes out on the next tick, 20 ms later.
                            if (!dtBase.WaitForResponse)
                            {
                                _ack_packet = false;
                                _xmitDataPacketInProcess = false;
                                if (dtBase.CommandPackets.Count > 1)
                                    usb.SendPacketDataToUSB(dtBase.CommandPackets, 20);
                                else
                                    foreach (CommandDataPacket dt in dtBase.CommandPackets)
                                        usb.SendOnePacketDataToUSB(dt, 0);
                                _multimsgcounter++;
                            }
                            else
                            {
                                timeout = 0;
                                // Cleared before sending: the ACK may come back before the send returns.
                                _ack_packet = false;
                                if (dtBase.CommandPackets.Count > 1)
                                    usb.SendPacketDataToUSB(dtBase.CommandPackets, 20);
                                else
                                    foreach (CommandDataPacket dt in dtBase.CommandPackets)
                                        usb.SendOnePacketDataToUSB(dt, 0);
                                // From here the next ticks take the polling branch until the ACK
                                // arrives or the timeout passes.
                                _xmitDataPacketInProcess = true;
                            }
                        }
                        else
                        {
                            // End of list: the run stops, the status goes idle and queTimer is
                            // armed to send FirmwareXferComplete.
                            _multimsgcounter = 0;
                            multipacketList = new List<CommandStructure>();
                            multipacket_timer.Enabled = false;
                            timeout = 0;
                            _packetSendStatus = "";
                            _multipacketTimerBusy = false;
                            _serverResponseCode = "FirmwareXferComplete";
                            _checkForQueEmpty = true;
                            return;
                        }
                        
                }
                else
                {
                    if (!_ack_packet && _xmitDataPacketInProcess)
                    {
                        // The bulk endpoint is read on each waiting tick. More than 250 ticks,
                        // about 5 seconds at 20 ms, abandons the run.
                        usb.ReadFromBulkEndpoint(20);
                        timeout++;
                        if (timeout > 250)
                        {
                            // Moves the index past the end and reports "error" through queTimer.
                            _multimsgcounter = multipacketList.Count+1;
                            _serverResponseCode = "error";
                            _checkForQueEmpty = true;
                            _ack_packet = false;
                            _xmitDataPacketInProcess = false;
                            timeout = 0;
                            multipacket_timer.Enabled = false;
                            _multipacketTimerBusy = false;
                            _packetSendStatus = "";
                            return;
                        }
                    }
                    else
                    {
                        // With the ACK in, the next tick takes the send branch for the following
                        // command.
                        if (_ack_packet && _xmitDataPacketInProcess)
                        {
                            _ack_packet = false;
                            _xmitDataPacketInProcess = false;
                            _multimsgcounter++;
                        }
                    }
                }
                _multipacketTimerBusy = false;
            }
            catch (Exception ex)
            {
                // The error code is reported only once a later QueEmpty request arms queTimer,
                // since _checkForQueEmpty is not set here.
                _serverResponseCode = "error";
                _ack_packet = false;
                _xmitDataPacketInProcess = false;
                _multimsgcounter = 0;
                timeout = 0;
                multipacket_timer.Enabled = false;
                _multipacketTimerBusy = false;
                _packetSendStatus = "";
                _eventLog.WriteEntry("Error: multipacket_timer_Elapsed: " + ex.Message);
            }


        }

        /// <summary>
        /// Skips any tick while a multipacket run is active, so the two timers never use the shared
        /// ACK flags at the same time.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool finished = false;
            if (multipacket_timer.Enabled)
                return;
            if (isBusy)
                return;
            isBusy = true;
            try
            {
            // Moves staged packets into the transmit list, where they keep the status they already
            // had.
            lock (_packetListData)
            {
                if (_packetListData.Count > 0)
                {
                    lock (_packetListToTransmitData)
                    {
                        foreach (CommandStructure dtBase in _packetListData)
                        {
                            _packetListToTransmitData.Add(dtBase);
                        }
                    }
                    _packetListData.Clear();
                }
            }
            // An ACK marks the first Sent packet as Polled and sends the first Queued one. If none
            // is Queued, nothing is sent and the end block below clears the list.
            if (_ack_packet && _xmitDataPacketInProcess)
            {
                _ack_packet = false;
                lock (_packetListToTransmitData)
                {
                    foreach (CommandStructure poll_dt in _packetListToTransmitData)
                    {
                        if (poll_dt.Status == DataPacketStatus.Sent)
                        {
                            poll_dt.Status = DataPacketStatus.Polled;
                            break;
                        }
                    }
                }

                lock (_packetListToTransmitData)
                {
                    foreach (CommandStructure dt in _packetListToTransmitData)
                    {
                        if (dt.Status == DataPacketStatus.Queued)
                        {
                            retry_cnt = 0;
                            timer_cnt = 0;
                            
                            dt.Status = DataPacketStatus.Sent;
                            usb.SendPacketDataToUSB(dt.CommandPackets, 0);
                            _packetSendStatus = "Sending";
                            break;
                        }

                    }
                }
            }
            else if (!_xmitDataPacketInProcess)
            {

                // When nothing is in flight, the first Queued packet is sent and marked, and the
                // wait for its ACK starts.
                lock (_packetListToTransmitData)
                {
                    if (_packetListToTransmitData.Count > 0)
                    {
                        _xmitDataPacketInProcess = true;
                        _ack_packet = false;
                        foreach (CommandStructure dt in _packetListToTransmitData)
                        {
                            if (dt.Status == DataPacketStatus.Queued)
                            {
                                retry_cnt = 0;
                                timer_cnt = 0;
                                dt.Status = DataPacketStatus.Sent;
                                _packetSendStatus = "Sending";
                                usb.SendPacketDataToUSB(dt.CommandPackets, 0);

                                break;
                            }
                        }
                    }

                }
            }
            else if (!_ack_packet && _xmitDataPacketInProcess)
            {
                // Polls for the ACK each tick. After more than 50 ticks (about 5 seconds) the
                // first Sent packet is resent and a retry counted; counters restart at 0, so
                // resends fall on ticks 51, 102 and 153.
                usb.ReadFromBulkEndpoint(20);
                timer_cnt++;
                if (timer_cnt > 50)
                {
                    lock (_packetListToTransmitData)
                    {
                        foreach (CommandStructure dt in _packetListToTransmitData)
                        {
                            if (dt.Status == DataPacketStatus.Sent)
                            {
                                timer_cnt = 0;
                                dt.Status = DataPacketStatus.Sent;
                                _packetSendStatus = "Sending";
                                usb.SendPacketDataToUSB(dt.CommandPackets, 0);

                                break;
                            }
                        }
                        retry_cnt++;
                    }
                }

                // After the third retry the whole transmit list is dropped and sending goes idle.
                if (retry_cnt > 2)
                {
                    _packetSendStatus = "";
                    _packetListToTransmitData.Clear();
                    _xmitDataPacketInProcess = false;
                }
            }
            
            lock (_packetListToTransmitData)
            {
                finished = false;
                // This is skipped only when the transmit list is empty but new packets were staged
                // after the move above; they are handled on the next tick.
                if (_packetListToTransmitData.Count != 0 || _packetListData.Count == 0)
                {


                    // After the last ACK nothing is Sent or Queued, so the list is cleared here
                    // and _xmitDataPacketInProcess goes back to false. Nothing queued at all
                    // counts as done too, so a QueEmpty request is answered.
                    foreach (CommandStructure dtBase in _packetListToTransmitData)
                    {
                        if (dtBase.Status == DataPacketStatus.Sent || dtBase.Status == DataPacketStatus.Queued)
                        {
                            finished = true;
                            break;
                        }
                    }
                    if (!finished)
                    {
                        _packetSendStatus = "";
                        _packetListToTransmitData.Clear();
                        _xmitDataPacketInProcess = false;
                    }
                }
            }
            }
            finally
            {
                // Cleared on every exit, including an exception, or the pipe handler's wait loop
                // would never end.
                isBusy = false;
            }
        }
    }
}
