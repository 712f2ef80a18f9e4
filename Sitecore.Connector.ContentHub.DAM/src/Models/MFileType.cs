namespace Sitecore.Connector.ContentHub.DAM.Models
{
    /// <summary>
    /// Content Hub asset types.
    /// </summary>
    public enum MFileType
    {
        /// <summary>
        /// Image content type.
        /// </summary>
        Image,

        /// <summary>
        /// Video content type.
        /// </summary>
        Video,

        /// <summary>
        /// Other content type.
        /// </summary>
        Other
    };
}
