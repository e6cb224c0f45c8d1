// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Avaldata.Tf.Net
{
    /// <summary>A device's named features, each keeping the type of its first value.</summary>
    internal class FeatureTable
    {
        private readonly Dictionary<string, object> _values;

        internal FeatureTable(Dictionary<string, object> values)
        {
            _values = values;
        }

        internal bool TryGet<T>(string name, out T value)
        {
            lock (_values)
            {
                if (name != null && _values.TryGetValue(name, out object v) && v is T t)
                {
                    value = t;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        internal bool Set(string name, object value)
        {
            lock (_values)
            {
                if (name == null || !_values.TryGetValue(name, out object v) || !v.GetType().IsInstanceOfType(value))
                    return false;
                _values[name] = value;
                return true;
            }
        }

        /// <summary>Writes the table to path, one Feature=Value a line.</summary>
        internal bool Save(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            try
            {
                lock (_values)
                    File.WriteAllLines(path, _values.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads Feature=Value lines from path; nothing is set unless every line names a feature and fits its type.</summary>
        internal bool Load(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            var loaded = new Dictionary<string, object>();
            try
            {
                lock (_values)
                {
                    foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
                    {
                        int eq = line.IndexOf('=');
                        string name = eq < 0 ? "" : line.Substring(0, eq).Trim();
                        if (!_values.TryGetValue(name, out object v))
                            return false;
                        loaded[name] = Convert.ChangeType(line.Substring(eq + 1).Trim(), v.GetType(), CultureInfo.InvariantCulture);
                    }
                    foreach (var kv in loaded)
                        _values[kv.Key] = kv.Value;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
