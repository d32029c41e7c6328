#define DEBUG

using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;
using System.IO.Pipes;

namespace USBServerInterface
{
    public class USBServer
    {
        private EventLog _eventLog = new EventLog();

        public USBServer(EventLog eventLog)
        {
            _eventLog = eventLog;
            Clients = new ClientList();
            Clients.ClientListChanged += new EventHandler(Clients_ClientListChanged);
        }

        void Clients_ClientListChanged(object sender, EventArgs e)
        {
            if (ClientListChanged != null)
                ClientListChanged(this, null);
        }

        #region Constant Variables

        private const byte SECURITY_WORLD_SID_AUTHORITY = 1;
        private const int SECURITY_WORLD_RID = 0;

        public const uint GMEM_FIXED = 0x0;
        public const uint GMEM_ZEROINIT = 0x40;
        public const uint GPTR = 64;

        public const UInt32 SECURITY_DESCRIPTOR_MIN_LENGTH = 20;

        public const int SECURITY_DESCRIPTOR_REVISION = 1;

        public const uint DUPLEX = 0x00000003; // read/write access 
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000; // overlapped mode 
        public const int BUFFER_SIZE = 4096; // buffer size for reads and writes 

        private const uint STANDARD_RIGHTS_ALL = 0x001F0000;
        private const uint SPECIFIC_RIGHTS_ALL = 0x0000FFFF;
        private const uint FILE_GENERIC_READ = 0x00120089;
        private const uint FILE_GENERIC_WRITE = 0x00120116;
        private const uint FILE_CREATE_PIPE_INSTANCE = 0x00000004;
        private const int SET_ACCESS = 2;

        #endregion

        // SECURITY_ATTRIBUTES structure contains the security descriptor for 
        // an object and specifies whether the handle retrieved by specifying 
        // this structure is inheritable. This structure provides security settings 
        // for objects created by various functions, such as CreateFile, CreatePipe, 
        // CreateProcess, RegCreateKeyEx, or RegSaveKeyEx. 
        public struct SECURITY_ATTRIBUTES
        {
            public int Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        #region Structures

        // SID_IDENTIFIER_AUTHORITY structure is a 6-byte value representing either 
        // a hierarchical authority value that determines who created the SID or 
        // the relative identifier (RID) of the first subauthority of the SID. 
        public struct SidIdentifierAuthority
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.I1)]
            public byte[] Value;
        }

        // SECURITY_DESCRIPTOR structure contains the security information 
        // associated with an object. Applications use this structure to 
        // set and query an object's security status. 
        internal struct SECURITY_DESCRIPTOR
        {
            public byte Revision;
            public byte Sbz1;
            public ushort Control;
            public UInt32 Owner;
            public UInt32 Group;
            public UInt32 Sacl;
            public UInt32 Dacl;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct EXPLICIT_ACCESS
        {
            public uint grfAccessPermissions;
            public uint grfAccessMode;
            public uint grfInheritance;
            public TRUSTEE Trustee;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
        private struct TRUSTEE
        {
            public IntPtr pMultipleTrustee;
            public int MultipleTrusteeOperation;
            public int TrusteeForm;
            public int TrusteeType;
            public IntPtr ptstrName;
        }

        // TRUSTEE_TYPE structure determines the type of the trustee.
        private enum TRUSTEE_TYPE
        {
            TRUSTEE_IS_UNKNOWN,
            TRUSTEE_IS_USER,
            TRUSTEE_IS_GROUP,
            TRUSTEE_IS_DOMAIN,
            TRUSTEE_IS_ALIAS,
            TRUSTEE_IS_WELL_KNOWN_GROUP,
            TRUSTEE_IS_DELETED,
            TRUSTEE_IS_INVALID,
            TRUSTEE_IS_COMPUTER
        }

        // TRUSTEE_FORM structure is used to indicated the form in which the trustee 
        // member of the ACCESS_ENTRY structure is being used.
        private enum TRUSTEE_FORM
        {
            TRUSTEE_IS_SID,
            TRUSTEE_IS_NAME,
            TRUSTEE_BAD_FORM,
            TRUSTEE_IS_OBJECTS_AND_SID,
            TRUSTEE_IS_OBJECTS_AND_NAME
        }
        #endregion

        #region API

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(String PipeName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, ref SECURITY_ATTRIBUTES lpSecurityAttributes);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, int dwRevision);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

        [DllImport("advapi32", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsValidSecurityDescriptor(
            IntPtr pSecurityDescriptor
        );

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AllocateAndInitializeSid(
            ref SidIdentifierAuthority pIdentifierAuthority,
            byte nSubAuthorityCount,
            int dwSubAuthority0,
            int dwSubAuthority1,
            int dwSubAuthority2,
            int dwSubAuthority3,
            int dwSubAuthority4,
            int dwSubAuthority5,
            int dwSubAuthority6,
            int dwSubAuthority7,
            out IntPtr pSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int SetEntriesInAcl(
            int cCountOfExplicitEntries,
            ref EXPLICIT_ACCESS pListOfExplicitEntries,
            IntPtr OldAcl,
            out IntPtr NewAcl);

        #endregion

        #region Server Variables and Stuff

        private SECURITY_ATTRIBUTES sa;
        private SECURITY_DESCRIPTOR sd;
        private IntPtr pSd;


        /// <summary>
        /// Indicates that the server is enabled
        /// </summary>
        private bool enabled = true;

        public delegate void MessageReceivedHandler(Client client, string message);
        public event MessageReceivedHandler MessageReceived;

        public event EventHandler ClientListChanged;

        /// <summary>
        /// The thread that the Server listens for new Clients on
        /// </summary>
        private Thread listenThread;

        /// <summary>
        /// The name of the server's pipe
        /// </summary>
        public string PipeName { get; set; }

        /// <summary>
        /// Indicates whether the server is running
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// The Clients connected to the server
        /// </summary>
        public ClientList Clients { get; private set; }

        #endregion

        /// <summary>
        /// Starts the server
        /// </summary>
        public void Start()
        {
            try
            {
                enabled = true;
                listenThread = new Thread(ListenForClients);
                listenThread.IsBackground = true;
                listenThread.Start();
                Running = true;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: Start: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the server
        /// </summary>
        public void Stop()
        {
            try
            {
                enabled = false;
                foreach (Client client in Clients)
                {
                    client.Reader.Enable = false;
                    client.stream.Close();
                }
                Clients = new ClientList();
                Clients.ClientListChanged += new EventHandler(Clients_ClientListChanged);
                Running = false;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: Stop: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a messages to all connected clients
        /// </summary>
        /// <param name="client">The Client that sent the message</param>
        /// <param name="message">The message to send</param>
        /// <param name="all">Is this a message to all the clients or messages from clients
        /// to all the other clients</param>
        /// <returns>True if successful</returns>
        public bool SendMessage(Client client, string message, bool all)
        {
            try
            {
                //Send to all clients
                if (all)
                {
                    lock (Clients)
                    {
                        foreach (Client c in Clients) 
                        {
                            ASCIIEncoding encoder = new ASCIIEncoding();
                            byte[] outdata = encoder.GetBytes(message);
                            c.stream.Write(outdata, 0, outdata.Length);
                            c.stream.Flush();                        
                        }
                    }
                }
                //Send to all other clients
                else
                {
                    lock (Clients)
                    {
                        foreach (Client c in Clients)
                        {
                            if (c != client)
                            {
                                ASCIIEncoding encoder = new ASCIIEncoding();
                                byte[] outdata = encoder.GetBytes(message);
                                c.stream.Write(outdata, 0, outdata.Length);
                                c.stream.Flush();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendMessage(Client client, string message, bool all): " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a message to a specific client
        /// </summary>
        /// <param name="client">The client Id of the client to send the message to</param>
        /// <param name="message">The message to send</param>
        /// <returns>True if successful</returns>
        public bool SendMessage(string client, string message)
        {
            try
            {

                lock (Clients)
                {
                    foreach (Client c in Clients)
                    {
                        if (c.ClientHandle == client)
                        {
                            ASCIIEncoding encoder = new ASCIIEncoding();
                            byte[] outdata = encoder.GetBytes(message);
                            c.stream.Write(outdata, 0, outdata.Length);
                            c.stream.Flush();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: SendMessage(string client, string message): " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This method runs in a separate thread and waits for new client connections
        /// </summary>
        private void ListenForClients()
        {
            int OpenClient = 0;

            while (enabled)
            {
                // Create a pipe to send data. The pipe keeps the Framework's default security:
                // the Everyone read/write access set through advapi32 has no counterpart under Mono.
                NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
                       NamedPipeServerStream.MaxAllowedServerInstances,  // unlimited instances 
                       PipeTransmissionMode.Byte,  // byte-type pipe 
                       PipeOptions.Asynchronous,
                       BUFFER_SIZE,   // buffer size 
                       BUFFER_SIZE);  // buffer size 

                //Wait for a Client to connect
                try
                {
                    // Wait for the client to connect
                    pipe.WaitForConnection();
                    OpenClient = Convert.ToInt32(pipe.IsConnected);
                }
                catch (Exception ex)
                {
                    _eventLog.WriteEntry("Error: ListenForClients: " + ex.Message);
                }

                //Check For Errors
                if (OpenClient == 0)
                {
                    Debug.Print("Could Not connect Client");
                    pipe.Close();
                    Running = false;
                    return;
                }
                Debug.Print("Client Connected!");

                //Set up Client
                try
                {
                    Client client = new Client();
                    client.pipeHandle = pipe.SafePipeHandle;
                    client.Handle = Convert.ToString(client.pipeHandle.DangerousGetHandle());
                    client.stream = pipe;
                    ReadClassObject rd = new ReadClassObject();
                    rd.MessageReceived += new ReadClassObject.MessageReceivedHandler(rd_MessageReceived);
                    rd.Clients = Clients;
                    client.Reader = rd;
                    lock (Clients)
                    {
                        Clients.Add(client);
                    }

                    //Start the Read method in a separate thread, to wait for 
                    //data from the client
                    rd.Enable = true;
                    Thread readThread = new Thread(new ParameterizedThreadStart(rd.Read));
                    readThread.Start(client);
                }
                catch (Exception ex)
                {
                    pipe.Close();
                    _eventLog.WriteEntry("Error: ListenForClients: " + ex.Message);
                }
            }
        }

        #region My Stuff
        /// <summary>
        /// This method raises the MessageReceived event. Data messages are
        /// also forwarded to all the other clients.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="message"></param>
        private void rd_MessageReceived(Client client, string message)
        {
            try
            {
                if (MessageReceived != null)
                    MessageReceived(client, message);

                string[] parts = message.Split(new char[]{':'});
                if (parts[0] == "Data")
                    SendMessage(client, message, false);
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Error: rd_MessageReceived: " + ex.Message);
            }
        }
        #endregion
    }
}
