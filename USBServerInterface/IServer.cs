/*
 * Declares the contract that USBInterface fulfils. Callers send raw short arrays or
 * CommandDataPacket batches paced by a delay, manage per-handle message filters, connect and
 * disconnect, and pass Windows device notifications. Reply text comes back through
 * USBMessageReceived.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using VallaTor;

namespace USBServerInterface
{
    internal interface IServer
    {
        event USBMessageReceivedHandler USBMessageReceived;
        void SendDataToUSB(short[] data, int NumberOfMessages);
        void SendPacketDataToUSB(List<CommandDataPacket> data, long delay);  
        void SendOnePacketDataToUSB(CommandDataPacket data, long delay);
        void Connect();
        void Disconnect();
        string NetName { get; set; }
        void RemoveAllFilters(string handle);
        void RemoveFilter(string handle, uint filter);
        void AddFilters(string handle, uint filter);
        void ClearFilters();
        void DeviceNotification(Message m);
        void ReadFromBulkEndpoint(uint timeoutDelay);
    }
}
