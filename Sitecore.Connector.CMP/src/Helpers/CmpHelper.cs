/*
 * Wraps a Content Hub web client with blocking and asynchronous helpers for the CMP import
 * pipeline. It loads entities by id, with a retrying variant for entities the search index may not
 * return yet, resolves an entity's content type, and reads or converts property values of entities
 * linked through a named relation. Tag-like hierarchies are walked from a related entity up
 * through parent relations and flattened into separator-joined paths or plain node names. It also
 * finds the Sitecore entity mapping item and bucket item for a content type, and finds or creates
 * an asset's public link entities and renders them as an image HTML tag. Settings from the
 * constructor sit in a static field that the base URL, logging, separator and parent-relation
 * logic all read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Sitecore.Connector.CMP.Conversion;
using Stylelabs.M.Base.Querying;
using Stylelabs.M.Base.Querying.Filters;
using Stylelabs.M.Sdk.WebClient;
using Stylelabs.M.Sdk;
using Sitecore.Connector.CMP.Pipelines.ImportEntity;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Abstractions;
using Stylelabs.M.Framework.Essentials.LoadConfigurations;
using Stylelabs.M.Framework.Essentials.LoadOptions;
using Stylelabs.M.Sdk.Contracts.Querying;
using Stylelabs.M.Sdk.Contracts.Base;
using Stylelabs.M.Sdk.WebClient.Extensions;
using Sitecore.Connector.CMP.Models;
using Newtonsoft.Json.Linq;

namespace Sitecore.Connector.CMP.Helpers
{
    public class CmpHelper
    {
        /// <summary>
        /// Held statically, so each constructor call replaces the settings for all instances, and
        /// every method reading the connection string, log title, separator or parent relation
        /// suffix sees the latest value.
        /// </summary>
        private static CmpSettings _settings;
        private readonly IWebMClient _mClient;
        private readonly ICmpConverterMapper _mapper;
        internal string BaseUrl
        {
            get
            {
                if (this._baseUrl == null)
                {
                    var connectionDictionary = _settings.ContentHubConnectionString?.ToConnectionDictionary();
                    Sitecore.Diagnostics.Assert.IsNotNull(connectionDictionary, "Dictionary from content hub connection string cannot be null. (see the CMP.ContentHub connection string).");

                    Sitecore.Diagnostics.Assert.IsTrue(connectionDictionary.TryGetValue("URI", out var connectionUri), "Cannot get URI from the CMP.ContentHub connection string.");
                    Sitecore.Diagnostics.Assert.IsNotNull(connectionUri, "Connection uri cannot be null. (see the CMP.ContentHub connection string).");

                    var baseUri = new Uri(connectionUri);
                    var host = baseUri.Authority;
                    var schema = baseUri.Scheme;
                    var baseUrl = schema + "://" + host;

                    // The value is already computed here, so the Lazy only stores it; later reads
                    // skip the parsing because _baseUrl is no longer null.
                    this._baseUrl = new Lazy<string>(() => baseUrl);
                }

                return this._baseUrl.Value;
            }
        }
        private Lazy<string> _baseUrl { get; set; }
        /// <summary>
        /// The client and converter mapper belong to this instance, while the settings go into the
        /// shared static field.
        /// </summary>
        public CmpHelper([NotNull] IWebMClient mClient, [NotNull] ICmpConverterMapper mapper, CmpSettings settings)
        {
            this._mClient = mClient;
            this._mapper = mapper;
            _settings = settings;
        }
        /// <summary>
        /// Loads the entity fully in one blocking call, with no retry and no null assertion.
        /// Related entities, hierarchy parents and public links are loaded through this overload.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        public virtual IEntity GetEntity(long entityId)
        {
            return _mClient.Entities.GetAsync(entityId, EntityLoadConfiguration.Full).Result;
        }
        /// <summary>
        /// Gets an entity by id from CMP.
        /// </summary>
        /// <param name="entityId">CMP Entity Id.</param>
        /// <param name="logger">Sitecore Log.</param>
        /// <returns>M.Entity.</returns>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Style", "IDE1005:Delegate invocation can be simplified.", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "This asynchronous method is called only from the synchronous one inside the current assebmly.")]
        public IEntity GetEntity(long entityId, [NotNull] BaseLog logger)
        {
            // Reason of using retries here is that sometimes CMP sends event messages faster than 
            // it can update search index and return a requested entity.
            var attemptsCount = 0;
            // attemptsCount is captured by the closure and pre-incremented, so each run of the
            // delegate logs an attempt number counting up from 1. The fetch is handed to
            // Retryer.Retry with 5 and 1000, and its result is taken synchronously.
            var entity = Retryer
                .Retry(() =>
                {
                    logger.Info(BaseHelper.GetLogMessageText(
                        _settings.LogMessageTitle,
                        $"Getting an entity by id: {entityId}. Attempt #{++attemptsCount}."), this);
                    return _mClient.Entities.GetAsync(entityId, EntityLoadConfiguration.Full);
                }, 5, 1000).ConfigureAwait(false).GetAwaiter().GetResult();

            // Whatever the retries end with, a null entity throws here with the id in the message
            // rather than being returned.
            Assert.IsNotNull(entity, $"The M-Entity (id: {entityId}) was not found in M.");
            return entity;
        }
        /// <summary>
        /// Try map relation
        /// </summary>
        /// <param name="args">Pipeline args.</param>
        /// <param name="cmpRelationName">CMP Relation</param>
        /// <param name="cmpFieldName">CMP Field</param>
        /// <returns>Converted property values.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual List<string> TryMapRelationPropertyValues(ImportEntityPipelineArgs args, string cmpRelationName, string cmpFieldName)
        {
            // Each related entity's raw value is passed to the mapper together with its definition
            // and the field name, so the output keeps the relation's id order, one string per
            // related entity.
            List<string> values = new List<string>();
            List<CmpPropertyModel> relationValues = this.GetRelationPropertyValues(args, cmpRelationName, cmpFieldName);
            foreach (CmpPropertyModel propertyModel in relationValues)
            {
                values.Add(this._mapper.Convert(propertyModel.EntityDefinition, cmpFieldName, propertyModel.PropertyValue));
            }

            return values;
        }
        /// <summary>
        /// Retrieves all entities by Relation name
        /// </summary>
        /// <param name="args">Pipeline args.</param>
        /// <param name="cmpRelationName">CMP Relation name.</param>
        /// <returns>The list of M.Entity.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual List<CmpEntityModel> GetRelationEntities(ImportEntityPipelineArgs args, string cmpRelationName)
        {
            IList<long> items = null;

            // A missing relation and a relation without ids both lead to an empty list, not null.
            var relation = args.Entity.GetRelation(cmpRelationName);
            if (relation != null)
            {
                items = relation.GetIds();
            }

            var entities = new List<CmpEntityModel>();
            if (items != null)
            {
                foreach (var id in items)
                {
                    // Each id costs one full load, plus one more load of the content type when the
                    // entity is M.Content.
                    var relatedEntity = this.GetEntity(id);
                    entities.Add(new CmpEntityModel
                    {
                        EntityId = id,
                        EntityDefinition = GetEntityDefinitionType(relatedEntity),
                        EntityIdentifier = relatedEntity.Identifier,
                        Entity = relatedEntity,
                    });
                }
            }

            return entities;
        }
        /// <summary>
        /// Gets an entity's definition type.
        /// </summary>
        /// <param name="entity">CMP Entity.</param>
        /// <returns>Entity's definition type.</returns>
        public virtual string GetEntityDefinitionType(IEntity entity)
        {
            // Returns the definition name, except for M.Content, matched case-insensitively. There
            // the content type is found by following the ContentTypeToContent relation to its
            // parent and taking that parent's identifier, so a content entity whose content type
            // has identifier X yields X instead of M.Content.
            var entityType = entity.DefinitionName;

            if (string.Equals(entityType, "M.Content", StringComparison.OrdinalIgnoreCase))
            {
                var parentId = entity.GetRelation<IChildToOneParentRelation>(RelationTypes.ContentTypeToContent)?.Parent;
                // Throws when the content entity has no such relation or the relation has no
                // parent id.
                Assert.IsNotNull(parentId, "Failed to get a parent ID of the ContentTypeToContent relation (it is needed to detect the content type).");

                var parent = _mClient.Entities.GetAsync(parentId.Value, EntityLoadConfiguration.Default)
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                Assert.IsNotNull(parent, "Failed to get a parent of the ContentTypeToContent relation (it is needed to detect the content type).");

                entityType = parent?.Identifier;
            }

            return entityType;
        }
        /// <summary>
        /// Gets the property values of related entities
        /// </summary>
        /// <param name="args">Pipeline args.</param>
        /// <param name="cmpRelationName">CMP Relation</param>
        /// <param name="cmpFieldName">CMP Field</param>
        /// <returns>The list of property values.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual List<CmpPropertyModel> GetRelationPropertyValues(ImportEntityPipelineArgs args, string cmpRelationName, string cmpFieldName)
        {
            IList<long> items = null;

            // Same relation lookup as GetRelationEntities: a missing relation or one without ids
            // yields an empty list.
            var relation = args.Entity.GetRelation(cmpRelationName);
            if (relation != null)
            {
                items = relation.GetIds();
            }

            var cmpPropertyModel = new List<CmpPropertyModel>();
            if (items != null)
            {
                foreach (var id in items)
                {
                    var relatedEntity = this.GetEntity(id);
                    CmpPropertyModel cmpProperty = new CmpPropertyModel();
                    // The definition is fetched synchronously for each entity so the mapper can
                    // tell which entity type the value came from.
                    cmpProperty.EntityDefinition = relatedEntity.GetEntityDefinitionAsync().Result;

                    // Multi-language fields are read in the current UI culture of the calling
                    // thread; other fields are read without a culture.
                    if (relatedEntity.GetProperty(cmpFieldName).IsMultiLanguage)
                    {
                        cmpProperty.PropertyValue = relatedEntity.GetPropertyValue(cmpFieldName, CultureInfo.CurrentUICulture);
                    }
                    else
                    {
                        cmpProperty.PropertyValue = relatedEntity.GetPropertyValue(cmpFieldName);
                    }

                    cmpPropertyModel.Add(cmpProperty);
                }
            }

            return cmpPropertyModel;
        }
        /// <summary>
        /// Try map relation
        /// </summary>
        /// <param name="args">Import Pipeline Args</param>
        /// <param name="cmpRelationName">CMP Relation</param>
        /// <param name="cmpFieldName">CMP Field</param>
        /// <param name="isFullPath">Checking the tag type is Full Path.</param>
        /// <param name="isEnableNonLeafNode">Checking the tag store the parent node.</param>
        /// <returns>Tag list.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual List<string> GetRelationPropertyValues(ImportEntityPipelineArgs args, string cmpRelationName, string cmpFieldName, bool isFullPath, bool isEnableNonLeafNode)
        {
            // listNode and resultByPath hold the result for one related id, and resultTag collects
            // results only when the relation has more than one id.
            IList<long> items = null;
            List<CmpPropertyModel> listNode = null;
            List<string> resultByPath = null;
            List<string> resultTag = new List<string>();

            var relation = args.Entity.GetRelation(cmpRelationName);
            if (relation != null)
            {
                items = relation.GetIds();
            }

            if (items != null && items.Count != 0)
            {
                resultByPath = new List<string>();
                foreach (var id in items)
                {
                    // Each related id is walked up its own hierarchy, and isFullPath and
                    // isEnableNonLeafNode decide both how far the walk goes and how the nodes are
                    // flattened.
                    listNode = GetHierarchyRelation(cmpFieldName, id, isFullPath, isEnableNonLeafNode);
                    if (listNode != null && listNode.Count != 0)
                    {
                        if (isFullPath)
                        {
                            resultByPath = StoreAsFullPath(listNode, isEnableNonLeafNode);
                        }
                        else
                        {
                            resultByPath = StoreAsNodeName(listNode, isEnableNonLeafNode);
                        }
                    }
                    // With a single related id, the distinct result for that id is returned at
                    // once. With several, results are appended in id order and duplicates across
                    // ids are removed after the loop. For example, tags B and C under root A in
                    // full-path non-leaf mode give A, A/B, A, A/C, which reduces to A, A/B, A/C.
                    if (items.Count() > 1)
                    {
                        foreach(var item in resultByPath)
                        {
                            resultTag.Add(item);
                        }
                    }
                    else
                    {
                        return resultByPath.Distinct().ToList();
                    }
                }
            }           
            // Reached for a missing or empty relation, giving an empty list, or after merging the
            // results of several ids.
            return resultTag.Distinct().ToList();
        }
        /// <summary>
        /// Store as full path
        /// </summary>
        /// <param name="listNode">List of Path</param>
        /// <param name="isEnableNonLeafNode">Checking the tag store the parent node.</param>
        /// <returns>Tag as Full Path.</returns>
        public virtual List<string> StoreAsFullPath(List<CmpPropertyModel> listNode, bool isEnableNonLeafNode)
        {
            // Expects the nodes ordered root first, as GetHierarchyRelation returns them. With
            // nodes A, B, C and a separator of '/', non-leaf mode returns A, A/B, A/B/C, one entry
            // per prefix; otherwise it returns only A/B/C. An empty list gives an empty list in
            // non-leaf mode and a single empty string otherwise.
            List<string> resultTag = new List<string>();
            string tagName = string.Empty;
            if (isEnableNonLeafNode)
            {
                for (var i = 0; i < listNode.Count; i++)
                {
                    // The separator goes before every node except the first, so each prefix added
                    // below is already a complete path.
                    if (i != listNode.Count && i != 0 )
                    {
                        tagName += _settings.NodeNameSeparator;
                    }
                    tagName += listNode[i].PropertyValue.ToString();
                    resultTag.Add(tagName);
                }
            }
            else
            {
                for (var i = 0; i < listNode.Count; i++)
                {
                    tagName += listNode[i].PropertyValue.ToString();
                    // No separator follows the last node, so the single path has no trailing
                    // separator.
                    if (i != listNode.Count - 1)
                    {
                        tagName += _settings.NodeNameSeparator;
                    }
                }
                resultTag.Add(tagName);
            }
            return resultTag;
        }
        /// <summary>
        /// Store as node name
        /// </summary>
        /// <param name="listNode">List of Node</param>
        /// <param name="isEnableNonLeafNode">Checking the tag store the parent node.</param>
        /// <returns>Tag as Node Name.</returns>
        public virtual List<string> StoreAsNodeName(List<CmpPropertyModel> listNode, bool isEnableNonLeafNode)
        {
            // In non-leaf mode every node name is returned, root first; otherwise only the first
            // node is returned. When non-leaf mode is off, the walk stops after the leaf, so that
            // leaf is the only tag. The else branch needs at least one node in the list.
            List<string> resultTag = new List<string>();
            if (isEnableNonLeafNode)
            {
                for(var i =0; i < listNode.Count; i++)
                {
                    resultTag.Add(listNode[i].PropertyValue.ToString());
                }
            }
            else
            {
                resultTag.Add(listNode[0].PropertyValue.ToString());
            }
            return resultTag;
        }
        /// <summary>
        /// Gets the hierarchy of nodes from the entity up to its root
        /// </summary>
        /// <param name="cmpFieldName">Field name.</param>
        /// <param name="entityId">Entity Id.</param>
        /// <param name="isFullPath">Checking the tag type is Full Path.</param>
        /// <param name="isEnableNonLeafNode">Checking the tag store the parent node.</param>
        /// <returns>List of Node.</returns>
        public virtual List<CmpPropertyModel> GetHierarchyRelation(string cmpFieldName, long entityId, bool isFullPath, bool isEnableNonLeafNode)
        {
            // Starts at the given entity, which is the leaf with index 0, and follows the parent
            // relation one entity at a time. Each node's index equals the number of nodes already
            // collected. A node with no parent relation or no parent ids is marked as root and
            // ends the walk. Sorting by descending index then puts the root first, so a chain C to
            // B to A returns A (index 2), B, C (index 0).
            List<CmpPropertyModel> listNode = null;
            CmpPropertyModel nodeProperty = null;
            long indexNode = 0;
            nodeProperty = new CmpPropertyModel();
            nodeProperty.IsLeafNode = true;
            listNode = new List<CmpPropertyModel>();
            // Each step loads its entity with the non-retrying GetEntity, so a chain of n nodes
            // costs n full loads plus n definition lookups.
            IEntity relatedEntity = this.GetEntity(entityId);
            do
            {
                nodeProperty.Index = indexNode;
                nodeProperty.NodeId = relatedEntity.Id.Value;
                nodeProperty.EntityDefinition = relatedEntity.GetEntityDefinitionAsync().Result;

                if (relatedEntity.GetProperty(cmpFieldName).IsMultiLanguage)
                {
                    nodeProperty.PropertyValue = relatedEntity.GetPropertyValue(cmpFieldName, CultureInfo.CurrentUICulture);
                }
                else
                {
                    nodeProperty.PropertyValue = relatedEntity.GetPropertyValue(cmpFieldName);
                }
                // The parent relation name is derived from the definition: "M." is removed and the
                // PropertyParentRelation setting is appended, so definition M.Tag gives Tag
                // followed by that suffix.
                var parentContentName = nodeProperty.EntityDefinition.Name;
                if (parentContentName.StartsWith("M.", StringComparison.OrdinalIgnoreCase))
                {
                    parentContentName = parentContentName.Replace("M.", "");
                }
                var relation = relatedEntity.GetRelation(parentContentName + _settings.PropertyParentRelation, RelationRole.Child); // Get parent node.
                // If that relation does not exist and the name still contains dots, the dots
                // become underscores and the lookup is retried, so Tag.Sub becomes Tag_Sub
                // followed by the suffix.
                if (relation == null && parentContentName.Contains("."))
                {
                    parentContentName = parentContentName.Replace(".", "_");
                    relation = relatedEntity.GetRelation(parentContentName + _settings.PropertyParentRelation, RelationRole.Child);
                }
                // Without full paths and without non-leaf nodes only the leaf is needed, so the
                // walk stops after one node, which is marked as root.
                if (!isFullPath && !isEnableNonLeafNode)
                {
                    nodeProperty.IsRootNode = true;
                    listNode.Add(nodeProperty);
                    break;
                }
                if (relation != null)
                {
                    if (relation.GetIds() != null && relation.GetIds().Count != 0)
                    {
                        // Only the first parent id is followed, and the current node is stored
                        // before the walk moves up to that parent.
                        nodeProperty.ParentNodeId = relation.GetIds()[0];
                        listNode.Add(nodeProperty);
                        relatedEntity = GetEntity(nodeProperty.ParentNodeId.Value);
                    }
                    else
                    {
                        nodeProperty.IsRootNode = true;
                        listNode.Add(nodeProperty);
                        break;
                    }
                    // A new model is created for the parent so the stored node is not overwritten,
                    // and its index is the count of nodes so far. Only the first model has
                    // IsLeafNode set.
                    nodeProperty = new CmpPropertyModel();
                    indexNode = listNode.Count;
                }
                else
                {
                    nodeProperty.IsRootNode = true;
                    listNode.Add(nodeProperty);
                    break;
                }

            } while (relatedEntity.Relations != null);

            return listNode.OrderByDescending(i => i.Index).ToList();
        }
        /// <summary>
        /// Gets an entity's mapping Item by Definition name.
        /// </summary>
        /// <param name="args">ImportEntityPipelineArgs.</param>
        /// <returns>Entity's mapping Item.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual Item GetEntityMappingItem(ImportEntityPipelineArgs args)
        {
            // Picks the first child of the config item that uses the entity mapping template and
            // whose entity type schema field equals the content type identifier exactly, case
            // included; returns null when none matches. The assert throws if no identifier was set
            // earlier in the pipeline.
            Assert.IsNotNull(args.ContentTypeIdentifier, "Could not get Content Type identifier.");

            return args.ConfigItem.Children.FirstOrDefault(entityMapping => entityMapping.TemplateID == Constants.EntityMappingTemplateId
                                                                      && string.Equals(args.ContentTypeIdentifier,
                                                                          entityMapping[Constants.EntityMappingEntityTypeSchemaFieldId], StringComparison.Ordinal));
        }
        /// <summary>
        /// Gets an entity's cmp item bucket.
        /// </summary>
        /// <param name="args">ImportEntityPipelineArgs.</param>
        /// <param name="database">Sitecore Database.</param>
        /// <returns>Entity's bucket item.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method is called only from the synchronous pipeline.")]
        public virtual Item GetCmpItemBucket(ImportEntityPipelineArgs args, Database database)
        {
            // Needs the mapping item found earlier, and the bucket field must parse as a Sitecore
            // ID or the assert throws. The bucket is loaded in the pipeline's language.
            Assert.IsNotNull(args.EntityMappingItem, "Could not find any Entity Mapping item for the content type " + args.ContentTypeIdentifier);

            Assert.IsTrue(ID.TryParse(args.EntityMappingItem[Constants.EntityMappingBucketFieldId], out var bucketId),
                "The item bucket id is empty or invalid. Check this field value in the configuration item.");

            return database.GetItem(bucketId, args.Language);
        }

        public async Task<string> GetPublicLinkHtmlAsync(IEntity assetEntity, IEntity originalPublicLinkEntity, IEntity thumbnailPublicLinkEntity)
        {
            // The src attribute comes from the original rendition's public link and thumbnailsrc
            // from the thumbnail's public link, both read from the public_link entry of their
            // extension data.
            JToken srcUrl = originalPublicLinkEntity.GetExtensionData()["public_link"];
            JToken thumbnailsrcUrl = thumbnailPublicLinkEntity.GetExtensionData()["public_link"];
            var fileProperties = await assetEntity.GetPropertyValueAsync<object>("FileProperties", MemberLoadOption.Raw).ConfigureAwait(true);
            var fileName = await assetEntity.GetPropertyValueAsync<string>("FileName", MemberLoadOption.Raw).ConfigureAwait(true);
            var alt = fileName;
            // Height and width are read from the raw FileProperties JSON at properties.height and
            // properties.width; a value that is not a string becomes null and is written as an
            // empty attribute. The file name also serves as the alt text.
            var height = ((dynamic)((dynamic)fileProperties).properties).height.Value as string;
            var width = ((dynamic)((dynamic)fileProperties).properties).width.Value as string;
            // Every interpolated value except the entity id is HTML-encoded, and mediaid is left
            // empty.
            var htmlValue = $"<image stylelabs-content-id=\"{assetEntity.Id}\" thumbnailsrc=\"{WebUtility.HtmlEncode(thumbnailsrcUrl?.ToString())}\" src=\"{WebUtility.HtmlEncode(srcUrl?.ToString())}\" mediaid=\"\" stylelabs-content-type=\"Image\" alt=\"{WebUtility.HtmlEncode(alt)}\" height=\"{WebUtility.HtmlEncode(height)}\" width=\"{WebUtility.HtmlEncode(width)}\" />";
            return htmlValue;
        }

        public async Task<IEntity> GetAssetPublicLinkEntityAsync(long assetId, string renditionType)
        {
            // Looks for an M.PublicLink whose AssetToPublicLink parent is the asset and whose
            // Resource equals the rendition. If none exists, one is created, and the resulting id
            // is loaded with the non-retrying GetEntity.
            var query = new Query
            {
                Filter = new CompositeQueryFilter
                {
                    Children = new QueryFilter[]
                    {
                        new DefinitionQueryFilter { Name = "M.PublicLink" },
                        new RelationQueryFilter { ParentId = assetId, Relation = "AssetToPublicLink" },
                        new PropertyQueryFilter { Property = "Resource", Value= renditionType }
                    }
                }
            };

            var result = await QueryRelatedEntityIdAsync(query).ConfigureAwait(true);
            if (!result.HasValue)
            {
                result = await CreatePublicLinkAsync(assetId, renditionType).ConfigureAwait(true);
                if (!result.HasValue)
                    return null;
            }
            var publicLinkEntity = this.GetEntity(result.Value);
            return publicLinkEntity;
        }

        public async Task<long> CreatePublicLinkAsync(long assetId, string renditionType)
        {
            // Creates a new M.PublicLink, sets its resource to the rendition, links it as a child
            // of the asset through AssetToPublicLink, saves it, and returns the id from SaveAsync.
            var thumbnailEntity = await _mClient.EntityFactory.CreateAsync("M.PublicLink").ConfigureAwait(true);
            thumbnailEntity.SetPropertyValue("resource", renditionType);
            var thumbnailRelation = thumbnailEntity.GetRelation("AssetToPublicLink", RelationRole.Child);
            thumbnailRelation.SetIds(new[] { assetId });
            var entityId = await _mClient.Entities.SaveAsync(thumbnailEntity).ConfigureAwait(true);
            return entityId;
        }

        public async Task<long?> QueryRelatedEntityIdAsync(Query query)
        {
            // Returns the first id of the query result, or null when the result has no items.
            var result = await _mClient.Querying.QueryIdsAsync(query).ConfigureAwait(true) as IIdQueryResult;
            var items = result.Items;
            long? res = null;
            if (items != null && items.Count > 0)
            {
                res = items.First();
            }
            return res;
        }

        public async Task<IList<long>> QueryRelatedEntityIdsAsync(Query query)
        {
            // Returns the items list of the query result directly.
            var result = await _mClient.Querying.QueryIdsAsync(query).ConfigureAwait(true) as IIdQueryResult;
            var items = result.Items;
            return items;
        }

        public async Task<long?> GetRelatedEntityIdAsync(long entityId, string cmpRelation)
        {
            // Finds entities whose cmpRelation relation has entityId as parent and returns the
            // first match's id, or null when there is none.
            var query = new Query
            {
                Filter = new RelationQueryFilter { ParentId = entityId, Relation = cmpRelation }
            };

            var assetId = await QueryRelatedEntityIdAsync(query).ConfigureAwait(true);

            return assetId;
        }
    }
}
