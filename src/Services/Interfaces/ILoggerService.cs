/*
 * Declares the add-in's logger: a changeable LogLevel, a log file path, and messages logged with
 * or without an exception. The RunAndTrackDuration members take a synchronous action, async
 * functions with or without a result or a CancellationToken, and a fire-and-forget variant, each
 * with a message. Start-up creates the logger and calls Initialize before its first Log.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ILoggerService
    {
        LogLevel LogLevel { get; }

        string LogFilePath { get; }

        void Initialize();

        void ChangeLogLevel(LogLevel logLevel);

        void Log(string message, LogLevel logLevel = LogLevel.Info);

        void Log(Exception exception, LogLevel logLevel);

        void Log(string message, Exception exception, LogLevel logLevel);

        void RunAndTrackDuration(Action action, string message);

        Task RunAndTrackDurationAsync(Func<Task> func, string message);

        Task<T> RunAndTrackDurationAsync<T>(Func<Task<T>> func, string message = null);

        Task RunAndTrackDurationAsync(Func<CancellationToken, Task> func, CancellationToken token, string message);

        void FireForgetAndTrackDurationAsync(Func<Task> func, string message);
    }
}
