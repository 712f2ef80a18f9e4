namespace Sitecore.Connector.ContentHub.DAM
{
    /// <summary>
    /// The ids of the message items in the core database whose Text field the connect dialog shows.
    /// </summary>
    public static class MessageIds
    {
        /// <summary>
        /// The text shown to a user who may not save the connection.
        /// </summary>
        public const string MApiAdminOnlyText = "{C2BEFFA3-382B-4DF2-B42C-733828EA63B9}";

        /// <summary>
        /// The text shown when no instance is given.
        /// </summary>
        public const string MInstanceRequiredText = "{7674841D-4B5D-40C2-A681-F0A16C1E075C}";

        /// <summary>
        /// The text shown when no client id is given.
        /// </summary>
        public const string MApiClientIdRequiredText = "{9DC3D596-66C1-49B8-88C8-A0FD9EA72A65}";

        /// <summary>
        /// The label of the instance.
        /// </summary>
        public const string MInstanceText = "{6F3628C3-03C2-4E93-95AF-27B2229F39EE}";

        /// <summary>
        /// The label of the client id.
        /// </summary>
        public const string MApiClientIdText = "{C9C8D8CA-801B-423E-B0A2-4C7CECDFC036}";

        /// <summary>
        /// The label of the search page.
        /// </summary>
        public const string MApiSearchPageText = "{603C8D06-035F-4388-AE8C-E38224AB7E7D}";

        /// <summary>
        /// The text shown once the connection is saved.
        /// </summary>
        public const string MApiSavedText = "{377C9AA4-F92F-485F-94B3-DC9DFB5084C1}";

        /// <summary>
        /// The label of the save button.
        /// </summary>
        public const string MApiSaveText = "{8EA402B7-E037-4537-9D69-4F87277A4530}";
    }
}
