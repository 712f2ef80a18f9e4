// Host stand-in: field rendering (FieldRenderer runs the renderField pipeline, whose first processor
// is the host's own renderer of media images and links), the web application (start, the api
// route, controllers from the service container) and the antiforgery check of the JSON endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.Pipelines;
using Sitecore.Pipelines.RenderField;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Xml.Xsl;

namespace Sitecore.Web.UI.WebControls
{
    public class FieldRenderer : IDisposable
    {
        private string _overrideValue;

        public Item Item { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// Rendering parameters as a query string: "a=b&amp;c=d".
        /// </summary>
        public string Parameters { get; set; }

        public bool DisableWebEditing { get; set; }

        public void OverrideFieldValue(string value) => _overrideValue = value;

        public RenderFieldResult RenderField()
        {
            var field = Item?.Fields[FieldName];
            var args = new RenderFieldArgs
            {
                Item = Item,
                FieldName = FieldName,
                FieldValue = _overrideValue ?? field?.Value ?? string.Empty,
                FieldTypeKey = field?.TypeKey ?? string.Empty
            };
            foreach (var pair in (Parameters ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                args.Parameters[equals < 0 ? pair : pair.Substring(0, equals)] = equals < 0 ? string.Empty : pair.Substring(equals + 1);
            }

            CorePipeline.Run("renderField", args);
            return args.Result;
        }

        public void Dispose()
        {
        }
    }
}

namespace Sitecore.Pipelines.RenderField
{
    /// <summary>
    /// The host's own renderer, first in renderField: an image field with a mediaid becomes an
    /// &lt;img&gt;, a general link with a url an &lt;a href&gt;, any other field its value.
    /// </summary>
    public class RenderHostField
    {
        public void Process(RenderFieldArgs args)
        {
            var value = args.FieldValue ?? string.Empty;
            switch ((args.FieldTypeKey ?? string.Empty).ToLowerInvariant())
            {
                case "image":
                    var image = new XmlValue(value, "image");
                    var mediaId = image.GetAttribute("mediaid");
                    if (mediaId.Length == 0)
                    {
                        args.Result.FirstPart = string.Empty;
                        break;
                    }

                    var attributes = new Dictionary<string, string> { ["src"] = Image.MediaUrl(mediaId) };
                    foreach (var name in new[] { "alt", "width", "height", "hspace", "vspace" }.Where(n => image.GetAttribute(n).Length > 0))
                    {
                        attributes[name] = image.GetAttribute(name);
                    }

                    foreach (var name in new[] { "alt", "width", "height", "class" }.Where(n => !string.IsNullOrEmpty(args.Parameters[n])))
                    {
                        attributes[name] = args.Parameters[name];
                    }

                    args.Result.FirstPart = "<img" + Attributes(attributes) + " />";
                    break;
                case "general link":
                case "link":
                    var link = new XmlValue(value, "link");
                    var url = link.GetAttribute("url");
                    var text = link.GetAttribute("text");
                    var linkAttributes = new Dictionary<string, string> { ["href"] = url };
                    foreach (var name in new[] { "target", "class", "title" }.Where(n => link.GetAttribute(n).Length > 0))
                    {
                        linkAttributes[name] = link.GetAttribute(name);
                    }

                    args.Result.FirstPart = url.Length == 0 ? string.Empty
                        : "<a" + Attributes(linkAttributes) + ">" + HttpUtility.HtmlEncode(text.Length > 0 ? text : url) + "</a>";
                    break;
                default:
                    args.Result.FirstPart = value;
                    break;
            }
        }

        private static string Attributes(Dictionary<string, string> attributes) =>
            string.Concat(attributes.Select(a => " " + a.Key + "=\"" + HttpUtility.HtmlAttributeEncode(a.Value) + "\""));
    }
}

namespace Sitecore.Web
{
    /// <summary>
    /// Stand-in API: the web application (Global.asax: Inherits="Sitecore.Web.Application"). Its
    /// start starts the host on the web root, maps api/sitecore/{controller}/{action} and creates
    /// controllers from the service container, else as MVC does. The current user of a request is
    /// its basic-auth user name (see User.Current).
    /// </summary>
    public class Application : HttpApplication
    {
        public void Application_Start()
        {
            Host.Start(Server.MapPath("~"));
            RouteTable.Routes.MapRoute("sitecore-api", "api/sitecore/{controller}/{action}");
            ControllerBuilder.Current.SetControllerFactory(new ServiceControllerFactory());
        }
    }

    public class ServiceControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType) =>
            (controllerType == null ? null : ServiceLocator.ServiceProvider?.GetService(controllerType) as IController)
            ?? base.GetControllerInstance(requestContext, controllerType);
    }
}

namespace Sitecore.Web.Http.Filters
{
    /// <summary>
    /// Checks the antiforgery cookie against the token in the __RequestVerificationToken header or
    /// form field; a failed check answers 403.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ValidateHttpAntiForgeryToken : FilterAttribute, IAuthorizationFilter
    {
        private const string TokenName = "__RequestVerificationToken";

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var request = filterContext.HttpContext.Request;
            try
            {
                AntiForgery.Validate(request.Cookies[AntiForgeryConfig.CookieName]?.Value, request.Headers[TokenName] ?? request.Form[TokenName]);
            }
            catch (HttpAntiForgeryException ex)
            {
                filterContext.Result = new HttpStatusCodeResult(403, ex.Message);
            }
        }
    }
}
