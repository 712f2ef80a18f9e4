/*
 * Holds the title and body of the warning shown on synchronized items, and the attribute ties
 * these texts to the named module for localization.
 */
using Sitecore.Globalization;

namespace Sitecore.Connector.CMP
{
    [LocalizationTexts(ModuleName = "Sitecore.Connector.CMP")]
    public static class LocalizationTexts
    {
        public const string WarningMessageTitle = "This item is synchronized from a Content Hub Entity";
        public const string WarningMessageContent = "Any changes done to the item in the content editor will be overridden if the item is synchronized again from Content Hub";
    }
}
