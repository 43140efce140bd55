/*
 * Drives the archiver service end to end: it reads the config items directly, then runs the built
 * executable under Mono with -run, as a service under mono-service, and through installutil. Each
 * test gets its own TestFolder as the working directory, so relative config folders such as in and
 * archive resolve under a temporary root that Dispose deletes. Run starts a child process,
 * collects its output and fails the test on a nonzero exit code. WaitFor polls while the service
 * works in the background.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FileArchiverLib;
using Xunit;

namespace FileArchiverSvc
{
    /// <summary>
    /// The service's jobs: its config, -run, the service mode and the installer
    /// </summary>
    public class FileArchiverSvcTests : IDisposable
    {
        private static readonly DateTime OldDate = TestFolder.OldDate;

        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileArchiverSvc.exe");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty temporary
        /// folder.
        /// </summary>
        private readonly TestFolder folder = new TestFolder();

        public void Dispose()
        {
            folder.Dispose();
        }

        /// <summary>
        /// Run a program to its end and return what it printed
        /// </summary>
        private static string Run(string fileName, string arguments, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.WorkingDirectory = workingDirectory;

            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before waiting, since a child that fills the
                // redirected pipe would otherwise block and never exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, fileName + " " + arguments + ": " + output);
                return output;
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 150 times at 200 ms, giving up after about 30 seconds; the last call
            // reports the state at that moment.
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(200);
            return condition();
        }

        [Fact]
        public void ConfigItemsBecomeSourceAndDestinationProperties()
        {
            ArchiveConfig archiveConfig = ArchiveConfig.LoadFromAppConfig();

            // Reads the test process's own config, which holds six items; each item's name must
            // parse as the DestinationStyle it configures.
            Assert.Equal(6, archiveConfig.ArchiveConfigItems.Count);
            foreach (ArchiveConfigItem item in archiveConfig.ArchiveConfigItems)
            {
                SourceProperties source = item.GetSourceProperties();
                DestinationProperties destination = item.GetDestinationProperties();

                Assert.Equal(DateTime.Today.AddDays(-7), source.ArchiveBeforeDate);
                Assert.Equal("in", source.SourceFolder);
                Assert.Equal("out", destination.DestinationFolder);
                Assert.Equal(item.Name, destination.DestinationStyle.ToString());
            }
        }

        [Fact]
        public void RunArchivesEveryConfiguredItemAndExits()
        {
            folder.Make("in/a.log", "a", OldDate);
            folder.Make("in/b.txt", "b", OldDate);
            folder.Make("in/c.log", "c", DateTime.Now);

            // The exe's config sends output under archive, both to a dated folder and to a zip
            // named by the month; only the recent c.log stays in.
            Run("mono", "\"" + Exe + "\" -run", folder.Root);

            Assert.Equal(new[] { "a.log" }, folder.Names("archive/03-15-2020"));
            Assert.True(File.Exists(folder.PathOf("archive/" + OldDate.ToString("MMMM") + ".zip")));
            Assert.Equal(new[] { "c.log" }, folder.Names("in"));
        }

        [Theory]
        [InlineData("1000")]
        [InlineData("0")]   // not a valid interval: the timer keeps its 10 s default
        [InlineData("1")]   // ticks that come while a run goes on are skipped
        public void ServiceArchivesOnItsTimerUntilStopped(string interval)
        {
            // A copy of the program whose config ticks every interval
            string bin = folder.PathOf("bin");
            Directory.CreateDirectory(bin);
            // The service runs from a private copy so the rewritten config does not touch the
            // shared build output.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Concat(new[] { Exe }))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(bin, "FileArchiverSvc.exe.config"),
                File.ReadAllText(Exe + ".config").Replace("\"ServiceTimerInterval\" value=\"60000\"", "\"ServiceTimerInterval\" value=\"" + interval + "\""));
            string lockFile = folder.PathOf("service.lock");
            folder.Make("in/a.log", "a", OldDate);

            // mono-service returns once the service is running; the lock file holds its process
            // id, which kill reads to stop it.
            Run("mono-service", "-l:" + lockFile + " \"" + Path.Combine(bin, "FileArchiverSvc.exe") + "\"", folder.Root);
            try
            {
                Assert.True(WaitFor(() => File.Exists(folder.PathOf("archive/03-15-2020/a.log"))));
            }
            finally
            {
                // Stopping in finally keeps a failed wait from leaving the service running.
                Run("kill", File.ReadAllText(lockFile), folder.Root);
            }
            // The lock file disappears when the service exits; b.log, made afterwards and left for
            // three seconds, must stay put, so no tick archives after the stop.
            Assert.True(WaitFor(() => !File.Exists(lockFile)));
            folder.Make("in/b.log", "b", OldDate);
            Thread.Sleep(3000);
            Assert.Equal(new[] { "b.log" }, folder.Names("in"));
        }

        [Fact]
        public void InstallUtilRunsTheProjectInstaller()
        {
            // installutil takes an argument that starts with '/' for an option: name the exe from its folder
            const string installUtil = "/usr/lib/mono/4.5/installutil.exe";
            string bin = AppDomain.CurrentDomain.BaseDirectory;

            // The installer prints the names of its after-install and after-uninstall steps; /u
            // runs the uninstall.
            Assert.Contains("OnAfterInstall", Run("mono", installUtil + " FileArchiverSvc.exe", bin));
            Assert.Contains("OnAfterUninstall", Run("mono", installUtil + " /u FileArchiverSvc.exe", bin));
        }
    }
}
