// Compile-only placeholders for the modem types (GAPS.md §2.3, §5).
// The modems helper deletes this file when the real types land.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace miriRel
{
    public class ModemManagerStatus
    {
        public static ModemManagerStatus GetInstance() => throw new NotImplementedException();
        public void Update() => throw new NotImplementedException();
    }
}

namespace SatelliteManager
{
    public class HardwareController
    {
        public void SetUpPinHardware(Dictionary<string, int> pins) => throw new NotImplementedException();
    }

    public class IridiumModemDriver
    {
        public void SetSerialPort(string portName) => throw new NotImplementedException();
        public void SetBaudRate(int baud) => throw new NotImplementedException();
        public void SetParity(Parity parity) => throw new NotImplementedException();
        public void SetDataBits(int dataBits) => throw new NotImplementedException();
        public void SetStopBits(StopBits stopBits) => throw new NotImplementedException();
        public void SetModemHardware(HardwareController hardware, bool useHardware) => throw new NotImplementedException();
        public void Start() => throw new NotImplementedException();
        public void GetDeviceInfo() => throw new NotImplementedException();
        public string GetImei() => throw new NotImplementedException();
        public string GetRevision() => throw new NotImplementedException();
        public string GetManufacturer() => throw new NotImplementedException();
        public void ReadSatelliteStatus() => throw new NotImplementedException();
        public void CheckBufferActions() => throw new NotImplementedException();
        public int GetRssi() => throw new NotImplementedException();
        public int GetMtPendingMessages() => throw new NotImplementedException();
    }

    public static class BuildHelpers
    {
        public static Parity SetParityHelper(string parity) => throw new NotImplementedException();
        public static StopBits SetStopBitsHelper(string stopBits) => throw new NotImplementedException();
    }
}
