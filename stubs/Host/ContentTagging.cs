// Host stand-in: content tagging. The default taxonomy provider keeps one tag item per tag name in
// the tag folder; the default tagger adds tag ids to the item's __Semantics field.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.ContentTagging.Core.Models;
using Sitecore.ContentTagging.Core.Providers;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.ContentTagging.Core.Models
{
    public class TagData
    {
        public string TagName { get; set; }
    }

    public class Tag
    {
        public string ID { get; set; }

        public string TagName { get; set; }
    }
}

namespace Sitecore.ContentTagging.Core.Providers
{
    public interface ITaxonomyProvider
    {
        IEnumerable<Tag> CreateTags(IEnumerable<TagData> tagData);
    }

    public interface ITagger<in T>
    {
        void TagContent(T content, IEnumerable<Tag> tags);
    }

    public class DefaultTaxonomyProvider : ITaxonomyProvider
    {
        internal static readonly ID TagFolderId = new ID("{0A5B6C3D-2E71-4F08-9B3C-7D1E2F4A5B60}");
        internal static readonly ID TagTemplateId = new ID("{6B0E4F21-9C3A-4D57-8E12-3F4A5B6C7D80}");

        public IEnumerable<Tag> CreateTags(IEnumerable<TagData> tagData)
        {
            var folder = Context.Database.GetItem(TagFolderId);
            var tags = new List<Tag>();
            foreach (var data in tagData)
            {
                lock (TagFolderId)
                {
                    var tagItem = folder.Children.FirstOrDefault(child => string.Equals(child.Name, data.TagName, StringComparison.Ordinal))
                                  ?? folder.Add(data.TagName, new TemplateID(TagTemplateId));
                    tags.Add(new Tag { ID = tagItem.ID.ToString(), TagName = tagItem.Name });
                }
            }

            return tags;
        }
    }

    public class DefaultTagger : ITagger<Item>
    {
        public void TagContent(Item content, IEnumerable<Tag> tags)
        {
            MultilistField semantics = content.Fields["__Semantics"];
            content.Editing.BeginEdit();
            foreach (var tag in tags)
            {
                semantics.Add(tag.ID);
            }

            content.Editing.EndEdit();
        }
    }
}

namespace Sitecore.ContentTagging.Core.Factories
{
    public interface IContentTaggingProviderFactory
    {
        ITaxonomyProvider CreateTaxonomyProvider(string providerName);

        ITagger<T> CreateTagger<T>(string taggerName);
    }

    /// <summary>
    /// Knows the default provider and tagger by name; an unknown name yields null.
    /// </summary>
    public class ContentTaggingProviderFactory : IContentTaggingProviderFactory
    {
        public ITaxonomyProvider CreateTaxonomyProvider(string providerName) =>
            providerName == "DefaultTaxonomyProvider" ? new DefaultTaxonomyProvider() : null;

        public ITagger<T> CreateTagger<T>(string taggerName) =>
            taggerName == "DefaultTagger" ? new DefaultTagger() as ITagger<T> : null;
    }
}
