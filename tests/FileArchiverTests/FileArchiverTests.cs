/*
 * Checks the archiving library through IFileArchiver: which files it moves, where they go, how it
 * treats files already archived and zips, and how it reports a failure. The constructor points the
 * source at src and the destination at dst inside a fresh TestFolder. Each test sets further
 * properties and calls Archive, which builds a new FileArchiver for one pass. With default
 * settings, files dated OldDate land in a folder named for that date in MM-dd-yyyy form, while
 * files dated now stay behind.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace FileArchiverLib
{
    /// <summary>
    /// The library's jobs, through IFileArchiver as a caller uses it
    /// </summary>
    public class FileArchiverTests : IDisposable
    {
        private static readonly DateTime OldDate = TestFolder.OldDate;

        private readonly TestFolder folder = new TestFolder();

        private readonly SourceProperties source = new SourceProperties();

        private readonly DestinationProperties destination = new DestinationProperties();

        public FileArchiverTests()
        {
            source.SourceFolder = folder.PathOf("src");
            destination.DestinationFolder = folder.PathOf("dst");
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        private bool Archive()
        {
            IFileArchiver archiver = new FileArchiver();
            return archiver.Archive(source, destination);
        }

        #region Selection

        [Fact]
        public void ArchiveMovesOldMatchingFilesIntoDatedFolders()
        {
            folder.Make("src/old.log", "a", OldDate);
            folder.Make("src/new.log", "b", DateTime.Now);
            folder.Make("src/old.txt", "c", OldDate);
            source.WildCardExpression = "*.log";

            Assert.True(Archive());

            Assert.Equal(new[] { "old.log" }, folder.Names("dst/03-15-2020"));
            Assert.Equal(new[] { "new.log", "old.txt" }, folder.Names("src"));
        }

        [Theory]
        [InlineData(@"^a\d\.log$", "*.txt")]
        [InlineData("", "a*.log")]
        public void ArchiveSelectsByNameContentAndSubFolders(string regularExpression, string wildCardExpression)
        {
            folder.Make("src/a1.log", "ERROR one", OldDate);
            folder.Make("src/sub/a2.log", "ERROR two", OldDate);
            folder.Make("src/a3.log", "all fine", OldDate);
            folder.Make("src/b1.log", "ERROR three", OldDate);
            // In the first case the regular expression picks a1 and a2 while the wildcard *.txt
            // would match nothing, so a non-empty regular expression takes the place of the
            // wildcard; the second case leaves it empty and the wildcard selects.
            source.RegularExpression = regularExpression;
            source.WildCardExpression = wildCardExpression;
            // The content filter then drops a3.log, whose text lacks ERROR, while b1.log fails the
            // name test in both cases.
            source.SearchInFileRegex = "ERROR";
            source.IncludeSubFolders = true;

            Assert.True(Archive());

            // a2.log from src/sub arrives in the same dated folder as a1.log, so sub folders are
            // not kept in the destination.
            Assert.Equal(new[] { "a1.log", "a2.log" }, folder.Names("dst/03-15-2020"));
            Assert.Equal(new[] { "a3.log", "b1.log" }, folder.Names("src"));
        }

        #endregion

        #region Destination

        [Theory]
        [InlineData(DestinationStyle.ByLastModifiedMonth, "MMMM")]
        [InlineData(DestinationStyle.ByLastModifiedYear, "yyyy")]
        [InlineData(DestinationStyle.ByCreatedDate, "MM-dd-yyyy")]
        [InlineData(DestinationStyle.ByCreatedMonth, "MMMM")]
        [InlineData(DestinationStyle.ByCreatedYear, "yyyy")]
        public void ArchiveComparesAndNamesByDestinationStyle(DestinationStyle style, string format)
        {
            folder.Make("src/old.log", "a", OldDate);
            folder.Make("src/new.log", "b", DateTime.Now);
            // Make sets both creation and write times, so each style keeps the new file in place
            // and names the folder by OldDate in its own format, such as yyyy for the year styles.
            destination.DestinationStyle = style;

            Assert.True(Archive());

            Assert.Equal(new[] { "old.log" }, folder.Names("dst/" + OldDate.ToString(format)));
            Assert.Equal(new[] { "new.log" }, folder.Names("src"));
        }

        [Theory]
        [InlineData(true, "new", false)]
        [InlineData(false, "old", true)]
        public void ArchiveReplacesAnArchivedFileOnlyWhenOverwriting(bool overwrite, string archived, bool sourceStays)
        {
            folder.Make("dst/03-15-2020/a.log", "old", OldDate);
            folder.Make("src/a.log", "new", OldDate);
            // With overwrite the new copy replaces the archived one and its source is removed;
            // without it both are left as they were.
            destination.OverwriteFiles = overwrite;

            Assert.True(Archive());

            Assert.Equal(archived, File.ReadAllText(folder.PathOf("dst/03-15-2020/a.log")));
            Assert.Equal(sourceStays, File.Exists(folder.PathOf("src/a.log")));
        }

        [Fact]
        public void ArchiveZipsTheFolderAndAddsToTheZipLater()
        {
            destination.ZipOutput = true;
            folder.Make("src/a.log", "a", OldDate);
            Assert.True(Archive());
            // The new a.log replaces the zipped one, and b.log comes after it
            folder.Make("src/a.log", "new a", OldDate);
            folder.Make("src/sub/b.log", "b", OldDate);
            destination.OverwriteFiles = true;
            source.IncludeSubFolders = true;
            Assert.True(Archive());

            // With ZipOutput the dated folder is not left behind; its files exist only in the zip
            // named like it.
            Assert.False(Directory.Exists(folder.PathOf("dst/03-15-2020")));
            using (ZipFile zip = new ZipFile(folder.PathOf("dst/03-15-2020.zip")))
            {
                // b.log from the sub folder is stored at the zip's top level.
                Assert.Equal(new[] { "a.log", "b.log" }, zip.Cast<ZipEntry>().Select(entry => entry.Name).OrderBy(name => name));
                Assert.Equal("new a", new StreamReader(zip.GetInputStream(zip.GetEntry("a.log"))).ReadToEnd());
            }
        }

        #endregion

        #region Errors

        [Fact]
        public void ArchiveOfAMissingSourceReturnsFalseAndLogs()
        {
            source.SourceFolder = folder.PathOf("missing");
            // Mono's EventLog writes entries as files under this folder; the variable is cleared
            // right after so later tests log normally.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder.PathOf("eventlog"));
            bool archived = Archive();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);

            Assert.False(archived);
            // Single asserts the failed run wrote exactly one entry to the Application log.
            string entry = File.ReadAllText(Directory.GetFiles(folder.PathOf("eventlog/Application")).Single());
            Assert.Contains("Source: File Archiver", entry);
            Assert.Contains("Exception: Could not load files to move: ", entry);
        }

        #endregion
    }
}
