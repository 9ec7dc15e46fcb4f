/*
 * Runs as a Windows service that sets the mode of each UART when it starts and again after the
 * machine resumes from suspend. It asks MxspLibrary for the model name and serial number, loads
 * that model's JSON profile, and uses the serial number's section of it, falling back to "SERIAL0"
 * if that section is absent. It then lists matching serial ports through WMI, leaving out any in
 * SKIP_COMS. Last, it sets a mode for each UART_PORTS entry, taken from the registry if set or
 * else from the profile's DEFAULT_MODE. The fields pass state along this sequence, so the call
 * order in InitSerialInterface matters.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;
using System.IO;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;


namespace SerialInterfaceService
{
    public class SerialInterfaceService : ServiceBase
    {
        /// <summary>
        /// Both fields serve as keys into the profile JSON, as model first and then serial number.
        /// </summary>
        struct ModelInfo
        {
            public string modelName;
            public string serialNumber;
        }

        /// <summary>
        /// Only the count of this list is used later, to limit how many UARTs InitPortMode
        /// configures.
        /// </summary>
        private List<string> _currentPort = new List<string>();
        private ModelInfo _model;

        /// <summary>
        /// Holds the parsed profile root, indexed as [model][serial][key].
        /// </summary>
        private dynamic _jsonReader;
        private string[] _jsonPort;
        private string[] _skipCOM;

        private IContainer components;

        public SerialInterfaceService()
        {
            InitializeComponent();

        }

        protected override void OnStart(string[] args)
        {
            InitSerialInterface();
        }

        protected override void OnStop()
        {
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Either resume flag reruns the whole initialization, including the model lookup and
            // profile read.
            if (powerStatus.HasFlag(PowerBroadcastStatus.ResumeSuspend) || powerStatus.HasFlag(PowerBroadcastStatus.ResumeAutomatic))
            {
                InitSerialInterface();
            }

            return base.OnPowerEvent(powerStatus);
        }

        private void InitSerialInterface()
        {
            // ReadJson uses a relative path, so this makes it resolve against the service's
            // install folder and not the process working directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // This must run before ReadJson, because the profile file name is built from the model
            // name.
            GetModelInfo();
            string jsonString = ReadJson();
            _jsonReader = JToken.Parse(jsonString);

            //Serial number fix key
            if ((JToken)_jsonReader[_model.modelName][_model.serialNumber] == null)
                _model.serialNumber = "SERIAL0";
            //Skip COM ports
            if ((JToken)_jsonReader[_model.modelName][_model.serialNumber]["SKIP_COMS"] != null)
                _skipCOM = _jsonReader[_model.modelName][_model.serialNumber]["SKIP_COMS"].ToObject<string[]>();

            // No null check is made here, so a profile section without UART_PORTS ends
            // initialization with an exception.
            _jsonPort = _jsonReader[_model.modelName][_model.serialNumber]["UART_PORTS"].ToObject<string[]>();

            GetCurrentSerialPort();

            InitPortMode();


        }

        private void GetModelInfo()
        {
            StringBuilder modelname = new StringBuilder();
            StringBuilder serialnum = new StringBuilder();

            _model.modelName = "";
            _model.serialNumber = "";

            try
            {
                // Any library exception comes back wrapped from Wait() and is only logged, which
                // leaves both names empty.
                Task.Run(() =>
                {
                    MxspLibrary.GetModelInfo(modelname, serialnum);
                }).Wait();

                _model.modelName = modelname.ToString();
                _model.serialNumber = serialnum.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        private void GetCurrentSerialPort()
        {
            string wmipath = @"\\.\ROOT\WMI";
            string wmiclass = "MSSerial_PortName";
            // The library's UART count limits how many ports are collected.
            int uartCount = MxspLibrary.GetUartCount();

            _currentPort.Clear();

            using (ManagementClass managementClass =
                new ManagementClass(wmipath + ":" + wmiclass))
            using (ManagementObjectCollection instances = managementClass.GetInstances())
            foreach (ManagementObject mgmtObject in instances)
            using (mgmtObject)
            {
                if (mgmtObject["InstanceName"].ToString().Contains("ACPI\\PNP0501") || mgmtObject["InstanceName"].ToString().Contains(@"FTDIBUS\VID_0403+PID_6011"))
                {

                    // Only the digits are kept, so "COM12" becomes 12 and is compared as "COM12".
                    // Skip entries must therefore use the "COM<n>" form.
                    var comNum = int.Parse(Regex.Replace(mgmtObject["PortName"].ToString(), "[^0-9]", ""));

                    bool skipCOM = false;
                    if (_skipCOM != null)
                    {
                        for (int cnt = 0; cnt < _skipCOM.Count(); cnt++)
                        {
                            if (_skipCOM[cnt].Equals("COM" + comNum.ToString()))
                            {
                                skipCOM = true;
                                break;
                            }
                        }
                    }

                    if (!skipCOM)
                    {
                        _currentPort.Add(mgmtObject["PortName"].ToString());
                    }

                    // Skipped ports do not count toward the limit. With uartCount 4, ports COM1 to
                    // COM6 and COM2 skipped, the list is COM1, COM3, COM4, COM5.
                    if (_currentPort.Count >= uartCount)
                        break;

                }
            }
        }

        private string ReadJson()
        {
            string jsonString;
            // For a model named ABC, the path is .\MxspProfile\MxspProfile[ABC].json.
            string jsonFile = String.Format(@".\MxspProfile\MxspProfile[{0}].json", _model.modelName);

            try
            {
                using (StreamReader reader = new StreamReader(jsonFile))
                    jsonString = reader.ReadToEnd();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // The exception is rethrown, so initialization stops before any port is touched.
                throw;
            }

            return jsonString;
        }

        private void InitPortMode()
        {
            int mode;


            RegistryKey regMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // If this key is missing, regMachine is null and no UART mode is set at all.
            regMachine = regMachine.OpenSubKey(@"SOFTWARE\SELMERIA\SerialInterface");

            if (regMachine != null)
            {
                int index = 0;
                foreach (var jsonPort in _jsonPort)
                {
                    // METHOD is a parallel array, so element index holds an object keyed by the
                    // port name. The string "null" means skip this port.
                    if (((string)_jsonReader[_model.modelName][_model.serialNumber]["METHOD"][index][jsonPort]).Equals("null"))
                    {
                        // A "null" port is left unset but keeps its UART index.
                    }
                    else if (regMachine.GetValue(jsonPort) == null)
                    {
                        // A missing DEFAULT_MODE maps to 4 and any unknown string maps to -1. Both
                        // values are still passed to the library.
                        switch ((string)_jsonReader[_model.modelName][_model.serialNumber]["DEFAULT_MODE"][index][jsonPort])
                        {
                            case "RS-232":
                                mode = 0;
                                break;
                            case "RS-485":
                                mode = 1;
                                break;
                            case "RS-422":
                                mode = 2;
                                break;
                            case null:
                                mode = 4;
                                break;
                            default:
                                mode = -1;
                                break;

                        }

                        MxspLibrary.SetUartMode(index, mode);
                    }
                    else
                    {
                        // A stored registry value overrides the profile. The cast needs a DWORD
                        // value.
                        mode = (int)regMachine.GetValue(jsonPort);
                        MxspLibrary.SetUartMode(index, mode);
                    }
                    // index is the UART number given to SetUartMode. With 3 ports detected and 4
                    // UART_PORTS entries, only UARTs 0 to 2 are set.
                    index++;
                    if (index >= _currentPort.Count())
                        break;


                }
                regMachine.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OnPowerEvent is only called when CanHandlePowerEvent is true.
        /// </summary>
        private void InitializeComponent()
        {
            CanHandlePowerEvent = true;
            this.ServiceName = "SerialInterfaceService";
        }
    }
}
