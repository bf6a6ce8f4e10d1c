/*
 * Checks the MAVLink layer end to end: frames built with GenerateMAVLinkPacket or written out by
 * hand go through a TaldalixParser, and the messages its PacketReceived event yields are compared
 * field by field and byte for byte. parse is the shared path into the parser for every parsing
 * test, and assert_heartbeat holds the values that both hand-written heartbeat frames must decode
 * to. The tests fix how the parser handles corrupt, MAVLink 1, garbage-led, unknown-id and
 * zero-truncated frames. Two checks cover the message table itself: serializer lengths and the
 * CRC_EXTRA seed.
 */
using System.Text;
using IxneMex.Mavlink;
using Xunit;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel.Tests
{
    public class MavlinkTests
    {
        // HEARTBEAT written out from the MAVLink definition: MAVLink 2 header (len 9, seq 5,
        // sysid 1, compid 1, msgid 0), payload custom_mode=4, type=QUADROTOR, autopilot=
        // ARDUPILOTMEGA, base_mode=0x81, system_status=ACTIVE, mavlink_version=3, then the x25
        // checksum seeded with CRC_EXTRA 50.
        private static readonly byte[] heartbeat_v2 =
        {
            0xFD, 0x09, 0x00, 0x00, 0x05, 0x01, 0x01, 0x00, 0x00, 0x00,
            0x04, 0x00, 0x00, 0x00, 0x02, 0x03, 0x81, 0x04, 0x03,
            0x71, 0xF0,
        };

        // The same message as a MAVLink 1 frame.
        private static readonly byte[] heartbeat_v1 =
        {
            0xFE, 0x09, 0x05, 0x01, 0x01, 0x00,
            0x04, 0x00, 0x00, 0x00, 0x02, 0x03, 0x81, 0x04, 0x03,
            0xCA, 0x18,
        };

        /// <summary>
        /// One parser takes the chunks in order, so a frame split across chunks has to be carried
        /// over between ParseBytes calls. The handler is attached before any bytes go in. A dropped
        /// frame just leaves the list shorter, and the list is empty when no valid frame arrives.
        /// </summary>
        private static List<TaldalixMessage> parse(params byte[][] chunks)
        {
            var parser = new TaldalixParser();
            var received = new List<TaldalixMessage>();
            parser.PacketReceived += (s, m) => received.Add(m);
            foreach (byte[] chunk in chunks)
                parser.ParseBytes(chunk);
            return received;
        }

        /// <summary>
        /// Both heartbeat arrays carry the same field values, so the MAVLink 1 and MAVLink 2 frames
        /// must decode to one identical message. base_mode 0x81 is checked as the OR of the two
        /// flags whose MAVLink values are 0x80 and 0x01.
        /// </summary>
        private static void assert_heartbeat(TaldalixMessage msg)
        {
            Assert.Equal("HEARTBEAT", msg.message_name);
            Assert.Equal(1, msg.system_id);
            Assert.Equal(1, msg.component_id);
            var hb = Assert.IsType<mavlink_heartbeat_t>(msg.payload);
            Assert.Equal(4u, hb.custom_mode);
            Assert.Equal(MAV_TYPE.QUADROTOR, hb.type);
            Assert.Equal(MAV_AUTOPILOT.ARDUPILOTMEGA, hb.autopilot);
            Assert.Equal(MAV_MODE_FLAG.CUSTOM_MODE_ENABLED | MAV_MODE_FLAG.SAFETY_ARMED, hb.base_mode);
            Assert.Equal(MAV_STATE.ACTIVE, hb.system_status);
            Assert.Equal(3, hb.mavlink_version);
        }

        [Fact]
        public void SensorBatteryFramedAndParsedInTwoChunksKeepsItsFields()
        {
            string serial = "BATT-0123456789-ABCDEFGH";
            var sent = new mavlink_taldalix_sensor_battery_t
            {
                state_sequence = 1234567890123, time_usec = 98765432109876, command_sequence = 77,
                current_consumed = -1500, ttg = 3600, temp = -12, voltage = 25100, current = -340,
                serial_num = Encoding.ASCII.GetBytes(serial),
                flags = TALDALIX_SENSOR_FLAG.AUTOGROUP | TALDALIX_SENSOR_FLAG.INITIALIZED, cycle_count = 9,
                param_hash = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(),
                soc = 87, error = -3, alarm = 1, alarm_reason = 2,
            };
            // Sent as system 7, component 42; the header assertion below reads these back.
            byte[] frame = new TaldalixMessage().GenerateMAVLinkPacket(MAVLINK_MSG_ID.TALDALIX_SENSOR_BATTERY, sent, 7, 42);

            // The cut at 30 falls past the 10-byte MAVLink 2 header and inside the payload. The
            // first ParseBytes call therefore ends mid-frame, and the message can only be raised
            // once the second chunk arrives.
            var received = parse(frame[..30], frame[30..]);

            var msg = Assert.Single(received);
            Assert.Equal((7, 42, (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_BATTERY, "TALDALIX_SENSOR_BATTERY"),
                (msg.system_id, msg.component_id, msg.message_id, msg.message_name));
            // toBytes must give back the generated frame exactly, checksum included.
            Assert.Equal(frame, msg.toBytes());
            var got = Assert.IsType<mavlink_taldalix_sensor_battery_t>(msg.payload);
            Assert.Equal((sent.state_sequence, sent.time_usec, sent.command_sequence, sent.current_consumed, sent.ttg, sent.temp, sent.voltage, sent.current),
                (got.state_sequence, got.time_usec, got.command_sequence, got.current_consumed, got.ttg, got.temp, got.voltage, got.current));
            Assert.Equal((sent.flags, sent.cycle_count, sent.soc, sent.error, sent.alarm, sent.alarm_reason),
                (got.flags, got.cycle_count, got.soc, got.error, got.alarm, got.alarm_reason));
            Assert.Equal(sent.param_hash, got.param_hash);
            // Serialize_taldalix_sensor_battery gives serial_num 12 bytes on the wire.
            Assert.Equal(serial[..12], Encoding.ASCII.GetString(got.serial_num));
        }

        [Fact]
        public void HeartbeatFrameFromTheDefinitionParses()
        {
            assert_heartbeat(Assert.Single(parse(heartbeat_v2)));
        }

        [Fact]
        public void FrameWithOneByteChangedIsDropped()
        {
            // A copy, because the static frame is shared with the other tests.
            byte[] corrupt = (byte[])heartbeat_v2.Clone();
            // Index 12 lies inside the payload, so the stored checksum no longer matches. The
            // parser must then raise no message at all, and parse must not throw.
            corrupt[12] ^= 0x01;

            Assert.Empty(parse(corrupt));
        }

        [Fact]
        public void MavlinkOneFrameIsAccepted()
        {
            assert_heartbeat(Assert.Single(parse(heartbeat_v1)));
        }

        [Fact]
        public void GarbageBeforeAFrameIsSkipped()
        {
            // The stray 0xFD is the MAVLink 2 start marker, so the parser has to abandon that
            // false start and still find the heartbeat right after it.
            assert_heartbeat(Assert.Single(parse(new byte[] { 0x00, 0x55, 0xFD, 0x02 }.Concat(heartbeat_v2).ToArray())));
        }

        [Fact]
        public void FrameOfAnIdOutsideTheTablePassesWithItsRawPayload()
        {
            // MISSION_CURRENT (42, seq=3): the relays must forward what the table does not know.
            byte[] frame = { 0xFD, 0x01, 0x00, 0x00, 0x06, 0x01, 0x01, 0x2A, 0x00, 0x00, 0x03, 0x49, 0xFF };

            var msg = Assert.Single(parse(frame));
            Assert.Equal(42u, msg.message_id);
            // An unknown id keeps its payload as raw bytes, and toBytes rebuilds the very frame
            // that was received, checksum included.
            Assert.Equal(new byte[] { 3 }, msg.payload);
            Assert.Equal(frame, msg.toBytes());
        }

        [Fact]
        public void MessageWithoutSerializerFramesTruncatedAndParses()
        {
            byte[] serial = Encoding.ASCII.GetBytes("GIMBAL-0123456789-ABCDEF");
            var sent = new mavlink_taldalix_param_sensor_cameragimbal_t
            {
                command_sequence = 5, target_system = 3, target_component = 100,
                serial_num = serial, auto_acquire = -1, auto_upload = 0, image_dist = 0,
            };
            byte[] frame = new TaldalixMessage().GenerateMAVLinkPacket(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERAGIMBAL, sent);

            // MAVLink 2 drops the trailing zeros: 42 bytes less auto_upload and image_dist.
            Assert.Equal(40, frame[1]);
            var got = Assert.IsType<mavlink_taldalix_param_sensor_cameragimbal_t>(Assert.Single(parse(frame)).payload);
            Assert.Equal((sent.command_sequence, sent.target_system, sent.target_component, sent.auto_acquire, sent.auto_upload, sent.image_dist),
                (got.command_sequence, got.target_system, got.target_component, got.auto_acquire, got.auto_upload, got.image_dist));
            // serial_num comes back 33 bytes long: the 24 bytes sent, then 9 zeros that fill out
            // the field.
            Assert.Equal(serial.Concat(new byte[9]), got.serial_num);
        }

        /// <summary>
        /// info.name is the assertion message, so a failing serializer is named in the output.
        /// Default instances from Activator are enough here because only the length is checked.
        /// </summary>
        [Fact]
        public void EverySerializerReturnsJustItsPayload()
        {
            // Not the MemoryStream's whole buffer, whose zero tail would be taken for payload.
            foreach (message_info info in MAVLINK_MESSAGE_INFOS.Where(i => i.serializer != null))
                Assert.True(info.serializer(Activator.CreateInstance(info.type)).Length == info.length, info.name);
        }

        /// <summary>
        /// crc_extra works from the message name and the type, so this one known value checks the
        /// same rule that seeds every taldalix message.
        /// </summary>
        [Fact]
        public void CrcExtraFollowsTheMavlinkRule()
        {
            // A known value of the MAVLink definition: the rule that seeds the taldalix messages
            // gives HEARTBEAT's 50.
            Assert.Equal(50, crc_extra("HEARTBEAT", typeof(mavlink_heartbeat_t)));
        }
    }
}
