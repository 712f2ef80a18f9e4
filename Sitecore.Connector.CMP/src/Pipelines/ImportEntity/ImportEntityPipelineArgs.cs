/*
 * Carries state between the processors of the import entity pipeline. Only BusMessage is fixed
 * when the object is built. The entity, the target item, the mapping items, the language and the
 * identifiers are set by processors as the import goes on. Exception holds the most recent failure
 * recorded by any processor.
 */
using Microsoft.Azure.ServiceBus;
using Stylelabs.M.Sdk.Contracts.Base;
using Sitecore.Data.Items;
using Sitecore.Pipelines;
using System;
using Sitecore.Globalization;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class ImportEntityPipelineArgs : PipelineArgs
    {
        public ImportEntityPipelineArgs(Message busMessage)
        {
            BusMessage = busMessage;
        }

        public string EntityIdentifier { get; set; }

        public Message BusMessage { get; }

        public Exception Exception { get; set; }

        public Item ConfigItem { get; set; }

        public IEntity Entity { get; set; }

        public Item Item { get; set; }

        public Item EntityMappingItem { get; set; }

        public string ContentTypeIdentifier { get; set; }

        public Language Language { get; set; }
        public IEntityDefinition EntityDefinition { get; set; }

        public string VariantEntityIdentifier { get; set; }
    }
}
