/*
 * Declares native entry points through P/Invoke. GetModelInfo in readConfig.dll fills two
 * caller-allocated ANSI string buffers, while the two mxsp.dll functions take and return plain
 * ints.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace SerialInterfaceService
{
    class MxspLibrary
    {
        [DllImport("readConfig.dll", CharSet = CharSet.Ansi, SetLastError = true,
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModelInfo")]
        public static extern void GetModelInfo(StringBuilder modelName, StringBuilder serialNumber);

        /// <summary>
        /// No calling convention is given here, so these two imports use the platform default
        /// instead of the Cdecl named for GetModelInfo.
        /// </summary>
        [DllImport("mxsp.dll", CharSet = CharSet.Ansi, SetLastError = true,
            EntryPoint = "GetUartCount")]
        public static extern int GetUartCount();

        [DllImport("mxsp.dll", CharSet = CharSet.Ansi, SetLastError = true,
            EntryPoint = "SetUartMode")]
        public static extern int SetUartMode(int port, int mode);
    }
}
