using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers
{
    /// <summary>
    /// Appends log lines to a daily text file in a folder of the add-in's application data folder
    /// (an absolute logStorageFolder is used as it is). Messages below LogLevel (Info until changed)
    /// are dropped. Derived loggers pick another file name or line pattern.
    /// </summary>
    public class FileLoggerService : ILoggerService
    {
        private static readonly object FileLock = new object();

        private readonly string _logStorageFolder;
        private readonly string _loggerName;
        private DateTime _fileDate;
        private string _logFilePath;

        public FileLoggerService(string logStorageFolder, Type type)
        {
            _logStorageFolder = logStorageFolder;
            _loggerName = type?.FullName;
        }

        public LogLevel LogLevel { get; private set; } = LogLevel.Info;

        /// <summary>
        /// Path of today's file; a new one is named when the date changes.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                lock (FileLock)
                {
                    if (_logFilePath == null || _fileDate != DateTime.Today)
                    {
                        _fileDate = DateTime.Today;
                        _logFilePath = Path.Combine(GetLogFolder(), GetFileName());
                    }

                    return _logFilePath;
                }
            }
        }

        public void Initialize()
        {
            Directory.CreateDirectory(GetLogFolder());
        }

        /// <summary>
        /// Sets the level; None, which switching debug mode off passes, goes back to Info.
        /// </summary>
        public void ChangeLogLevel(LogLevel logLevel)
        {
            LogLevel = logLevel == LogLevel.None ? LogLevel.Info : logLevel;
        }

        public void Log(string message, LogLevel logLevel = LogLevel.Info)
        {
            if (logLevel < LogLevel)
            {
                return;
            }

            var line = GetConversionPattern()
                .Replace("%d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture))
                .Replace("%t", Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture))
                .Replace("%p", logLevel.ToString().ToUpperInvariant())
                .Replace("%c", _loggerName)
                .Replace("%n", Environment.NewLine)
                .Replace("%m", message);

            lock (FileLock)
            {
                try
                {
                    var path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line);
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped; logging never breaks the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Log(Exception exception, LogLevel logLevel)
        {
            Log(exception?.ToString(), logLevel);
        }

        public void Log(string message, Exception exception, LogLevel logLevel)
        {
            Log(message + Environment.NewLine + exception, logLevel);
        }

        public void RunAndTrackDuration(Action action, string message)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                LogDuration(message, stopwatch);
            }
        }

        public async Task RunAndTrackDurationAsync(Func<Task> func, string message)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await func();
            }
            finally
            {
                LogDuration(message, stopwatch);
            }
        }

        public async Task<T> RunAndTrackDurationAsync<T>(Func<Task<T>> func, string message = null)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await func();
            }
            finally
            {
                LogDuration(message, stopwatch);
            }
        }

        public Task RunAndTrackDurationAsync(Func<CancellationToken, Task> func, CancellationToken token, string message)
        {
            return RunAndTrackDurationAsync(() => func(token), message);
        }

        /// <summary>
        /// Starts the work without waiting for it; its duration, or its failure, is logged when it
        /// ends.
        /// </summary>
        public async void FireForgetAndTrackDurationAsync(Func<Task> func, string message)
        {
            try
            {
                await RunAndTrackDurationAsync(func, message);
            }
            catch (Exception exception)
            {
                Log(message, exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Daily file name, e.g. Lannolia.Outlook.Plugin.31-12-24.txt, formatted as the feedback
        /// mail (SettingsViewModel) formats it when it looks for the recent files.
        /// </summary>
        protected virtual string GetFileName()
        {
            return "Lannolia.Outlook.Plugin." + DateTime.Today.ToString("dd-MM-yy") + ".txt";
        }

        /// <summary>
        /// Line layout: %d date, %t thread, %p level, %c logger, %m message, %n new line.
        /// </summary>
        protected virtual string GetConversionPattern()
        {
            return "%d [%t] %p %c - %m%n";
        }

        private string GetLogFolder()
        {
            return Path.Combine(PathHelper.GetAppDataLannoliaFolder(), _logStorageFolder ?? string.Empty);
        }

        private void LogDuration(string message, Stopwatch stopwatch)
        {
            Log($"{message ?? "Operation"} took {stopwatch.ElapsedMilliseconds} ms", LogLevel.Info);
        }
    }
}
