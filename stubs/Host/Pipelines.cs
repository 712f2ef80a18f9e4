// Host stand-in: the host's pipelines (processors from configuration, run in order) and the
// arguments of the host pipelines the connector takes part in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Xml.Xsl;

namespace Sitecore.Pipelines
{
    public class PipelineArgs
    {
        public bool Aborted { get; private set; }

        public void AbortPipeline() => Aborted = true;
    }

    public static class CorePipeline
    {
        private static readonly Dictionary<XmlNode, object> Processors = new Dictionary<XmlNode, object>();

        internal static void Reset()
        {
            lock (Processors)
            {
                Processors.Clear();
            }
        }

        /// <summary>
        /// Calls each processor's Process(args), or the node's method, in order; stops once the
        /// args are aborted. Each processor is created once.
        /// </summary>
        public static void Run(string pipelineName, PipelineArgs args)
        {
            var pipeline = ConfigReader.Root.SelectSingleNode("pipelines/" + pipelineName);
            if (pipeline == null)
            {
                throw new InvalidOperationException("Could not find the pipeline: " + pipelineName);
            }

            foreach (var node in pipeline.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "processor"))
            {
                if (args.Aborted)
                {
                    return;
                }

                object processor;
                lock (Processors)
                {
                    if (!Processors.TryGetValue(node, out processor))
                    {
                        processor = Factory.CreateObject(node, true);
                        Processors[node] = processor;
                    }
                }

                var methodName = string.IsNullOrEmpty(node.GetAttribute("method")) ? "Process" : node.GetAttribute("method");
                var method = processor.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .First(m => m.Name == methodName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args));
                try
                {
                    method.Invoke(processor, new object[] { args });
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}

namespace Sitecore.Pipelines.GetContentEditorWarnings
{
    public class GetContentEditorWarningsArgs : PipelineArgs
    {
        public Item Item { get; set; }

        public List<ContentEditorWarning> Warnings { get; } = new List<ContentEditorWarning>();

        public void Add(string title, string text) => Warnings.Add(new ContentEditorWarning { Title = title, Text = text });
    }

    public class ContentEditorWarning
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}

namespace Sitecore.Pipelines.GetLookupSourceItems
{
    public class GetLookupSourceItemsArgs : PipelineArgs
    {
        public string Source { get; set; }

        public Item Item { get; set; }

        public List<Item> Result { get; } = new List<Item>();
    }

    /// <summary>
    /// The host's processor: "query:" followed by an item path, absolute or relative to the item.
    /// </summary>
    public class ProcessQuerySource
    {
        public void Process(GetLookupSourceItemsArgs args)
        {
            if (args.Source == null || !args.Source.StartsWith("query:", StringComparison.OrdinalIgnoreCase) || args.Item == null)
            {
                return;
            }

            var item = args.Item;
            // Only a plain item path is followed here, with "." and ".." steps and child names
            // matched without case, and at most one item is added. Sitecore's processor runs the
            // text after "query:" as a Sitecore query, which can return many items.
            var path = args.Source.Substring("query:".Length).Trim();
            if (path.StartsWith("/", StringComparison.Ordinal))
            {
                item = item.Database.GetItem(path, item.Language);
            }
            else
            {
                foreach (var step in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    item = step == "." ? item : step == ".." ? item?.Parent : item?.Children.FirstOrDefault(c => string.Equals(c.Name, step, StringComparison.OrdinalIgnoreCase));
                }
            }

            if (item != null)
            {
                args.Result.Add(item);
            }
        }
    }
}

namespace Sitecore.Pipelines.RenderField
{
    public class RenderFieldArgs : PipelineArgs
    {
        public Item Item { get; set; }

        public string FieldName { get; set; }

        public string FieldValue { get; set; }

        public string FieldTypeKey { get; set; }

        public SafeDictionary<string, string> Parameters { get; } = new SafeDictionary<string, string>();

        public RenderFieldResult Result { get; } = new RenderFieldResult();
    }
}

namespace Sitecore.Xml.Xsl
{
    public class RenderFieldResult
    {
        public string FirstPart { get; set; } = string.Empty;

        public string LastPart { get; set; } = string.Empty;

        public override string ToString() => FirstPart + LastPart;
    }
}

namespace Sitecore.Collections
{
    /// <summary>
    /// A dictionary that gives the default value for a missing key.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : default(TValue);
            set => base[key] = value;
        }
    }
}

namespace Sitecore.Xml
{
    public static class XmlUtil
    {
        public static string GetAttribute(string name, XmlNode node) => node?.Attributes?[name]?.Value ?? string.Empty;
    }
}
