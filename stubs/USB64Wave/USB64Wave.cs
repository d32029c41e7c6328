// Stand-in of the USB64Wave driver (the WaveMaker's USB device), not the driver itself: the
// USB64Talk stand-in under the name USB64Wave, so its files are USB64Wave-sent.hex and
// USB64Wave-replies.hex in the folder named by USB64_DEVICE_DIR.
namespace USB64Wave
{
    public class _Usb64Wave : USB64Talk._Usb64Talk
    {
        public _Usb64Wave() { Device = "USB64Wave"; }
    }
}
