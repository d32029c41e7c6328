/*
 * Numbers three kinds of USB interface, starting with ELTEVEL at zero.
 */
namespace USBServerInterface
{
    public enum USBInterfaceTypes
    {
        ELTEVEL = 0,
        WaveMaker = 1,
        PeakAdapter = 2
    }
}
