/*
 * Exposes DAM configuration values to other code. Every property is virtual and is read again on
 * each access, with no caching. ContentHubInstance comes from BaseHelper.BaseUrl, and the other
 * properties come from the injected settings.
 */
using Sitecore.Diagnostics;

namespace Sitecore.Connector.ContentHub.DAM
{
  public class Settings
  {
    /// <summary>
    /// The settings.
    /// </summary>
    private readonly Sitecore.Abstractions.BaseSettings _settings;

    /// <summary>
    /// Initializes a new instance of the <see cref="Settings" /> class.
    /// </summary>
    /// <param name="settings">The settings.</param>
    public Settings(Abstractions.BaseSettings settings)
    {
      // Rejecting null here lets the properties below dereference _settings without checks.
      Assert.ArgumentNotNull(settings, nameof(settings));
      this._settings = settings;
    }

    /// <summary>
    /// Instance URLs for the content hub asset.
    /// </summary>
    public virtual string ContentHubInstance
    {
      get
      {
        return Helper.BaseHelper.BaseUrl;
      }
    }

    /// <summary>
    /// The search page URL.
    /// </summary>
    public virtual string SearchPage
    {
      get
      {
        return _settings.GetConnectionString(Constants.SearchPage);
      }
    }

    /// <summary>
    /// The external redirect key.
    /// </summary>
    public virtual string ExternalRedirectKey
    {
      get
      {
        return _settings.GetConnectionString(Constants.ExternalRedirectKey);
      }
    }

    /// <summary>
    /// Gets the stylelabs site id pipeline.
    /// </summary>
    /// <value>
    /// The stylelabs site id pipeline.
    /// </value>
    public virtual string StylelabsSiteIdPipeline
    {
      get
      {
        // Returns "StylelabsSiteId" when the setting is not configured.
        return _settings.GetSetting("DAM.StylelabsSiteIdPipelineName", "StylelabsSiteId");
      }
    }
  }
}
