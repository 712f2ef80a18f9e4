// Host stand-in: the telemetry client adds each tracked count to an in-memory counter per key.
using System.Collections.Concurrent;

namespace Sitecore.Nexus.Consumption
{
    public class TelemetryClient
    {
        /// <summary>
        /// Stand-in API: the counters by key.
        /// </summary>
        public static ConcurrentDictionary<string, long> Counters { get; } = new ConcurrentDictionary<string, long>();

        public void Track(string key, long count) => Counters.AddOrUpdate(key, count, (_, total) => total + count);
    }

    public static class TelemetryFactory
    {
        public static TelemetryClient CreateClient() => new TelemetryClient();
    }
}
