using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// InstallActions.exe run as the installer runs it, on a registry and an event log of its own.
    /// </summary>
    public class InstallActionsTests
    {
        private readonly string folder = Path.GetDirectoryName(typeof(InstallActionsTests).Assembly.Location);
        private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void InstallRegistersTheConfiguratorAndUninstallKillsAndRemovesIt()
        {
            // Mono keeps the registry as files under HOME, so setting HOME gives each run a
            // registry of its own.
            string runKey = Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run");
            Directory.CreateDirectory(runKey);
            string values = Path.Combine(runKey, "values.xml");

            InstallActions("");
            Assert.Contains("<value name=\"ProgressionAvantageConfigurator\"\ntype=\"string\">" + folder + "\\AutoStartProgressionAvantageConfigurator.exe</value>",
                File.ReadAllText(values));

            string configurator = Path.Combine(home, "ProgressionAvantageConfigurator");
            // A copy of sleep under the configurator's name is a process that uninstall can find
            // by name.
            File.Copy("/bin/sleep", configurator);
            Process running = Process.Start(configurator, "60");
            InstallActions("UNINSTALL");
            // Uninstall must end it within five seconds, long before sleep's 60 run out.
            Assert.True(running.WaitForExit(5000));
            Assert.DoesNotContain("ProgressionAvantageConfigurator", File.ReadAllText(values));
            // The test expects the attempt to stop the service to fail here and be written to the
            // Application log.
            Assert.Contains(Directory.GetFiles(Path.Combine(home, "events", "Application")), entry => File.ReadAllText(entry).Contains("Unable to stop service"));
        }

        private void InstallActions(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "InstallActions.exe " + arguments);
            start.UseShellExecute = false;
            start.WorkingDirectory = folder;
            start.EnvironmentVariables["HOME"] = home;
            // Mono's local event log type writes each entry as a file under this folder.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(home, "events");
            Process.Start(start).WaitForExit();
        }
    }
}
