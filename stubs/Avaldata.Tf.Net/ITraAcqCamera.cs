// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System.Collections.Generic;

namespace Avaldata.Tf.Net
{
    /// <summary>The camera on a simulated board.</summary>
    public class ITraAcqCamera
    {
        internal readonly FeatureTable Features = new FeatureTable(new Dictionary<string, object>
        {
            ["DigitalGain"] = 1.0,
            ["TriggerSource"] = "Line0",
            ["TriggerMode"] = "Off",
            ["TriggerActivation"] = "RisingEdge",
            ["ExposureMode"] = "Timed",
        });

        internal ITraAcqCamera(string id)
        {
            ID = id;
        }

        /// <summary>Serial number.</summary>
        public string ID { get; }

        public bool GetValue(string name, ref double value)
        {
            if (!Features.TryGet(name, out double v))
                return false;
            value = v;
            return true;
        }

        public bool SetValue(string name, double value) => Features.Set(name, value);

        public bool SetValue(string name, string value) => Features.Set(name, value);
    }
}
