// Stand-in for WMI (System.Management) off Windows: a Win32_Volume row of the volumes file that the
// environment variable WIN32_VOLUMES names, one DeviceID<TAB>DriveLetter line a volume
// (an empty letter means none).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string deviceId, string driveLetter)
        {
            properties["DeviceID"] = deviceId;
            properties["DriveLetter"] = driveLetter;
        }

        public object this[string propertyName]
        {
            // A property name that was never set throws KeyNotFoundException in this stub, unlike
            // System.Management, which throws ManagementException.
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }

        public void Get()
        {
            properties["DriveLetter"] = ReadVolumes().Single(volume => volume[0] == (string)properties["DeviceID"])[1];
        }

        /// <summary>
        /// Put returns nothing here, unlike System.Management, where it returns the saved object's
        /// ManagementPath.
        /// </summary>
        public void Put()
        {
            string deviceId = (string)properties["DeviceID"];
            string driveLetter = (string)properties["DriveLetter"];
            var volumes = ReadVolumes();
            if (driveLetter != null && volumes.Any(volume => volume[0] != deviceId && string.Compare(volume[1], driveLetter, true) == 0))
                throw new InvalidOperationException("Drive letter " + driveLetter + " is held by another volume");

            File.WriteAllLines(VolumesFile, volumes.Select(volume => volume[0] + "\t" + (volume[0] == deviceId ? driveLetter : volume[1])));
        }

        static string VolumesFile
        {
            get { return Environment.GetEnvironmentVariable("WIN32_VOLUMES"); }
        }

        internal static List<string[]> ReadVolumes()
        {
            return File.ReadAllLines(VolumesFile).Where(line => line.Length > 0)
                .Select(line => line.Split('\t'))
                .Select(words => new[] { words[0], words.Length > 1 && words[1].Length > 0 ? words[1] : null })
                .ToList();
        }
    }
}
