// Stand-in of the USB64Talk driver (the ELTEVEL main module's USB device), not the driver itself:
// only the members 030 USB64Interface calls. The device is always present. Each frame written is
// appended as one line of hex to USB64Talk-sent.hex, and each read answers the next line of
// USB64Talk-replies.hex (64 bytes at most), both in the folder named by USB64_DEVICE_DIR (the
// current folder when unset). It answers nothing by itself.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace USB64Talk
{
    public class _Usb64Talk
    {
        protected string Device = "USB64Talk";
        private int _repliesRead;

        private string DevicePath(string suffix)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("USB64_DEVICE_DIR") ?? ".", Device + suffix);
        }

        private string[] Replies()
        {
            // Read while others may be writing; a line counts once its end is written.
            string path = DevicePath("-replies.hex");
            if (!File.Exists(path))
                return new string[0];
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string[] lines = reader.ReadToEnd().Split('\n');
                string[] complete = new string[lines.Length - 1];
                Array.Copy(lines, complete, complete.Length);
                return complete;
            }
        }

        public void CloseDeviceHandle() { }
        public bool deviceDetected() { return true; }
        public bool GetDeviceHandle(string devicePathName) { return true; }
        public bool GetUSBDeviceSpeed(byte[] devspeed) { return true; }
        public bool InitializeDevice() { return true; }
        public bool InitializeDLL(IntPtr handle) { return true; }
        public int OnDeviceChange(IntPtr lParam, int wParam) { return 0; }
        public uint QueryDeviceSpeed() { return 0; }

        public bool QueryDeviceEndpoints(ref byte[] pipeIn, ref byte[] pipeOut)
        {
            pipeIn[0] = 0x81;
            pipeOut[0] = 0x01;
            return true;
        }

        /// <summary>
        /// True while the replies file holds a line not yet read.
        /// </summary>
        public bool readEspera()
        {
            return Replies().Length > _repliesRead;
        }

        /// <summary>
        /// Reads overlapping on several threads each take their own line.
        /// </summary>
        public void ReadViaBulkTransfer(byte pipeId, uint bufferLength, ref byte[] buffer, ref uint length, uint timeout, ref bool success)
        {
            string line;
            lock (this)
            {
                string[] replies = Replies();
                success = replies.Length > _repliesRead;
                length = 0;
                if (!success)
                    return;
                line = replies[_repliesRead++].Trim();
            }
            for (; length < bufferLength && length < line.Length / 2; length++)
                buffer[length] = byte.Parse(line.Substring((int)length * 2, 2), NumberStyles.HexNumber);
        }

        public bool WriteToBulkEndpoint(IntPtr handle, byte pipeId, ref byte[] buffer, ref uint[] written)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buffer)
                sb.Append(b.ToString("x2"));
            File.AppendAllText(DevicePath("-sent.hex"), sb + Environment.NewLine);
            written[0] = (uint)buffer.Length;
            return true;
        }
    }
}
