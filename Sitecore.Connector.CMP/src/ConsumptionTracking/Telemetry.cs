/*
 * Counts Content Hub connector activity through one shared telemetry client: an install flag plus
 * insert and update counters for content, product (PCM) and other entities. Each public method
 * passes a fixed action string to Track, which reports a value of 1. TrackCMPInsertEntity and
 * TrackCMPUpdateEntity choose the counter from the prefix of the entity type name, so callers only
 * pass the entity type.
 */
using Sitecore.Nexus.Consumption;
using Sitecore.Diagnostics;
using System;

namespace Sitecore.Connector.CMP.ConsumptionTracking
{
    internal static class Telemetry
    {
        private static readonly TelemetryClient client = TelemetryFactory.CreateClient();
        private static TelemetryClient Client => client;

        /// <summary>
        /// Each action string is pipe-separated: a metric name, then FLAG for the install or SUM
        /// for the counters, then a fixed trailing segment.
        /// </summary>
        private const string CMPInstalled = "Connectors.CH.Install|FLAG|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPContentInsert = "Connectors.CH.CMP.Content.Insert|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPContentUpdate = "Connectors.CH.CMP.Content.Update|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPProductInsert = "Connectors.CH.CMP.PCM.Insert|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPProductUpdate = "Connectors.CH.CMP.PCM.Update|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPOtherInsert = "Connectors.CH.CMP.Others.Insert|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";
        private const string CMPOtherUpdate = "Connectors.CH.CMP.Others.Update|SUM|" +
            "TELEMETRY_SIGNATURE_PLACEHOLDER";

        /// <summary>
        /// Any exception from the client is caught and logged here, so a telemetry problem never
        /// propagates into the caller's import.
        /// </summary>
        private static void Track(string action)
        {
            try
            {
                Client.Track(action, 1);
            }
            catch (Exception exception)
            {
                Log.Error("Telemetry Error.", exception, exception.GetType());
            }
        }

        internal static void TrackCMPInstalled()
        {
            Track(CMPInstalled);
        }
        internal static void TrackCMPContentInsert()
        {
            Track(CMPContentInsert);
        }
        internal static void TrackCMPContentUpdate()
        {
            Track(CMPContentUpdate);
        }
        internal static void TrackCMPProductInsert()
        {
            Track(CMPProductInsert);
        }
        internal static void TrackCMPProductUpdate()
        {
            Track(CMPProductUpdate);
        }
        internal static void TrackCMPOtherInsert()
        {
            Track(CMPOtherInsert);
        }
        internal static void TrackCMPOtherUpdate()
        {
            Track(CMPOtherUpdate);
        }
        /// <summary>
        /// Prefix matching ignores case, so 'm.pcm.product' counts as a product insert and
        /// 'M.Asset' counts as other. entityType must not be null, because StartsWith is called on
        /// it.
        /// </summary>
        internal static void TrackCMPInsertEntity(string entityType)
        {
            if (entityType.StartsWith("M.Content", StringComparison.OrdinalIgnoreCase))
                TrackCMPContentInsert();
            else if (entityType.StartsWith("M.PCM", StringComparison.OrdinalIgnoreCase))
                TrackCMPProductInsert();
            else
                TrackCMPOtherInsert();
        }
        internal static void TrackCMPUpdateEntity(string entityType)
        {
            if (entityType.StartsWith("M.Content", StringComparison.OrdinalIgnoreCase))
                TrackCMPContentUpdate();
            else if (entityType.StartsWith("M.PCM", StringComparison.OrdinalIgnoreCase))
                TrackCMPProductUpdate();
            else
                TrackCMPOtherUpdate();
        }
    }
}
