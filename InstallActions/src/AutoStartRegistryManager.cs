using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace InstallActions
{
    /// <summary>
    ///     This class is responsible to register/delete the application in the 
    ///     'Start up programs' from the Windows registry.
    /// </summary>
    public class AutoStartRegistryManager
    {
        //The registry keys where we need to add the key to make the application to run at events (eg start-up)
        private List<RegistryKey> registryKeys;

        //Control the object life cycle
        private static AutoStartRegistryManager _instance;

        /// <summary>
        ///     Gets the instance.
        /// </summary>
        /// <value>
        ///     The instance.
        /// </value>
        public static AutoStartRegistryManager Instance
        {
            get
            {
                // The instance is created on first access, which is when the registry keys are
                // opened; later calls reuse the same open keys.
                if (_instance == null)
                    _instance = new AutoStartRegistryManager();
                return _instance;
            }
        }

        /// <summary>
        ///     Prevents a default instance of the <see cref="AutoStartRegistryManager"/> class from being created.
        /// </summary>
        private AutoStartRegistryManager()
        {
            // Each Run key is opened for writing. OpenSubKey returns null when a key does not
            // exist, and AddInRegistry skips those entries, so a missing hive is simply ignored.
            registryKeys =
                new List<RegistryKey>
                {
                    Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true),
                    Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true),
                    Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run")
                };
        }

        /// <summary>
        ///     Registers this app in the start-up programs.
        /// </summary>
        public void RegisterInStartup(string path)
        {
            // A trailing separator is required because the executable name is appended directly.
            // For example, "C:\App" becomes "C:\App\AutoStartProgressionAvantageConfigurator.exe".
            if (!path.EndsWith("\\"))
                path += "\\";

            foreach (RegistryKey registryKey in registryKeys)
                AddInRegistry(registryKey, path);
        }

        /// <summary>
        ///     Adds the in registry an executable file to be auto started
        /// </summary>
        /// <param name="registryKey">The registry key.</param>
        private void AddInRegistry(RegistryKey registryKey, string path)
        {
            if (registryKey == null) return;

            try
            {
                // Replacing doubled backslashes with single ones keeps a path such as "C:\\App\\"
                // from being stored in the registry with doubled separators.
                string source = path.TrimEnd().Replace(@"\\", "\\") + "AutoStartProgressionAvantageConfigurator.exe";

                Program.CreateWindowsEventLog(EventLogEntryType.Information, $"Registering {source}");

                // SetValue overwrites any existing value with this name, so registering twice
                // leaves a single entry.
                registryKey.SetValue("ProgressionAvantageConfigurator", source);
            }
            catch (Exception e1)
            {
                // The error is logged and not rethrown, so the remaining keys are still processed.
                Program.CreateWindowsEventLog(EventLogEntryType.Error, "Problem managing registry key " + e1);
            }
        }

        /// <summary>
        /// Removes the application from the start up programs
        /// </summary>
        public void Unregister()
        {
            foreach (RegistryKey registryKey in registryKeys)
            {
                // Each key has its own try block, so a failure on one key does not stop deletion
                // from the others.
                try
                {
                    registryKey.DeleteValue("ProgressionAvantageConfigurator");
                }
                catch {/*Nothing to do if the value does not exist*/}
            }
        }
    }
}
