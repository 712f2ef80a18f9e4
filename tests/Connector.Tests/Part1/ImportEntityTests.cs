/*
 * Runs the import end to end. Messages travel through the folder-based bus under
 * App_Data/ServiceBus, a listener started by InitializeServiceBus picks them up, the import
 * pipeline writes the entity into a master item, and a reply comes back. The tests then check the
 * created item and its fields, the ID table and cache entries, variants and localizations, tag
 * syncing, failure replies and the logging of receive errors. OtherSettings overrides the
 * database, the subscription and the inbound path, so further listeners can be started next to the
 * host's own.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Sitecore.Abstractions;
using Sitecore.Caching;
using Sitecore.Connector.CMP;
using Sitecore.Connector.CMP.Pipelines.Initialize;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.IDTables;
using Sitecore.Globalization;
using Sitecore.Nexus.Consumption;
using Sitecore.Pipelines;
using Xunit;

namespace Connector.Tests.Part1
{
    /// <summary>
    /// The import jobs, from the host's start, with messages sent through the bus folders.
    /// </summary>
    public class ImportEntityTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so the host is made ready before each one.
        /// </summary>
        public ImportEntityTests()
        {
            TestHost.Ready();
        }

        [Fact]
        public void InitializeListensOnTheConfiguredSubscriptionOnlyWithTheConfigItem()
        {
            // The host's start has already created the folder of the configured subscription,
            // hub_out/connector.
            Assert.True(Directory.Exists(Path.Combine(TestHost.Root, "App_Data", "ServiceBus", "localhost", "hub_out", "connector")));

            var log = new RecordingLog();
            // With the "web" database the config item is not found, so the listener logs that once
            // and stops before the "never" subscription folder is created.
            new InitializeServiceBus(TestHost.Get<BaseFactory>(), log, new OtherSettings(TestHost.Get<BaseSettings>(), "web", "never")).Process(new PipelineArgs());

            Assert.Equal(1, log.Count("Cannot get the config item."));
            Assert.False(Directory.Exists(Path.Combine(TestHost.Root, "App_Data", "ServiceBus", "localhost", "hub_out", "never")));
        }

        [Fact]
        public void AMessageImportsTheEntityIntoAnItemOfItsMappingsBucket()
        {
            // Sums every telemetry counter whose key starts with the content prefix, so the check
            // sees exactly one more import no matter which key suffix it was counted under.
            long Imports() => TelemetryClient.Counters.Where(c => c.Key.StartsWith("Connectors.CH.CMP.Content.")).Sum(c => c.Value);
            var before = Imports();

            var reply = TestHost.Import(1001);

            Assert.Equal(before + 1, Imports());
            // The reply names the entity id and identifier that were imported, and a null
            // exception message marks success.
            Assert.Equal(1001, (long)reply["target_id"]);
            Assert.Equal("blog.welcome", (string)reply["target_identifier"]);
            Assert.Null(reply["exception_message"]);
            var item = TestHost.Master.GetItem((string)reply["item_id"]);
            // The item is named after the entity identifier and placed in the mapping's bucket
            // under Home/Blogs.
            Assert.Equal("/sitecore/content/Home/Blogs/blog.welcome", item.Paths.FullPath);
            Assert.Equal("blog.welcome", item["EntityIdentifier"]);
            Assert.Equal("Welcome", item["Title"]);
            // Field text follows the converters: true becomes "1", a number becomes its digits,
            // and related tag names are joined with ", ".
            Assert.Equal("1", item["Published"]);
            Assert.Equal("250", item["Word Count"]);
            Assert.Equal("News, Events", item["Tag Names"]);
            var settings = TestHost.Get<CmpSettings>();
            // The ID table and the named cache both map the identifier "blog.welcome" to the new
            // item's id.
            Assert.Equal(item.ID, TestHost.Get<IDTableProvider>().GetID(settings.TableIDEntryCmpEntityIdentifierPrefix, "blog.welcome").ID);
            var cache = TestHost.Get<BaseCacheManager>().GetNamedInstance(settings.ItemIdToEntityIdentifierCacheInstanceName, 0, false);
            Assert.Equal(item.ID, cache.GetValue("blog.welcome"));

            // A padded secret in the connection string keeps its '=' signs.
            Assert.Equal("c2VjcmV0==", "ClientId=a;ClientSecret=c2VjcmV0==;UserName=u;Password=p".ToConnectionDictionary().GetOAuthCredentials().ClientSecret);
        }

        [Fact]
        public void AVariantBecomesAVersionAndALocalizationALanguageOfTheRootsItem()
        {
            // All three replies must name the root's item: a variant becomes a version and a
            // localization becomes a language of the same item.
            var root = TestHost.Import(1001);
            var variant = TestHost.Import(1003);
            var localization = TestHost.Import(1002);

            Assert.Equal((string)root["item_id"], (string)variant["item_id"]);
            Assert.Equal((string)root["item_id"], (string)localization["item_id"]);
            var id = ID.Parse((string)root["item_id"]);
            // The variant is looked for among the English versions by its VariantEntityIdentifier
            // and its own title.
            var versions = TestHost.Master.GetItem(id, Language.Parse("en")).Versions.GetVersions();
            Assert.Contains(versions, v => v["VariantEntityIdentifier"] == "blog.welcome.short" && v["Title"] == "Welcome, briefly");
            Assert.Equal("Velkommen", TestHost.Master.GetItem(id, Language.Parse("da"))["Title"]);
        }

        [Fact]
        public void TaxonomyRelationsBecomeTagsAndUnrelatedTagsAreRemoved()
        {
            var item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);
            // A random ID is appended to the pipe-separated __Semantics list; the second import
            // must drop it because no relation leads to it.
            var stray = ID.NewID.ToString();
            item["__Semantics"] = item["__Semantics"] + "|" + stray;

            item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);

            var tags = ((MultilistField)item.Fields["__Semantics"]).TargetIDs.Select(t => TestHost.Master.GetItem(t).Name);
            // The tags come back as the parent first and then its children, each named by its full
            // dotted path.
            Assert.Equal(new[] { "Topics", "Topics.News", "Topics.Events" }, tags);
        }

        [Fact]
        public void TheReplyCarriesTheFailure()
        {
            // No entity 9999 exists in the test data, so the reply carries the message and
            // exception type and no item id.
            var unknown = TestHost.Import(9999);
            Assert.Equal("The M-Entity (id: 9999) was not found in M.", (string)unknown["exception_message"]);
            Assert.Equal("System.InvalidOperationException", (string)unknown["exception_type"]);
            Assert.Null(unknown["item_id"]);

            // Entity 1004 is found but no mapping matches its type, so the reply still names its
            // identifier next to the failure.
            var unmapped = TestHost.Import(1004);
            Assert.Equal("video.intro", (string)unmapped["target_identifier"]);
            Assert.StartsWith("Could not find any Entity Mapping item", (string)unmapped["exception_message"]);
        }

        [Fact]
        public void ReceiveFailuresOfAggregatedTypesAreLoggedOncePerIntervalOthersEachTime()
        {
            var networkLog = new RecordingLog();
            // This listener points at a namespace that has no folder, so every receive fails with
            // what the log counts as a network exception.
            new InitializeServiceBus(TestHost.Get<BaseFactory>(), networkLog, new OtherSettings(TestHost.Get<BaseSettings>(), "master", "connector", "Endpoint=sb://nowhere/;EntityPath=hub_out")).Process(new PipelineArgs());
            var brokenLog = new RecordingLog();
            var broken = Path.Combine(TestHost.Root, "App_Data", "ServiceBus", "localhost", "broken", "connector");
            Directory.CreateDirectory(broken);
            // A file that is not JSON makes each poll of the broken subscription fail with an
            // ordinary exception.
            File.WriteAllText(Path.Combine(broken, "0_garbage.json"), "not json");
            new InitializeServiceBus(TestHost.Get<BaseFactory>(), brokenLog, new OtherSettings(TestHost.Get<BaseSettings>(), "master", "connector", "Endpoint=sb://localhost/;EntityPath=broken")).Process(new PipelineArgs());

            // The pause lets several polls run: network failures are summed into one line per
            // interval, while the broken file is logged on each poll. Removing the file afterwards
            // stops the still-running listener from failing.
            Thread.Sleep(1500);
            File.Delete(Path.Combine(broken, "0_garbage.json"));

            Assert.Equal(1, networkLog.Count("network exceptions (1)"));
            Assert.Equal(0, networkLog.Count("encountered an exception"));
            Assert.True(brokenLog.Count("encountered an exception") > 1);
        }

        /// <summary>
        /// Settings that swap the database and subscription name, and optionally the inbound entity
        /// path, while everything else comes from the base settings.
        /// </summary>
        private class OtherSettings : CmpSettings
        {
            private readonly string _database;
            private readonly string _subscription;
            private readonly string _pathIn;

            public OtherSettings(BaseSettings settings, string database, string subscription, string pathIn = null)
                : base(settings)
            {
                _database = database;
                _subscription = subscription;
                _pathIn = pathIn;
            }

            public override string DatabaseName => _database;

            public override string ServiceBusSubscriptionName => _subscription;

            /// <summary>
            /// A null pathIn keeps the inbound path the base settings give.
            /// </summary>
            public override string ServiceBusEntityPathIn => _pathIn ?? base.ServiceBusEntityPathIn;
        }
    }
}
