using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ServiceUpgrader.Tests
{
    // Runs the built program in a temporary folder that is also its SERVICES_DIR.
    public class ServiceUpgraderTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly string oldFile, newFile, demo;

        public ServiceUpgraderTests()
        {
            oldFile = Path.Combine(dir, "old.exe");
            newFile = Path.Combine(dir, "new.exe");
            demo = Path.Combine(dir, "Demo");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            File.WriteAllText(demo, "Running");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private Process Start(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ServiceUpgrader.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["SERVICES_DIR"] = dir;
            return Process.Start(info);
        }

        private string Run(params string[] args)
        {
            using Process process = Start(args);
            // Both streams are joined, so a message on either one can be compared.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// A finished upgrade leaves the new content under the old name, removes the new file and
        /// leaves Demo running.
        /// </summary>
        private void AssertReplaced()
        {
            Assert.Equal("new", File.ReadAllText(oldFile));
            Assert.False(File.Exists(newFile));
            Assert.Equal("Running", File.ReadAllText(demo));
        }

        [Fact]
        public void ShutdownTrueStopsReplacesAndRestarts()
        {
            Run("Demo", "true", oldFile, newFile);
            AssertReplaced();
        }

        [Fact]
        public void ShutdownTrueSkipsStopWhenServiceIsStoppedOrStopping()
        {
            File.WriteAllText(demo, "Stopped");
            Run("Demo", "true", oldFile, newFile);
            AssertReplaced();
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            File.WriteAllText(demo, "StopPending");
            using Process process = Start("Demo", "true", oldFile, newFile);
            // With StopPending the process must still be running after five seconds. Writing
            // Stopped then lets it finish within thirty.
            Assert.False(process.WaitForExit(5000));
            File.WriteAllText(demo, "Stopped");
            Assert.True(process.WaitForExit(30000));
            AssertReplaced();
        }

        [Fact]
        public void ShutdownFalseWaitsUntilServiceStops()
        {
            using Process process = Start("Demo", "false", oldFile, newFile);
            // The service is not stopped for it, so the old file must still be untouched while the
            // process waits.
            Assert.False(process.WaitForExit(5000));
            Assert.Equal("old", File.ReadAllText(oldFile));
            File.WriteAllText(demo, "Stopped");
            Assert.True(process.WaitForExit(30000));
            AssertReplaced();
        }

        [Fact]
        public void RefusesAndLeavesEverythingAsItWas()
        {
            string missing = Path.Combine(dir, "missing.exe");
            // With three arguments instead of four, the program answers with its usage text.
            Assert.StartsWith("Aufruf:", Run("Demo", "true", oldFile));
            Assert.Equal(missing + " existiert nicht", Run("Demo", "true", missing, newFile));
            Assert.Equal(missing + " existiert nicht", Run("Demo", "true", oldFile, missing));
            // No status file named Missing exists in the folder.
            Assert.Equal("Der Dienst 'Missing' existiert nicht!", Run("Missing", "true", oldFile, newFile));
            // None of the refused runs may have changed any file.
            Assert.Equal("old", File.ReadAllText(oldFile));
            Assert.Equal("new", File.ReadAllText(newFile));
            Assert.Equal("Running", File.ReadAllText(demo));
        }
    }
}
