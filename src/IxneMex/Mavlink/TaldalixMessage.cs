using System;
using System.Threading;
using Newtonsoft.Json;

namespace IxneMex.Mavlink
{
    /// <summary>
    /// One MAVLink message: the header values, the decoded payload and, for a parsed message, the
    /// frame it came in.
    /// </summary>
    public class TaldalixMessage
    {
        private static int next_sequence = -1;

        public byte system_id { get; set; }
        public byte component_id { get; set; }
        public uint message_id { get; set; }
        public string message_name { get; set; }
        /// <summary>
        /// The decoded message record, or the raw payload bytes for an id outside the message
        /// table.
        /// </summary>
        public object payload { get; set; }

        private byte[] frame;

        public TaldalixMessage()
        {
        }

        /// <summary>
        /// A parsed message keeps the frame exactly as it arrived (MAVLink 1 or 2).
        /// </summary>
        internal TaldalixMessage(byte[] frame, byte system_id, byte component_id, uint message_id, string message_name, object payload)
        {
            this.frame = frame;
            this.system_id = system_id;
            this.component_id = component_id;
            this.message_id = message_id;
            this.message_name = message_name;
            this.payload = payload;
        }

        /// <summary>
        /// The whole frame: the received bytes for a parsed message, otherwise a new MAVLink 2
        /// frame of the payload from system_id and component_id.
        /// </summary>
        public byte[] toBytes()
        {
            return frame ?? GenerateMAVLinkPacket((MAVLink.MAVLINK_MSG_ID)message_id, payload, system_id, component_id);
        }

        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Frames a message record as MAVLink 2: the payload from the message table's serializer,
        /// cut to its length and without trailing zeros (at least one byte stays), then the x25
        /// checksum seeded with CRC_EXTRA. A sequence of -1 takes the next value of a counter
        /// shared by all messages.
        /// </summary>
        public byte[] GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID messageType, object indata, byte sysid = 255, byte compid = 190, int sequence = -1)
        {
            MAVLink.message_info info = MAVLink.get_message_info((uint)messageType);
            if (info.type == null)
                throw new ArgumentException("No message table entry for " + messageType);

            byte[] data = info.serializer(indata);
            int length = Math.Min(data.Length, info.length);
            while (length > 1 && data[length - 1] == 0)
                length--;

            if (sequence == -1)
                sequence = Interlocked.Increment(ref next_sequence);

            byte[] packet = new byte[MAVLink.MAVLINK_CORE_HEADER_LEN + 1 + length + MAVLink.MAVLINK_NUM_CHECKSUM_BYTES];
            packet[0] = MAVLink.MAVLINK_STX;
            packet[1] = (byte)length;
            packet[2] = 0;
            packet[3] = 0;
            packet[4] = (byte)sequence;
            packet[5] = sysid;
            packet[6] = compid;
            packet[7] = (byte)info.msgid;
            packet[8] = (byte)(info.msgid >> 8);
            packet[9] = (byte)(info.msgid >> 16);
            Array.Copy(data, 0, packet, 10, length);

            ushort crc = MAVLink.crc_calculate(packet, 1, MAVLink.MAVLINK_CORE_HEADER_LEN + length);
            crc = MAVLink.crc_accumulate(info.crc, crc);
            packet[packet.Length - 2] = (byte)crc;
            packet[packet.Length - 1] = (byte)(crc >> 8);
            return packet;
        }
    }
}
