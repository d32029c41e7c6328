/*
 * Holds one connected pipe client: its server stream, pipe handle, handle text and the reader
 * serving it.
 */
using Microsoft.Win32.SafeHandles;
using System.IO.Pipes;

namespace USBServerInterface
{
    public class Client
    {
        public string Handle = "";
        public string ClientHandle = "";
        public SafePipeHandle pipeHandle;
        public NamedPipeServerStream stream;
        public ReadClassObject Reader;
    }
}
