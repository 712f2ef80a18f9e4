/*
 * The processor of the site id pipeline: the site id is the name of the context site.
 */
namespace Sitecore.Connector.ContentHub.DAM.Pipelines.SiteId
{
  public class GetContextSiteId
  {
    public void Process(SiteIdPipelineArgs args)
    {
      args.SiteId = Context.Site?.Name;
    }
  }
}
