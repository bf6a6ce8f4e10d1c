using IxneMex.Mavlink;

namespace miriRel
    {
    /// <summary>
    /// One payload parameter. Parameters marked inHash make up the payload's parameter hash, so a
    /// change of their value changes the hash the state message carries.
    /// </summary>
    public class ParamValues
        {
        public string ParamName { get; private set; }
        public double value { get; set; }
        public MAVLink.MAV_PARAM_TYPE ptype { get; private set; }
        public double scale { get; private set; }
        public bool inHash { get; set; }
        public float lastAckedValue { get; private set; }

        public ParamValues(string ParamName, double value, MAVLink.MAV_PARAM_TYPE ptype, double scale, bool inHash, float lastAckedValue = 0)
            {
            this.ParamName = ParamName;
            this.value = value;
            this.ptype = ptype;
            this.scale = scale;
            this.inHash = inHash;
            this.lastAckedValue = lastAckedValue;
            }

        public void UpdateParam(float newValue)
            {
            value = newValue;
            }
        }
    }
