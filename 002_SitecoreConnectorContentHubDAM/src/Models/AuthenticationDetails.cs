/*
 * Binds Content Hub connection details from JSON onto properties through explicit key names.
 */
using Newtonsoft.Json;

namespace Sitecore.Connector.ContentHub.DAM.Models
{
  public class AuthenticationDetails
  {
    [JsonProperty("m_instance")]
    public string MInstance { get; set; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    /// <summary>
    /// The names bind crosswise: search_page sets ExternalRedirectKey, and external_redirect_key
    /// sets SearchPage.
    /// </summary>
    [JsonProperty("search_page")]
    public string ExternalRedirectKey { get; set; }

    [JsonProperty("external_redirect_key")]
    public string SearchPage { get; set; }

    [JsonProperty("active")]
    public bool Active { get; set; }
  }
}
