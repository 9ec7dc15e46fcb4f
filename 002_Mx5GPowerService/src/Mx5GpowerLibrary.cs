/*
 * Declares native entry points: reading and setting a port's power status in one DLL, and reading
 * model name and serial number from another.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Mx5GPowerService
{
    class Mx5GpowerLibrary
    {
        [DllImport("mx5Gpower.dll", CharSet = CharSet.Ansi, SetLastError = true,
            EntryPoint = "GetPowerStatus")]
        public static extern int GetPowerStatus(int port);

        [DllImport("mx5Gpower.dll", CharSet = CharSet.Ansi, SetLastError = true,
            EntryPoint = "SetPowerStatus")]
        public static extern int SetPowerStatus(int port, int status);

        /// <summary>
        /// The native code fills the caller's StringBuilders, so each needs enough Capacity
        /// beforehand, since no buffer length is passed.
        /// </summary>
        [DllImport("readConfig.dll", CharSet = CharSet.Ansi, SetLastError = true,
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModelInfo")]
        public static extern void GetModelInfo(StringBuilder modelName, StringBuilder serialNumber);
    }
}
