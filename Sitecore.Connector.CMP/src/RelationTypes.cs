/*
 * Names of entity relations, such as content to its type, localizations and variants, kept as
 * shared constants so every lookup uses one spelling.
 */
namespace Sitecore.Connector.CMP {
    public static class RelationTypes {
        public const string ContentTypeToContent = "ContentTypeToContent";
        public const string ContentToContentLocalization = "ContentToContentLocalization";
        public const string LocalizationToContent = "LocalizationToContent";
        public const string ContentToContentVariant = "ContentToContentVariant";
    }
}
