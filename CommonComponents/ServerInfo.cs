/*
 * Holds the settings for one server connection (name, pipe name, address, port, description, type,
 * net name and two optional strings) and wraps an ELTEVELClient that carries messages to and from
 * that server. The settings survive binary serialization: GetObjectData and the private
 * deserializing constructor write and read the same keys. The client is never serialized, so both
 * constructors create a fresh one and attach the same three handlers. Messages from the client are
 * raised again through MessageReceived with this instance attached. Client errors are shown in a
 * message box. Dispose detaches the handlers and disposes the client.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace VallaTor
{
	[Serializable]
    public class ServerInfo : ISerializable, IDisposable
	{
		#region Added For Manual Control
		private string _optional1;
		private string _optional2;
		/// <summary>
		/// Both constructors create the client, so Handle, Connected and the send methods can read
		/// it without a null check.
		/// </summary>
		private ELTEVELClient _client;

		public delegate void MessageReceivedHandler(string message, ServerInfo server);

		/// <summary>
		/// Passes this instance along with each message, so one handler can serve several
		/// ServerInfo objects and still tell them apart.
		/// </summary>
		public event MessageReceivedHandler MessageReceived;

		public string Handle { get { return _client.Handle; } }
		#endregion

		private List<ServerComponents> _components = new List<ServerComponents>();
		private string _name = "VallaTor_#1";
		private string _pipename = "VallaTor_#1";
		private string _ipaddress = "127.0.0.1";
		private string _port = "0";
		private string _description = "Standard Pipe connection to Server";
		private ServerType _type = ServerType.Pipe;
		private string _servertypename = "ELTEVEL Gen2";
		private string _netname = "Torlalor_net";

		#region Added For Manual Control
		public ServerInfo()
		{
			_client = new ELTEVELClient();
			_client.ClientError += new ELTEVELClient.ErrorHandler(_client_ClientError);
			_client.Disconnected += new EventHandler(_client_Disconnected);
			_client.MessageReceived += new ELTEVELClient.MessageReceivedHandler(_client_MessageReceived);
		}
		/// <summary>
		/// Removing handlers through new delegate instances works because delegate equality
		/// compares the target and the method, not the reference.
		/// </summary>
		public void Dispose()
		{
			_client.ClientError -= new ELTEVELClient.ErrorHandler(_client_ClientError);
			_client.Disconnected -= new EventHandler(_client_Disconnected);
			_client.MessageReceived -= new ELTEVELClient.MessageReceivedHandler(_client_MessageReceived);
			_client.Dispose();
		}

		void _client_MessageReceived(string message)
		{
			if (MessageReceived != null)
				MessageReceived(message, this);
		}

		void _client_Disconnected(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The message box is modal and blocks the thread that raised the error until the user
		/// closes it.
		/// </summary>
		void _client_ClientError(string message)
		{
			MessageBox.Show(message);
		}

		/// <summary>
		/// Any exception from the client is caught and dropped, so the caller gets no sign that the
		/// response failed.
		/// </summary>
		public void RequestResponse(string response)
		{
			try
			{
				_client.RequestResponse(response);
			}
			catch
			{
			}
		}

		public void SendMsg(string msg)
		{
			_client.SendMsg(msg);
		}

		/// <summary>
		/// Passes _name, not _pipename, as the client's connection name. A call made while already
		/// connected does nothing.
		/// </summary>
		public void InitServer()
		{
			if(!Connected)
			{
				_client.ConnectionName = _name;
				_client.StartService();
			}
		}

		public void Disconnect()
		{
			_client.StopService();
		}

		/// <summary>
		/// Reads the client's flag on each access, so the value always reflects the client's
		/// current state.
		/// </summary>
		public bool Connected
		{
			get
			{
				return _client.ConnectionToServer;
			}
		}

        #endregion

        #region Serializable Functions
        /// <summary>
        /// GetString throws when a key is absent, so stored data must contain every key read here.
        /// NetName is the only exception: it falls back to "Torlalor_Net", which is not the same
        /// casing as the field's initial value.
        /// </summary>
        private ServerInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) 
		{

            _name = info.GetString("Name");
            _pipename = info.GetString("Pipename");
            _ipaddress = info.GetString("IPAddress");
            _port = info.GetString("Port");
            _description = info.GetString("Description");
			_optional1 = info.GetString("Optional1");
			_optional2 = info.GetString("Optional2");
			_type = (ServerType)info.GetValue("Type", typeof(ServerType));
			_servertypename = info.GetString("ServerTypeName");
            try
            {
                _netname = info.GetString("NetName");
            }
            catch
            {
                _netname = "Torlalor_Net";
            }

			#region Added For Manual Control
			// Data read from a stream never includes a client, so this builds a new, unconnected
			// one.
			_client = new ELTEVELClient();
			_client.ClientError += new ELTEVELClient.ErrorHandler(_client_ClientError);
			_client.Disconnected += new EventHandler(_client_Disconnected);
			_client.MessageReceived += new ELTEVELClient.MessageReceivedHandler(_client_MessageReceived);
			#endregion
		}

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext ctxt) 
		{

			// Components are not written. After deserialization the list is the empty one created
			// by the field initializer.
			info.AddValue("Name",_name);
			info.AddValue("Pipename", _pipename);
			info.AddValue("IPAddress",_ipaddress);
			info.AddValue("Port",_port);
			info.AddValue("Description",_description);
			info.AddValue("Optional1",_optional1);
			info.AddValue("Optional2",_optional2);
			info.AddValue("Type",_type);
			info.AddValue("ServerTypeName",_servertypename);
            info.AddValue("NetName", _netname);
		}
        #endregion

        #region Set/Get Functions

        public List<ServerComponents> Components
        {
            get { return _components; }
            set { _components = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Pipename
        {
            get { return _pipename; }
            set { _pipename = value; }
        }

        public string IPAddress
        {
            get { return _ipaddress; }
            set { _ipaddress = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ServerType Type
        {
            get { return _type; }
            set { _type = value; }
        }

		public string Optional1
		{
			get { return _optional1; }
			set { _optional1 = value; }
		}

		public string Optional2
		{
			get { return _optional2; }
			set { _optional2 = value; }
		}

		public string ServerTypeName
		{
			get { return _servertypename; }
			set { _servertypename = value; }
		}

		/// <summary>
		/// A ServerTypeName of "WaveMaker" yields "WaveMaker". Any other value, including null,
		/// yields "Main Module".
		/// </summary>
		public string ServerControlName
		{
		    get
		    {
		        if (_servertypename == "WaveMaker") return "WaveMaker";
		        return "Main Module";
		    }
		}


        public string NetName
        {
            get { return _netname; }
            set 
            { 
                // Only a change is sent to the server. Changing "Torlalor_net" to "LabNet" sends
                // "Server:SetNetName,LabNet", while setting the same value sends nothing. If
                // SendMsg throws, the field keeps its old value.
                if (value != _netname)
                    this.SendMsg("Server:SetNetName," + value);
                
                _netname = value; 
            }
        }
        #endregion


	}
}
