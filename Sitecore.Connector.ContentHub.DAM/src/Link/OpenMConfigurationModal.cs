/*
 * Editor command that opens the connector's setup page from its api route in a modal dialog with a
 * fixed header.
 */
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;

namespace Sitecore.Connector.ContentHub.DAM.Link
{
    public class OpenMConfigurationModal : Command
    {
        public override void Execute(CommandContext context)
        {
            var options = new ModalDialogOptions(Constants.ConnectApiModalDialog)
            {
                Header = Constants.HeaderModalDialog
            };
            Context.ClientPage.ClientResponse.ShowModalDialog(options);
        }
    }
}
