using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.IO;
using System.Reflection;

namespace Utilities
{
    public static class LogUtils
    {
        /// <summary>
        /// Names the log file: fileName, or name and CompanyName, in folder, or else beside the
        /// assembly.
        /// </summary>
        public class LogContext
        {
            internal readonly string name;
            internal readonly string fileName;
            internal readonly string folder;
            internal readonly Assembly assembly;

            public string CompanyName { get; set; }

            public LogContext(string name, string fileName, string folder, Assembly assembly)
            {
                this.name = name;
                this.fileName = fileName;
                this.folder = folder;
                this.assembly = assembly;
            }
        }

        /// <summary>
        /// Replaces any earlier set-up with one file that gets every level, debug included.
        /// </summary>
        public static void InitializeLog4net(LogContext context)
        {
            // With no folder, the log goes into the directory of the assembly file.
            string folder = context.folder ?? Path.GetDirectoryName(context.assembly.Location);
            // Name "agent" with CompanyName "X" gives "agent_X.log", and with no CompanyName it
            // gives "agent.log". A fileName that is set wins over both.
            string fileName = context.fileName ?? context.name + (string.IsNullOrEmpty(context.CompanyName) ? "" : "_" + context.CompanyName) + ".log";
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(context.assembly);
            // Resetting first means a second call leaves no appenders from the earlier set-up.
            hierarchy.ResetConfiguration();
            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(folder, fileName);
            appender.Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // File and Layout must already be set when this runs, because this is the call that
            // opens the file.
            appender.ActivateOptions();
            BasicConfigurator.Configure(hierarchy, appender);
        }
    }
}
