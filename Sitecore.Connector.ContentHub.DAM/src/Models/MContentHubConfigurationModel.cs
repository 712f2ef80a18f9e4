/*
 * Holds connection details with error lists, messages and a save flag. The constructor fills every
 * collection, so callers can add to them without null checks.
 */
using System.Collections.Generic;

namespace Sitecore.Connector.ContentHub.DAM.Models
{
  public class MContentHubConfigurationModel
  {
    public MContentHubConfigurationModel()
    {
      AuthenticationDetails = new AuthenticationDetails();
      Errors = new List<string>();
      Messages = new Dictionary<string, string>();
    }

    public AuthenticationDetails AuthenticationDetails { get; set; }

    public List<string> Errors { get; set; }

    public Dictionary<string, string> Messages { get; set; }

    public bool SaveSuccessfull { get; set; }
  }
}
