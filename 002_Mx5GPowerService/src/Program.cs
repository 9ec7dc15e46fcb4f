/*
 * Entry point that hands one new Mx5GPowerService to ServiceBase.Run, which blocks until the
 * service stops.
 */
using System.ServiceProcess;

namespace Mx5GPowerService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new Mx5GPowerService());
        }
    }
}
