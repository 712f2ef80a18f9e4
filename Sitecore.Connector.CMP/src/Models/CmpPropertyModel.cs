/*
 * Describes one node of a nested taxonomy path read from the content hub. It records where the
 * node sits in the path through Index, IsRootNode and IsLeafNode. It links the node to its parent
 * through ParentNodeId, which is nullable. It also holds the node's entity definition and the raw
 * value of the property read from that node.
 */
using Stylelabs.M.Sdk.Contracts.Base;

namespace Sitecore.Connector.CMP.Models
{
    public class CmpPropertyModel
    {
        /// <summary>
        /// Specifies the index in nested node path
        /// </summary>
        public long Index { get; set; }

        /// <summary>
        /// Specifies whether the node is root node
        /// </summary>
        public bool IsRootNode { get; set; }

        /// <summary>
        /// Specifies whether the node is leaf node.
        /// </summary>
        public bool IsLeafNode { get; set; }

        /// <summary>
        /// Gets the parent node identifier
        /// </summary>
        public long? ParentNodeId { get; set; }

        /// <summary>
        /// Gets the node identifier
        /// </summary>
        public long NodeId { get; set; }

        /// <summary>
        /// Gets the node definition
        /// </summary>
        public IEntityDefinition EntityDefinition { get; set; }

        /// <summary>
        /// Gets the field value of node
        /// </summary>
        public object PropertyValue { get; set; }
    }
}
