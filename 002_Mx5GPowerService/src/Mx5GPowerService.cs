/*
 * Logs the board model and serial number when the service starts. If GetPowerStatus(0) reads
 * anything but 1, it then calls SetPowerStatus(0, 1). It logs that call's result and last Win32
 * error to the Logger and also to the Application event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;

namespace Mx5GPowerService
{
    public class Mx5GPowerService : ServiceBase
    {
        public Mx5GPowerService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // A service starts with the system directory as its working directory, so the log
            // lands beside the exe only after this change.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            Logger logger = new Logger();
            WindowsEventLogger eventLogger = new WindowsEventLogger(ServiceName, "Application", 0);

            // The native call writes into these caller-owned buffers, each with a capacity of 256
            // characters.
            StringBuilder modelName = new StringBuilder(256);
            StringBuilder serialNumber = new StringBuilder(256);
            Mx5GpowerLibrary.GetModelInfo(modelName, serialNumber);
            logger.LogEvent("Model {0}, serial number {1}", modelName, serialNumber);

            // A status of 1 skips the whole branch, so a restart with power already on writes no
            // event.
            if (Mx5GpowerLibrary.GetPowerStatus(0) != 1)
            {
                int result = Mx5GpowerLibrary.SetPowerStatus(0, 1);
                // The arguments are evaluated left to right with no call in between, so
                // GetLastWin32Error still holds the code left by SetPowerStatus.
                string message = string.Format("SetPowerStatus(0, 1) returned {0}, last error {1}",
                    result, Marshal.GetLastWin32Error());
                logger.LogEvent(message);
                // A result of 0 becomes an Information entry; any other value, such as -1, becomes
                // an Error entry.
                eventLogger.WriteToWindowsEvent(message, result != 0 ? EventLogEntryType.Error : EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// OnStart later uses this name as the event source.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Mx5GPowerService";
        }
    }
}
