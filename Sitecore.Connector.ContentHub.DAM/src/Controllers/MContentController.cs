using System;
using System.Web.Mvc;
using Sitecore.Connector.ContentHub.DAM.ConsumptionTracking;
using Sitecore.Connector.ContentHub.DAM.Models;
using Sitecore.Connector.ContentHub.DAM.Pipelines.SiteId;
using Sitecore.Pipelines;
using Sitecore.Security.Accounts;
using Sitecore.Web.Http.Filters;

namespace Sitecore.Connector.ContentHub.DAM.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// MContent Controller
    /// </summary>
    public class MContentController : Controller
    {
        /// <summary>
        /// The settings.
        /// </summary>
        private static Settings _settings;

        /// <summary>
        /// The authentication details.
        /// </summary>
        internal readonly AuthenticationDetails _authDetails;

        /// <summary>
        /// The current user.
        /// </summary>
        private readonly User _currentUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="MContentController" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public MContentController(Settings settings)
        {
            // The settings field is static, so constructing a controller replaces the settings
            // seen by every instance.
            _settings = settings;
            _currentUser = Security.Accounts.User.Current;
            // Validation runs in the constructor, so a malformed instance or search page address
            // makes controller creation throw before any action runs.
            _authDetails = ValidateAuthenticationDetails();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MContentController" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="currentUser">The current user.</param>
        internal MContentController(Settings settings, User currentUser)
        {
            _settings = settings;
            _currentUser = currentUser;
            _authDetails = ValidateAuthenticationDetails();
        }

        /// <summary>
        /// Can Be Used to get the current SiteId.
        ///   e.g. Sitecore.Site.Website
        /// </summary>
        /// <returns>"Sitecore.Site" + current SiteId. Can return null.</returns>
        public ActionResult GetCurrentSiteId()
        {
            var args = new SiteIdPipelineArgs();
            CorePipeline.Run(_settings.StylelabsSiteIdPipeline, args);
            // A blank site id becomes null and is not prefixed. For a site id "Website", the
            // result is "Sitecore.Site.Website".
            var site = string.IsNullOrWhiteSpace(args.SiteId) ? null : Constants.SiteDefinition + "." + args.SiteId;
            // GET is allowed explicitly because MVC blocks JSON responses to GET requests by
            // default.
            return Json(new { site }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the authentication details configured for the connected M instance;
        ///   returns 401 if the current user is not authenticated
        /// </summary>
        /// <returns>The authentication details.</returns>
        public ActionResult GetAuthenticationDetails()
        {
            // The details are built at construction for every request. They are only returned to
            // authenticated users; everyone else gets a 401.
            if (_currentUser != null && _currentUser.IsAuthenticated)
            {
                return Json(_authDetails, JsonRequestBehavior.AllowGet);
            }

            return new HttpStatusCodeResult(401, "Unauthorized Access.");
        }

        /// <summary>
        /// Validates the authentication details from the settings.
        /// </summary>
        /// <returns>Validation for the configured instance.</returns>
        public AuthenticationDetails ValidateAuthenticationDetails()
        {
            // Both addresses must be well-formed absolute URIs. A relative path or an empty value
            // throws here instead of returning partial details.
            if (!Uri.IsWellFormedUriString(_settings.ContentHubInstance, UriKind.Absolute))
            {
                throw new InvalidOperationException("Invalid Content Hub instance '" + _settings.ContentHubInstance + "'.");
            }

            if (!Uri.IsWellFormedUriString(_settings.SearchPage, UriKind.Absolute))
            {
                throw new InvalidOperationException("Invalid Content Hub search page '" + _settings.SearchPage + "'.");
            }

            return new AuthenticationDetails
            {
                MInstance = _settings.ContentHubInstance.TrimEnd('/'),
                SearchPage = _settings.SearchPage,
                ExternalRedirectKey = _settings.ExternalRedirectKey,
                Active = true
            };
        }

        /// <summary>
        /// Tracks DAM  related Telemetries
        /// </summary>
        /// <param name="type">The asset type.</param>
        [HttpPost]
        [ValidateHttpAntiForgeryToken]
        public void TrackTelemetry(string type)
        {
            // A null or blank type records nothing. Matching is exact and case-sensitive, so
            // "image" or any other value is counted as a document.
            if (!string.IsNullOrWhiteSpace(type))
            {
                if (type.Equals("Image"))
                {
                    Telemetry.TrackDAMInsertImage();
                }
                else if (type.Equals("Video"))
                {
                    Telemetry.TrackDAMInsertVideo();
                }
                else
                {
                    Telemetry.TrackDAMInsertDocument();
                }
            }
        }
    }
}
