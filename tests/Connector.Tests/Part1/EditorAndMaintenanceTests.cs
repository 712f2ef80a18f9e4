/*
 * Checks the connector's editor and maintenance features against the shared test host. It covers
 * the warning the getContentEditorWarnings pipeline adds to imported items, the gutter icon, the
 * scheduled agent that clears ID table entries, the install post step that loads translation files
 * into the core database, and helper calls that find related entities and public links. Tests get
 * their data from TestHost.Import, which imports an entity by id and returns a reply read by keys
 * such as "item_id".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Connector.CMP;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Connector.CMP.Installation;
using Sitecore.Connector.CMP.sitecore.shell.Applications.ContentEditor.Gutters;
using Sitecore.Data;
using Sitecore.Data.IDTables;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.Pipelines.GetContentEditorWarnings;
using Xunit;

namespace Connector.Tests.Part1
{
    /// <summary>
    /// The editor's warning and gutter, the ID table cleanup agent, the install step and the helper
    /// calls of library callers.
    /// </summary>
    public class EditorAndMaintenanceTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Ready runs before every test
        /// method here.
        /// </summary>
        public EditorAndMaintenanceTests()
        {
            TestHost.Ready();
        }

        [Fact]
        public void ImportedItemsGetTheEditorWarning()
        {
            // Entity 1001 is imported so its item carries an entity identifier; Home is a plain
            // content item and serves as the negative case.
            var imported = new GetContentEditorWarningsArgs { Item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]) };
            var other = new GetContentEditorWarningsArgs { Item = TestHost.Master.GetItem("/sitecore/content/Home") };

            CorePipeline.Run("getContentEditorWarnings", imported);
            CorePipeline.Run("getContentEditorWarnings", other);

            // Single() also fails when more than one warning is added, so an imported item must
            // get exactly one.
            Assert.Equal("This item is synchronized from a Content Hub Entity", imported.Warnings.Single().Title);
            Assert.Empty(other.Warnings);
        }

        [Fact]
        public void TheGutterMarksImportedItemsUnderContentOnly()
        {
            var imported = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);
            // The copy has the imported item's template and the same identifier but lives under
            // /sitecore/system, so its null icon below shows the gutter also checks where the item
            // sits, not only the field.
            var outside = TestHost.Master.GetItem("/sitecore/system").Add("copy", new TemplateID(imported.TemplateID));
            outside[Constants.EntityIdentifierFieldId] = "blog.welcome";
            var gutter = new ContentHubEntityGutter();

            var icon = gutter.GetIcon(imported);

            Assert.Equal(Constants.GutterIconPath, icon.Icon);
            Assert.Equal("This item is synchronized from a Content Hub Entity", icon.Tooltip);
            Assert.Null(gutter.GetIcon(outside));
            // Home has no identifier at all, the second negative case.
            Assert.Null(gutter.GetIcon(TestHost.Master.GetItem("/sitecore/content/Home")));
        }

        [Fact]
        public void TheCleanupAgentRemovesTheEntriesOfItsPrefixOnly()
        {
            // Two entries are added, one under the connector's prefix and one under another prefix
            // that must survive the cleanup.
            var table = TestHost.Get<IDTableProvider>();
            var prefix = TestHost.Get<CmpSettings>().TableIDEntryCmpEntityIdentifierPrefix;
            table.Add(new IDTableEntry(prefix, "old.entity", ID.NewID, ID.NewID, string.Empty, TimeSpan.Zero));
            table.Add(new IDTableEntry("OTHER", "kept", ID.NewID, ID.NewID, string.Empty, TimeSpan.Zero));

            // The agent configured at scheduling/agent is run directly instead of waiting for the
            // scheduler.
            Host.RunAgent((XmlElement)Factory.GetConfigNode("scheduling/agent"));

            Assert.Empty(table.GetKeys(prefix));
            Assert.Single(table.GetKeys("OTHER"));
        }

        [Fact]
        public void ThePostStepImportsEachTranslationFileForTheMasterLanguagesAndDeletesIt()
        {
            // The post step reads its translation files from temp/CMP Connector under the
            // application base folder.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", "CMP Connector");
            Directory.CreateDirectory(folder);
            var message = Sitecore.Connector.ContentHub.DAM.MessageIds.MApiAdminOnlyText;
            // The file holds a Danish and a German value for the same message; only the Danish one
            // is expected to land, and the German language version must end up with no versions.
            File.WriteAllText(Path.Combine(folder, "da.xml"),
                $"<phrases><phrase item=\"{message}\" field=\"Text\"><value lang=\"da\">Kun administratorer</value><value lang=\"de\">Nur Administratoren</value></phrase></phrases>");

            // The step is called directly, as an installer would call it, with both arguments
            // null.
            new PostStep().Run(null, null);

            var core = Database.GetDatabase("core");
            Assert.Equal("Kun administratorer", core.GetItem(message, Language.Parse("da"))["Text"]);
            Assert.Equal(0, core.GetItem(message, Language.Parse("de")).Versions.Count);
            // After importing, the whole folder is removed, not just the file.
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void LibraryCallersFindRelatedEntitiesAndPublicLinks()
        {
            var helper = TestHost.Get<CmpHelper>();

            // In the test data, the ContentToTag relation of entity 1001 leads to entity 3002.
            Assert.Equal(3002, helper.GetRelatedEntityIdAsync(1001, "ContentToTag").Result);
            Assert.Equal(4002, helper.GetAssetPublicLinkEntityAsync(4001, "downloadOriginal").Result.Id);
            // Asking twice for the thumbnail link returns the same entity id, so an existing
            // public link is reused rather than a second one being created.
            var thumbnail = helper.GetAssetPublicLinkEntityAsync(4001, "thumbnail").Result;
            Assert.Equal(thumbnail.Id, helper.GetAssetPublicLinkEntityAsync(4001, "thumbnail").Result.Id);

            // The markup is built from asset 4001, its original-download link 4002 and the
            // thumbnail link; the expected tag carries both links as src and thumbnailsrc, plus
            // the file name as alt and the width and height.
            var html = helper.GetPublicLinkHtmlAsync(helper.GetEntity(4001), helper.GetEntity(4002), thumbnail).Result;
            Assert.Equal("<image stylelabs-content-id=\"4001\" thumbnailsrc=\"http://localhost/api/public/content/4001?v=thumbnail\" "
                + "src=\"http://localhost/api/public/content/4001?v=downloadOriginal\" mediaid=\"\" stylelabs-content-type=\"Image\" "
                + "alt=\"beach.jpg\" height=\"768\" width=\"1024\" />", html);
        }
    }
}
