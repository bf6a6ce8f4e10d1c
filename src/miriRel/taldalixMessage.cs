namespace miriRel
{
    /// <summary>
    /// What a message to the TaldaLix server carries.
    /// </summary>
    public enum commMsgTypes
    {
        arcMessage,
        arcRegistration,
        arcState,
        sensorBattery_State,
        sensorBattery_ParamUpdate,
        sensorFlow_State,
        sensorFlow_ParamUpdate,
        sensorFirebirdSwitch_State,
        sensorFirebirdSwitch_ParamUpdate,
        sensorGripper_State,
        sensorGripper_ParamUpdate,
        sensorISSMS_State,
        sensorISSMS_ParamUpdate,
        sensorPRIVERIO_State,
        sensorPRIVERIO_ParamUpdate,
        sensorSuperVolo_State,
        sensorSuperVolo_ParamUpdate,
        sensorSwitch_State,
        sensorSwitch_ParamUpdate,
        sensorCameraGimbal_State,
        sensorCameraGimbal_ParamUpdate,
    }

    /// <summary>
    /// One framed MAVLink packet for the TaldaLix server, with what it carries.
    /// </summary>
    public class taldalixMessage
    {
        public commMsgTypes MsgType { get; private set; }
        public byte[] binMsg { get; set; }

        public taldalixMessage(commMsgTypes type)
        {
            MsgType = type;
        }
    }
}
