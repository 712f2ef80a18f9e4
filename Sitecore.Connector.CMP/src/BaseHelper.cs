/*
 * Provides static helpers shared by the connector: prefixing log text with a title, loading the
 * config item, and turning the hub connection string into OAuth password-grant credentials.
 * ToConnectionDictionary returns the key/value shape that GetOAuthCredentials reads.
 */
using Sitecore.Diagnostics;
using Stylelabs.M.Sdk.WebClient.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using Constants = Sitecore.Connector.CMP.Constants;

namespace Sitecore.Connector.CMP
{

    public static class BaseHelper
    {

        /// <summary>
        /// For example, the title "[Sitecore Connect for Content Hub]" and the text "Cannot get the
        /// config item." give "[Sitecore Connect for Content Hub]: Cannot get the config item.".
        /// </summary>
        public static string GetLogMessageText(string logMessageTitle, string text) => logMessageTitle + ": " + text;

        /// <summary>
        /// A missing item comes back as null. InitializeServiceBus checks for that and stops
        /// setting up the bus.
        /// </summary>
        public static Data.Items.Item GetConfigItem(Abstractions.BaseFactory factory, CmpSettings settings) => factory.GetDatabase(settings.DatabaseName).GetItem(Constants.ConfigItemId);

        /// <summary>
        /// All four keys must be present with exactly these names, matched case-sensitively. The
        /// first missing key fails its assertion, and no credentials are built.
        /// </summary>
        public static OAuthPasswordGrant GetOAuthCredentials(this Dictionary<string, string> connectionStringDictionary)
        {
            Assert.IsNotNull(connectionStringDictionary, "Dictionary from content hub connection string cannot be null. (see the CMP.ContentHub connection string).");
            Assert.IsTrue(connectionStringDictionary.TryGetValue("ClientId", out string clientId), "Cannot get ClientId from the CMP.ContentHub connection string.");
            Assert.IsTrue(connectionStringDictionary.TryGetValue("ClientSecret", out string clientSecret), "Cannot get ClientSecret from the CMP.ContentHub connection string.");
            Assert.IsTrue(connectionStringDictionary.TryGetValue("UserName", out string userName), "Cannot get UserName from the CMP.ContentHub connection string.");
            Assert.IsTrue(connectionStringDictionary.TryGetValue("Password", out string password), "Cannot get Password from the CMP.ContentHub connection string.");

            return new OAuthPasswordGrant
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                UserName = userName,
                Password = password
            };
        }

        public static Dictionary<string, string> ToConnectionDictionary(this string connectionString)
        {
            // A null receiver throws here, because this is an extension method.
            var keyValues = connectionString.Split(';');

            // Each segment splits at its first '=', so a value may itself contain '='. Segments
            // without '=' are dropped, and keys and values are not trimmed. For example,
            // "ClientId=a;Password=x=y;" keeps ClientId "a" and Password "x=y", and drops the
            // trailing empty segment. A repeated key makes ToDictionary throw.
            return keyValues.Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0], kv => kv[1]);
        }
    }
}
