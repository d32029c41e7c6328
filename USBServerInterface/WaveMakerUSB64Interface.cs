/*
 * Adapts the _Usb64Wave base class to IUSB64Type by explicit implementation. Each interface member
 * passes its arguments unchanged to the base method of the same name and returns that result, and
 * the class adds no state of its own.
 */
using USB64Talk;
using System;
using System.Windows.Forms;
using USB64Wave;
using CommonComponents;
using PeakAdapter;

namespace USBServerInterface
{
    /// <summary>
    /// Explicit members can be reached only through an IUSB64Type reference; code typed as this
    /// class calls the inherited methods instead.
    /// </summary>
    public class WaveMakerUSB64Interface : _Usb64Wave, IUSB64Type
    {
        /// <summary>
        /// Constructor for waveMaker USB64 interface. 
        /// </summary>
       public WaveMakerUSB64Interface() : base()
        {
        }

        #region IUSB64Type interface

        void IUSB64Type.CloseDeviceHandle() { base.CloseDeviceHandle(); }
        bool IUSB64Type.deviceDetected() { return base.deviceDetected(); }
        bool IUSB64Type.GetDeviceHandle(string deviceName) { return base.GetDeviceHandle(deviceName); }
        bool IUSB64Type.GetUSBDeviceSpeed(byte[] devspeed) { return base.GetUSBDeviceSpeed(devspeed); }
        bool IUSB64Type.InitializeDevice() { return base.InitializeDevice(); }
        bool IUSB64Type.InitializeDLL(IntPtr handle) { return base.InitializeDLL(handle); }
        int IUSB64Type.OnDeviceChange(IntPtr lParam, int wParam) { return base.OnDeviceChange(lParam, wParam); }
        /// <summary>
        /// Both arrays go by ref, so any array the base assigns reaches the interface caller.
        /// </summary>
        bool IUSB64Type.QueryDeviceEndpoints(ref byte[] pipeInId, ref byte[] pipeOutId) { return base.QueryDeviceEndpoints(ref pipeInId, ref pipeOutId); }
        uint IUSB64Type.QueryDeviceSpeed() { return base.QueryDeviceSpeed(); }
        bool IUSB64Type.readEspera() { return base.readEspera(); }
        /// <summary>
        /// There is no return value: BytesRead, buf and bResult carry the outcome back by ref.
        /// </summary>
        void IUSB64Type.ReadViaBulkTransfer(byte ep, uint size, ref byte[] buf, ref uint BytesRead, uint timeout, ref bool bResult)  { base.ReadViaBulkTransfer(ep, size, ref buf, ref BytesRead, timeout, ref bResult); }
        /// <summary>
        /// buffer and BytesWritten are arrays passed by ref, so the base call can swap in new
        /// arrays as well as change their contents.
        /// </summary>
        bool IUSB64Type.WriteToBulkEndpoint(IntPtr handle, byte ep, ref byte[] buffer, ref uint[] BytesWritten)  { return base.WriteToBulkEndpoint(handle, ep, ref buffer, ref BytesWritten); }
        #endregion
    }
}
