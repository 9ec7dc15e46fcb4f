/*
 * Entry point that hands one new SerialInterfaceService to ServiceBase.Run, which blocks until the
 * service stops.
 */
using System.ServiceProcess;

namespace SerialInterfaceService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new SerialInterfaceService());
        }
    }
}
