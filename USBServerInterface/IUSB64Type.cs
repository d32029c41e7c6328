/*
 * Declares device-level USB operations: opening and closing a device handle, reading speed and
 * endpoint pipe ids, and bulk transfers by pipe id. Results such as bytes read, bytes written and
 * success come back through ref parameters rather than return values.
 */
using System;


namespace USBServerInterface
{
    internal interface IUSB64Type
    {
        void CloseDeviceHandle ();
        bool deviceDetected();
        bool GetDeviceHandle(string devicePathName);
        bool GetUSBDeviceSpeed(byte[] devspeed);
        bool InitializeDevice();
        bool InitializeDLL(IntPtr handle);
        int OnDeviceChange(IntPtr lParam, int wParam);
        bool QueryDeviceEndpoints(ref byte [] inPipe, ref byte [] outPipe);
        uint QueryDeviceSpeed();
        bool readEspera();
        void ReadViaBulkTransfer(byte pipeID, uint bytesToRead, ref byte [] buffer, ref uint bytesRead, uint timeoutDelay, ref bool success);
        bool WriteToBulkEndpoint(IntPtr hWinUSBHandle, Byte pID, ref byte[] writeBuffer, ref UInt32[] bytesWritten);
    }
}
