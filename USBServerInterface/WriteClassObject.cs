/*
 * Writes one message's Data text, ASCII-encoded, to its client's pipe stream on a separate thread,
 * so the caller does not wait on the write. Call Start once; starting the same thread again
 * throws.
 */
using System.Text;
using System.Threading;

namespace USBServerInterface
{
    public class WriteClassObject
    {
        private Thread writeThread;
        private MsgData _data;

        public WriteClassObject(MsgData Data)
        {
            _data = Data;
            writeThread = new Thread(SendMsgThread);
            writeThread.IsBackground = false;
        }

        private void SendMsgThread()
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
            // ASCII encoding turns any character above 127 into '?'.
            byte[] outdata = encoder.GetBytes(_data.Data);
            try
            {
                _data.Client.stream.Write(outdata, 0, outdata.Length);
                _data.Client.stream.Flush(); 
            }
            catch
            {
                // The client has gone; its reader takes it out of the list.
            }
        }

        public void Start()
        {
            writeThread.Start();
        }
    }
}
