using System;
using System.IO;
using System.Linq;

namespace FileArchiverLib
{
    /// <summary>
    /// A temporary folder that a test fills with dated files
    /// </summary>
    public class TestFolder : IDisposable
    {
        public static readonly DateTime OldDate = new DateTime(2020, 3, 15);

        /// <summary>
        /// A random name under the temp folder keeps test instances from sharing files.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TestFolder()
        {
            Directory.CreateDirectory(Root);
        }

        public string PathOf(string relativePath)
        {
            return Path.Combine(Root, relativePath);
        }

        /// <summary>
        /// Write a file, creating its folder, and date it
        /// </summary>
        public void Make(string relativePath, string text, DateTime date)
        {
            string path = PathOf(relativePath);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // The dates are set after writing, because the write itself stamps the current time.
            File.SetCreationTime(path, date);
            File.SetLastWriteTime(path, date);
        }

        /// <summary>
        /// Sorted names of the files in a folder
        /// </summary>
        public string[] Names(string relativePath)
        {
            // Sorted because GetFiles gives no order. Only top-level files are listed.
            return Directory.GetFiles(PathOf(relativePath)).Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
