using System.Collections.Generic;
using System.Device.Gpio;
using NLog;

namespace SatelliteManager
{
    /// <summary>
    /// The satellite modem's GPIO lines: "Sleep" (the modem's on/off input, an output here),
    /// "Ring" (ring indicator) and "NA" (network available), both inputs.
    /// </summary>
    public class HardwareController
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private GpioController gpio;
        private Dictionary<string, int> pins = new Dictionary<string, int>();

        /// <summary>
        /// Opens each named pin (name -> GPIO number): Sleep as output, the others as inputs.
        /// </summary>
        public void SetUpPinHardware(Dictionary<string, int> pins)
        {
            gpio = new GpioController();
            foreach (KeyValuePair<string, int> pin in pins)
            {
                PinMode mode = pin.Key == "Sleep" ? PinMode.Output : PinMode.Input;
                gpio.OpenPin(pin.Value, mode);
                log.Info("Satellite {0} line on GPIO {1} as {2}", pin.Key, pin.Value, mode);
            }
            this.pins = pins;
        }

        public void Write(string name, PinValue value)
        {
            gpio.Write(pins[name], value);
        }

        public PinValue Read(string name)
        {
            return gpio.Read(pins[name]);
        }
    }
}
