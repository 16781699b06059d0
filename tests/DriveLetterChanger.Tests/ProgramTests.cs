using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DriveLetterChanger.Tests
{
    // Runs the program through its entry point against a volumes file served by the WMI stand-in.
    // The tests share the console and WIN32_VOLUMES, so they stay in this one class and run one at a time.
    public class ProgramTests
    {
        /// <summary>
        /// Loaded by name, so the program assembly must be resolvable from the test output folder;
        /// its Location also places CurrentDrives.txt.
        /// </summary>
        static readonly Assembly program = Assembly.Load("DriveLetterChanger");
        readonly string volumesFile = Path.GetTempFileName();
        readonly string drivesFile = Path.GetTempFileName();

        string Run(string volumes, params string[] args)
        {
            File.WriteAllText(volumesFile, volumes);
            Environment.SetEnvironmentVariable("WIN32_VOLUMES", volumesFile);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                program.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing entry point from leaving later tests
                // writing into this run's buffer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ListPrintsAndWritesEveryVolume()
        {
            string currentDrives = Path.Combine(Path.GetDirectoryName(program.Location), "CurrentDrives.txt");
            File.Delete(currentDrives);

            string output = Run("VolumeA\tC:\nVolumeB\tD:\nVolumeC\t\n");

            // A volume without a letter is expected as its ID and a bare tab.
            Assert.Equal(new[] { "VolumeA\tC:", "VolumeB\tD:", "VolumeC\t" }, File.ReadAllLines(currentDrives));
            Assert.Contains(File.ReadAllText(currentDrives), output);
        }

        [Fact]
        public void ApplySwapsListedLettersAndKeepsOthers()
        {
            // The comment line and the lower-case device ID expect comment lines to be skipped and
            // IDs to match regardless of case.
            File.WriteAllText(drivesFile, "# swap C and D\nvolumea\tD:\nVolumeB\tC:\n");

            string output = Run("VolumeA\tC:\nVolumeB\tD:\nVolumeC\tE:\n", drivesFile);

            Assert.DoesNotContain("Error", output);
            Assert.Equal(new[] { "VolumeA\tD:", "VolumeB\tC:", "VolumeC\tE:" }, File.ReadAllLines(volumesFile));
        }

        [Fact]
        public void ApplyReportsFailuresAndGoesOn()
        {
            const string volumes = "VolumeA\tC:\nVolumeB\tD:\nVolumeC\tE:\n";
            File.WriteAllText(drivesFile, "VolumeA\tE:\nVolumeB\tF:\n");

            // VolumeA is expected to end with no letter: it gives up C:, then E:, which VolumeC
            // holds, is refused, yet VolumeB still gets F:.
            Assert.Contains("Error setting drive letter E: :", Run(volumes, drivesFile));
            Assert.Equal(new[] { "VolumeA\t", "VolumeB\tF:", "VolumeC\tE:" }, File.ReadAllLines(volumesFile));

            // A missing drives file is expected to print one error and leave every volume
            // unchanged.
            Assert.StartsWith("Error:", Run(volumes, drivesFile + ".missing"));
            Assert.Equal(volumes, File.ReadAllText(volumesFile));
        }
    }
}
