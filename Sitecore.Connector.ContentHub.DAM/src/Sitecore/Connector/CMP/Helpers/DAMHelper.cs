/*
 * Keeps one shared Content Hub client and fetches asset entities by id through it. The client is
 * built once, when the static field is first initialized, from the "DAM.ContentHub" connection
 * string. That string must yield a dictionary with a URI entry and OAuth credentials, or the
 * assertions throw and the class cannot initialize. Both lookups block on the SDK's async call.
 * The overload that takes a logger also retries the call, logs each attempt and asserts that an
 * entity came back.
 */
using Stylelabs.M.Framework.Essentials.LoadConfigurations;
using Stylelabs.M.Sdk.Contracts.Base;
using Stylelabs.M.Sdk.WebClient;
using Stylelabs.M.Sdk.WebClient.Authentication;
using Sitecore.Connector.ContentHub.DAM;
using Sitecore.Connector.ContentHub.DAM.Helper;
using System;
using System.Collections.Generic;

namespace Sitecore.Connector.CMP.Helpers
{
    public static class DAMHelper
  {
    /* Create a client instance for Content Hub operations. */
    private static IWebMClient _mClient = CreateMClient();

    /* Create a MClient for Content Hub automation functions. */
    private static IWebMClient CreateMClient()
    {
      var config = Sitecore.Configuration.Settings.GetConnectionString(Constants.ContentHubConnectionStringName);

      var connectionDictionary = config?.ToConnectionDictionary();

      Sitecore.Diagnostics.Assert.IsNotNull(connectionDictionary, "Dictionary from content hub connection string cannot be null. (see the DAM.ContentHub connection string).");

      Sitecore.Diagnostics.Assert.IsTrue(connectionDictionary.TryGetValue(Constants.Uri, out var baseUrl), "Cannot get URI from the DAM.ContentHub connection string.");

      Sitecore.Diagnostics.Assert.IsNotNull(baseUrl, "Content Hub URI cannot be null. (see the DAM.ContentHub connection string).");

      var credentials = connectionDictionary.GetOAuthCredentials();

      return MClientFactory.CreateMClient(new Uri(baseUrl), credentials);
    }

    /* Get an M entity by id. */
    public static IEntity GetEntity(long entityId)
    {
      // Blocks on Result and returns whatever the SDK gives back, with no null check, unlike the
      // overload below.
      var entity = _mClient.Entities.GetAsync(entityId, EntityLoadConfiguration.Full).Result;
      return entity;
    }

    public static IEntity GetEntity(long entityId, Abstractions.BaseLog logger)
    {
      int attemptsCount = 0;
      // The lambda captures attemptsCount, so successive retries log "Attempt #1", then "#2", and
      // so on.
      IEntity mEntity = Retryer.Retry( () =>
        {
          logger.Info(Sitecore.Connector.ContentHub.DAM.Helper.BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"), string.Format("Getting an entity by id: {0}. Attempt #{1}.", entityId, ++attemptsCount)), typeof(DAMHelper));
          return _mClient.Entities.GetAsync(entityId, EntityLoadConfiguration.Full);
        }).ConfigureAwait(false).GetAwaiter().GetResult();
      Sitecore.Diagnostics.Assert.IsNotNull(mEntity, String.Format("The M-Entity (id: {0}) was not found in M.", entityId));

      return mEntity;
    }
  }
}
