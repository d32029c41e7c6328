/*
 * Exposes the _Usb64Talk base class through IUSB64Type. Each member is an explicit interface
 * implementation that passes its arguments unchanged to the base method of the same name and
 * returns that result. These members can be reached only through an IUSB64Type reference.
 */
using System;
using USB64Talk;

namespace USBServerInterface
{
    public class USB64Interface : _Usb64Talk, IUSB64Type
    {
        /// <summary>
        /// Adds no setup of its own beyond the base constructor.
        /// </summary>
        public USB64Interface() : base() { }

        void IUSB64Type.CloseDeviceHandle()
        {
            base.CloseDeviceHandle();
        }
        bool IUSB64Type.deviceDetected()
        {
            return base.deviceDetected();
        }
        bool IUSB64Type.GetDeviceHandle(string devicePathName)
        {
            return base.GetDeviceHandle(devicePathName);
        }

        bool IUSB64Type.GetUSBDeviceSpeed(byte[] m_DeviceSpeed)
        {
            return base.GetUSBDeviceSpeed(m_DeviceSpeed);
        }

        bool IUSB64Type.InitializeDevice()
        {
            return base.InitializeDevice();
        }

        bool IUSB64Type.InitializeDLL(IntPtr MainFormhandle)
        {
            return base.InitializeDLL(MainFormhandle);
        }

        int IUSB64Type.OnDeviceChange(IntPtr lParam, Int32 wParam)
        {
            return base.OnDeviceChange(lParam, wParam);
        }
        /// <summary>
        /// The ref arrays go straight to the base method, so whatever it stores in them reaches the
        /// caller.
        /// </summary>
        bool IUSB64Type.QueryDeviceEndpoints(ref byte[] pipeInId, ref byte[] pipeOutId)
        {
            return base.QueryDeviceEndpoints(ref pipeInId, ref pipeOutId);
        }

        uint IUSB64Type.QueryDeviceSpeed()
        {
            return base.QueryDeviceSpeed();
        }

        bool IUSB64Type.readEspera()
        {
            return base.readEspera();
        }

        /// <summary>
        /// Buffer, Length and success are passed by ref. The read data, its length and the outcome
        /// reported by the base method flow back to the caller through them.
        /// </summary>
        void IUSB64Type.ReadViaBulkTransfer(byte pipeId, uint bufferLength, ref byte[] Buffer, ref uint Length, uint readTimeoutDelay, ref bool success)
        {
            base.ReadViaBulkTransfer(pipeId, bufferLength, ref Buffer, ref Length, readTimeoutDelay, ref success);
        }

        bool IUSB64Type.WriteToBulkEndpoint(IntPtr handle, byte pipeId, ref byte[] buffer, ref uint[] bWritten)
        {
            return base.WriteToBulkEndpoint(handle, pipeId, ref buffer, ref bWritten);
        }
    }
}
