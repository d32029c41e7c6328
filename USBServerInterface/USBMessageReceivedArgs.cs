/*
 * Signature for handlers that receive each device reply as one string.
 */
namespace USBServerInterface
{
    public delegate void USBMessageReceivedHandler(string message);
}
