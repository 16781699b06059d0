// Stand-in for WMI (System.Management) off Windows: every query is served the Win32_Volume rows
// of the volumes file that the environment variable WIN32_VOLUMES names.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// The query is ignored, unlike WMI.
        /// </summary>
        public ManagementObjectSearcher(string query)
        {
        }

        public IEnumerable<ManagementObject> Get()
        {
            return ManagementObject.ReadVolumes().Select(volume => new ManagementObject(volume[0], volume[1]));
        }

        public void Dispose()
        {
        }
    }
}
