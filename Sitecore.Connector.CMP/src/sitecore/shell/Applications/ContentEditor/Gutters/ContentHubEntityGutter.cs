/*
 * Shows a gutter icon in the content editor beside items that were synchronized from a Content Hub
 * entity. Returning null means no icon.
 */
using Sitecore.Connector.CMP;
using Sitecore.Globalization;
using Sitecore.Shell.Applications.ContentEditor.Gutters;
using System;

namespace Sitecore.Connector.CMP.sitecore.shell.Applications.ContentEditor.Gutters
{
    public class ContentHubEntityGutter : GutterRenderer
    {
        protected override GutterIconDescriptor GetIconDescriptor(Data.Items.Item item)
        {
            // Only items under /sitecore/content/ qualify, matched case-insensitively.
            if (!item.Paths.FullPath.StartsWith("/sitecore/content/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // An entity identifier field that is empty or whitespace-only means the item is not
            // treated as synchronized.
            if (!string.IsNullOrWhiteSpace(item[Constants.EntityIdentifierFieldId]))
            {
                return new GutterIconDescriptor
                {
                    Icon = Constants.GutterIconPath,
                    Tooltip = Translate.Text("This item is synchronized from a Content Hub Entity")
                };
            }

            return null;
        }
    }
}
