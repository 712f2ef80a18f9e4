/*
 * Tests of the hub image and link fields: the image control's picker round trip, its properties
 * dialog and other message branches, the link command, the field renderer's output for images,
 * videos and other files, and the alt-text validator. The constructor makes sure the shared host
 * is running before any test touches Sitecore. Several tests add a fresh post under Blogs whose
 * template comes from the item the connector built for entity 1001. Several set Context.ClientPage
 * to null first, so the commands they assert are only those sent by the step under test.
 */
using System.Linq;
using Sitecore;
using Sitecore.Connector.ContentHub.DAM.Link;
using Sitecore.Connector.ContentHub.DAM.Validators;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Validators;
using Sitecore.Globalization;
using Sitecore.Security.Accounts;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.WebControls;
using Xunit;

namespace Connector.Tests.Part2
{
    /// <summary>
    /// Image and link fields from the hub, as the content editor and the renderer use them.
    /// </summary>
    public class FieldTests
    {
        public FieldTests()
        {
            // Ready has an empty body, but calling it runs TestHost's static constructor, which
            // starts the host, before this test class uses Sitecore.
            TestHost.Ready();
        }

        /// <summary>
        /// The JSON the picker dialog posts back in these tests; the first test expects its width
        /// and height to appear as "Dimensions: 1024 x 768".
        /// </summary>
        private const string Picked = "{\"id\":\"4001\",\"source\":\"http://localhost/beach.jpg\",\"thumbnail\":\"http://localhost/beach-small.jpg\","
            + "\"alternative\":\"A beach\",\"file_type\":\"Image\",\"height\":\"768\",\"width\":\"1024\",\"selected_asset_id\":\"4001\"}";

        /// <summary>
        /// The folder whose child items map hub attributes to attributes on the image XML; the
        /// first test adds mappings to it.
        /// </summary>
        private static readonly ID ImageMappings = new ID("{D7DA24B1-1B31-4609-980F-521704F963A8}");

        /// <summary>
        /// Each call adds another sibling named "post" under Blogs, using the template of the item
        /// imported for entity 1001; the import goes through the bus, so each call can wait up to
        /// Import's timeout.
        /// </summary>
        private static Item NewPost() => TestHost.Master.GetItem("/sitecore/content/Home/Blogs")
            .Add("post", new TemplateID(TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]).TemplateID));

        private static Item Mapping(ID folder, string contentHubAttribute, string sitecoreAttribute)
        {
            // An existing child with the same Sitecore Attribute is reused, otherwise one is
            // created from the mapping template; either way both fields are written below, so a
            // reused mapping gets the new Content Hub Attribute.
            var mapping = TestHost.Master.GetItem(folder).Children.FirstOrDefault(c => c["Sitecore Attribute"] == sitecoreAttribute)
                ?? TestHost.Master.GetItem(folder).Add(sitecoreAttribute, new TemplateID(new ID("{EF22254B-D77D-4EE9-9053-6931549D21F9}")));
            mapping["Content Hub Attribute"] = contentHubAttribute;
            mapping["Sitecore Attribute"] = sitecoreAttribute;
            return mapping;
        }

        [Fact]
        public void ThePickedImageBecomesTheFieldsXmlWithTheMappedAttributes()
        {
            // Two mappings: a plain attribute to title and a nested property path to data-width,
            // which the test expects as "beach.jpg" and "1024".
            Mapping(ImageMappings, "FileName", "title");
            Mapping(ImageMappings, "FileProperties.properties.width", "data-width");
            Context.ClientPage = null;
            var control = new MImageControl { ID = "IMG1" };

            // The message's id must match the control's ID; the only command sent opens the picker
            // app, and PostBack then delivers Picked as the dialog's result.
            control.HandleMessage(new Message("m_contentimage:open") { Arguments = { ["id"] = "IMG1" } });
            Assert.Equal("/sitecore/shell/client/Applications/MApp", Context.ClientPage.Commands.Single()["url"]);
            Context.ClientPage.PostBack(Picked);

            var xml = control.XmlValue;
            Assert.Equal("4001", xml.GetAttribute("stylelabs-content-id"));
            Assert.Equal("Image", xml.GetAttribute("stylelabs-content-type"));
            Assert.Equal("http://localhost/beach.jpg", xml.GetAttribute("src"));
            Assert.Equal("http://localhost/beach-small.jpg", xml.GetAttribute("thumbnailsrc"));
            Assert.Equal("A beach", xml.GetAttribute("alt"));
            Assert.Equal("beach.jpg", xml.GetAttribute("title"));
            Assert.Equal("1024", xml.GetAttribute("data-width"));
            // Value holds the source URL, while the full attributes live in XmlValue.
            Assert.Equal("http://localhost/beach.jpg", control.Value);
            Assert.Contains(Context.ClientPage.Commands, c => c.Name == "SetInnerHtml" && c["html"].StartsWith("Dimensions: 1024 x 768"));
            // The preview iframe's id is the control ID plus "_image" and shows the thumbnail, not
            // the full source.
            Assert.Contains("<iframe id=\"IMG1_image\" src=\"http://localhost/beach-small.jpg\"", control.Render());

            // A picked key that differs from the mapping only in case is used as picked.
            var picked = new MImageControl { ID = "IMG5" };
            picked.HandleMessage(new Message("m_contentimage:open") { Arguments = { ["id"] = "IMG5" } });
            // Picked has a single closing brace, at its end, so Replace appends exactly one extra
            // key.
            Context.ClientPage.PostBack(Picked.Replace("}", ",\"filename\":\"picked.jpg\"}"));
            Assert.Equal("picked.jpg", picked.XmlValue.GetAttribute("title"));
        }

        [Fact]
        public void ThePropertiesDialogCopiesAltSizeAndSpacingBack()
        {
            var control = new MImageControl { ID = "IMG2", XmlValue = new XmlValue("<image stylelabs-content-type=\"Image\" src=\"s\" alt=\"old\" />", "image") };
            Context.ClientPage = null;

            control.HandleMessage(new Message("contentimage:properties"));
            // The dialog's result carries a mediaid as well as the edited values.
            Context.ClientPage.PostBack("<image mediaid=\"{11111111-1111-1111-1111-111111111111}\" alt=\"new\" width=\"10\" height=\"20\" vspace=\"1\" hspace=\"2\" />");

            // Alt is replaced in place and height, width, vspace and hspace are appended in that
            // order, while the posted mediaid is not copied and the content type and src stay.
            Assert.Equal("<image stylelabs-content-type=\"Image\" src=\"s\" alt=\"new\" height=\"20\" width=\"10\" vspace=\"1\" hspace=\"2\" />", control.XmlValue.ToString());
            Assert.True(control.IsModified);
        }

        [Fact]
        public void ImageControlBranches()
        {
            var media = new MImageControl { ID = "IMG3", XmlValue = new XmlValue("<image mediaid=\"{8C46F7FC-F131-45CB-B266-0D5A818D378B}\" />", "image") };
            // An image with only a mediaid and no hub attributes renders without the iframe
            // preview.
            Assert.DoesNotContain("iframe", media.Render());

            var hub = new MImageControl { ID = "IMG4", XmlValue = new XmlValue("<image stylelabs-content-id=\"4001\" stylelabs-content-type=\"Image\" src=\"s\" />", "image") };
            Context.ClientPage = null;
            hub.HandleMessage(new Message("contentimage:refresh"));
            // Refreshing a hub image that has no alt attribute puts a missing-alt warning into the
            // details HTML.
            Assert.Contains(Context.ClientPage.Commands, c => c.Name == "SetInnerHtml" && c["html"].Contains("Alternate Text is missing"));
            hub.HandleMessage(new Message("contentimage:clear"));
            // After clear, src reads as empty.
            Assert.Equal(string.Empty, hub.XmlValue.GetAttribute("src"));

            var post = NewPost();
            var control = new MImageControl { ItemID = post.ID.ToString() };
            // The database must be set before Source is assigned, because the query is resolved on
            // assignment from the item in ItemID: "../.." goes from the post to Blogs to Home.
            Context.Database = TestHost.Master;
            control.Source = "query:../..";
            Assert.Equal("/sitecore/content/Home", control.Source);
        }

        [Fact]
        public void TheLinkCommandWritesAnExternalLinkAndItsRendering()
        {
            var post = NewPost();
            var command = CommandManager.GetCommand("contentlink:damlink");
            var context = new CommandContext(post);
            context.Parameters["itemid"] = post.ID.ToString();
            context.Parameters["language"] = "en";
            context.Parameters["version"] = "1";
            context.Parameters["fieldid"] = post.Fields["Link"].ID.ToString();
            context.Parameters["controlid"] = "LINK1";
            Context.ClientPage = null;

            command.Execute(context);
            Context.ClientPage.PostBack(Picked);

            // The first command is the one opening the picker; the next three are the rendered
            // HTML, the raw link XML and the script that refreshes the field.
            var sent = Context.ClientPage.Commands.Skip(1).ToList();
            Assert.Equal("<a href=\"http://localhost/beach.jpg\">A beach</a>", sent[0]["value"]);
            // The link text comes from the asset's alternative text and the link is typed
            // external.
            Assert.Equal("<link stylelabs-content-id=\"4001\" url=\"http://localhost/beach.jpg\" text=\"A beach\" stylelabs-content-type=\"Image\" linktype=\"external\" />", sent[1]["value"]);
            Assert.Equal("scSetHtmlValue('LINK1')", sent[2]["script"]);
        }

        [Fact]
        public void TheRendererWritesHubImagesVideosAndDownloads()
        {
            var post = NewPost();
            Context.Database = TestHost.Master;
            // Each call writes the raw XML into the post's Image field and renders it with the
            // given parameters.
            string Render(string value, string parameters = "")
            {
                post["Image"] = value;
                using (var renderer = new FieldRenderer { Item = post, FieldName = "Image", Parameters = parameters })
                {
                    return renderer.RenderField().ToString();
                }
            }

            // The class parameter is added to the output, but no width attribute appears.
            Assert.Equal("<image stylelabs-content-type=\"Image\" src=\"http://localhost/beach.jpg\" class=\"hero\" />",
                Render("<image stylelabs-content-type=\"Image\" src=\"http://localhost/beach.jpg\" />", "class=hero&width=200"));
            // A Video type gives a fixed 320 by 240 video tag instead of an image.
            Assert.Equal("<video width='320' height='240' controls='controls'><source src='http://localhost/a.mp4'></video>",
                Render("<image stylelabs-content-type=\"Video\" src=\"http://localhost/a.mp4\" />"));
            // Any other type gives a download link whose text is a dictionary phrase.
            Assert.Equal("<a href='http://localhost/a.pdf'>Download</a>", Render("<image stylelabs-content-type=\"Other\" src=\"http://localhost/a.pdf\" />"));
            // Setting the Danish phrase on this item changes the link text once the user's client
            // language is Danish.
            TestHost.Master.GetItem("{10061F77-8487-498D-8043-E6E6B952DE32}", Language.Parse("da"))["Phrase"] = "Hent";
            var visitor = User.FromName("sitecore\\visitor", true);
            visitor.Profile.ClientLanguage = "da";
            using (new UserSwitcher(visitor))
            {
                Assert.Equal("<a href='http://localhost/a.pdf'>Hent</a>", Render("<image stylelabs-content-type=\"Other\" src=\"http://localhost/a.pdf\" />"));
            }

            // An image with a mediaid falls back to the standard media rendering even when it has
            // a hub content type.
            Assert.StartsWith("<img src=\"/media/", Render("<image stylelabs-content-type=\"Image\" mediaid=\"{8C46F7FC-F131-45CB-B266-0D5A818D378B}\" />"));
        }

        [Fact]
        public void TheAltValidatorFailsHubImagesWithoutAltText()
        {
            var post = NewPost();
            ValidatorResult Validate(string value) =>
                new MImageAltFieldValidator { Item = post, FieldID = post.Fields["Image"].ID, ControlValidationValue = value }.Validate();

            // Only a hub image with no alt fails; an empty value, a bare image and a media library
            // image all pass.
            Assert.Equal(ValidatorResult.Error, Validate("<image stylelabs-content-type=\"Image\" src=\"s\" />"));
            Assert.Equal(ValidatorResult.Valid, Validate("<image stylelabs-content-type=\"Image\" src=\"s\" alt=\"a\" />"));
            Assert.Equal(ValidatorResult.Valid, Validate(string.Empty));
            Assert.Equal(ValidatorResult.Valid, Validate("<image />"));
            Assert.Equal(ValidatorResult.Valid, Validate("<image mediaid=\"{8C46F7FC-F131-45CB-B266-0D5A818D378B}\" />"));
        }
    }
}
