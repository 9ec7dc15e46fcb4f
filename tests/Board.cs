using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // A scratch copy of stubs/board for one test, named by BOARD_DIR for the native stand-ins and WMI.
    class Board
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N"));

        static Board()
        {
            // Mono reads this once per process, so every test clears the keys it uses.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N")));
        }

        public Board()
        {
            string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "board");
            Directory.CreateDirectory(Dir);
            foreach (string file in Directory.GetFiles(stubs))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("BOARD_DIR", Dir);
        }

        public string this[string name]
        {
            get { string file = Path.Combine(Dir, name); return File.Exists(file) ? File.ReadAllText(file).Trim() : null; }
            set { File.WriteAllText(Path.Combine(Dir, name), value); }
        }
    }
}
