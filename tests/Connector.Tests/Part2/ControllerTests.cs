/*
 * Drives the connect dialog controller and the picker's endpoints in-process. Each controller gets
 * a ControllerContext whose request carries only a form collection, its actions are called
 * directly, and the results are checked as view, JSON or status-code results. UserSwitcher decides
 * which account acts, covering admin, author, plain visitor and anonymous cases. The tests also
 * check telemetry counters and the command that opens the dialog.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using Sitecore;
using Sitecore.Connector.ContentHub.DAM;
using Sitecore.Connector.ContentHub.DAM.Controllers;
using Sitecore.Connector.ContentHub.DAM.Helper;
using Sitecore.Connector.ContentHub.DAM.Models;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.Nexus.Consumption;
using Sitecore.Security.Accounts;
using Sitecore.Shell.Framework.Commands;
using Xunit;

namespace Connector.Tests.Part2
{
    /// <summary>
    /// The connect dialog and the picker's endpoints, driven through MVC in-process.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so the host is made ready before each one.
        /// </summary>
        public ControllerTests()
        {
            TestHost.Ready();
        }

        /// <summary>
        /// Attaches a fake HTTP context whose request carries the given form, or an empty one when
        /// null, so actions that read Request.Form run without a web server.
        /// </summary>
        private static T Controller<T>(T controller, NameValueCollection form = null) where T : Controller
        {
            controller.ControllerContext = new ControllerContext(new Http(form ?? new NameValueCollection()), new RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// Asserts a view result under ~/Views/MContentHub/ with the given view name and returns
        /// its model.
        /// </summary>
        private static MContentHubConfigurationModel Model(ActionResult result, string view)
        {
            var viewResult = Assert.IsType<ViewResult>(result);
            Assert.Equal("~/Views/MContentHub/" + view, viewResult.ViewName);
            return (MContentHubConfigurationModel)viewResult.Model;
        }

        /// <summary>
        /// Builds the three posted fields under the names the Post action reads.
        /// </summary>
        private static NameValueCollection Form(string instance, string clientId, string searchPage) =>
            new NameValueCollection { ["m_instance"] = instance, ["client_id"] = clientId, ["search_page"] = searchPage };

        [Fact]
        public void ConnectShowsTheLabelsAndTheSavedDetails()
        {
            using (new UserSwitcher(User.FromName("sitecore\\admin", true)))
            {
                // The labels are read from messages, and no errors are shown to an admin.
                var model = Model(Controller(new MConnectorController()).Connect(), "Connect.cshtml");

                Assert.Equal("Content Hub instance", model.Messages["M_InstanceText"]);
                Assert.Equal("Save", model.Messages["M_SaveText"]);
                Assert.Empty(model.Errors);
            }
        }

        [Fact]
        public void AnAuthorsPostSavesTheDetailsThatConnectThenShows()
        {
            using (new UserSwitcher(User.FromName("sitecore\\author", true)))
            {
                // The instance is posted with a trailing slash and shown without one, so saving
                // trims it; a second controller proves the details were stored, not just echoed.
                var saved = Model(Controller(new MConnectorController(), Form("https://hub.example/", "picker", "https://hub.example/search")).Post(), "Connect.cshtml");
                var shown = Model(Controller(new MConnectorController()).Connect(), "Connect.cshtml").AuthenticationDetails;

                Assert.True(saved.SaveSuccessfull);
                Assert.Equal("https://hub.example", shown.MInstance);
                Assert.Equal("picker", shown.ClientId);
                Assert.Equal("https://hub.example/search", shown.SearchPage);
            }
        }

        [Fact]
        public void APostWithoutInstanceOrClientIdShowsTheRequiredFieldMessages()
        {
            using (new UserSwitcher(User.FromName("sitecore\\admin", true)))
            {
                // Instance and search page are both empty in the first post, giving two errors in
                // that order; the second post lacks only the client id.
                var noInstance = Model(Controller(new MConnectorController(), Form(string.Empty, "picker", string.Empty)).Post(), "Connect.cshtml");
                var noClientId = Model(Controller(new MConnectorController(), Form("https://hub.example", string.Empty, "https://hub.example/search")).Post(), "Connect.cshtml");

                Assert.Equal(new[] { "The Content Hub instance is required.", "The search page is required." }, noInstance.Errors);
                Assert.Equal(new[] { "The client id is required." }, noClientId.Errors);
                Assert.False(noInstance.SaveSuccessfull || noClientId.SaveSuccessfull);
            }
        }

        [Fact]
        public void APlainUsersPostGetsTheAdminOnlyMessageInTheirLanguage()
        {
            // The Danish version of the message is given a text and the visitor's client language
            // is Danish, so the error must come from that language version.
            var message = Database.GetDatabase("core").GetItem(MessageIds.MApiAdminOnlyText, Language.Parse("da"));
            message["Text"] = "Kun administratorer";
            var visitor = User.FromName("sitecore\\visitor", true);
            visitor.Profile.ClientLanguage = "da";
            using (new UserSwitcher(visitor))
            {
                var model = Model(Controller(new MConnectorController(), Form("https://hub.example", "picker", "x")).Post(), "Error.cshtml");

                Assert.Equal("Kun administratorer", model.Errors.Single());
                // The ConnectedM profile property stays empty, so nothing was saved for the
                // visitor.
                Assert.Equal(string.Empty, visitor.Profile.GetCustomProperty("ConnectedM"));
            }
        }

        [Fact]
        public void TheAuthenticationDetailsAreGivenToSignedInUsersOnly()
        {
            using (new UserSwitcher(User.FromName("sitecore\\author", true)))
            {
                // A signed-in author gets the configured instance, search page and redirect key as
                // JSON.
                var details = (AuthenticationDetails)Assert.IsType<JsonResult>(TestHost.Get<MContentController>().GetAuthenticationDetails()).Data;

                Assert.Equal("http://localhost", details.MInstance);
                Assert.Equal("http://localhost/en-us/asset-search", details.SearchPage);
                Assert.Equal("Sitecore", details.ExternalRedirectKey);
            }

            // A padded secret in the connection string keeps its '=' signs.
            Assert.Equal("c2VjcmV0==", "ClientId=a;ClientSecret=c2VjcmV0==;UserName=u;Password=p".ToConnectionDictionary().GetOAuthCredentials().ClientSecret);

            // Outside the switcher the call runs as the default user, who gets a 401.
            var anonymous = Assert.IsType<HttpStatusCodeResult>(TestHost.Get<MContentController>().GetAuthenticationDetails());
            Assert.Equal(401, anonymous.StatusCode);
        }

        [Fact]
        public void TheSiteIdIsTheContextSiteThroughItsPipeline()
        {
            // The site id is the context site, serialized as an object with a single "site"
            // property.
            var result = Assert.IsType<JsonResult>(TestHost.Get<MContentController>().GetCurrentSiteId());

            Assert.Equal("{\"site\":\"Sitecore.Site.website\"}", JsonConvert.SerializeObject(result.Data));
        }

        [Fact]
        public void TelemetryCountsImagesVideosAndDocuments()
        {
            // Sums every counter whose key starts with the asset prefix, the metric and "|", so
            // one metric's counter never matches another's.
            long Count(string metric) => TelemetryClient.Counters.Where(c => c.Key.StartsWith("Connectors.CH.DAM.Asset." + metric + "|")).Sum(c => c.Value);
            var before = new[] { Count("Image"), Count("Video"), Count("Document") };
            var controller = TestHost.Get<MContentController>();

            // Four calls must raise the three counters by one each: the exact-case names reach
            // their own counters, and only one of the lower-case and blank calls is counted, under
            // Document.
            controller.TrackTelemetry("Image");
            controller.TrackTelemetry("Video");
            controller.TrackTelemetry("image");
            controller.TrackTelemetry(" ");

            Assert.Equal(new[] { before[0] + 1, before[1] + 1, before[2] + 1 }, new[] { Count("Image"), Count("Video"), Count("Document") });
        }

        [Fact]
        public void TheConfigurationCommandOpensConnectInAModalDialog()
        {
            // The client page is cleared so the command's queued dialog is the only command found
            // afterwards.
            Context.ClientPage = null;

            CommandManager.GetCommand("contenthub:openconfiguration").Execute(new CommandContext());

            // Single() fails unless the command queues exactly one client command.
            var dialog = Context.ClientPage.Commands.Single();
            Assert.Equal("ShowModalDialog", dialog.Name);
            Assert.Equal("/api/sitecore/MConnector/Connect", dialog["url"]);
            Assert.Equal("Marketing Content Hub", dialog["header"]);
        }

        /// <summary>
        /// Only Request is overridden; other HttpContextBase members throw NotImplementedException,
        /// so actions that touch them fail in these tests.
        /// </summary>
        private class Http : HttpContextBase
        {
            private readonly Request _request;

            public Http(NameValueCollection form)
            {
                _request = new Request(form);
            }

            public override HttpRequestBase Request => _request;
        }

        /// <summary>
        /// Only Form is overridden; any other request member an action reads throws
        /// NotImplementedException.
        /// </summary>
        private class Request : HttpRequestBase
        {
            public Request(NameValueCollection form)
            {
                Form = form;
            }

            public override NameValueCollection Form { get; }
        }
    }
}
