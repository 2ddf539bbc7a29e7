using System;
using System.IO;

namespace GenericHid.Tests
{
    /// <summary>
    /// Runs each test in a fresh working folder, where the program writes its report, and removes
    /// the folder afterwards.
    /// </summary>
    public abstract class WorkingFolderTest : IDisposable
    {
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "GenericHidTests", Guid.NewGuid().ToString("N"));

        protected WorkingFolderTest()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public virtual void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(folder, true);
        }

        protected static string Report()
        {
            return File.ReadAllText(Common.ReportFileName);
        }
    }
}
