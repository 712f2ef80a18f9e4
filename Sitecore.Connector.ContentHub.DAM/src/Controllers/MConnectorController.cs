/*
 * Serves a form for storing a user's Content Hub connection details and saves what they submit to
 * that user's profile. Connect builds a model from the profile's stored JSON and localized labels,
 * then renders the connect view. Post checks the user's role, validates the form fields and writes
 * the details as JSON under the ConnectedM custom property. GetAuthenticationDetails reads that
 * same property back, so both sides depend on one serialized AuthenticationDetails format. Labels
 * come from core database items, resolved in the user's client language or in English.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Newtonsoft.Json;
using Sitecore.Connector.ContentHub.DAM.Models;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Security.Accounts;

namespace Sitecore.Connector.ContentHub.DAM.Controllers
{
    /// <inheritdoc cref="Controller" />
    /// <summary>
    /// MConnector Controller
    /// </summary>
    [Obsolete("Deprecated in Sitecore Connect for Content Hub 5.0.0 and will be removed in future releases.")]
    public class MConnectorController : Controller
    {
        /// <summary>
        /// The user whose role and profile drive every action; it is set once, at construction.
        /// </summary>
        private readonly User _currentUser;

        public MConnectorController()
        {
            _currentUser = Security.Accounts.User.Current;
        }

        /// <summary>
        /// Takes the user directly instead of reading the ambient current user.
        /// </summary>
        internal MConnectorController(User currentUser)
        {
            _currentUser = currentUser;
        }

        /// <summary>
        /// Launches a viewing for connecting to a M Instance
        /// </summary>
        /// <returns>An ActionResult HttpResponse containing a view that allows the user to connect to a M Instance.</returns>
        [HttpGet]
        public ActionResult Connect()
        {
            // The model carries any previously saved details, plus localized labels for the view.
            var model = new MContentHubConfigurationModel
            {
                AuthenticationDetails = GetAuthenticationDetails(),
                Messages = GetLabels()
            };

            return View("~/Views/MContentHub/Connect.cshtml", model);
        }

        /// <summary>
        /// Posts the authentication information to be used to connect to a M Instance
        /// </summary>
        /// <returns>An ActionResult HttpResponse containing a view that lets the user know whether the information was posted successfully.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Post()
        {
            var model = new MContentHubConfigurationModel
            {
                Messages = GetLabels()
            };

            // Only administrators or members of the sitecore\author role get past this check, and
            // a null user is turned away before any form field is read. For a null user the labels
            // hold only the admin-only text, which is the one key used here.
            if (_currentUser == null || !(_currentUser.IsAdministrator || _currentUser.IsInRole(Constants.SitecoreAuthorUser)))
            {
                model.Errors.Add(model.Messages[Constants.AdminOnlyTextMessage]);
                return View("~/Views/MContentHub/Error.cshtml", model);
            }

            var authenticationDetails = new AuthenticationDetails
            {
                MInstance = Request.Form.Get(Constants.RequestFormContentHubInstance).Trim('/'),
                ClientId = Request.Form.Get(Constants.RequestFormClientId),
                SearchPage = Request.Form.Get(Constants.RequestFormSearchPage),
                Active = true
            };
            // The details are attached before validation, so a rejected form is shown again with
            // what was entered.
            model.AuthenticationDetails = authenticationDetails;

            // A missing search page is reported only when the instance or client id is also
            // missing; a missing search page on its own does not stop the save.
            if (string.IsNullOrEmpty(Request.Form.Get(Constants.RequestFormContentHubInstance)) ||
                string.IsNullOrEmpty(Request.Form.Get(Constants.RequestFormClientId)))
            {
                if (string.IsNullOrEmpty(Request.Form.Get(Constants.RequestFormContentHubInstance)))
                {
                    model.Errors.Add(model.Messages[Constants.InstanceRequiredTextMessage]);
                }

                if (string.IsNullOrEmpty(Request.Form.Get(Constants.RequestFormSearchPage)))
                {
                    model.Errors.Add(model.Messages[Constants.SearchPageRequiredTextMessage]);
                }

                if (string.IsNullOrEmpty(Request.Form.Get(Constants.RequestFormClientId)))
                {
                    model.Errors.Add(model.Messages[Constants.ClientIdRequiredTextMessage]);
                }

                return View("~/Views/MContentHub/Connect.cshtml", model);
            }

            // The account is looked up again by its domain-qualified name; if that returns null,
            // nothing is saved and SaveSuccessfull stays unset.
            var user = Security.Accounts.User.FromName(_currentUser.Domain + "\\" + _currentUser.LocalName, true);
            if (user != null)
            {
                // The details are stored as JSON under the same custom property that
                // GetAuthenticationDetails deserializes.
                user.Profile.SetCustomProperty(Constants.ConnectedMProperty, JsonConvert.SerializeObject(authenticationDetails));
                user.Profile.Save();
                ViewBag.Success = true;
                model.SaveSuccessfull = true;
            }

            return View("~/Views/MContentHub/Connect.cshtml", model);
        }

        /// <summary>
        /// Gets the current user's MProject security token and M Instance
        /// Returns an <see cref="AuthenticationDetails"/> stored on a user profile if they are connected to a Content Hub instance.
        /// Otherwise, initialize a new <see cref="AuthenticationDetails"/> and leave its properties blank.
        /// <returns><see cref="AuthenticationDetails"/>.</returns>
        /// </summary>
        public virtual AuthenticationDetails GetAuthenticationDetails()
        {
            // An empty or whitespace property gives a blank details object instead of being
            // deserialized; otherwise the property is read a second time and parsed.
            return string.IsNullOrWhiteSpace(_currentUser.Profile.GetCustomProperty(Constants.ConnectedMProperty)) ? new AuthenticationDetails() : JsonConvert.DeserializeObject<AuthenticationDetails>(_currentUser.Profile.GetCustomProperty(Constants.ConnectedMProperty));
        }

        /// <summary>
        /// Gets the labels from Sitecore core database.
        /// </summary>
        /// <returns>A dictionary of messages labels.</returns>
        private Dictionary<string, string> GetLabels()
        {
            var labels = new Dictionary<string, string>();
            var coreDatabase = Database.GetDatabase(Constants.CoreDatabase);

            // A null user gets only the admin-only message, in English, which is all Post needs
            // before it rejects the request.
            if (_currentUser == null)
            {
                var defaultLanguage = LanguageManager.GetLanguage(Constants.EnglishLanguage);
                labels.Add(Constants.AdminOnlyTextMessage, coreDatabase.GetItem(MessageIds.MApiAdminOnlyText, defaultLanguage)[Constants.LocalizationTextField]);
                return labels;
            }

            // Falls back to English when the profile has no client language; an empty
            // ClientLanguage, for example, loads every label in "en".
            var language = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(_currentUser.Profile.ClientLanguage) ? Constants.EnglishLanguage : _currentUser.Profile.ClientLanguage);
            labels.Add(Constants.AdminOnlyTextMessage, coreDatabase.GetItem(MessageIds.MApiAdminOnlyText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.InstanceRequiredTextMessage, coreDatabase.GetItem(MessageIds.MInstanceRequiredText, language)[Constants.LocalizationTextField]);
            // This label is looked up by an id written inline, not taken from MessageIds.
            labels.Add(Constants.SearchPageRequiredTextMessage, coreDatabase.GetItem("{9752557B-F98D-42D8-A46D-411A0AF749EF}", language)[Constants.LocalizationTextField]);
            labels.Add(Constants.ClientIdRequiredTextMessage, coreDatabase.GetItem(MessageIds.MApiClientIdRequiredText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.InstanceTextMessage, coreDatabase.GetItem(MessageIds.MInstanceText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.ClientIdTextMessage, coreDatabase.GetItem(MessageIds.MApiClientIdText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.SearchPageTextMessage, coreDatabase.GetItem(MessageIds.MApiSearchPageText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.SavedTextMessage, coreDatabase.GetItem(MessageIds.MApiSavedText, language)[Constants.LocalizationTextField]);
            labels.Add(Constants.SaveTextMessage, coreDatabase.GetItem(MessageIds.MApiSaveText, language)[Constants.LocalizationTextField]);

            return labels;
        }
    }
}
