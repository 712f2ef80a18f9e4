/*
 * A renderField processor that takes over the output of Image fields whose XML points at a Content
 * Hub asset. Values without stylelabs-content-type, or with a non-empty mediaid, are left to the
 * default rendering. An image has the rendering parameters copied onto its XML element, minus the
 * excluded names, and that element becomes the markup. A video becomes a fixed-size video element.
 * Any other type becomes a download link labelled from a dictionary phrase in the current user's
 * client language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Sitecore.Collections;
using Sitecore.Connector.ContentHub.DAM.Helper;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.Pipelines.RenderField;
using Sitecore.Security.Accounts;

namespace Sitecore.Connector.ContentHub.DAM.Pipelines.RenderField
{
  public class GetMImageRenderField
  {
    // exclude these args from renderfield pipeline.
    // "Allowstrech" and "ignoreAspectRatio" args adds additional attributes. so this has been included in exclusion list
    private static readonly string[] _excludeParameterList =
    {
      "allowStretch",
      "ignoreAspectRatio",
      "width",
      "height",
      "scale",
      "maxWidth",
      "maxHeight",
      "thumbnail",
      "backgroundColor",
      "database",
      "language",
      "version"
    };

    // Read on each call, because one processor instance serves every request.
    private readonly Func<User> _currentUser;

    public GetMImageRenderField()
    {
      this._currentUser = () => User.Current;
    }
        
    /// <summary>
    /// Lets a caller supply the user instead of User.Current.
    /// </summary>
    internal GetMImageRenderField(User currentUser)
    {
      this._currentUser = () => currentUser;
    }

    /// <summary>
    /// Reads the "Phrase" field of a fixed item in the context database. It uses the user's
    /// ClientLanguage, and "en" when the user is null or the language is blank.
    /// </summary>
    public virtual Dictionary<string, string> GetLabels()
    {
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      Database database = Context.Database;
      Language language;
      User currentUser = this._currentUser();
      if (currentUser == null)
      {
        Language defaultLanguage = Sitecore.Data.Managers.LanguageManager.GetLanguage(Constants.EnglishLanguage);
        dictionary.Add(Constants.DownloadTextLabel, database.GetItem("{10061F77-8487-498D-8043-E6E6B952DE32}", defaultLanguage).Fields[Constants.PhraseTextField].Value);
        return dictionary;
      }
      else
      {
        language = Sitecore.Data.Managers.LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(currentUser.Profile.ClientLanguage) ? Constants.EnglishLanguage : currentUser.Profile.ClientLanguage);
        dictionary.Add(Constants.DownloadTextLabel, database.GetItem("{10061F77-8487-498D-8043-E6E6B952DE32}", language).Fields[Constants.PhraseTextField].Value);
        return dictionary;
      }
    }

    public void Process(RenderFieldArgs args)
    {
      string fieldValue = args.FieldValue;

      if (args.FieldTypeKey.ToLower() == "image" && !string.IsNullOrWhiteSpace(fieldValue))
      {
        // XElement.Parse throws if the field value is not well-formed XML.
        var xml = XElement.Parse(fieldValue);
        XAttribute contentType = xml.Attribute(Constants.StylelabsContentTypeAttribute);
        XAttribute mediaId = xml.Attribute(Constants.MediaIdAttribute);
        /* Process only Content Hub assets, not media library items. */
        if ((contentType == null) || (mediaId != null && !string.IsNullOrWhiteSpace(mediaId.Value)))
        {
          return;
        }

        switch (contentType.Value.ToLower())
        {
          case "image":
            {
              // For example, parameter class=hero is written as class="hero" on the element, while
              // width=200 is skipped.
              foreach (var key in args.Parameters.Keys)
              {
                if (!_excludeParameterList.Contains(key))
                {
                  xml.SetAttributeValue(key, args.Parameters[key]);
                }
              }

              // Only FirstPart is replaced, so the element's own attributes, including src, are
              // output as they are.
              args.Result.FirstPart = xml.ToString();
              return;
            }

          case "video":
            {
              XAttribute src = xml.Attribute(Constants.SourceAttribute);
              if (src != null)
              {
                // The src value is HTML-encoded before it goes inside the single-quoted attribute.
                args.Result.FirstPart = "<video width='320' height='240' controls='controls'><source src='" +
                                        WebUtility.HtmlEncode(src.Value) + "'></video>";
              }
            }
            break;

          default:
            {
              XAttribute src = xml.Attribute(Constants.SourceAttribute);
              if (src != null)
              {
                // GetLabels always adds DOWNLOAD_TEXT, so this lookup finds the phrase for the
                // link text.
                KeyValuePair<string, string> labelDownload = this.GetLabels().FirstOrDefault(x => x.Key == Constants.DownloadTextLabel);
                args.Result.FirstPart = "<a href='" + WebUtility.HtmlEncode(src.Value) + "'>" + labelDownload.Value + "</a>";
              }
            }
            break;
        }
      }
    }
  }
}
