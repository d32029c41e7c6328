using System;
using System.Collections.Generic;
using System.IO;

namespace VallaTor
{
    /// <summary>
    /// Builds the frames that carry a module's firmware file to it, for the server's multi-packet
    /// send. Each frame is one packet laid out as the server lays out its own: protocol id, dest
    /// addr, packet type 2, sequence 1 of 1, length hi/lo (all bytes used), payload, 0xff 0xff.
    /// The module opens the file on its SD card (acknowledged 0x10,0xE5), takes the file in
    /// FIRMWARE_DOWNLOAD_PROTOCOL_ID frames of up to 48 bytes, closes it (acknowledged 0x10,0xE8)
    /// and is then set to download it.
    /// </summary>
    public class CreateFirmwarePackets
    {
        private const int BytesPerFrame = 48;

        /// <summary>
        /// Sends the file the module names, whatever the command text (cmd) says; the whole file
        /// is read first, and a missing file throws.
        /// </summary>
        public List<CommandStructure> ProcessMsg(string[] cmd, short category, short protocolID, short destAddr, string filename)
        {
            byte[] file = File.ReadAllBytes(filename);
            List<CommandStructure> frames = new List<CommandStructure>();

            frames.Add(Frame(protocolID, destAddr, true, Record(category, Command.SET_TRANSFER_TO_SDCARD, Command.WRITE_FILE)));
            for (int at = 0; at < file.Length; at += BytesPerFrame)
            {
                int count = Math.Min(BytesPerFrame, file.Length - at);
                short[] payload = new short[count + 2];
                payload[0] = category;
                payload[1] = Command.SEND_FIRMWARE;
                for (int i = 0; i < count; i++)
                    payload[i + 2] = file[at + i];
                frames.Add(Frame(Command.FIRMWARE_DOWNLOAD_PROTOCOL_ID, destAddr, false, payload));
            }
            frames.Add(Frame(protocolID, destAddr, true, Record(category, Command.CLOSE_FILE, Command.MESSAGE_FILLER)));
            frames.Add(Frame(protocolID, destAddr, false, Record(category, Command.SET_TO_DOWNLOAD, Command.MESSAGE_FILLER)));
            return frames;
        }

        /// <summary>
        /// An 8-byte command record: category, command, argument, then filler.
        /// </summary>
        private short[] Record(short category, int command, int argument)
        {
            short[] record = { category, (short)command, (short)argument, 0xff, 0xff, 0xff, 0xff, 0xff };
            return record;
        }

        private CommandStructure Frame(int protocolID, int destAddr, bool waitForResponse, short[] payload)
        {
            int length = payload.Length + 9;
            CommandDataPacket packet = new CommandDataPacket();
            short[] header = { (short)protocolID, (short)destAddr, 2, 1, 1, (short)(length / 256), (short)(length & 0xff) };
            header.CopyTo(packet.Data, 0);
            payload.CopyTo(packet.Data, 7);
            packet.Data[length - 2] = 0xff;
            packet.Data[length - 1] = 0xff;
            packet.Length = length;

            CommandStructure frame = new CommandStructure();
            frame.CommandPackets.Add(packet);
            frame.WaitForResponse = waitForResponse;
            return frame;
        }
    }
}
