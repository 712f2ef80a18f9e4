namespace Sitecore.Connector.ContentHub.DAM.ConsumptionTracking
{
    using Diagnostics;
    using System;
    using Nexus.Consumption;

    /// <summary>
    ///     The Telemetry tracking class for Content Hub connector events.
    /// </summary>
    internal static class Telemetry
    {
        /// <summary>
        ///     Track DAM Insert Image Event
        /// </summary>
        private const string DAMInsertImage = "Connectors.CH.DAM.Asset.Image|SUM|YOUR_TELEMETRY_SIGNATURE";

        /// <summary>
        ///     Track DAM Insert Video Event
        /// </summary>
        private const string DAMInsertVideo = "Connectors.CH.DAM.Asset.Video|SUM|YOUR_TELEMETRY_SIGNATURE";

        /// <summary>
        ///     Track DAM Insert Other Event
        /// </summary>
        private const string DAMInsertDocument = "Connectors.CH.DAM.Asset.Document|SUM|YOUR_TELEMETRY_SIGNATURE";

        /// <summary>
        ///     The client
        /// </summary>
        private static readonly TelemetryClient client = TelemetryFactory.CreateClient();

        /// <summary>
        ///     Gets the client.
        /// </summary>
        /// <value>
        ///     The client.
        /// </value>
        private static TelemetryClient Client => client;

        /// <summary>
        ///     Track Insert DAM Image 
        /// </summary>
        internal static void TrackDAMInsertImage()
        {
            // Each insert event adds 1 to its summed counter.
            Track(DAMInsertImage);
        }

        /// <summary>
        ///     Track Insert DAM Video
        /// </summary>
        internal static void TrackDAMInsertVideo()
        {
            Track(DAMInsertVideo);
        }

        /// <summary>
        ///     DAM Insert Document
        /// </summary>
        internal static void TrackDAMInsertDocument()
        {
            Track(DAMInsertDocument);
        }

        /// <summary>
        ///     Tracks the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        private static void Track(string action)
        {
            // A telemetry failure is logged and swallowed, so counting an insert never fails the
            // request that triggered it.
            try
            {
                // The action string carries the metric name and the aggregation, separated by '|',
                // followed by a trailing segment.
                Client.Track(action, 1);
            }
            catch (Exception ex)
            {
                Log.Error("Telemetry Error.", ex, ex.GetType());
            }
        }
    }
}
