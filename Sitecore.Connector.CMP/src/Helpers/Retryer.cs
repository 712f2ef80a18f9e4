using System;
using System.Threading.Tasks;

namespace Sitecore.Connector.CMP.Helpers
{
    /// <summary>
    /// Calls an asynchronous lookup until it gives a result. Compiled into both parts.
    /// </summary>
    internal static class Retryer
    {
        /// <summary>
        /// Awaits func until it returns non-null, at most attempts times, waiting delayMs between
        /// attempts. Gives the last result, so null when every attempt found nothing.
        /// </summary>
        public static async Task<T> Retry<T>(Func<Task<T>> func, int attempts = 5, int delayMs = 1000) where T : class
        {
            T result = null;
            for (var attempt = 1; attempt <= attempts; attempt++)
            {
                result = await func().ConfigureAwait(false);
                if (result != null || attempt == attempts)
                {
                    break;
                }

                await Task.Delay(delayMs).ConfigureAwait(false);
            }

            return result;
        }
    }
}
