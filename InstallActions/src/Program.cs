/*
 * Runs as an installer step: with first argument UNINSTALL it stops the sync service, kills
 * configurator processes and removes the startup registry values; otherwise it registers the
 * auto-start executable found beside this program. Errors in these steps go to the Windows
 * Application event log, which AutoStartRegistryManager also writes through CreateWindowsEventLog.
 */
using Avantage;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace InstallActions
{
    class Program
    {
        static void Main(string[] args)
        {
            // Directory holding the running executable; RegisterInStartup appends a trailing
            // backslash before the executable name is added.
            var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            if (IsUninstalling(args))
            {
                ProcessUninstall();
            }
            else
            {
                ProcessInstall(path);
            }
        }

        private static bool IsUninstalling(string[] args)
        {
        // Only an exact, case-sensitive first argument "UNINSTALL" selects uninstall; no arguments
        // or any other value installs.
        return args != null && args.Length != 0 && args[0].Equals("UNINSTALL");
        }

        private static void ProcessInstall(String path)
        {
            AutoStartRegistryManager.Instance.RegisterInStartup(path);
        }
        private static void ProcessUninstall()
        {
            StopService(AvantageClient.PLIVE_SYNC_SERVICE_NAME);
            KillProgressionAvantageConfigurator();
            AutoStartRegistryManager.Instance.Unregister();
        }

        private static void StopService(String serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    if (controller.CanStop)
                    {
                        controller.Stop();
                        // Blocks with no timeout until the service reports Stopped; an unknown
                        // service name throws when CanStop is read, and that is logged below.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
            }
            catch (Exception error)
            {
                CreateWindowsEventLog(EventLogEntryType.Error, "Unable to stop service : " + serviceName + " " +
                                     error.ToString());
            }
        }

        #region MiscFunctions
        private static void KillProgressionAvantageConfigurator()
        {
            var myProcesses = Process.GetProcesses();
            foreach (var process in myProcesses)
            {
                // Substring match, so AutoStartProgressionAvantageConfigurator processes are
                // killed as well.
                if (!process.ProcessName.Contains("ProgressionAvantageConfigurator"))
                {
                    continue;
                }

                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    CreateWindowsEventLog(EventLogEntryType.Error, $"Unable to kill ProgressionAvantageConfigurator : {ex}");
                }
            }
        }

        public static void CreateWindowsEventLog(EventLogEntryType type, String eventText)
        {
            string logName = "Application";
            string source = "Avantage-InstallActions";
            // The event source is created on first use and reused afterwards.
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, logName);

            EventLog.WriteEntry(source, eventText, type);
        }
        #endregion
    }
}
