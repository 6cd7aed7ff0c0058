// Stand-in for SharpRaven (the legacy Sentry client): only the members the add-in calls. The Sentry server
// cannot be had, so captured events are kept in memory (RavenClient.CapturedEvents), not sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly ISentryUserFactory _sentryUserFactory;
        private readonly List<SentryEvent> _capturedEvents = new List<SentryEvent>();

        // The DSN is kept only; the two factories of the real client are not used by the add-in.
        public RavenClient(string dsn, object jsonPacketFactory = null, object sentryRequestFactory = null, ISentryUserFactory sentryUserFactory = null)
        {
            Dsn = dsn;
            _sentryUserFactory = sentryUserFactory;
        }

        public string Dsn { get; }

        public string Release { get; set; }

        public string Environment { get; set; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        // The events captured so far, each with its id, user, release, environment and the client's tags.
        public IReadOnlyList<SentryEvent> CapturedEvents
        {
            get { lock (_capturedEvents) return _capturedEvents.ToArray(); }
        }

        public string Capture(SentryEvent @event)
        {
            @event.EventId = Guid.NewGuid().ToString("N");
            @event.User = _sentryUserFactory?.Create();
            @event.Release = Release;
            @event.Environment = Environment;
            foreach (var tag in Tags)
            {
                if (!@event.Tags.ContainsKey(tag.Key))
                {
                    @event.Tags[tag.Key] = tag.Value;
                }
            }

            lock (_capturedEvents)
            {
                _capturedEvents.Add(@event);
            }

            return @event.EventId;
        }

        public Task<string> CaptureAsync(SentryEvent @event) => Task.FromResult(Capture(@event));
    }
}

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        // Set by RavenClient.Capture.
        public string EventId { get; internal set; }

        public SentryUser User { get; internal set; }

        public string Release { get; internal set; }

        public string Environment { get; internal set; }
    }

    public class SentryUser
    {
        public SentryUser(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }

    public interface ISentryUserFactory
    {
        SentryUser Create();
    }
}
