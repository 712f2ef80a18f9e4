/*
 * Reads the external library's settings from the DAM.ContentHub connection string, a
 * semicolon-separated list of key=value pairs. ToConnectionDictionary parses that string. BaseUrl
 * derives the scheme, host and any non-default port from its URI entry and caches them.
 * GetOAuthCredentials turns the ClientId, ClientSecret, UserName and Password entries into a
 * password-grant credential. Any missing entry fails through an assertion.
 */
using Sitecore.Configuration;
using Sitecore.Diagnostics;
using Stylelabs.M.Sdk.WebClient.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.Connector.ContentHub.DAM.Helper
{
    public static class BaseHelper
    {
        /// <summary>
        /// Static and filled on the first BaseUrl read, so later changes to the connection string
        /// are not seen by this process.
        /// </summary>
        private static Lazy<string> _baseUrl { get; set; }

        internal static string BaseUrl
        {
            get
            {
                if (_baseUrl == null)
                {
                    var connectionDictionary = Sitecore.Configuration.Settings.GetConnectionString(Constants.ContentHubConnectionStringName)?.ToConnectionDictionary();

                    Assert.IsNotNull(connectionDictionary,
                        "Dictionary from content hub connection string cannot be null. (see the DAM.ContentHub connection string).");

                    Assert.IsTrue(connectionDictionary.TryGetValue(Constants.Uri, out var connection),
                        "Cannot get URI from the DAM.ContentHub connection string.");
                    Assert.IsNotNull(connection,
                        "Connection uri cannot be null. (see the DAM.ContentHub connection string).");

                    // Only scheme, host and a non-default port are kept, so any path or query in
                    // the URI is dropped from the base address.
                    var uri = new Uri(connection);
                    var host = uri.Authority;
                    var scheme = uri.Scheme;

                    var baseUrl = $"{scheme}://{host}";

                    // The Lazy only wraps the string already computed above; the parsing work
                    // itself is done eagerly on first access.
                    _baseUrl = new Lazy<string>(() => baseUrl);
                }

                return _baseUrl.Value;
            }
        }

        public static Dictionary<string, string> ToConnectionDictionary(this string connectionString)
        {
            // Keys are not trimmed and are compared case-sensitively. A trailing semicolon yields
            // an empty piece that is skipped. A pair splits at its first '=', so its value may
            // itself contain '='. A repeated key makes ToDictionary throw.
            var pairs = connectionString.Split(';');

            return pairs
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0], kv => kv[1]);
        }

        public static string GetLogMessageText(string logMessageTitle, string text) =>
            $"{logMessageTitle}: {text}";

        public static OAuthPasswordGrant GetOAuthCredentials(this Dictionary<string, string> connectionStringDictionary)
        {
            // Each required key must be present. A missing key fails its assertion with a message
            // that names that key.
            Assert.IsNotNull(connectionStringDictionary,
                "Dictionary from content hub connection string cannot be null. (see the DAM.ContentHub connection string).");

            Assert.IsTrue(connectionStringDictionary.TryGetValue(Constants.ClientId, out var clientId),
                "Cannot get ClientId from the DAM.ContentHub connection string.");

            Assert.IsTrue(connectionStringDictionary.TryGetValue(Constants.ClientSecret, out var clientSecret),
                "Cannot get ClientSecret from the DAM.ContentHub connection string.");

            Assert.IsTrue(connectionStringDictionary.TryGetValue(Constants.UserName, out var userName),
                "Cannot get UserName from the DAM.ContentHub connection string.");

            Assert.IsTrue(connectionStringDictionary.TryGetValue(Constants.Password, out var password),
                "Cannot get Password from the DAM.ContentHub connection string.");

            return new OAuthPasswordGrant
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                UserName = userName,
                Password = password
            };
        }
    }
}
