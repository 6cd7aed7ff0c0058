/*
 * Times named events with stopwatches and writes each result once to a dedicated performance log.
 * StartEvent or RestartEvent creates a dictionary entry and starts its stopwatch, and StopEvent
 * halts it. LogEvent writes the elapsed milliseconds and marks the entry used, so later stops and
 * logs for it do nothing until it is restarted, removed or reset. Names that were never started
 * resolve through GetEventItem to a throwaway entry with no stopwatch, so such calls log a notice
 * and otherwise have no effect. On construction the service also logs an environment snapshot
 * taken from IAssemblyVersionService.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class PerformanceCounterService : IPerformanceCounterService
    {
        /// <summary>
        /// IsUsed becomes true once the event's time has been logged; a null Stopwatch marks the
        /// placeholder made for an unknown name.
        /// </summary>
        private class EventItem
        {
            public Stopwatch Stopwatch { get; set; }
            public bool IsUsed { get; set; }
        }

        private readonly ILoggerService _loggerService = new PerformanceCounterFileLoggerService("PerformanceCounter", typeof(PerformanceCounterService));
        private readonly Dictionary<string, EventItem> _eventTracking = new Dictionary<string, EventItem>();

        public PerformanceCounterService(IAssemblyVersionService assemblyVersionService)
        {
            _loggerService.Initialize();
            _loggerService.Log("Outlook version: '" + assemblyVersionService.GetOutlookVersionName() + " (" + assemblyVersionService.GetOutlookVersion() + ")' " + assemblyVersionService.GetOutlookBitness(), LogLevel.Info);
            _loggerService.Log($"Lannolia plugin version: {assemblyVersionService.GetCurrentVersion()}", LogLevel.Info);
            _loggerService.Log("OS version: '" + assemblyVersionService.GetOsName() + " (" + assemblyVersionService.GetOsVersion() + ")' " + assemblyVersionService.GetOsBitness(), LogLevel.Info);
            _loggerService.Log("Device Information: '"+ assemblyVersionService.GetModel() +"'", LogLevel.Info);
            _loggerService.Log($"Available physical memory: {assemblyVersionService.GetAvailableMemoryGb()}Gb ({assemblyVersionService.GetAvailableMemory()})", LogLevel.Info);
        }

        public void StartEvent(string eventName)
        {
            // A second start for a running or finished name is ignored and keeps the first start
            // time; RestartEvent is the way to time it again.
            if (_eventTracking.ContainsKey(eventName))
            {
                return;
            }

            var eventItem = new EventItem
            {
                Stopwatch = new Stopwatch(),
                IsUsed = false
            };

            _eventTracking.Add(eventName, eventItem);
            eventItem.Stopwatch.Start();
        }

        public void RestartEvent(string eventName)
        {
            if (_eventTracking.ContainsKey(eventName))
            {
                // Removing first discards the old stopwatch and its IsUsed flag, so the new entry
                // can be logged again.
                RemoveEvent(eventName);
            }

            StartEvent(eventName);
        }

        public void StopEvent(string eventName)
        {
            EventItem item = GetEventItem(eventName);

            // An undefined name yields the placeholder with a null Stopwatch and returns here,
            // after GetEventItem has logged its notice.
            if (item.IsUsed || item.Stopwatch == null)
            {
                return;
            }

            // Stopping a watch that is already stopped only logs a notice; the Stop call then
            // changes nothing.
            if (!item.Stopwatch.IsRunning)
            {
                _loggerService.Log("Cannot stop performance event '" + eventName + "', because it is not defined or not started.", LogLevel.Info);
            }

            item.Stopwatch.Stop();
        }

        public void RemoveEvent(string eventName)
        {
            EventItem item = GetEventItem(eventName);

            if (item.Stopwatch?.IsRunning == true)
            {
                item.Stopwatch.Stop();
            }

            _eventTracking.Remove(eventName);
        }

        public long ElapsedTimeForEvent(string eventName)
        {
            EventItem item = GetEventItem(eventName);

            if (item.Stopwatch == null)
            {
                return 0L;
            }

            // A running watch still returns the time so far, with a notice logged; an unknown name
            // returned 0 above.
            if (item.Stopwatch.IsRunning)
            {
                _loggerService.Log("Cannot determine elapsed time for event '" + eventName + "' as it is not stopped yet", LogLevel.Info);
            }

            return item.Stopwatch.ElapsedMilliseconds;
        }

        public bool IsEventStopped(string eventName)
        {
            EventItem item = GetEventItem(eventName);

            if (item.IsUsed)
            {
                return true;
            }

            // An unknown name has no stopwatch, and null != true, so it counts as stopped.
            return item.Stopwatch?.IsRunning != true;
        }

        public bool IsEventDefined(string eventName)
        {
            return _eventTracking.ContainsKey(eventName);
        }

        public void LogEvent(string eventName)
        {
            if (IsEventUsed(eventName))
            {
                return;
            }

            // For a name never started this logs "took 0 ms" and then sets IsUsed on a throwaway
            // placeholder, so the same line repeats on every call.
            long elapsedTimeMilliseconds = ElapsedTimeForEvent(eventName);
            _loggerService.Log($"Event '{eventName}' took {elapsedTimeMilliseconds} ms", LogLevel.Info);

            GetEventItem(eventName).IsUsed = true;
        }

        public void LogEvent(string customMessage, params object[] args)
        {
            // customMessage goes through string.Format, so literal braces must be doubled, and a
            // placeholder index beyond args throws FormatException.
            _loggerService.Log(string.Format(customMessage, args), LogLevel.Info);
        }

        public void StopAndLogEvent(string eventName)
        {
            // Once the event has been logged, later calls do nothing until RestartEvent,
            // RemoveEvent or Reset.
            StopEvent(eventName);
            LogEvent(eventName);
        }

        public void Reset()
        {
            // Entries are dropped without stopping their stopwatches, and every name is undefined
            // afterwards.
            _eventTracking.Clear();
        }

        private bool IsEventUsed(string eventName)
        {
            // Checking the key first avoids the not-defined notice that GetEventItem would log.
            return _eventTracking.ContainsKey(eventName) && GetEventItem(eventName).IsUsed;
        }

        private EventItem GetEventItem(string eventName)
        {
            if (!_eventTracking.ContainsKey(eventName))
            {
                _loggerService.Log("Performance event '" + eventName + "' is not defined in performance counter", LogLevel.Info);
                return new EventItem();
            }
            return _eventTracking[eventName];
        }
    }
}
