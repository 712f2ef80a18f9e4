namespace Sitecore.Connector.ContentHub.DAM
{
    using Web;
    using System;
    using System.Web;
    using System.Linq;
    using System.Web.Mvc;
    using Models;
    using Data.Fields;
    using Data.Items;
    using Newtonsoft.Json;
    using Text = System.Text;

    /// <summary>
    /// The Content Hub Connector constants class that contains all the constant variables used in this solution.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The Content Hub instance setting name.
        /// </summary>
        public const string ContentHubInstance = "DAM.ContentHub";

        /// <summary>
        /// The search page setting name.
        /// </summary>
        public const string SearchPage = "DAM.SearchPage";

        /// <summary>
        /// The external redirect key setting name.
        /// </summary>
        public const string ExternalRedirectKey = "DAM.ExternalRedirectKey";

        /// <summary>
        /// The core database name.
        /// </summary>
        public const string CoreDatabase = "core";
        
        /// <summary>
        /// The master database name.
        /// </summary>
        public const string MasterDatabase = "master";

        /// <summary>
        /// The English Language.
        /// </summary>
        public const string EnglishLanguage = "en";

        /// <summary>
        /// The random guid.
        /// </summary>
        public const string RandomGuid = "{11111111-1111-1111-1111-111111111111}";

        /// <summary>
        /// The undefined value.
        /// </summary>
        public const string UndefinedValue = "undefined";

        /// <summary>
        /// The site definition.
        /// </summary>
        public const string SiteDefinition = "Sitecore.Site";

        /// <summary>
        /// The connected m property.
        /// </summary>
        public const string ConnectedMProperty = "ConnectedM";

        /// <summary>
        /// The sitecore author user.
        /// </summary>
        public const string SitecoreAuthorUser = @"sitecore\author";

        /// <summary>
        /// The http request key content hub instance.
        /// </summary>
        public const string RequestFormContentHubInstance = "m_instance";

        /// <summary>
        /// The request form client identifier.
        /// </summary>
        public const string RequestFormClientId = "client_id";

        /// <summary>
        /// The request form search page.
        /// </summary>
        public const string RequestFormSearchPage = "search_page";

        /// <summary>
        /// The request form external redirect key.
        /// </summary>
        public const string RequestFormExternalRedirectKey = "external_redirect_key";

        /// <summary>
        /// The request form active.
        /// </summary>
        public const string RequestFormActive = "active";

        /// <summary>
        /// The request form search url.
        /// </summary>
        public const string RequestFormSearchUrl = "search_url";

        /// <summary>
        /// The Instance Required Text Message.
        /// </summary>
        public const string InstanceRequiredTextMessage = "M_InstanceRequiredText";

        /// <summary>
        /// The Search Page Required Text Message.
        /// </summary>
        public const string SearchPageRequiredTextMessage = "M_SearchPageRequiredText";

        /// <summary>
        /// The Client Id Required Text Message.
        /// </summary>
        public const string ClientIdRequiredTextMessage = "M_ClientIdRequiredText";

        /// <summary>
        /// The Admin Only Text Message.
        /// </summary>
        public const string AdminOnlyTextMessage = "M_AdminOnlyText";

        /// <summary>
        /// The M Instance Text Message.
        /// </summary>
        public const string InstanceTextMessage = "M_InstanceText";

        /// <summary>
        /// The M Client Id Text Message.
        /// </summary>
        public const string ClientIdTextMessage = "M_ClientIdText";

        /// <summary>
        /// The M Search Page Text Message.
        /// </summary>
        public const string SearchPageTextMessage = "M_SearchPageText";
        
        /// <summary>
        /// The Saved Text Message.
        /// </summary>
        public const string SavedTextMessage = "M_SavedText";

        /// <summary>
        /// The Save Text Message.
        /// </summary>
        public const string SaveTextMessage = "M_SaveText";

        /// <summary>
        /// The Text(Localization) field for items where string message is being extracted.
        /// </summary>
        public const string LocalizationTextField = "Text";

        /// <summary>
        /// UI API for Connect dialog.
        /// </summary>
        public const string ConnectApiModalDialog = "/api/sitecore/MConnector/Connect";

        /// <summary>
        /// The header for modal dialog.
        /// </summary>
        public const string HeaderModalDialog = "Marketing Content Hub";

        /// <summary>
        /// The custom item download text field name.
        /// </summary>
        public const string DownloadTextLabel = "DOWNLOAD_TEXT";

        #region Sitecore Parameters

        /// <summary>
        /// Language query string.
        /// </summary>
        public const string LanguageQueryString = "la";

        /// <summary>
        /// Pipeline run method name.
        /// </summary>
        public const string RunPipelineMethodName = "Run";

        /// <summary>
        /// The language parameter.
        /// </summary>
        public const string ClientLanguageParameter = "language";

        /// <summary>
        /// The item id parameter.
        /// </summary>
        public const string ClientItemIdParameter = "itemid";

        /// <summary>
        /// The field id parameter.
        /// </summary>
        public const string ClientFieldIdParameter = "fieldid";

        /// <summary>
        /// The control id parameter.
        /// </summary>
        public const string ClientControlIdParameter = "controlid";

        /// <summary>
        /// The field value parameter.
        /// </summary>
        public const string ClientFieldValueParameter = "fieldValue";

        /// <summary>
        /// The button height.
        /// </summary>
        public const string ClientHeightParameter = "h";

        /// <summary>
        /// The button width.
        /// </summary>
        public const string ClientWidthParameter = "w";

        #endregion

        #region XML Constants 

        /// <summary>
        /// formattedImage.xml file root
        /// </summary>
        public const string XmlImageRoot = "image";

        /// <summary>
        /// formattedVideo.xml file root
        /// </summary>
        public const string XmlVideoRoot = "video";

        /// <summary>
        /// scXmlDamLink.xml file root.
        /// </summary>
        public const string XmlLinkRoot = "link";

        /// <summary>
        /// General Xml root
        /// </summary>
        public const string Root = "Root";

        /// <summary>
        /// The general link.
        /// </summary>
        public const string GeneralLink = "general link";

        /// <summary>
        /// The linktype.
        /// </summary>
        public const string LinkType = "linktype";

        /// <summary>
        /// The external.
        /// </summary>
        public const string External = "external";

        /// <summary>
        /// The Xml Value Attribute
        /// </summary>
        public const string XmlValue = "XmlValue";

        /// <summary>
        /// The stylelabs content type and attribute names
        /// </summary>
        public const string StylelabsContentTypeAttribute = "stylelabs-content-type";

        /// <summary>
        /// The stylelabs content id and attribute names
        /// </summary>
        public const string StylelabsContentIdAttribute = "stylelabs-content-id";

        /// <summary>
        /// The thumbnail source attribute
        /// </summary>
        public const string ThumbnailSourceAttribute = "thumbnailsrc";

        /// <summary>
        /// The source attribute
        /// </summary>
        public const string SourceAttribute = "src";

        /// <summary>
        /// The label attribute
        /// </summary>
        public const string LabelAttribute = "label";

        /// <summary>
        /// The media identifier attribute
        /// </summary>
        public const string MediaIdAttribute = "mediaid";

        /// <summary>
        /// The alternative attribute
        /// </summary>
        public const string AltAttribute = "alt";

        /// <summary>
        /// The virtual space attribute
        /// </summary>
        public const string VSpaceAttribute = "vspace";

        /// <summary>
        /// The horizontal space attribute
        /// </summary>
        public const string HSpaceAttribute = "hspace";
        
        /// <summary>
        /// The Sitecore Html Value
        /// </summary>
        public const string SitecoreHtmlValue = "scHtmlValue";

        /// <summary>
        /// The Sitecore Plain Value
        /// </summary>
        public const string SitecorePlainValue = "scPlainValue";

        /// <summary>
        /// The XmlValue url handle
        /// </summary>
        public const string XmlValueUrlHandle = "xmlvalue";

        /// <summary>
        /// The DisableHeight url handle
        /// </summary>
        public const string DisableHeightUrlHandle = "disableheight";

        /// <summary>
        /// The DisableWidth url handle
        /// </summary>
        public const string DisableWidthUrlHandle = "disablewidth";
        #endregion

        #region URL Constants

        /// <summary>
        /// The MApp modal dialog URL.
        /// </summary>
        public const string MAppModalDialogUrl = "/sitecore/shell/client/Applications/MApp";

        /// <summary>
        /// The MApp modal dialog width.
        /// </summary>
        public const string MAppModalDialogWidth = "1200px";

        /// <summary>
        /// The MApp modal dialog width2.
        /// </summary>
        public const string MAppModalDialogWidth2 = "1100px";
        
        /// <summary>
        /// The MApp modal dialog height.
        /// </summary>
        public const string MAppModalDialogHeight = "700px";

        /// <summary>
        /// The MApp modal dialog height2.
        /// </summary>
        public const string MAppModalDialogHeight2 = "669px";

        /// <summary>
        /// The Sitecore image properities dialog control name.
        /// </summary>
        public const string SitecoreImagePropertiesControlName = "Sitecore.Shell.Applications.Media.ImageProperties";

        /// <summary>
        /// The Sitecore image properities dialog URL.
        /// </summary>
        public const string SitecoreImagePropertiesUrl = "/sitecore/shell/~/xaml/Sitecore.Shell.Applications.Media.ImageProperties.aspx";

        /// <summary>
        /// The Video target display width.
        /// </summary>
        public const string RenderVideoWidth = "320";

        /// <summary>
        /// The Video target display height.
        /// </summary>
        public const string RenderVideoHeight = "240";

        #endregion


        /// <summary>
        /// The query source.
        /// </summary>
        public const string QuerySource = "query:";

        /// <summary>
        /// The get lookup source items pipeline name.
        /// </summary>
        public const string GetLookupSourceItemsPipelineName = "getLookupSourceItems";

        #region Message Constants

        /// <summary>
        /// The open content image message attribute key.
        /// </summary>
        public const string OpenContentImageMessageAttribute = "m_contentimage:open";

        /// <summary>
        /// The open content link message attribute key.
        /// </summary>
        public const string OpenContentLinkMessageAttribute = "contentlink:damlink";

        /// <summary>
        /// The clear content image message attribute key.
        /// </summary>
        public const string ClearContentImageMessageAttribute = "contentimage:clear";

        /// <summary>
        /// The refresh content image message attribute key.
        /// </summary>
        public const string RefreshContentImageMessageAttribute = "contentimage:refresh";

        /// <summary>
        /// The browse content hub image.
        /// </summary>
        public const string BrowseContentHubImageMethodName = "BrowseMImage";

        /// <summary>
        /// The browse content hub link.
        /// </summary>
        public const string BrowseContentHubLinkMethodName = "BrowseDAMLink";

        #endregion

        /// <summary>
        /// The phrase text field.
        /// </summary>
        public const string PhraseTextField = "Phrase";

        /// <summary>
        /// The content download json result id.
        /// </summary>
        public const string FileIdJsonProperty = "id";

        /// <summary>
        /// The content download json result source url.
        /// </summary>
        public const string FileSourceUrlJsonProperty = "source";

        /// <summary>
        /// The content download json result thumbnail.
        /// </summary>
        public const string FileThumbnailJsonProperty = "thumbnail";

        /// <summary>
        /// The content download json result alternative text.
        /// </summary>
        public const string FileAlternativeJsonProperty = "alternative";

        /// <summary>
        /// The file type JSON property.
        /// </summary>
        public const string FileTypeJsonProperty = "file_type";

        /// <summary>
        /// The file height JSON property.
        /// </summary>
        public const string FileHeightJsonProperty = "height";

        /// <summary>
        /// The file width JSON property.
        /// </summary>
        public const string FileWidthJsonProperty = "width";

        /// <summary>
        /// Mapping generic friendly names
        /// </summary>
        public const string ContentHubAttribute = "Content Hub Attribute";

        /// <summary>
        /// Friendly name used next to ContentHubAttribute in field mappings.
        /// </summary>
        public const string SitecoreAttribute = "Sitecore Attribute";

        /// <summary>
        /// The Content Hub public link property of My.Link asset
        /// </summary> 
        public const string PublicLink = "public_link";

        /// <summary>
        /// The Sitecore's item id of Image fields mapping folder item template.
        /// </summary> 
        public const string ImageFieldMappingFolderGuid = "{D7DA24B1-1B31-4609-980F-521704F963A8}";

        /// <summary>
        /// The Sitecore's item id of Link fields mapping folder item template.
        /// </summary>
        public const string LinkFieldMappingFolderGuid = "{096A6AFA-7F4B-4670-B68B-B4CF40EE8E71}";
        
        /// <summary>
        /// The Sitecore's item id of Legacy mapping folder item template.
        /// </summary>
        public const string LegacyMappingFolderGuid = "{280AD138-08D0-48E0-8804-75DD0C6E03DA}";

        /// <summary>
        /// The Sitecore's item id of The image field mapping item item template.
        /// </summary>
        public const string ImageFieldAttributeTemplateGuid = "{EF22254B-D77D-4EE9-9053-6931549D21F9}";

        /// <summary>
        /// The Sitecore's item id of The link field mapping item item template.
        /// </summary>
        public const string LinkFieldAttributeTemplateGuid = "{387A5DE9-8A54-44E0-A220-2E8A0AFDEFD8}";

        /// <summary>
        /// The selected Content Hub item id json property
        /// </summary>
        public const string SelectedAssetId = "selected_asset_id";

        /// <summary>
        /// The Content Hub connection string name.
        /// </summary>
        public const string ContentHubConnectionStringName = "DAM.ContentHub";

        /// <summary>
        /// The Content Hub client id name
        /// </summary>
        public const string ClientId = "ClientId";

        /// <summary>
        /// The Content Hub client secret name
        /// </summary>
        public const string ClientSecret = "ClientSecret";

        /// <summary>
        /// The Content Hub userName
        /// </summary>
        public const string UserName = "UserName";

        /// <summary>
        /// The Content Hub password
        /// </summary> 
        public const string Password = "Password";

        /// <summary>
        /// The Content Hub URI from connectionstring
        /// </summary> 
        public const string Uri = "URI";

        /// <summary>
        /// The properties name of Content Hub entity
        /// </summary>
        public const string Properties = "properties";

        /// <summary>
        /// The JToken data type
        /// </summary> 
        public const string JToken = "JToken";
    }
}
