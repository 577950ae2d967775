// Runs each test in a fresh current directory: the program's settings are paths relative to it.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalibrationUtilityTool.Tests
{
    /// <summary>
    /// xUnit disposes the test class after each test, which restores the earlier directory and
    /// deletes the folder. The current directory is process-wide, which is why the assembly
    /// attribute makes tests run one at a time.
    /// </summary>
    public abstract class WorkingFolder : IDisposable
    {
        /// <summary>
        /// Read at field initialization, before the constructor makes the new folder current.
        /// </summary>
        private readonly string _previous = Directory.GetCurrentDirectory();

        protected WorkingFolder()
        {
            Folder = Path.Combine(Path.GetTempPath(), "cut-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
        }

        protected string Folder { get; }

        /// <summary>
        /// The test assembly's folder, which stays put when the current directory changes.
        /// </summary>
        protected static string BinFolder => AppDomain.CurrentDomain.BaseDirectory;

        public void Dispose()
        {
            // Leaves the folder first, since Windows does not delete a process's current
            // directory; Delete with true removes everything under it.
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(Folder, true);
        }
    }
}
