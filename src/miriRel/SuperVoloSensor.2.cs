/*
 * SuperVoloSensor meets the ISensor contract with no behaviour: starting and stopping do nothing,
 * while listing commands, processing a command, or reading the sensor message or parameters throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using NLog;
using IxneMex;
using IxneMex.Mavlink;
using System.Text.Json;

namespace miriRel
{
    public class SuperVoloSensor : ISensor
    {
        public override List<SensorCommands> SupportedCommands() { throw new NotSupportedException("Linked away"); }
        public override void ProcessCommand(SensorCommands b, object e = null) { throw new NotSupportedException("Linked away"); }
        /// <summary>
        /// Start and stop can be called in any order or repeatedly, since neither reads nor changes
        /// any state.
        /// </summary>
        public override void StartSensor() { }
        public override void StopSensor() { }
        public override TaldalixMessage get_sensor_message() { throw new NotSupportedException("Linked away"); }
        public override byte[] get_sensor_param() { throw new NotSupportedException("Linked away"); }
    }
}
