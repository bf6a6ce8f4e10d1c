/*
 * Converts each sensor-telemetry and sensor-parameter message between its struct form and a flat
 * byte payload. Each Serialize method takes the message as an object, casts it to its struct,
 * writes the fields in a fixed order through a BinaryWriter into a MemoryStream, and returns the
 * written bytes. The matching Deserialize method copies the incoming span to an array and reads
 * each field back from a hard-coded offset. The methods share no state, so the only thing tying a
 * pair together is that the writer's field order and widths must land exactly on the reader's
 * offsets. Sensor messages open with state_sequence, time_usec and command_sequence and later
 * carry serial_num, flags, cycle_count and param_hash. Parameter messages carry command_sequence,
 * target_system, target_component and serial_num, and the flow message adds a setpoint.
 */
using System;
using System.IO;

namespace IxneMex.Mavlink
{
	public partial class MAVLink
	{
        /// <summary>
        /// Reads the 59-byte dc_current payload at fixed offsets: state_sequence at 0, time_usec at
        /// 8, command_sequence at 16, current at 20, voltage at 24, serial_num at 28–39, flags at
        /// 40, cycle_count at 41, param_hash at 42–57 and status at 58. A shorter buffer throws
        /// from BitConverter, Slice or the indexer rather than returning partial fields, and bytes
        /// past 58 are ignored.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_dc_current_t Deserialize_taldalix_sensor_dc_current(ReadOnlySpan<byte> spanBuf)
        {
            // The BitConverter overloads used below take a byte[] and a start index, so the span
            // is copied once, while the arrays are sliced straight from spanBuf.
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_dc_current_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                current = BitConverter.ToInt32(data, 20),
                voltage = BitConverter.ToUInt32(data, 24),
                serial_num = spanBuf.Slice(28, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[40],
                cycle_count = data[41],
                param_hash = spanBuf.Slice(42, 16).ToArray(),
                status = data[58],
            };
        }

        /// <summary>
        /// Writes the fields widest first, 8-byte, then 4-byte, then arrays and single bytes; the
        /// order must match Deserialize_taldalix_sensor_waes exactly, since the reader uses fixed
        /// offsets rather than field names.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_waes(object o)
        {

            // The cast throws InvalidCastException when o holds any other message type, so each
            // object must go to its own serializer.
            var str = (MAVLink.mavlink_taldalix_sensor_waes_t)o;
            // The using declaration disposes the stream when the method returns, which is after
            // ToArray has taken its copy.
            using var memoryStream = new MemoryStream();
            // The writer is disposed before the bytes are read, which closes the stream; ToArray
            // still works on a closed MemoryStream.
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                // These three writes form the sensor header that the reader expects as 8, 8 and 4
                // bytes at offsets 0, 8 and 16. Every later field therefore starts at 20 or
                // beyond.
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// The eleven values from current_one to wind_direction fill offsets 20 through 63
				// in four-byte steps. For example, current_two sits at 20 + 2×4 = 28 and
				// wind_direction at 20 + 10×4 = 60.
				binaryWriter.Write(str.current_one);
				binaryWriter.Write(str.voltage_one);
				binaryWriter.Write(str.current_two);
				binaryWriter.Write(str.voltage_two);
				binaryWriter.Write(str.fan);
				binaryWriter.Write(str.flow);
				binaryWriter.Write(str.ambient_temp);
				binaryWriter.Write(str.barometric_pressure);
				binaryWriter.Write(str.relative_humidity);
				binaryWriter.Write(str.wind_speed);
				binaryWriter.Write(str.wind_direction);
				// The reader slices exactly 12 bytes here (64–75), so this write must produce 12
				// bytes or every later offset shifts.
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				// The flag enum is narrowed to a single byte, and the reader casts byte 76 back to
				// TALDALIX_SENSOR_FLAG. Only the low 8 bits of the value survive the round trip.
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				// param_hash has the same fixed-slot rule as serial_num: the reader takes exactly
				// 16 bytes at 78–93.
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				binaryWriter.Write(str.status);
				// wind_status is the last byte, at offset 95, which makes the payload 96 bytes
				// long.
				binaryWriter.Write(str.wind_status);
			}

            memoryStream.Flush();
            // ToArray copies only the bytes written, so the array length is the payload length.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// The buffer must hold at least 96 bytes, ending with wind_status at 95. The offsets here
        /// are the running sums of the writes in Serialize_taldalix_sensor_waes.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_waes_t Deserialize_taldalix_sensor_waes(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            // serial_num and param_hash come from Slice(...).ToArray(), so the returned struct
            // owns new arrays that do not alias the caller's buffer.
            return new MAVLink.mavlink_taldalix_sensor_waes_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                current_one = BitConverter.ToInt32(data, 20),
                voltage_one = BitConverter.ToUInt32(data, 24),
                current_two = BitConverter.ToInt32(data, 28),
                voltage_two = BitConverter.ToUInt32(data, 32),
                fan = BitConverter.ToUInt32(data, 36),
                flow = BitConverter.ToUInt32(data, 40),
                ambient_temp = BitConverter.ToUInt32(data, 44),
                barometric_pressure = BitConverter.ToUInt32(data, 48),
                relative_humidity = BitConverter.ToUInt32(data, 52),
                wind_speed = BitConverter.ToUInt32(data, 56),
                wind_direction = BitConverter.ToUInt32(data, 60),
                serial_num = spanBuf.Slice(64, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[76],
                cycle_count = data[77],
                param_hash = spanBuf.Slice(78, 16).ToArray(),
                status = data[94],
                wind_status = data[95],
            };
        }

        /// <summary>
        /// Produces a 52-byte camera payload: the 20-byte header, serial_num at 20–31, flags at 32,
        /// cycle_count at 33, param_hash at 34–49, then camera_id and camera_flags as the last two
        /// bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_camera(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_camera_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// serial_num follows the header directly because this message has no numeric
				// readings, so its slot starts at 20 instead of 28 or 64.
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				binaryWriter.Write(str.camera_id);
				// camera_flags is narrowed to one byte, and the reader turns byte 51 back into
				// SENSOR_CAMERA_FLAG. An enum cast does not check that the value is a defined
				// member.
				binaryWriter.Write((byte)(str.camera_flags));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 52 bytes. Offsets follow Serialize_taldalix_sensor_camera: the arrays
        /// start at 20 and 34, and the two camera bytes are at 50 and 51.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_camera_t Deserialize_taldalix_sensor_camera(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_camera_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                serial_num = spanBuf.Slice(20, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[32],
                cycle_count = data[33],
                param_hash = spanBuf.Slice(34, 16).ToArray(),
                camera_id = data[50],
                camera_flags = (MAVLink.SENSOR_CAMERA_FLAG)data[51],
            };
        }

        /// <summary>
        /// After the header, num_images_processed and num_items_detected take four bytes each at 20
        /// and 24. That pushes serial_num to 28, flags to 41, cycle_count to 41, param_hash to
        /// 42–57 and state to 58, for 59 bytes in all.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_priverio(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_priverio_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// The reader expects these two counters as unsigned 4-byte values, so their write
				// order decides which one lands at 20 and which at 24.
				binaryWriter.Write(str.num_images_processed);
				binaryWriter.Write(str.num_items_detected);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				// state is written last as a single byte, which the reader reinterprets as signed.
				binaryWriter.Write(str.state);
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

		/// <summary>
		/// The (sbyte) cast turns a stored byte of 255 into -1 and 128 into -128, while 0–127 come
		/// back unchanged. The buffer needs at least 59 bytes.
		/// </summary>
		public static MAVLink.mavlink_taldalix_sensor_priverio_t Deserialize_taldalix_sensor_priverio(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_priverio_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                num_images_processed = BitConverter.ToUInt32(data, 20),
                num_items_detected = BitConverter.ToUInt32(data, 24),
                serial_num = spanBuf.Slice(28, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[40],
                cycle_count = data[41],
                param_hash = spanBuf.Slice(42, 16).ToArray(),
                state = (sbyte)data[58],
            };
        }

        /// <summary>
        /// The gripper layout matches the camera message through param_hash (ending at 49),
        /// followed by a single state byte at 50, giving 51 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_gripper(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_gripper_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				// state occupies offset 50, and the reader treats it as signed.
				binaryWriter.Write(str.state);
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

		/// <summary>
		/// Needs at least 51 bytes. state goes through the same sbyte reinterpretation as in the
		/// priverio reader, so a byte of 200 becomes -56.
		/// </summary>
		public static MAVLink.mavlink_taldalix_sensor_gripper_t Deserialize_taldalix_sensor_gripper(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_gripper_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                serial_num = spanBuf.Slice(20, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[32],
                cycle_count = data[33],
                param_hash = spanBuf.Slice(34, 16).ToArray(),
                state = (sbyte)data[50],
            };
        }

        /// <summary>
        /// After the header come latitude and longitude as 4-byte signed values at 20 and 24. Six
        /// 2-byte signed readings follow at 28–39, then serial_num at 40–51, flags at 52,
        /// cycle_count at 53 and param_hash at 54–69. Nothing follows the hash, so the payload is
        /// 70 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_issms(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_issms_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// The reader takes latitude and longitude with ToInt32, so each must occupy
				// exactly four bytes here.
				binaryWriter.Write(str.latitude);
				binaryWriter.Write(str.longitude);
				// The six 2-byte readings step by two from rq_peak_vert at 28 to amb_temp at 28 +
				// 5×2 = 38.
				binaryWriter.Write(str.rq_peak_vert);
				binaryWriter.Write(str.rq_peak_long);
				binaryWriter.Write(str.rq_peak_lat);
				binaryWriter.Write(str.peak_roll_avg);
				binaryWriter.Write(str.peak_roll);
				binaryWriter.Write(str.amb_temp);
				// The 12-byte serial_num slot begins at 40, right after the last two-byte reading
				// ends at 39.
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

		/// <summary>
		/// Needs at least 70 bytes, the last being param_hash's final byte at 69. There is no
		/// trailing status byte to read.
		/// </summary>
		public static MAVLink.mavlink_taldalix_sensor_issms_t Deserialize_taldalix_sensor_issms(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_issms_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                latitude = BitConverter.ToInt32(data, 20),
                longitude = BitConverter.ToInt32(data, 24),
                rq_peak_vert = BitConverter.ToInt16(data, 28),
                rq_peak_long = BitConverter.ToInt16(data, 30),
                rq_peak_lat = BitConverter.ToInt16(data, 32),
                peak_roll_avg = BitConverter.ToInt16(data, 34),
                peak_roll = BitConverter.ToInt16(data, 36),
                amb_temp = BitConverter.ToInt16(data, 38),
                serial_num = spanBuf.Slice(40, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[52],
                cycle_count = data[53],
                param_hash = spanBuf.Slice(54, 16).ToArray(),
            };
        }

        /// <summary>
        /// The parameter layout has no state_sequence or time_usec. It is 18 bytes:
        /// command_sequence at 0–3, target_system at 4, target_component at 5 and serial_num at
        /// 6–17.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_switch(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_switch_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                // command_sequence is the first field here, so the reader takes it from offset 0
                // instead of 16 as in the sensor messages.
                binaryWriter.Write(str.command_sequence);
				// target_system and target_component are single bytes that the reader takes from
				// offsets 4 and 5.
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				// serial_num fills the final 12 bytes. If it is written shorter, the payload no
				// longer reaches the 18 bytes the reader slices.
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 18 bytes. The layout is the one written by
        /// Serialize_taldalix_param_sensor_switch.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_switch_t Deserialize_taldalix_param_sensor_switch(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_switch_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// setpoint is inserted as a 4-byte signed value after command_sequence. That moves
        /// target_system and target_component to 8 and 9 and serial_num to 10–21, for 22 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_flow(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_flow_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				// setpoint must stay second: the reader takes it with ToInt32 at offset 4, ahead
				// of the single-byte targets.
				binaryWriter.Write(str.setpoint);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 22 bytes. Every offset after command_sequence is four greater than in the
        /// other parameter readers because of setpoint.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_flow_t Deserialize_taldalix_param_sensor_flow(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_flow_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                setpoint = BitConverter.ToInt32(data, 4),
                target_system = data[8],
                target_component = data[9],
                serial_num = spanBuf.Slice(10, 12).ToArray(),
            };
        }

        /// <summary>
        /// Uses the same 18-byte parameter layout as the switch message: command_sequence, then two
        /// target bytes, then the 12-byte serial_num.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_battery(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_battery_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 18-byte parameter layout. serial_num is copied out of spanBuf at 6–17.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_battery_t Deserialize_taldalix_param_sensor_battery(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_battery_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout for this sensor. It shares nothing with the 96-byte
        /// telemetry layout of Serialize_taldalix_sensor_waes.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_waes(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_waes_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Expects the 18-byte parameter layout, not the 96-byte telemetry payload with the similar
        /// name.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_waes_t Deserialize_taldalix_param_sensor_waes(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_waes_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout: command_sequence at 0, targets at 4 and 5,
        /// serial_num at 6.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_ac_current(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_ac_current_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the same 18-byte parameter layout. A buffer under 18 bytes throws at the Slice or
        /// the indexer.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_ac_current_t Deserialize_taldalix_param_sensor_ac_current(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_ac_current_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout, distinct from the 59-byte dc_current telemetry read
        /// by Deserialize_taldalix_sensor_dc_current.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_dc_current(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_dc_current_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 18-byte parameter layout, with serial_num at 6–17.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_dc_current_t Deserialize_taldalix_param_sensor_dc_current(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_dc_current_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// After the header come six 4-byte dose values at 20–43, count_rate_avg (2 bytes,
        /// unsigned) at 44 and temperature_avg (2 bytes, signed) at 46. serial_num follows at
        /// 48–59, then flags at 60, cycle_count at 61, param_hash at 62–77 and voltage_battery_avg
        /// at 78, for 79 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_radeye(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_radeye_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// The six dose values from dose_rate_q1 to dose_max_time step by four, so
				// dose_rate_min is at 20 + 3×4 = 32 and dose_max_time at 40.
				binaryWriter.Write(str.dose_rate_q1);
				binaryWriter.Write(str.dose_rate_q2);
				binaryWriter.Write(str.dose_rate_q3);
				binaryWriter.Write(str.dose_rate_min);
				binaryWriter.Write(str.dose_rate_max);
				binaryWriter.Write(str.dose_max_time);
				// The two 2-byte values follow the 4-byte block, with count_rate_avg read unsigned
				// and temperature_avg read signed.
				binaryWriter.Write(str.count_rate_avg);
				binaryWriter.Write(str.temperature_avg);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				// voltage_battery_avg is the single trailing byte at 78.
				binaryWriter.Write(str.voltage_battery_avg);
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 79 bytes. The offsets match the write order of
        /// Serialize_taldalix_sensor_radeye.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_radeye_t Deserialize_taldalix_sensor_radeye(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_radeye_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                dose_rate_q1 = BitConverter.ToUInt32(data, 20),
                dose_rate_q2 = BitConverter.ToUInt32(data, 24),
                dose_rate_q3 = BitConverter.ToUInt32(data, 28),
                dose_rate_min = BitConverter.ToUInt32(data, 32),
                dose_rate_max = BitConverter.ToUInt32(data, 36),
                dose_max_time = BitConverter.ToUInt32(data, 40),
                count_rate_avg = BitConverter.ToUInt16(data, 44),
                temperature_avg = BitConverter.ToInt16(data, 46),
                serial_num = spanBuf.Slice(48, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[60],
                cycle_count = data[61],
                param_hash = spanBuf.Slice(62, 16).ToArray(),
                voltage_battery_avg = data[78],
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout: command_sequence, target_system, target_component,
        /// serial_num.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_radeye(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_radeye_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 18-byte parameter layout from offsets 0, 4, 5 and 6.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_radeye_t Deserialize_taldalix_param_sensor_radeye(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_radeye_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// After the header come dose_rate and dose_rate_peak as 4 bytes each at 20 and 24, then
        /// three 2-byte values at 28, 30 and 32. serial_num follows at 34–45, then flags at 46,
        /// cycle_count at 47, param_hash at 48–63 and battery_level at 64, for 65 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_kromek(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_kromek_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.dose_rate);
				binaryWriter.Write(str.dose_rate_peak);
				// unit_temperature is read back as signed 16-bit at 28, while the two count rates
				// after it are read unsigned.
				binaryWriter.Write(str.unit_temperature);
				binaryWriter.Write(str.count_rate);
				binaryWriter.Write(str.count_rate_peak);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				// battery_level is the single trailing byte at 64.
				binaryWriter.Write(str.battery_level);
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 65 bytes. Only unit_temperature among the 2-byte fields is signed.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_kromek_t Deserialize_taldalix_sensor_kromek(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_kromek_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                dose_rate = BitConverter.ToUInt32(data, 20),
                dose_rate_peak = BitConverter.ToUInt32(data, 24),
                unit_temperature = BitConverter.ToInt16(data, 28),
                count_rate = BitConverter.ToUInt16(data, 30),
                count_rate_peak = BitConverter.ToUInt16(data, 32),
                serial_num = spanBuf.Slice(34, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[46],
                cycle_count = data[47],
                param_hash = spanBuf.Slice(48, 16).ToArray(),
                battery_level = data[64],
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_kromek(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_kromek_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 18-byte parameter layout. Bytes past 17 are ignored.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_kromek_t Deserialize_taldalix_param_sensor_kromek(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_kromek_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// After the header come five 2-byte signed temperatures at 20–29, then serial_num at
        /// 30–41, flags at 42, cycle_count at 43 and param_hash at 44–59. Nothing follows, so the
        /// payload is 60 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_temp(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_temp_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// temperature_1 to temperature_5 step by two: temperature_3 is at 20 + 2×2 = 24
				// and temperature_5 at 28.
				binaryWriter.Write(str.temperature_1);
				binaryWriter.Write(str.temperature_2);
				binaryWriter.Write(str.temperature_3);
				binaryWriter.Write(str.temperature_4);
				binaryWriter.Write(str.temperature_5);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 60 bytes, ending with param_hash at 44–59.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_temp_t Deserialize_taldalix_sensor_temp(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_temp_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                temperature_1 = BitConverter.ToInt16(data, 20),
                temperature_2 = BitConverter.ToInt16(data, 22),
                temperature_3 = BitConverter.ToInt16(data, 24),
                temperature_4 = BitConverter.ToInt16(data, 26),
                temperature_5 = BitConverter.ToInt16(data, 28),
                serial_num = spanBuf.Slice(30, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[42],
                cycle_count = data[43],
                param_hash = spanBuf.Slice(44, 16).ToArray(),
            };
        }

        /// <summary>
        /// Writes the 18-byte parameter layout.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_temp(object o)
        {

            var str = (MAVLink.mavlink_taldalix_param_sensor_temp_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.command_sequence);
				binaryWriter.Write(str.target_system);
				binaryWriter.Write(str.target_component);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 18-byte parameter layout, with targets at 4 and 5.
        /// </summary>
        public static MAVLink.mavlink_taldalix_param_sensor_temp_t Deserialize_taldalix_param_sensor_temp(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_param_sensor_temp_t
            {
                command_sequence = BitConverter.ToUInt32(data, 0),
                target_system = data[4],
                target_component = data[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }

        /// <summary>
        /// The smallest reading set: one 4-byte dose_rate at 20. serial_num follows at 24–35, then
        /// flags at 36, cycle_count at 37 and param_hash at 38–53, for 54 bytes.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_gammatracer(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_gammatracer_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// dose_rate is read back with ToUInt32 at offset 20, so it must take exactly four
				// bytes.
				binaryWriter.Write(str.dose_rate);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 54 bytes. There is no field after param_hash.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_gammatracer_t Deserialize_taldalix_sensor_gammatracer(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_gammatracer_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                dose_rate = BitConverter.ToUInt32(data, 20),
                serial_num = spanBuf.Slice(24, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[36],
                cycle_count = data[37],
                param_hash = spanBuf.Slice(38, 16).ToArray(),
            };
        }

        /// <summary>
        /// After the header come three 4-byte signed ground-crossing values at 20, 24 and 28.
        /// serial_num follows at 32–43, then flags at 44, cycle_count at 45 and param_hash at
        /// 46–61. Six single bytes at 62–67 finish the 68-byte payload.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_cameragimbal(object o)
        {

            var str = (MAVLink.mavlink_taldalix_sensor_cameragimbal_t)o;
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(str.state_sequence);
				binaryWriter.Write(str.time_usec);
				binaryWriter.Write(str.command_sequence);
				// The latitude, longitude and altitude values are read with ToInt32 at 20, 24 and
				// 28 respectively.
				binaryWriter.Write(str.ground_cross_latitude);
				binaryWriter.Write(str.ground_cross_longitude);
				binaryWriter.Write(str.ground_cross_altitude_msl);
				binaryWriter.Write(serialize_array<byte>(str.serial_num, 12, 1));
				binaryWriter.Write((byte)(str.flags));
				binaryWriter.Write(str.cycle_count);
				binaryWriter.Write(serialize_array<byte>(str.param_hash, 16, 1));
				// camera_id and camera_flags take offsets 62 and 63, after param_hash, the same
				// order as in the plain camera message but 12 bytes later.
				binaryWriter.Write(str.camera_id);
				binaryWriter.Write((byte)(str.camera_flags));
				// pointing_mode and video_mode are narrowed to one byte each at 64 and 65. The
				// reader casts them back to their enums without range checks.
				binaryWriter.Write((byte)(str.pointing_mode));
				binaryWriter.Write((byte)(str.video_mode));
				// is_recording and streaming are the last two bytes, at 66 and 67, and the reader
				// takes them as raw bytes.
				binaryWriter.Write(str.is_recording);
				binaryWriter.Write(str.streaming);
			}

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Needs at least 68 bytes. The three enums are rebuilt from single bytes at 63, 64 and 65.
        /// </summary>
        public static MAVLink.mavlink_taldalix_sensor_cameragimbal_t Deserialize_taldalix_sensor_cameragimbal(ReadOnlySpan<byte> spanBuf)
        {
            var data = spanBuf.ToArray();
            return new MAVLink.mavlink_taldalix_sensor_cameragimbal_t
            {
                state_sequence = BitConverter.ToInt64(data, 0),
                time_usec = BitConverter.ToUInt64(data, 8),
                command_sequence = BitConverter.ToUInt32(data, 16),
                ground_cross_latitude = BitConverter.ToInt32(data, 20),
                ground_cross_longitude = BitConverter.ToInt32(data, 24),
                ground_cross_altitude_msl = BitConverter.ToInt32(data, 28),
                serial_num = spanBuf.Slice(32, 12).ToArray(),
                flags = (MAVLink.TALDALIX_SENSOR_FLAG)data[44],
                cycle_count = data[45],
                param_hash = spanBuf.Slice(46, 16).ToArray(),
                camera_id = data[62],
                camera_flags = (MAVLink.SENSOR_CAMERA_FLAG)data[63],
                pointing_mode = (MAVLink.SENSOR_CAMERAGIMBAL_MODE_FLAG)data[64],
                video_mode = (MAVLink.SENSOR_CAMERAGIMBAL_VIDEO_FLAG)data[65],
                is_recording = data[66],
                streaming = data[67],
            };
        }
	}
}
