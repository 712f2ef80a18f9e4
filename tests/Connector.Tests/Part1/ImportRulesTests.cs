/*
 * Tests single import steps and helpers rather than whole messages: the converter mapper that
 * turns property values into field text and its configuration checks, tag naming options, and the
 * SaveTagValues, CachedItem, IDTableEntries and SearchIndex processors. Processors are created
 * through TestHost and given ImportEntityPipelineArgs built around an empty message, with only the
 * properties each test sets by hand. Tests that change shared items, such as the tag mapping, put
 * the old value back so later tests see the configured data.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Azure.ServiceBus;
using Newtonsoft.Json.Linq;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP;
using Sitecore.Connector.CMP.Conversion;
using Sitecore.Connector.CMP.Failures;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Connector.CMP.Pipelines.ImportEntity;
using Sitecore.Data;
using Sitecore.Data.IDTables;
using Sitecore.Exceptions;
using Sitecore.Globalization;
using Stylelabs.M.Sdk.Contracts.Base;
using Xunit;

namespace Connector.Tests.Part1
{
    /// <summary>
    /// The rules and error paths the import rests on.
    /// </summary>
    public class ImportRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so Ready runs before each one.
        /// </summary>
        public ImportRulesTests()
        {
            TestHost.Ready();
        }

        /// <summary>
        /// Loads an entity of the test data by id through CmpHelper.
        /// </summary>
        private static IEntity Entity(long id) => TestHost.Get<CmpHelper>().GetEntity(id);

        /// <summary>
        /// ImportEntityPipelineArgs takes a message in its constructor; these tests hand it one
        /// with an empty body.
        /// </summary>
        private static readonly Message NoMessage = new Message(new byte[0]);

        [Fact]
        public void ConvertersWriteFieldTextAndRejectOtherTypes()
        {
            var mapper = TestHost.Get<ICmpConverterMapper>();
            var content = Entity(1001).GetEntityDefinitionAsync().Result;
            var asset = Entity(4001).GetEntityDefinitionAsync().Result;

            // The mapper picks a converter by the property's definition type: true becomes "1" and
            // false an empty string, an int becomes its digits and null stays null.
            Assert.Equal("1", mapper.Convert(content, "IsPublished", true));
            Assert.Equal(string.Empty, mapper.Convert(content, "IsPublished", false));
            Assert.Equal("42", mapper.Convert(content, "WordCount", 42));
            Assert.Null(mapper.Convert(content, "Blog_Title", null));
            // A JSON object is written as indented JSON text, which is why the expected fragment
            // has a space after the colon.
            Assert.Contains("\"width\": \"1\"", mapper.Convert(asset, "FileProperties", JObject.Parse("{\"width\":\"1\"}")));
            // A string given for a numeric property throws NotSupportedException, and an unknown
            // property throws FieldImportException.
            Assert.Throws<NotSupportedException>(() => mapper.Convert(content, "WordCount", "42"));
            Assert.Throws<FieldImportException>(() => mapper.Convert(content, "NoSuchProperty", "x"));
        }

        [Fact]
        public void TheConverterMapperRejectsBadConfiguration()
        {
            // A new mapper built here holds only the converters this test adds, as the last
            // assertion shows.
            var mapper = new CmpConverterMapper(TestHost.Get<BaseFactory>(), TestHost.Get<CmpSettings>());
            var document = new XmlDocument();
            XmlNode Node(string xml)
            {
                document.LoadXml(xml);
                return document.DocumentElement;
            }

            const string converter = "Sitecore.Connector.CMP.Conversion.StringPropertyValueConverter, Sitecore.Connector.CMP";
            // A converter node without propertyDefinitionType throws InvalidOperationException,
            // and one whose type is not a property definition throws ConfigurationException.
            Assert.Throws<InvalidOperationException>(() => mapper.AddConverter(Node($"<converter type=\"{converter}\" />")));
            Assert.Throws<ConfigurationException>(() => mapper.AddConverter(Node($"<converter propertyDefinitionType=\"System.String\" type=\"{converter}\" />")));
            mapper.AddConverter(Node($"<converter propertyDefinitionType=\"Stylelabs.M.Sdk.Contracts.Base.StringPropertyDefinition, Hub\" type=\"{converter}\" />"));
            // Adding a converter for the same definition type a second time throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => mapper.AddConverter(Node($"<converter propertyDefinitionType=\"Stylelabs.M.Sdk.Contracts.Base.StringPropertyDefinition, Hub\" type=\"{converter}\" />")));
            // This mapper has no converter for the numeric WordCount property.
            Assert.Throws<NotSupportedException>(() => mapper.Convert(Entity(1001).GetEntityDefinitionAsync().Result, "WordCount", 1));
        }

        [Fact]
        public void TagOptionsNameTagsByPathOrNodeWithOrWithoutParents()
        {
            var helper = TestHost.Get<CmpHelper>();
            var args = new ImportEntityPipelineArgs(NoMessage) { Entity = Entity(1001) };

            // The first flag picks the full dotted path ("Topics.News") or the node name ("News");
            // the second says whether the parent "Topics" is listed too, so the four combinations
            // give the four lists.
            Assert.Equal(new[] { "Topics", "Topics.News", "Topics.Events" }, helper.GetRelationPropertyValues(args, "ContentToTag", "TagLabel", true, true));
            Assert.Equal(new[] { "Topics.News", "Topics.Events" }, helper.GetRelationPropertyValues(args, "ContentToTag", "TagLabel", true, false));
            Assert.Equal(new[] { "Topics", "News", "Events" }, helper.GetRelationPropertyValues(args, "ContentToTag", "TagLabel", false, true));
            Assert.Equal(new[] { "News", "Events" }, helper.GetRelationPropertyValues(args, "ContentToTag", "TagLabel", false, false));
            // An unknown relation gives an empty list instead of throwing.
            Assert.Empty(helper.GetRelationPropertyValues(args, "NoSuchRelation", "TagLabel", true, true));
        }

        [Fact]
        public void AnInvalidTagOptionTagsNothing()
        {
            var item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);
            // Finds the mapping item for the blog content type under the config item.
            var mapping = TestHost.Get<CmpHelper>().GetEntityMappingItem(new ImportEntityPipelineArgs(NoMessage)
            {
                ConfigItem = TestHost.Master.GetItem(Constants.ConfigItemId),
                ContentTypeIdentifier = "M.ContentType.Blog"
            });
            var tagMapping = mapping.Children.Single(c => c.TemplateID == Constants.TagFieldMappingTemplateId);
            // The old option is kept so the finally block can restore it, since the mapping item
            // is shared by other tests.
            var option = tagMapping[Constants.TagNameOptionId];
            var log = new RecordingLog();
            try
            {
                // "full path" is not one of the accepted option values.
                tagMapping[Constants.TagNameOptionId] = "full path";
                new SaveTagValues(log, TestHost.Get<SitecoreHelper>(), TestHost.Get<CmpHelper>(), TestHost.Get<CmpSettings>())
                    .Process(new ImportEntityPipelineArgs(NoMessage) { Entity = Entity(1001), Item = item, Language = item.Language, EntityMappingItem = mapping });
            }
            finally
            {
                tagMapping[Constants.TagNameOptionId] = option;
            }

            Assert.Equal(1, log.Count("Invalid Tag Name Option - 'full path'"));
            // With the invalid option the item ends up with no tags at all.
            Assert.Equal(string.Empty, item["__Semantics"]);
        }

        [Fact]
        public void AnImportWaitsForTheItemOfAClaimedCacheEntry()
        {
            var item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);
            var cachedItem = TestHost.Create<CachedItem>();
            var identifier = "claimed." + Guid.NewGuid();
            // The first call has an identifier but no item, so it claims the cache entry for that
            // identifier.
            cachedItem.Process(new ImportEntityPipelineArgs(NoMessage) { EntityIdentifier = identifier });

            var waiting = new ImportEntityPipelineArgs(NoMessage) { EntityIdentifier = identifier, Language = Language.Parse("en") };
            // After about 700 ms a second call supplies the item for the claimed identifier.
            var claimer = Task.Run(() =>
            {
                Thread.Sleep(700);
                cachedItem.Process(new ImportEntityPipelineArgs(NoMessage) { EntityIdentifier = identifier, Item = item });
            });
            // This call blocks until the claimer supplies the item, then takes it over into
            // waiting.Item.
            cachedItem.Process(waiting);
            claimer.Wait();

            Assert.Equal(item.ID, waiting.Item.ID);
        }

        [Fact]
        public void TheIdTableEntryIsCorrectedToTheFoundItem()
        {
            var item = TestHost.Master.GetItem((string)TestHost.Import(1001)["item_id"]);
            var table = TestHost.Get<IDTableProvider>();
            var prefix = TestHost.Get<CmpSettings>().TableIDEntryCmpEntityIdentifierPrefix;
            // The entry for "moved" points to random IDs; the processor must rewrite both the item
            // ID and the parent ID to those of the found item.
            table.Add(new IDTableEntry(prefix, "moved", ID.NewID, ID.NewID, string.Empty, TimeSpan.Zero));

            TestHost.Create<IDTableEntries>().Process(new ImportEntityPipelineArgs(NoMessage) { EntityIdentifier = "moved", Item = item });

            Assert.Equal(item.ID, table.GetID(prefix, "moved").ID);
            Assert.Equal(item.ParentID, table.GetID(prefix, "moved").ParentID);
        }

        [Fact]
        public void AMappingWithoutItsBucketStopsTheImport()
        {
            var config = TestHost.Master.GetItem(Constants.ConfigItemId);
            // The new mapping's bucket field names a random ID that matches no item.
            var mapping = config.Add("Broken", new TemplateID(Constants.EntityMappingTemplateId));
            mapping[Constants.EntityMappingEntityTypeSchemaFieldId] = "M.ContentType.Broken";
            mapping[Constants.EntityMappingBucketFieldId] = ID.NewID.ToString();
            var args = new ImportEntityPipelineArgs(NoMessage)
            {
                EntityIdentifier = "broken.one",
                ConfigItem = config,
                ContentTypeIdentifier = "M.ContentType.Broken",
                Language = Language.Parse("en")
            };

            // The step aborts the args and stores the exception on them rather than throwing it.
            TestHost.Create<SearchIndex>().Process(args);

            Assert.True(args.Aborted);
            Assert.Equal("Could not find the item bucket. Check this field value in the configuration item.", args.Exception.Message);
        }
    }
}
