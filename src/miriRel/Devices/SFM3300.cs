using System;
using System.Device.I2c;
using System.IO;

namespace miriRel.Devices
{
	/// <summary>
	/// Sensirion SFM3300 flow meter on I2C. After the start command it measures continuously; each
	/// read gives the flow as a 16-bit word and its CRC-8.
	/// </summary>
	public class SFM3300
	{
		private const ushort CMD_START_CONTINUOUS_MEASUREMENT = 0x1000;
		private const ushort CMD_SOFT_RESET = 0x2000;
		// flow [slm] = (raw - offset) / scale factor
		private const int FLOW_OFFSET = 32768;
		private const double FLOW_SCALE_FACTOR = 120.0;
		// CRC-8: polynomial x^8 + x^5 + x^4 + 1, initial value 0
		private const byte CRC_POLYNOMIAL = 0x31;

		private I2cDevice device;

		public SFM3300(int address, int bus) : this(I2cDevice.Create(new I2cConnectionSettings(bus, address)))
		{
		}

		internal SFM3300(I2cDevice device)
		{
			this.device = device;
		}

		public void StartMeasurements()
		{
			SendCommand(CMD_START_CONTINUOUS_MEASUREMENT);
		}

		public void ResetDevice()
		{
			SendCommand(CMD_SOFT_RESET);
		}

		public double GetFlowInSlm()
		{
			byte[] data = new byte[3];
			device.Read(data);
			if (Crc8(data, 2) != data[2]) {
				throw new IOException("SFM3300 flow reading failed its CRC check");
			}
			int raw = (data[0] << 8) | data[1];
			return (raw - FLOW_OFFSET) / FLOW_SCALE_FACTOR;
		}

		private void SendCommand(ushort command)
		{
			device.Write(new byte[] { (byte)(command >> 8), (byte)(command & 0xFF) });
		}

		private static byte Crc8(byte[] data, int count)
		{
			byte crc = 0;
			for (int i = 0; i < count; i++) {
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++) {
					crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ CRC_POLYNOMIAL) : (byte)(crc << 1);
				}
			}
			return crc;
		}
	}
}
