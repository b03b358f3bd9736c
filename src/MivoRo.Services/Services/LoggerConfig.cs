/*
 * Builds the Serilog logger, which writes every level to the console and to a file next to the
 * executable, with a new file name for each process start.
 */
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace MivoRo.Services
{
    public static class LoggerConfig
    {
        public static ILogger CreateLogger()
        {
            string logFolder;
            var mainModule = Process.GetCurrentProcess().MainModule;
            if (mainModule != null)
            {
                logFolder = Path.GetDirectoryName(mainModule.FileName)!;
            }
            else
            {
                // Without the main module there is no folder for the log file, so creating the
                // logger fails outright.
                throw new Exception("Cannot determine the executable directory.");
            }

            // The local-time stamp goes down to the second, so separate runs get separate files.
            var logFileName = $"CalraDex_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
            var logFilePath = Path.Combine(logFolder, logFileName);

            const string logTemplate =
                "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}";

            const string fileLogTemplate =
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

            // With a daily rolling interval, Serilog adds the date to the file name and keeps up
            // to 31 files. Rolling on size is off, so once a file reaches the size limit, further
            // events are dropped until the next day's file starts.
            return new LoggerConfiguration()
                .WriteTo.Console(LogEventLevel.Verbose, logTemplate)
                .WriteTo.File(
                    logFilePath,
                    LogEventLevel.Verbose,
                    fileLogTemplate,
                    fileSizeLimitBytes: 1_073_741_824, // 1 GB
                    rollOnFileSizeLimit: false,
                    retainedFileCountLimit: 31,
                    rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }
    }
}
