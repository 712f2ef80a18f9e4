/*
 * Adds a Content Editor warning to any item whose entity identifier field is not blank. The
 * warning says that edits made in the editor will be overwritten when the item is synchronized
 * from Content Hub again. Both texts go through Translate.Text before they are shown.
 */
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Pipelines.GetContentEditorWarnings;

namespace Sitecore.Connector.CMP.Pipelines.GetContentEditorWarnings
{
    public class GetContentHubEntityWarnings
    {
        public void Process(GetContentEditorWarningsArgs args)
        {
            Item item = args.Item;

            if (item == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(item[Constants.EntityIdentifierFieldId]))
            {
                args.Add(
                    Translate.Text("This item is synchronized from a Content Hub Entity"),
                    Translate.Text("Any changes done to the item in the content editor will be overridden if the item is synchronized again from Content Hub"));
                return;
            }
        }
    }
}
