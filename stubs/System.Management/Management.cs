// Stand-in for WMI (System.Management), which Mono does not implement. A class's instances are read
// from $BOARD_DIR/<class>.tsv: a header line of property names, then one instance a line.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass : Component
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("BOARD_DIR") ?? ".", className + ".tsv");
            string[] lines = File.ReadAllLines(file).Where(line => line.Length > 0).ToArray();
            string[] names = lines[0].Split('\t');
            return new ManagementObjectCollection(lines.Skip(1).Select(line => new ManagementObject(names, line.Split('\t'))));
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects) : base(objects)
        {
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : Component
    {
        private readonly string[] names;
        private readonly string[] values;

        internal ManagementObject(string[] names, string[] values)
        {
            this.names = names;
            this.values = values;
        }

        public object this[string propertyName]
        {
            // Values stay the raw strings from the file, unlike WMI's typed values. An unknown
            // name throws IndexOutOfRangeException here, where WMI throws ManagementException.
            get { return values[Array.IndexOf(names, propertyName)]; }
        }
    }
}
