using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    class SerialService : SerialInterfaceService.SerialInterfaceService
    {
        public void Start() { OnStart(new string[0]); }
        public bool Power(PowerBroadcastStatus status) { return OnPowerEvent(status); }
    }

    public class SerialInterfaceServiceTests
    {
        const string KeyPath = @"SOFTWARE\SELMERIA\SerialInterface";
        /// <summary>
        /// Not readonly, because the first test swaps in a second Board, which also repoints
        /// BOARD_DIR.
        /// </summary>
        Board board = new Board();

        public SerialInterfaceServiceTests()
        {
            // false lets the delete pass when the key is missing. Recreating the key leaves it
            // empty until a test calls SetMode.
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
            Registry.LocalMachine.CreateSubKey(KeyPath).Close();
        }

        static void SetMode(string port, int mode)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
                key.SetValue(port, mode, RegistryValueKind.DWord);
        }

        string[] Modes(int count)
        {
            // A null entry means that uart<n> was never written, so the UART was left unset.
            return Enumerable.Range(0, count).Select(n => board["uart" + n]).ToArray();
        }

        // A profile of the test's own, for a board whose COM1..COM<ports> are all ACPI ports.
        void UseProfile(string model, int ports, string profile)
        {
            // The profile goes under the binary's base directory, not the board folder.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MxspProfile"));
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MxspProfile", "MxspProfile[" + model + "].json"), profile);
            board["model"] = model;
            board["uart_count"] = ports.ToString();
            // For example, ports = 2 gives the rows ACPI\PNP0501\1_0 with COM1 and
            // ACPI\PNP0501\2_0 with COM2.
            board["MSSerial_PortName.tsv"] = "InstanceName\tPortName\n" + string.Concat(
                Enumerable.Range(1, ports).Select(n => "ACPI\\PNP0501\\" + n + "_0\tCOM" + n + "\n"));
        }

        [Fact]
        public void StartSetsEachPresentPortFromRegistryOrProfile()
        {
            SetMode("COM2", 2);
            new SerialService().Start();
            // COM9 is skipped and COM4 is a USB port, so three ports are present and COM4's UART is left.
            Assert.Equal(new[] { "0", "2", "1", null }, Modes(4));

            // The fresh board reports only 2 UARTs, so uart2 stays unset even though the registry
            // still holds COM2 = 2.
            board = new Board();
            board["uart_count"] = "2";
            new SerialService().Start();
            Assert.Equal(new[] { "0", "2", null }, Modes(3));
        }

        [Theory]
        [InlineData(PowerBroadcastStatus.ResumeSuspend)]
        [InlineData(PowerBroadcastStatus.ResumeAutomatic)]
        public void ResumeAppliesTheModesAgain(PowerBroadcastStatus resume)
        {
            var service = new SerialService();
            service.Start();
            // The value is set after Start, so only a later reapply can pick it up.
            SetMode("COM1", 1);

            // Suspend leaves the UART alone, so it keeps the 0 applied at Start.
            service.Power(PowerBroadcastStatus.Suspend);
            Assert.Equal("0", board["uart0"]);
            service.Power(resume);
            Assert.Equal("1", board["uart0"]);
        }

        [Theory]
        [InlineData("SN0001", "2")]
        [InlineData("SN0002", "0")]
        public void SerialNumberWithoutItsOwnKeyFallsBackToSerial0(string serial, string mode)
        {
            // SN0001 has its own entry and gets RS-422, which is 2. SN0002 has none and falls back
            // to SERIAL0's RS-232, which is 0.
            UseProfile("TEST-SERIAL", 1, "{'TEST-SERIAL': {" +
                "'SN0001': {'UART_PORTS': ['COM1'], 'METHOD': [{'COM1': 'mxsp'}], 'DEFAULT_MODE': [{'COM1': 'RS-422'}]}," +
                "'SERIAL0': {'UART_PORTS': ['COM1'], 'METHOD': [{'COM1': 'mxsp'}], 'DEFAULT_MODE': [{'COM1': 'RS-232'}]}}}");
            board["serial"] = serial;
            new SerialService().Start();
            Assert.Equal(mode, board["uart0"]);
        }

        [Fact]
        public void NoRegistryKeySetsNothing()
        {
            // Unlike the constructor, this does not recreate the key, so no key exists at Start
            // and no UART is written.
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath);
            new SerialService().Start();
            Assert.Equal(new string[3], Modes(3));
        }

        [Fact]
        public void ModeTextMapsToItsNumber()
        {
            UseProfile("TEST-MODES", 5, "{'TEST-MODES': {'SERIAL0': {'UART_PORTS': ['COM1', 'COM2', 'COM3', 'COM4', 'COM5']," +
                "'METHOD': [{'COM1': 'mxsp'}, {'COM2': 'mxsp'}, {'COM3': 'mxsp'}, {'COM4': 'mxsp'}, {'COM5': 'mxsp'}]," +
                "'DEFAULT_MODE': [{'COM1': 'RS-232'}, {'COM2': 'RS-485'}, {'COM3': 'RS-422'}, {}, {'COM5': 'RS-999'}]}}}");
            new SerialService().Start();
            // By position, RS-232 gives 0, RS-485 gives 1 and RS-422 gives 2. A port with an empty
            // mode entry gives 4, and the unknown RS-999 gives -1.
            Assert.Equal(new[] { "0", "1", "2", "4", "-1" }, Modes(5));
        }

        [Fact]
        public void NullMethodPortIsLeftUnsetButKeepsItsIndex()
        {
            UseProfile("TEST-NULL", 2, "{'TEST-NULL': {'SERIAL0': {'UART_PORTS': ['COM1', 'COM2', 'COM3']," +
                "'METHOD': [{'COM1': 'null'}, {'COM2': 'mxsp'}, {'COM3': 'mxsp'}]," +
                "'DEFAULT_MODE': [{'COM1': 'RS-232'}, {'COM2': 'RS-485'}, {'COM3': 'RS-422'}]}}}");
            // COM1's null method leaves uart0 unset, while COM2 still writes uart1 by its list
            // index.
            new SerialService().Start();
            // Two ports are present, so the null port counts toward them and COM3 is left too.
            Assert.Equal(new[] { null, "1", null }, Modes(3));
        }
    }
}
