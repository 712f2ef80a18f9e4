using System.Collections.Generic;
using Sitecore.Data;

namespace Sitecore.Connector.CMP
{
    /// <summary>
    /// Ids of the connector's templates, fields and items, and other fixed values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The connector config item; the entity mappings are its children.
        /// </summary>
        public static readonly ID ConfigItemId = new ID("{EA4F997E-91EA-4534-8E07-C6BD4DCA8330}");

        /// <summary>
        /// The EntityIdentifier field of an imported item (entity base template).
        /// </summary>
        public static readonly ID EntityIdentifierFieldId = new ID("{83C65C0B-781E-4616-9BBD-7F1996D9CD83}");

        /// <summary>
        /// The VariantEntityIdentifier field that marks the version of a variant.
        /// </summary>
        public static readonly ID VariantEntityIdentifierFieldId = new ID("{2580B714-F5F8-49A2-ADD5-4D01BBDAA729}");

        /// <summary>
        /// The template of an entity mapping.
        /// </summary>
        public static readonly ID EntityMappingTemplateId = new ID("{6E3E1BBF-8543-4546-9C4A-96251BC10DDB}");

        /// <summary>
        /// The content type (schema) an entity mapping is for.
        /// </summary>
        public static readonly ID EntityMappingEntityTypeSchemaFieldId = new ID("{B8B80594-D0CD-40E8-89B6-C2897A4E46DD}");

        /// <summary>
        /// The bucket that holds the items of an entity mapping.
        /// </summary>
        public static readonly ID EntityMappingBucketFieldId = new ID("{6DB0B307-407A-45B5-9F27-5852D4986509}");

        /// <summary>
        /// The template of the items an entity mapping creates.
        /// </summary>
        public static readonly ID EntityMappingTemplateFieldId = new ID("{F97A3A44-86B4-41FF-849A-EBFC937A4542}");

        /// <summary>
        /// The template of a field mapping.
        /// </summary>
        public static readonly ID FieldMappingTemplateId = new ID("{C003B298-8F35-482D-A053-DAEB2FCB18F9}");

        /// <summary>
        /// The hub property name of a field mapping.
        /// </summary>
        public static readonly ID FieldMappingCmpFieldNameFieldId = new ID("{0569C2C6-15AB-49A4-82F8-A2EC9D9EF03A}");

        /// <summary>
        /// The item field name of a field mapping.
        /// </summary>
        public static readonly ID FieldMappingSitecoreFieldNameFieldId = new ID("{CBBA049E-FB1F-46A1-91E1-74D929800EF3}");

        /// <summary>
        /// The template of a relation field mapping.
        /// </summary>
        public static readonly ID RelationFieldMappingTemplateId = new ID("{F3385A6F-4984-404B-9C3C-C16A1709ED56}");

        /// <summary>
        /// The hub relation name of a relation or tag field mapping.
        /// </summary>
        public static readonly ID RelationFieldMappingCmpRelationFieldNameFieldId = new ID("{16E496A1-B15E-4687-8AAC-504B974F0B02}");

        /// <summary>
        /// The template of a tag field mapping.
        /// </summary>
        public static readonly ID TagFieldMappingTemplateId = new ID("{A14FE3A7-D7BB-4CE3-A623-99C8D5C313F2}");

        /// <summary>
        /// The tag name option field of a tag field mapping (FullPathNameId or NodeNameId).
        /// </summary>
        public static readonly ID TagNameOptionId = new ID("{C73E845B-A23E-4CE7-8139-6D7A4D0D0F4E}");

        /// <summary>
        /// The non-leaf node option field of a tag field mapping (EnableNonLeafNodeId or DisableNonLeafNodeId).
        /// </summary>
        public static readonly ID NonLeafNodeOptionId = new ID("{94F9D9A4-C22B-4C43-95FD-A90CBBBA4A36}");

        /// <summary>
        /// The optional taxonomy provider name of a tag field mapping.
        /// </summary>
        public static readonly ID CustomTaxonomyProviderNameFieldId = new ID("{12231494-0354-4A62-8627-C98878237C23}");

        /// <summary>
        /// Tag option: a tag is named by its full path.
        /// </summary>
        public static readonly ID FullPathNameId = new ID("{FF2EAA22-FCB8-46AF-A432-C79C6B46EA1E}");

        /// <summary>
        /// Tag option: a tag is named by its node name.
        /// </summary>
        public static readonly ID NodeNameId = new ID("{B38616B2-B555-49D9-9A58-849C29DED0C8}");

        /// <summary>
        /// Tag option: the parent nodes become tags too.
        /// </summary>
        public static readonly ID EnableNonLeafNodeId = new ID("{F740967C-B14A-4279-BCEB-EC0875C1E48C}");

        /// <summary>
        /// Tag option: only the leaf node becomes a tag.
        /// </summary>
        public static readonly ID DisableNonLeafNodeId = new ID("{CDB1BE7B-4386-47BC-A1F3-DC393FF88757}");

        /// <summary>
        /// The gutter icon of items synchronized from a hub entity.
        /// </summary>
        public const string GutterIconPath = "Office/32x32/cloud_refresh.png";

        /// <summary>
        /// Receive errors counted rather than logged each time, by short type name, with their
        /// count since the last log entry.
        /// </summary>
        public static readonly Dictionary<string, int> AggregatedExceptions = new Dictionary<string, int>
        {
            ["ServiceBusCommunicationException"] = 0,
            ["ServiceBusTimeoutException"] = 0,
            ["SocketException"] = 0,
            ["TimeoutException"] = 0
        };
    }
}
