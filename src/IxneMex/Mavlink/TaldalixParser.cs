using System;
using System.Collections.Generic;

namespace IxneMex.Mavlink
{
    /// <summary>
    /// Turns a byte stream into MAVLink messages. Accepts MAVLink 1 (0xFE) and 2 (0xFD) frames,
    /// keeps an incomplete frame for the next call, skips bytes that do not start a frame and
    /// drops a frame whose checksum fails. A message id outside the message table has no
    /// CRC_EXTRA to check, so its frame passes with the raw payload (the relays forward it).
    /// </summary>
    public class TaldalixParser
    {
        public event EventHandler<TaldalixMessage> PacketReceived;

        private readonly object sync = new object();
        private byte[] pending = new byte[0];

        public void ParseBytes(byte[] data)
        {
            var messages = new List<TaldalixMessage>();
            lock (sync)
            {
                byte[] buf = new byte[pending.Length + data.Length];
                Buffer.BlockCopy(pending, 0, buf, 0, pending.Length);
                Buffer.BlockCopy(data, 0, buf, pending.Length, data.Length);

                int pos = 0;
                while (pos < buf.Length)
                {
                    if (buf[pos] != MAVLink.MAVLINK_STX && buf[pos] != MAVLink.MAVLINK_STX_MAVLINK1)
                    {
                        pos++;
                        continue;
                    }
                    bool v2 = buf[pos] == MAVLink.MAVLINK_STX;
                    int header = 1 + (v2 ? MAVLink.MAVLINK_CORE_HEADER_LEN : MAVLink.MAVLINK_CORE_HEADER_MAVLINK1_LEN);
                    if (buf.Length - pos < header)
                        break;
                    // A MAVLink 2 frame with an incompatibility flag other than signing cannot be
                    // read, so this start byte is taken as noise.
                    if (v2 && (buf[pos + 2] & ~MAVLink.MAVLINK_IFLAG_SIGNED) != 0)
                    {
                        pos++;
                        continue;
                    }
                    int length = header + buf[pos + 1] + MAVLink.MAVLINK_NUM_CHECKSUM_BYTES;
                    if (v2 && (buf[pos + 2] & MAVLink.MAVLINK_IFLAG_SIGNED) != 0)
                        length += MAVLink.MAVLINK_SIGNATURE_BLOCK_LEN;
                    if (buf.Length - pos < length)
                        break;

                    byte[] frame = new byte[length];
                    Buffer.BlockCopy(buf, pos, frame, 0, length);
                    TaldalixMessage msg = decode(frame, v2, header);
                    if (msg == null)
                    {
                        pos++;
                        continue;
                    }
                    messages.Add(msg);
                    pos += length;
                }
                pending = buf[pos..];
            }

            foreach (TaldalixMessage msg in messages)
                PacketReceived?.Invoke(this, msg);
        }

        private static TaldalixMessage decode(byte[] frame, bool v2, int header)
        {
            int payloadLength = frame[1];
            uint msgid = v2 ? (uint)(frame[7] | frame[8] << 8 | frame[9] << 16) : frame[5];
            byte sysid = v2 ? frame[5] : frame[3];
            byte compid = v2 ? frame[6] : frame[4];
            MAVLink.message_info info = MAVLink.get_message_info(msgid);

            if (info.type == null)
                return new TaldalixMessage(frame, sysid, compid, msgid, null, frame.AsSpan(header, payloadLength).ToArray());

            ushort crc = MAVLink.crc_calculate(frame, 1, header - 1 + payloadLength);
            crc = MAVLink.crc_accumulate(info.crc, crc);
            if (frame[header + payloadLength] != (byte)crc || frame[header + payloadLength + 1] != (byte)(crc >> 8))
                return null;

            // A MAVLink 2 sender drops trailing zeros and a newer one may send extensions this
            // table lacks, so the payload is zero-filled or cut to the table's length.
            byte[] payload = new byte[info.length];
            Buffer.BlockCopy(frame, header, payload, 0, Math.Min(payloadLength, info.length));
            return new TaldalixMessage(frame, sysid, compid, msgid, info.name, info.deserializer(payload));
        }
    }
}
