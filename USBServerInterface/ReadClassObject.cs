using System.Collections.Generic;
using System.Text;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.IO;

namespace USBServerInterface
{
    public class ReadClassObject
    {
        public const uint DUPLEX = 0x00000003; // read/write access 
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000; // overlapped mode 
        public const int BUFFER_SIZE = 4096; // buffer size for reads and writes 

        public delegate void MessageReceivedHandler(Client client, string message);
        public event MessageReceivedHandler MessageReceived;

        private Client client;

        /// <summary>
        /// This method waits for a client to write to the server. It then raises the MessageReceived event.
        /// </summary>
        /// <param name="clientObj">The client passed in as a generic object parameter</param>
        public void Read(object clientObj)
        {
            this.client = (Client)clientObj;

            byte[] buffer = new byte[BUFFER_SIZE] ;

            var encoder = new ASCIIEncoding();

            while (Enable)
            {
                int read = 0;
                try { read = client.stream.Read(buffer, 0, BUFFER_SIZE); }
                catch { break; }

                if (read == 0)
                    break;

                if (MessageReceived != null)
                {
                    MessageReceived(client, encoder.GetString(buffer, 0, read));
                }
            }

            client.stream.Close();
            client.pipeHandle.Close();
            lock (Clients)
            {
                Clients.Remove(client);
            }
        }

        public bool Enable { get; set; }

        public ClientList Clients { get; set; }
    }
}
