using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Permissions;

using VallaTor;

namespace VallaTor
{
    /// <summary>
    /// Maintains the list of media servers to work with.
    /// </summary>
    [Serializable()]
    public class ServerList : ISerializable
    {
        #region Events

        public event MessageReceivedHandler MessageReceived;
        public delegate void MessageReceivedHandler(string message, ServerInfo server);

        public event System.EventHandler AddedServer;
        public event System.EventHandler RemovedServer;

        #endregion

        #region Members

        /// <summary>
        /// Array of all the media servers to talk to.
        /// </summary>
        private List<ServerInfo> list = new List<ServerInfo>();
        /// <summary>
        /// List of all server plugins that have been loaded.
        /// </summary>
        /// 
        private List<string> _plugins = new List<string>();

        #endregion


        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerList()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>        
        private ServerList(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                list = (List<ServerInfo>)info.GetValue("List", typeof(List<ServerInfo>));
            }
            catch { }
        }

        /// <summary>
        /// Set the value of our list of available plugins.
        /// </summary>
        public List<string> Plugins
        {
            set { _plugins = value; }
        }

        /// <summary>
        /// Fix all message handlers in list.
        /// </summary>
        public void FixMessageHandlers()
        {
            lock (list)
            {
                foreach (ServerInfo svr in list)
                {
                    // Each call adds one more subscription, so calling this twice makes each
                    // message raise MessageReceived twice.
                    svr.MessageReceived += new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
                }
            }
        }

        /// <summary>
        /// Disconnect all media servers.
        /// </summary>
        public void DisconnectAllServers()
        {
            lock (list)
            {
                foreach (ServerInfo svr in list)
                {
                    svr.Disconnect();

                    // Busy-waits on this thread while still holding the list lock; the loop ends
                    // only once the server reports it is no longer connected.
                    while (svr.Connected == true) { }

                    try
                    {
                        svr.MessageReceived -= new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
                    }
                    catch { };

                    // Dispose runs after the handler is removed, so a disposed server no longer
                    // forwards messages. The server stays in the list after this.
                    svr.Dispose();
                }
            }
        }

        /// <summary>
        /// Read all data from all servers
        /// </summary>
        public void RequestAllInventory()
        {
            lock (list)
            {
                foreach (ServerInfo svr in list)
                {
                    foreach (string plugin in _plugins)
                    {
                        // Peak hardware has it's own firmware plugins.
                        if ((svr.ServerTypeName.Contains("Peak")) && (plugin.Contains("ELTEVELGen1")))
                        {
                            svr.SendMsg("GetInfoNoWait:" + plugin + ",GetAllVersionData");
                            // Each request is followed by a 20 ms pause on this thread. With 3
                            // servers and 4 plugins, up to 12 requests cost about 240 ms while the
                            // list lock is held.
                            System.Threading.Thread.Sleep(20);
                        }
                        else if ((svr.ServerTypeName.Contains("Peak")) && (plugin.Contains("FMET")))
                        {
                            svr.SendMsg("GetInfoNoWait:" + plugin + ",GetAllVersionData");
                            System.Threading.Thread.Sleep(20);
                        }
                        else if ((svr.ServerTypeName == "WaveMaker") && (!plugin.Contains("ELTEVELGen1")))
                        {
                            if (plugin == "WaveMaker")
                            {
                                svr.SendMsg("GetInfo:" + plugin + ",GetAllVersionData");
                                System.Threading.Thread.Sleep(20);
                            }
                        }
                        else if ((!svr.ServerTypeName.Contains("Peak")) && (!plugin.Contains("ELTEVELGen1")) && (!plugin.Contains("FMET")))
                        {
                            svr.SendMsg("GetInfo:" + plugin + ",GetAllVersionData");
                            System.Threading.Thread.Sleep(20);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Connect/Reconnect all media servers.
        /// </summary>
        public void ConnectAllServers()
        {
            lock (list)
            {
                foreach (ServerInfo svr in list)
                {
                    // The net name is sent before InitServer. The filter that uses svr.Handle is
                    // sent after it.
                    svr.SendMsg("Server:SetNetName," + svr.NetName);
                    svr.InitServer();
                    svr.SendMsg("Server:AddFilter," + svr.Handle + "," + Command.PROPRIETARY_PGN_FILTER);
                }
            }
        }

        /// <summary>
        /// Connect/Reconnect specific server.
        /// </summary>
        public void ConnectServer(string Server)
        {
            // GetServer returns null for an unknown name, and the next line then throws
            // NullReferenceException.
            ServerInfo svr = GetServer(Server);

            // An already-connected server is disconnected first, so calling this reconnects it.
            if (svr.Connected == true)
                svr.Disconnect();

            svr.SendMsg("Server:SetNetName," + svr.NetName);
            svr.InitServer();
            svr.SendMsg("Server:AddFilter," + svr.Handle + "," + Command.PROPRIETARY_PGN_FILTER);
        }

        /// <summary>
        /// Refresh our response message.
        /// </summary>
        private void svr_MessageReceived(string message, ServerInfo server)
        {
            if (MessageReceived != null)
                MessageReceived(message, server);
        }

        /// <summary>
        /// Implement owr own serializing functionality so that we 
        /// do not get a bunch of junk objects inside the data file.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
           // Only the server list is written. Plugins and event subscribers are not, so they are
           // empty after deserialization.
           info.AddValue("List", list);
        }

        /// <summary>
        /// Create default list of media servers.
        /// </summary>
        public void InitList()
        {
            // Servers that were already in the list are disconnected, unhooked and disposed
            // before they are dropped.
            DisconnectAllServers();
            list.Clear();

            // This server keeps ServerInfo's defaults for Name and pipe. If that name matches a
            // later entry, the later AddServer shows the duplicate box and skips it.
            ServerInfo svr = new ServerInfo();
            svr.MessageReceived += new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
            // AddServer also calls ConnectServer, so each default server is connected as soon as
            // it is added.
            AddServer(svr);

            ServerInfo wmSvr = new ServerInfo();
            wmSvr.MessageReceived += new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
            wmSvr.Pipename = @"WaveMaker_#1";
            wmSvr.Name = @"WaveMaker_#1";
            wmSvr.Type = ServerType.Pipe;
            wmSvr.ServerTypeName = "WaveMaker";
            AddServer(wmSvr);

            ServerInfo peakSvr = new ServerInfo();
            peakSvr.MessageReceived += new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
            peakSvr.Pipename = @"PeakAdapter_#1";
            peakSvr.Name = @"PeakAdapter_#1";
            peakSvr.Type = ServerType.Pipe;
            peakSvr.ServerTypeName = "PeakAdapter";
            AddServer(peakSvr);

            ServerInfo peakSvr2 = new ServerInfo();
            peakSvr2.MessageReceived += new ServerInfo.MessageReceivedHandler(svr_MessageReceived);
            peakSvr2.Pipename = @"PeakAdapter_#2";
            peakSvr2.Name = @"PeakAdapter_#2";
            peakSvr2.Type = ServerType.Pipe;
            peakSvr2.ServerTypeName = "PeakAdapter";
            // Only the second Peak adapter gets a net name. The others send whatever ServerInfo
            // defaults NetName to.
            peakSvr2.NetName = "test_net";
            AddServer(peakSvr2);
        }

        /// <summary>
        /// Adds a new media server to our list.
        /// </summary>
        public bool AddServer(string name)
        {
            //
            // Check for duplicates.
            //
            if (DetectDuplicates(name) == false)
            {
                // The duplicate check runs outside the lock, so two concurrent adds of the same
                // name can both pass it.
                ServerInfo svr;

                lock (list)
                {
                    //
                    // Create and add new server.
                    //
                    svr = new ServerInfo();
                    svr.Name = name;

                    list.Add(svr);                    

                    // AddedServer is raised with the new ServerInfo as sender and null args, while
                    // the list lock is held.
                    if (AddedServer != null)
                        AddedServer(svr, null);

                    //
                    // Update Type List
                    //
                    UpdateList();

                    //
                    // Connect to new server.
                    //
                    ConnectServer(name);

                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Adds a new media server to our list.
        /// </summary>
        public bool AddServer(string name, bool connect)
        {
            //
            // Check for duplicates.
            //
            if (DetectDuplicates(name) == false)
            {
                ServerInfo svr;

                lock (list)
                {
                    //
                    // Create and add new server.
                    //
                    svr = new ServerInfo();
                    svr.Name = name;

                    list.Add(svr);

                    if (AddedServer != null)
                        AddedServer(svr, null);

                    //
                    // Update Type List
                    //
                    UpdateList();

                    //
                    // Connect to new server.
                    //
                    if (connect == true)
                        ConnectServer(name);

                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Add server from a ServerInfo object.
        /// </summary>
        public bool AddServer(ServerInfo item)
        {
            // A null item throws NullReferenceException here.
            if (DetectDuplicates(item.Name) == false)
            {
                lock (list)
                {
                    // The caller must already have hooked MessageReceived. Unlike the string
                    // overloads, nothing is wired here.
                    list.Add(item);                    

                    if (AddedServer != null)
                        AddedServer(item, null);

                    //
                    // Update Type List
                    //
                    UpdateList();

                    //
                    // Connect to new server.
                    //
                    ConnectServer(item.Name);

                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Remove a server using it's name.
        /// </summary>
        public void Remove(string Name)
        {
            lock (list)
            {
                foreach (ServerInfo svr in list)
                {
                    if (svr.Name == Name)
                    {
                        svr.Disconnect();
                        // Removing while in the foreach is allowed only because the break follows
                        // at once. Continuing the loop would throw InvalidOperationException.
                        list.Remove(svr);

                        // RemovedServer is raised after the server has left the list.
                        if (RemovedServer != null)
                            RemovedServer(svr, null);

                        break;
                    }
                }

                //
                // Update Type List
                //
                UpdateList();
            }
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Detects nay duplicates when adding servers.
        /// </summary>
        private bool DetectDuplicates(string name)
        {
            foreach (ServerInfo svr in list)
            {
                if (svr.Name == name)
                {
                    // A dialog is shown on every duplicate, so callers get a modal box as well as
                    // the false result.
                    MessageBox.Show("This Server already exists.");

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Send Updates to the editor GUI.
        /// </summary>
        public void UpdateList()
        {
            List<string> typeList = new List<string>();

            // Add each name to our list.
            foreach (ServerInfo svr in list)
            {
                // Names are pushed in list order, so the converter shows them in the order servers
                // were added.
                typeList.Add(svr.Name);
            }

            // Update our converter list.
            ServerTypeConverter.SetList(typeList);
        }

        /// <summary>
        /// Gets an stringlist of all the servers.
        /// </summary>
        public List<string> GetServerListing()
        {
            List<string> serverList = new List<string>();

            foreach (ServerInfo svr in list)
            {
                serverList.Add(svr.Name);
            }

            return serverList;
        }

        /// <summary>
        /// Gets a single server object.
        /// </summary>
        public ServerInfo GetServer(string name)
        {
            // Reads without the list lock, and returns the first exact, case-sensitive name match.
            foreach (ServerInfo svr in list)
            {
                if (svr.Name == name)
                    return svr;
            }

            return null;
        }

        /// <summary>
        /// Gets an stringlist of all the servers by their type.
        /// </summary>
        public List<string> GetServerListingByType(string type)
        {
            List<string> serverList = new List<string>();

            foreach (ServerInfo svr in list)
            {
                if (svr.ServerTypeName == type)
                    serverList.Add(svr.Name);
            }

            return serverList;
        }

        /// <summary>
        /// Gets an string list of all the servers and there
        /// known server components.
        /// </summary>
        public List<string> GetAllServerAndComponents()
        {
            List<string> serverList = new List<string>();

            foreach (ServerInfo svr in list)
            {
                foreach (ServerComponents comp in svr.Components)
                {
                    // The server name and the component fields are separated by "?". The fields
                    // are separated by ",", so values containing either character make the line
                    // ambiguous.
                    string item = "ServerName: " + svr.Name + "?Unit: "
                        + comp.Unit + ",Part#: " + comp.PartNumber +
                        ",Serial#: " + comp.SerialNumber + ",Firmware: " + comp.FirmwareVersion;

                    serverList.Add(item);
                }
            }

            return serverList;
        }

        /// <summary>
        /// Adds a server component to the given server object.
        /// </summary>
        public void AddServerComponent(string Server, string Unit, string PartNumber, string SerialNumber, string Firmware)
        {
            try
            {
                // An unknown server gives null, and lock(null) throws ArgumentNullException. The
                // catch turns that into the dialog below.
                ServerInfo svr = GetServer(Server);

                lock (svr)
                {
                    foreach (ServerComponents comp in svr.Components)
                    {
                        // Components are keyed by serial number only. A matching serial refreshes
                        // just the firmware and keeps the old unit and part number.
                        if (comp.SerialNumber == SerialNumber)
                        {
                            // Because we call this each time the server is connected to
                            // we also need to keep updating the firmware version always.
                            comp.FirmwareVersion = Firmware;

                            return;
                        }
                    }

                    ServerComponents newComp = new ServerComponents();

                    newComp.Unit = Unit;
                    newComp.PartNumber = PartNumber;
                    newComp.SerialNumber = SerialNumber;
                    newComp.FirmwareVersion = Firmware;

                    svr.Components.Add(newComp);
                }
            }
            catch
            {
                MessageBox.Show("Unable to add server component.");
            }
        }

        /// <summary>
        /// Clears all the server components from each server.
        /// </summary>
        public void ClearAllServerComponents()
        {
            // Runs without any lock, unlike AddServerComponent, which locks each server.
            foreach (ServerInfo svr in list)
            {
                svr.Components.Clear();
            }
        }

        #endregion
    }

    /// <summary>
    /// Class that stores the serialized information about a server component.
    /// </summary>
    public class ServerComponents
    {
        #region Members

        private string _partNumber = "";
        private string _serialNumber = "";
        private string _firmwareVersion = "";
        private string _unit = "";

        #endregion


        #region Public Methods

        /// <summary>
        /// Get and sets the Unit information for this server component.
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        /// <summary>
        /// Get and set the Part number of this server component.
        /// </summary>
        public string PartNumber
        {
            get { return _partNumber; }
            set { _partNumber = value; }
        }

        /// <summary>
        /// Get and set the Serial number of this server component.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// Get and set the firware version of this server component.
        /// </summary>
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; }
        }

        #endregion
    }

    /// <summary>
    /// Defines the strings used for WaveMaker constants.
    /// </summary>
    public class WaveMakerConstants
    {
        /// <summary>
        /// WaveMaker channel designation for an Arbitrary channel.
        /// </summary>
        public const string WAVEMAKER_ARB = "Arbitrary_CH#";

        /// <summary>
        /// WaveMaker channel designation for a Digital channel.
        /// </summary>
        public const string WAVEMAKER_DIG = "Digital_CH#";

        /// <summary>
        /// ELTEVELGen1 channel designation for a WaveMaker channel.
        /// </summary>
        public const string LUISGEN1_WAVEMAKER = "Channel";
    }

    /// <summary>
    /// Object copier used to deep clone an object.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Perform a deep copy of the object.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // The check is on the static type T, so a serializable T holding an unserializable
            // field still fails inside Serialize.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                // A null source returns default(T) without serializing.
                return default(T);
            }

            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // The stream must be rewound before Deserialize, or reading starts at the end and
                // fails.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// Grid in which Enter moves to the next cell to the right instead of the row below.
    /// </summary>
    public class MyDataGridView : DataGridView
    {
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = (keyData & Keys.KeyCode);
            if (key == Keys.Return)
            {
                // Enter is handled in ProcessDialogKey while a cell is being edited, and in
                // ProcessDataGridViewKey when it is not. Both overrides are needed for Enter to
                // behave the same way in both cases.
                return ProcessRightKey(keyData);
            }

            return base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                return ProcessRightKey(e.KeyData);
            }

            return base.ProcessDataGridViewKey(e);
        }
    }
}
