/*
 * Carries a site id string through a Sitecore pipeline.
 */
using Sitecore.Pipelines;

namespace Sitecore.Connector.ContentHub.DAM.Pipelines.SiteId
{
  public class SiteIdPipelineArgs : PipelineArgs
  {
    public string SiteId { get; set; }
  }
}
