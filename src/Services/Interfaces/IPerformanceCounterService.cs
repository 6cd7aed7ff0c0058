/*
 * Declares timing events addressed by name: start, restart, stop, remove, check, log, and
 * stop-and-log, plus a parameterless Reset; the search pairs StartEvent with StopAndLogEvent.
 */
namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IPerformanceCounterService
    {
        void StartEvent(string eventName);
        void RestartEvent(string eventName);
        void StopEvent(string eventName);
        void RemoveEvent(string eventName);
        bool IsEventDefined(string eventName);
        void LogEvent(string eventName);
        void StopAndLogEvent(string eventName);
        void Reset();
    }
}
