using System;
using System.IO;
using FileOrganizer;
using Xunit;

// AppFiles.BaseDataFolder is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileOrganizer.Tests
{
    /// <summary>A temporary folder; config and logs go to its data subfolder while it lives.</summary>
    sealed class Sandbox : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fo-test-" + Guid.NewGuid().ToString("N"));
        public string Data => Path.Combine(Root, "data");

        public Sandbox()
        {
            Directory.CreateDirectory(Root);
            AppFiles.BaseDataFolder = Data;
        }

        public string Dir(string relative) => Directory.CreateDirectory(Path.Combine(Root, relative)).FullName;

        /// <summary>Writes a file and gives it a fixed modified date.</summary>
        public string File(string relative, string text = "x", int year = 2019)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            System.IO.File.SetLastWriteTime(path, new DateTime(year, 5, 1, 12, 0, 0));
            return path;
        }

        public void Dispose()
        {
            AppFiles.BaseDataFolder = null;
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
