using IxneMex.Mavlink;
using IxneMex.Parser;
using System.Text.Json;

namespace miriRel;

/// <summary>
/// This is the specialized class file for the SuperVolo sensor.
///
/// Its main class name must be used exactly as written, and will become part of the SensorManager.cs
/// And must derive from the ISensor class
///
/// You may do whatever you need in this class and refere to it from the main app
/// </summary>
public class SuperVoloSensor : ISensor
{
	/// <summary>
	/// This method provides a list of all sensor commands that this sensor class
	/// can process.
	/// You can list all commands here that can the processcommand method can process
	/// The list is send by the compainon computer to the flight controller. For future
	/// forwarding to the GPS, that in turn can respond with supported commands.
	/// </summary>
	public override List<SensorCommands> SupportedCommands()
	{
		// A new empty list is built on every call, so this sensor advertises no commands and a
		// caller may change the list it gets back.
		List<SensorCommands> y = new List<SensorCommands>();
		return y;
	}

	/// <summary>
	/// This method will enable the process to control the sensor by sending a command
	/// The command will be received by the flight computer as a parameter change
	/// The connectivty is available from the flightcomputeroptin in the parent class
	/// This automatically send heartbeat, timesync and can send acks if requested
	/// Call the enablements you need here
	/// 
	/// You can format the message the way you want within reason, and the only
	/// parsing is the SensorCommand that will be the method, then the objects from the message
	/// blocked in an array
	/// You must convert string input (e.g. PARAM_VALUE) into the type the function needs
	/// 
	/// </summary>
	public override void ProcessCommand(SensorCommands e, object? f = null)
	{
		// Commands outside the two listed cases fall through the switch with no effect and no
		// error.
		switch (e)
		{
			// The optional argument f is never read here, so any value passed for it, including
			// null, is ignored.
			case SensorCommands.SENSOR_COMMAND_TEST_COMMAND1:
				break;
			case SensorCommands.SENSOR_COMMAND_TEST_COMMAND2:
				break;
		}
	}

	/// <summary>
	/// (OPTIONAL) This method will be called once after the sensor is instantiated.
	/// Use for state reset
	/// </summary>
	public override void StartSensor()
	{
	}

	/// <summary>
	/// (OPTIONAL) This method will be called once when the sensor class is stopped/unloaded
	/// Use for state reset
	/// </summary>
	public override void StopSensor()
	{
	}

	/// <summary>
	/// This method must reflect the most current sensor state a cast of the sensor_message_data
	/// normally provides to the TaldalixMessage class
	/// You can constuct the object the way you need to. TaldalixMessage accepts a byte[2]
	/// SensorDataStruct, which can be cast into a byte[2], OR a byte[ARRAY_LENGTH] and finally
	/// a properly initilized TaldalixMessage can be provided via the SENSOR_MESSAGE_ID and one
	/// data packet
	/// If you do not use the conveniece method the update_rate_hz setting will be wrong which
	/// may degrade the sensor performance (e.g. GPS)
	/// </summary>
	public override TaldalixMessage get_sensor_message()
	{
		// Returns the None message until this sensor builds a real data message, so nothing
		// sensor-specific is reported.
		return TaldalixMessage.None;
	}

	/// <summary>
	/// This method must reflect the config of the sensor
	/// It will be written as a json file to the (undocumented yet) spec
	/// 
	/// </summary>
	public override byte[] get_sensor_param()
	{
		 // Returns a one-byte array rather than an empty one, so callers that read the first
		 // element always get a value.
		 return new byte[]{0};
	}
}
