/*
 * Lets an author set a link field in the page editor to an asset chosen from the external library.
 * Run is a two-phase client pipeline: the first pass opens the picker dialog. On postback it loads
 * the item and field named in the pipeline parameters and writes the returned attributes into the
 * link XML as an external link. It then renders that value through RenderLink and sends both the
 * rendered HTML and the raw XML back to the page. RenderLink reads the item again by id, language
 * and version and renders the field with the new value overriding the stored one.
 */
using System.Collections.Specialized;
using System.Web;
using Sitecore;
using Sitecore.Connector.ContentHub.DAM.Mapping;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Shell.Applications.WebEdit.Commands;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.WebControls;

namespace Sitecore.Connector.ContentHub.DAM.Link
{
    public class MLinkCommand : EditLink
    {
        protected static void Run(ClientPipelineArgs args)
        {
            if (args.IsPostBack)
            {
                // An empty result, or the text undefined, ends the pipeline without changing
                // anything.
                if (!string.IsNullOrWhiteSpace(args.Result) && args.Result != Constants.UndefinedValue)
                {
                    var item = Client.GetItemNotNull(args.Parameters[Constants.ClientItemIdParameter],
                        Language.Parse(args.Parameters[Constants.ClientLanguageParameter]));
                    item.Fields.ReadAll();
                    Field field = item.Fields[args.Parameters[Constants.ClientFieldIdParameter]];
                    string controlId = args.Parameters[Constants.ClientControlIdParameter];
                    var fieldValue = new LinkField(field, field.Value);

                    // FieldAttribute.SetAttribute fills the link's attributes from the dialog
                    // result. Then linktype is set to external, overwriting any linktype already
                    // present.
                    FieldAttribute.SetAttribute(fieldValue.SetAttribute, args.Result);

                    fieldValue.SetAttribute(Constants.LinkType, Constants.External);

                    var renderFieldResult = RenderLink(args, fieldValue.Value);

                    string value = renderFieldResult.ToString();

                    // An empty render falls back to the default text, so the HTML value is never
                    // blank.
                    SheerResponse.SetAttribute(Constants.SitecoreHtmlValue, "value", string.IsNullOrEmpty(value) ? GetDefaultText() : value);
                    SheerResponse.SetAttribute(Constants.SitecorePlainValue, "value", fieldValue.Value);
                    // scSetHtmlValue then applies the two values just set to the control with this
                    // id.
                    SheerResponse.Eval("scSetHtmlValue('" + controlId + "')");
                    return;
                }
            }
            else
            {
                // Open Selection Modal Window From content hub plugin
                SheerResponse.ShowModalDialog(Constants.MAppModalDialogUrl, Constants.MAppModalDialogWidth, Constants.MAppModalDialogHeight, string.Empty, true);
                args.WaitForPostBack();
            }
        }

        private static Xml.Xsl.RenderFieldResult RenderLink(ClientPipelineArgs args, string value)
        {
            Assert.ArgumentNotNull(args, nameof(args));
            string linkValue = value;
            string id = args.Parameters[Constants.ClientItemIdParameter];
            string language = args.Parameters[nameof(language)];
            string version = args.Parameters[nameof(version)];
            string fieldid = args.Parameters[nameof(fieldid)];
            var item = Context.ContentDatabase.GetItem(ID.Parse(id), Language.Parse(language), Data.Version.Parse(version));
            // If the item has been deleted or cannot be found, an alert is shown and an empty
            // render result is returned.
            if (item == null)
            {
                SheerResponse.Alert("The item was not found.\n\nIt may have been deleted by another user.");
                return new Xml.Xsl.RenderFieldResult();
            }
            var field = item.Fields[ID.Parse(fieldid)];
            using (var fieldRenderer = new FieldRenderer())
            {
                fieldRenderer.Item = item;
                fieldRenderer.FieldName = field.Name;
                // Copies the pipeline parameters and removes the editing-specific keys. Only the
                // remaining keys reach the renderer, joined as an &-separated string and
                // URL-decoded.
                var nameValueCollection = new NameValueCollection(args.Parameters);
                nameValueCollection.Remove(Constants.ClientFieldValueParameter);
                nameValueCollection.Remove("itemID");
                nameValueCollection.Remove("fieldID");
                nameValueCollection.Remove("field");
                nameValueCollection.Remove("controlID");
                nameValueCollection.Remove(Constants.ClientLanguageParameter);
                nameValueCollection.Remove(nameof(version));
                nameValueCollection.Remove("webeditparams");
                fieldRenderer.Parameters = HttpUtility.UrlDecode(StringUtil.NameValuesToString(nameValueCollection, "&"));
                fieldRenderer.DisableWebEditing = false;
                // The new link XML overrides the stored field value, so the render shows the
                // selection before it is saved.
                fieldRenderer.OverrideFieldValue(linkValue);
                return fieldRenderer.RenderField();
            }
        }
    }
}
