/*
 * Extends the content editor's image field so that an image picked from the external asset library
 * can be stored and shown in place of a media-library item. The field's XML value is the shared
 * state. When it has stylelabs-content-type but no mediaid, DoRender draws a custom preview and
 * details pane, and LoadPostData does not read posted input. ShowProperties opens the image
 * properties dialog for any value with a content type. BrowseMImage is a two-phase client
 * pipeline: the first pass opens the picker dialog, and the postback clears the old value, writes
 * the returned attributes and calls MUpdate to refresh the browser. Every other case falls back to
 * the base image field.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Connector.ContentHub.DAM.Mapping;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.Pipelines;
using Sitecore.Pipelines.GetLookupSourceItems;
using Sitecore.Security.Accounts;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Text;
using Sitecore.Web;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.WebControls;
using Sitecore.Web.UI.XamlSharp;

namespace Sitecore.Connector.ContentHub.DAM.Link
{
    public class MImageControl : Sitecore.Shell.Applications.ContentEditor.Image
    {
        /// <summary>
        /// ResolveQuerySource parses this as an item ID. If it is missing or does not parse, query
        /// sources stay unresolved.
        /// </summary>
        public string ItemID { get; set; }

        public override string Source
        {
            get { return base.Source; }
            set
            {
                // A source that begins with query: (in any case) is replaced by the path of the
                // first item the query finds. Any other value, including null, passes through
                // unchanged.
                if (value != null && value.StartsWith(Constants.QuerySource, StringComparison.OrdinalIgnoreCase))
                {
                    base.Source = this.ResolveQuerySource(value);
                }
                else
                {
                    base.Source = value;
                }
            }
        }

        public override void HandleMessage(Message message)
        {
            // For an external image, Value can be empty while the XML still holds a content id and
            // src. Value is refilled from src before the base handler processes the clear.
            if (message.Name == Constants.ClearContentImageMessageAttribute && string.IsNullOrEmpty(this.Value) && (!string.IsNullOrEmpty(base.XmlValue.GetAttribute(Constants.StylelabsContentIdAttribute)) && !string.IsNullOrEmpty(base.XmlValue.GetAttribute(Constants.SourceAttribute))))
            {
                this.Value = base.XmlValue.GetAttribute(Constants.SourceAttribute);
            }

            base.HandleMessage(message);

            // Runs after the base handler, and only when both a content id and src are present, so
            // that the custom preview and details pane are redrawn.
            if (message.Name == Constants.RefreshContentImageMessageAttribute && (!string.IsNullOrEmpty(base.XmlValue.GetAttribute(Constants.StylelabsContentIdAttribute)) && !string.IsNullOrEmpty(base.XmlValue.GetAttribute(Constants.SourceAttribute))))
            {
                this.MUpdate();
            }
            // The open message is handled only when it is addressed to this control's ID. It
            // starts BrowseMImage as a client pipeline.
            if (message["id"] == this.ID && message.Name == Constants.OpenContentImageMessageAttribute)
            {
                Context.ClientPage.Start(this, Constants.BrowseContentHubImageMethodName);
            }
        }

        protected virtual string ResolveQuerySource(string value)
        {
            // Without a valid ItemID the lookup pipeline is never run, and the raw query text is
            // returned as the source.
            if (Sitecore.Data.ID.TryParse(this.ItemID, out var id))
            {
                var args = new GetLookupSourceItemsArgs
                {
                    Source = value,
                    Item = Context.ContentDatabase.GetItem(id)
                };

                CorePipeline.Run(Constants.GetLookupSourceItemsPipelineName, args);

                // Only the first resolved item's path is used. An empty result falls through and
                // returns the original query text.
                if (args.Result.Count > 0)
                {
                    return args.Result.ToArray().FirstOrDefault()?.Paths.Path;
                }
            }

            return value;
        }

        protected void BrowseMImage(ClientPipelineArgs args)
        {
            if (args.IsPostBack)
            {
                // A cancelled dialog, or one that returns the text undefined, leaves the field
                // untouched.
                if (!string.IsNullOrWhiteSpace(args.Result) && args.Result != Constants.UndefinedValue)
                {
                    // The old value is cleared first, so attributes of a previous image such as
                    // mediaid or size cannot carry over into the new one.
                    ClearImage();
                    // FieldAttribute.SetAttribute receives the fresh XmlValue's setter together
                    // with the dialog result, to fill in the new image's attributes.
                    FieldAttribute.SetAttribute(XmlValue.SetAttribute, args.Result);

                    MUpdate();

                    base.SetModified();

                    // Value is kept in step with the stored src once the preview has been
                    // refreshed.
                    this.Value = base.XmlValue.GetAttribute(Constants.SourceAttribute);
                    return;
                }
            }
            else
            {
                // First pass: opens the picker page as a modal dialog and suspends the pipeline
                // until the dialog returns.
                SheerResponse.ShowModalDialog(Constants.MAppModalDialogUrl, Constants.MAppModalDialogWidth2, Constants.MAppModalDialogHeight2, string.Empty, true);
                args.WaitForPostBack();
            }
        }

        protected void ShowProperties(ClientPipelineArgs args)
        {
            // Only images marked with stylelabs-content-type take this path. All others use the
            // base properties dialog.
            string styleLabsContentTypeValue = base.XmlValue.GetAttribute(Constants.StylelabsContentTypeAttribute);
            if (!string.IsNullOrWhiteSpace(styleLabsContentTypeValue))
            {
                if (!args.IsPostBack)
                {
                    var url = FileUtil.MakePath("/sitecore/shell",
                        ControlManager.GetControlUrl(new ControlName(Constants.SitecoreImagePropertiesControlName)));

                    var urlString = new UrlString(url);
                    // The same fixed ID goes into the URL and into the mediaid attribute of a copy
                    // of the current XML. The field's own XmlValue is not changed here.
                    urlString.Add("id", Constants.RandomGuid);

                    var urlHandle = new UrlHandle();

                    var xmlValue = new XmlValue(XmlValue.ToString(), Constants.XmlImageRoot);
                    xmlValue.SetAttribute(Constants.MediaIdAttribute, Constants.RandomGuid);

                    // The XML reaches the dialog through a UrlHandle attached to the URL rather
                    // than through the query string itself.
                    urlHandle[Constants.XmlValueUrlHandle] = xmlValue.ToString();
                    urlHandle.Add(urlString);
                    SheerResponse.ShowModalDialog(urlString.ToString(), true);

                    args.WaitForPostBack();
                }
                else
                {
                    if (args.HasResult)
                    {
                        // Only alt, height, width, vspace and hspace are copied back, so the fixed
                        // mediaid placed in the dialog's copy never reaches the stored value.
                        var tempResult = new XmlValue(args.Result, Constants.XmlImageRoot);
                        var alt = tempResult.GetAttribute(Constants.AltAttribute);
                        var height = tempResult.GetAttribute("height");
                        var width = tempResult.GetAttribute("width");
                        var vSpace = tempResult.GetAttribute(Constants.VSpaceAttribute);
                        var hSpace = tempResult.GetAttribute(Constants.HSpaceAttribute);

                        base.XmlValue.SetAttribute(Constants.AltAttribute, alt);
                        base.XmlValue.SetAttribute("height", height);
                        base.XmlValue.SetAttribute("width", width);
                        base.XmlValue.SetAttribute(Constants.VSpaceAttribute, vSpace);
                        base.XmlValue.SetAttribute(Constants.HSpaceAttribute, hSpace);

                        // Marks the field modified, then redraws the preview and details in the
                        // browser from the updated attributes.
                        base.SetModified();
                        MUpdate();
                    }
                }
            }
            else
            {
                base.ShowProperties(args);
            }
        }

        /// <summary>
        /// Builds the details pane HTML. Dimensions show only when both width and height are
        /// non-blank: width 640 and height 480 give "Dimensions: 640 x 480", and either one missing
        /// gives "Dimensions: Unknown". A blank alt gives a warning line instead of the text.
        /// Values are HTML-encoded because the result is inserted as markup.
        /// </summary>
        protected string GetDetails()
        {
            var stringBuilder = new System.Text.StringBuilder();
            var width = base.XmlValue.GetAttribute("width");
            var height = base.XmlValue.GetAttribute("height");
            if (!string.IsNullOrWhiteSpace(width) && !string.IsNullOrWhiteSpace(height))
            {
                stringBuilder.Append($"Dimensions: {HttpUtility.HtmlEncode(width) + " x " + HttpUtility.HtmlEncode(height) + " </br>"}");
            }
            else
            {
                stringBuilder.Append($"Dimensions: {"Unknown </br>"}");
            }
            string alt = base.XmlValue.GetAttribute(Constants.AltAttribute);
            if (!string.IsNullOrWhiteSpace(alt))
            {
                stringBuilder.Append($"Alternate Text: \"{HttpUtility.HtmlEncode(alt ?? "")}\" </br>");
            }
            else
            {
                stringBuilder.Append("Warning: Alternate Text is missing. </br>");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Updates the browser without a full rerender. The element with id ID_image gets the
        /// thumbnail URL, encoded for a JavaScript string literal, the details pane gets GetDetails
        /// output, and the editor's validators are started again.
        /// </summary>
        protected void MUpdate()
        {
            var thumbnailSrc = base.XmlValue.GetAttribute(Constants.ThumbnailSourceAttribute);

            SheerResponse.Eval("$('" + ID + "_image').src = \"" + HttpUtility.JavaScriptStringEncode(thumbnailSrc) + "\"");
            SheerResponse.SetInnerHtml(ID + "_details", GetDetails());
            SheerResponse.Eval("scContent.startValidators()");
        }

        protected override void DoRender(HtmlTextWriter output)
        {
            // Custom rendering applies only when a content type is set and there is no mediaid.
            // Anything else renders as a normal media image.
            if (!string.IsNullOrWhiteSpace(base.XmlValue.GetAttribute(Constants.StylelabsContentTypeAttribute)) && string.IsNullOrWhiteSpace(base.XmlValue.GetAttribute(Constants.MediaIdAttribute)))
            {
                var db = Database.GetDatabase(Constants.CoreDatabase);
                var contextUser = User.Current;
                var language = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(contextUser.Profile.ClientLanguage) ? Constants.EnglishLanguage : contextUser.Profile.ClientLanguage);
                // The preview's alt text is the Phrase field of a fixed core-database item, read
                // in the user's client language, or in en when none is set.
                string alternateText = db.GetItem("{942F58B5-1AE5-41EC-91CA-37A6514906EC}", language)[Constants.PhraseTextField];

                // Value is set to src before the input and its control attributes are written.
                this.Value = base.XmlValue.GetAttribute(Constants.SourceAttribute);
                base.SetWidthAndHeightStyle();

                output.Write("<input" + base.ControlAttributes + ">");
                this.RenderChildren(output);
                string srcAttribute = " src=\"" + HttpUtility.HtmlAttributeEncode(base.XmlValue.GetAttribute(Constants.ThumbnailSourceAttribute)) + "\"";
                string altAttribute = base.XmlValue.GetAttribute(Constants.AltAttribute) == null ? string.Empty : " alt=\"" + HttpUtility.HtmlAttributeEncode(base.XmlValue.GetAttribute(Constants.AltAttribute)) + "\"";
                // The ID_image and ID_details ids are the same elements that MUpdate later
                // targets.
                string idAttribute = " id=\"" + this.ID + "_image\"";
                output.Write("<div id=\"" + this.ID + "_pane\" class=\"scContentControlImagePane\">");
                // Clicking the preview raises this control's Browse client event.
                string clientEvent = Context.ClientPage.GetClientEvent(this.ID + ".Browse");
                output.Write("<div class=\"scContentControlImageImage\" onclick=\"" + clientEvent + "\">");
                output.Write("<iframe" + idAttribute + srcAttribute + altAttribute + " frameborder=\"0\" marginwidth=\"0\" marginheight=\"0\" width=\"100%\" height=\"128\" allowtransparency=\"allowtransparency\"></iframe>");
                // The iframe's document is written from script so the thumbnail shows inside it.
                // Values are HTML-attribute-encoded and then JavaScript-encoded, because they sit
                // in an attribute inside a single-quoted script string.
                output.Write($"<script> $('{this.ID}_image').contentWindow.document.open(); $('{this.ID}_image').contentWindow.document.write('<img src=\"{ HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlAttributeEncode(base.XmlValue.GetAttribute(Constants.ThumbnailSourceAttribute)))}\" alt=\"{HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlAttributeEncode(alternateText))}\" />');  $('{this.ID}_image').contentWindow.document.close();</script>");
                output.Write("</div>");
                output.Write("<div id=\"" + this.ID + "_details\" class=\"scContentControlImageDetails\">");

                string details = GetDetails();
                output.Write(details);
                output.Write("</div>");
                output.Write("</div>");
            }
            else
            {
                base.DoRender(output);
            }
        }

        protected override bool LoadPostData(string value)
        {
            // For an external image without mediaid the posted value is not read and true is
            // returned, so the stored XML is kept as it is.
            if (!string.IsNullOrWhiteSpace(base.XmlValue.GetAttribute(Constants.StylelabsContentTypeAttribute)) && string.IsNullOrWhiteSpace(base.XmlValue.GetAttribute(Constants.MediaIdAttribute)))
                return true;
            else
                return base.LoadPostData(value);
        }

        private void ClearImage()
        {
            // A disabled control is left unchanged.
            if (this.Disabled)
            {
                return;
            }
            // Only a non-empty value marks the field modified. Clearing an already empty field is
            // not treated as a change.
            if (this.Value.Length > 0)
            {
                base.SetModified();
            }

            // Replaces the XML with an empty image element, dropping every attribute, and then
            // updates the control.
            base.XmlValue = new XmlValue(string.Empty, Constants.XmlImageRoot);
            this.Value = string.Empty;

            base.Update();
        }
    }
}
