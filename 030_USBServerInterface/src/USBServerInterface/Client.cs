using Microsoft.Win32.SafeHandles;
using System.IO;

namespace USBServerInterface
{
    public class Client
    {
        public string Handle = "";
        public string ClientHandle = "";
        public SafeFileHandle handle;
        public FileStream stream;
        public ReadClassObject Reader;
    }
}
