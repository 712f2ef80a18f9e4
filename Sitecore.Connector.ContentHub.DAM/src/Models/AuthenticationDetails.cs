/*
 * Binds Content Hub connection details from JSON onto properties through explicit key names.
 */
using Newtonsoft.Json;

namespace Sitecore.Connector.ContentHub.DAM.Models
{
  public class AuthenticationDetails
  {
    [JsonProperty(Constants.RequestFormContentHubInstance)]
    public string MInstance { get; set; }

    [JsonProperty(Constants.RequestFormClientId)]
    public string ClientId { get; set; }

    /// <summary>
    /// The names bind crosswise: search_page sets ExternalRedirectKey, and external_redirect_key
    /// sets SearchPage.
    /// </summary>
    [JsonProperty(Constants.RequestFormSearchPage)]
    public string ExternalRedirectKey { get; set; }

    [JsonProperty(Constants.RequestFormExternalRedirectKey)]
    public string SearchPage { get; set; }

    [JsonProperty(Constants.RequestFormActive)]
    public bool Active { get; set; }
  }
}
