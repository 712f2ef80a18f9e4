/*
 * Static helpers for the CMP connector: they prefix log text, load the configuration item from the
 * master database, and build OAuth password-grant credentials. A connection string is first split
 * into a dictionary by ToConnectionDictionary, and GetOAuthCredentials then reads its four
 * credential keys.
 */
using System.Collections.Generic;
using System.Linq;
using Sitecore.Abstractions;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Stylelabs.M.Sdk.WebClient.Authentication;

namespace Sitecore.Connector.CMP
{
    public static class Helper
    {
        public static string GetLogMessageText(string text)
        {
            return "[Sitecore Connect for Sitecore CMP]: " + text;
        }

        public static Item GetConfigItem(BaseFactory factory)
        {
            return factory.GetDatabase("master").GetItem(Constants.ConfigItemId);
        }

        public static OAuthPasswordGrant GetOAuthCredentials(Dictionary<string, string> connectionStringDictionary)
        {
            Assert.IsNotNull(connectionStringDictionary,
                "Dictionary from content hub connection string cannot be null. (see the CMP.ContentHub connection string).");


            // Each of the four keys must be present, and they are checked in this order. The first
            // missing key fails its assertion. Lookups are case-sensitive because the dictionary
            // uses the default comparer.
            var isClientIdGot = connectionStringDictionary.TryGetValue("ClientId", out var clientId);
            Assert.IsTrue(isClientIdGot, "Cannot get ClientId from the CMP.ContentHub connection string.");
            var isClientSecretGot = connectionStringDictionary.TryGetValue("ClientSecret", out var clientSecret);
            Assert.IsTrue(isClientSecretGot, "Cannot get ClientSecret from the CMP.ContentHub connection string.");

            var isUserNameGot = connectionStringDictionary.TryGetValue("UserName", out var userName);
            Assert.IsTrue(isUserNameGot, "Cannot get UserName from the CMP.ContentHub connection string.");
            var isPasswordGot = connectionStringDictionary.TryGetValue("Password", out var password);
            Assert.IsTrue(isPasswordGot, "Cannot get Password from the CMP.ContentHub connection string.");

            return new OAuthPasswordGrant() {ClientId = clientId, ClientSecret = clientSecret, UserName = userName, Password = password};
        }

        public static Dictionary<string, string> ToConnectionDictionary(string connectionString)
        {
            var pairs = connectionString.Split(';');
            // Each pair is split at its first '=' only, so values may contain '='. Segments
            // without '=', such as the empty one after a trailing ';', are dropped. For example,
            // "a=1;b=x=y;" gives a=1 and b=x=y.
            var splitPairs = pairs.Select(pair => pair.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2).ToArray();
            // Keys are not trimmed, and a repeated key makes ToDictionary throw.
            return splitPairs.ToDictionary(kv => kv[0], kv => kv[1]);
        }
    }
}
