// Host stand-in: the host's configuration (include files merged in file order), its object factory
// and its settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Abstractions;
using Sitecore.Data;
using Sitecore.DependencyInjection;
using Sitecore.Exceptions;

namespace Sitecore.Configuration
{
    public static class ConfigReader
    {
        internal static XmlDocument Document { get; private set; } = NewDocument();

        internal static Dictionary<string, string> ConnectionStrings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The merged &lt;sitecore&gt; element.
        /// </summary>
        public static XmlElement Root => Document.DocumentElement;

        internal static void Reset()
        {
            Document = NewDocument();
            ConnectionStrings.Clear();
        }

        private static XmlDocument NewDocument()
        {
            var document = new XmlDocument();
            document.LoadXml("<sitecore/>");
            return document;
        }

        /// <summary>
        /// Merges the &lt;sitecore&gt; section of an include file: an element without attributes
        /// (settings, pipelines, a pipeline) joins the one of the same name, anything else is
        /// appended.
        /// </summary>
        internal static void Include(XmlDocument include)
        {
            var section = include.SelectSingleNode("/configuration/sitecore");
            if (section != null)
            {
                Merge(Root, section);
            }
        }

        /// <summary>
        /// Patch instructions such as patch:before, patch:instead, patch:attribute or patch:delete
        /// are not applied here, unlike Sitecore's include merge. Only elements without attributes
        /// are joined by name, so a setting declared again in a later file is appended as a second
        /// element rather than replacing the first.
        /// </summary>
        private static void Merge(XmlNode target, XmlNode source)
        {
            foreach (var child in source.ChildNodes.OfType<XmlElement>())
            {
                var existing = child.Attributes.Count == 0 ? target.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == child.Name && e.Attributes.Count == 0) : null;
                if (existing != null)
                {
                    Merge(existing, child);
                }
                else
                {
                    target.AppendChild(Document.ImportNode(child, true));
                }
            }
        }

        internal static void LoadConnectionStrings(XmlDocument document)
        {
            foreach (var add in document.SelectNodes("/connectionStrings/add").OfType<XmlElement>())
            {
                ConnectionStrings[add.GetAttribute("name")] = add.GetAttribute("connectionString");
            }
        }
    }

    public static class Factory
    {
        private static readonly Dictionary<XmlNode, object> SingleInstances = new Dictionary<XmlNode, object>();

        internal static void Reset()
        {
            lock (SingleInstances)
            {
                SingleInstances.Clear();
            }
        }

        public static Database GetDatabase(string name) => Database.GetDatabase(name);

        public static XmlNode GetConfigNode(string path) => ConfigReader.Root.SelectSingleNode(path);

        /// <summary>
        /// Builds the object described by the node at the path under &lt;sitecore&gt;.
        /// </summary>
        public static object CreateObject(string configPath, bool assert)
        {
            var node = GetConfigNode(configPath);
            if (node == null)
            {
                if (assert)
                {
                    throw new ConfigurationException("Could not find configuration node: " + configPath);
                }

                return null;
            }

            return CreateObject(node, assert);
        }

        /// <summary>
        /// Builds the object of a node: its type, created from the container when resolve is set,
        /// once when singleInstance is set, and each child node with hint="raw:Method" handed to
        /// that method.
        /// </summary>
        public static object CreateObject(XmlNode configNode, bool assert)
        {
            var typeName = (configNode as XmlElement)?.GetAttribute("type");
            if (string.IsNullOrEmpty(typeName))
            {
                if (assert)
                {
                    throw new ConfigurationException("The configuration node has no type: " + configNode.OuterXml);
                }

                return null;
            }

            var single = ((XmlElement)configNode).GetAttribute("singleInstance") == "true";
            lock (SingleInstances)
            {
                if (single && SingleInstances.TryGetValue(configNode, out var instance))
                {
                    return instance;
                }

                var type = Type.GetType(typeName, true);
                var obj = ((XmlElement)configNode).GetAttribute("resolve") == "true"
                    ? ActivatorUtilities.CreateInstance(ServiceLocator.ServiceProvider, type)
                    : Activator.CreateInstance(type, true);

                // Only raw: hints are acted on here. Sitecore's factory also sets properties from
                // child elements, passes param children to the constructor and handles list:
                // hints, and none of these happens in this stub.
                foreach (var child in configNode.ChildNodes.OfType<XmlElement>())
                {
                    var hint = child.GetAttribute("hint");
                    if (hint.StartsWith("raw:", StringComparison.Ordinal))
                    {
                        type.GetMethod(hint.Substring(4), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(obj, new object[] { child });
                    }
                }

                if (single)
                {
                    SingleInstances[configNode] = obj;
                }

                return obj;
            }
        }

        public static T CreateObject<T>(XmlNode configNode) where T : class => CreateObject(configNode, true) as T;
    }

    public static class Settings
    {
        public static string GetSetting(string name) => GetSetting(name, string.Empty);

        /// <summary>
        /// The value of the last setting of that name, else the default.
        /// </summary>
        public static string GetSetting(string name, string defaultValue)
        {
            // Because the merge appends repeated settings rather than patching them, one name can
            // match several elements, and the last one, from the latest include file, is the one
            // used.
            var setting = ConfigReader.Root.SelectNodes("settings/setting").OfType<XmlElement>().LastOrDefault(s => s.GetAttribute("name") == name);
            return setting?.GetAttribute("value") ?? defaultValue;
        }

        public static int GetIntSetting(string name, int defaultValue) =>
            int.TryParse(GetSetting(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static double GetDoubleSetting(string name, double defaultValue) =>
            double.TryParse(GetSetting(name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static string GetConnectionString(string name) =>
            ConfigReader.ConnectionStrings.TryGetValue(name, out var value) ? value : null;
    }

    internal class DefaultFactory : BaseFactory
    {
        public override object CreateObject(string configPath, bool assert) => Factory.CreateObject(configPath, assert);

        public override T CreateObject<T>(XmlNode configNode) => Factory.CreateObject<T>(configNode);

        public override Database GetDatabase(string name) => Factory.GetDatabase(name);
    }

    internal class DefaultSettings : BaseSettings
    {
        public override string GetSetting(string name, string defaultValue) => Settings.GetSetting(name, defaultValue);

        public override int GetIntSetting(string name, int defaultValue) => Settings.GetIntSetting(name, defaultValue);

        public override double GetDoubleSetting(string name, double defaultValue) => Settings.GetDoubleSetting(name, defaultValue);

        public override string GetConnectionString(string name) => Settings.GetConnectionString(name);
    }
}

namespace Sitecore.Configuration.KnownSettings
{
    public static class CachingSettingsExtensions
    {
        public static CachingSettings Caching(this BaseSettings settings) => new CachingSettings(settings);
    }

    public class CachingSettings
    {
        private readonly BaseSettings _settings;

        internal CachingSettings(BaseSettings settings)
        {
            _settings = settings;
        }

        public long MediumCacheSize => _settings.GetIntSetting("Caching.MediumCacheSize", 10 * 1024 * 1024);
    }
}

namespace Sitecore.Abstractions
{
    public abstract class BaseFactory
    {
        public abstract object CreateObject(string configPath, bool assert);

        public abstract T CreateObject<T>(XmlNode configNode) where T : class;

        public abstract Database GetDatabase(string name);
    }

    public abstract class BaseSettings
    {
        public abstract string GetSetting(string name, string defaultValue);

        public abstract int GetIntSetting(string name, int defaultValue);

        public abstract double GetDoubleSetting(string name, double defaultValue);

        public abstract string GetConnectionString(string name);
    }
}

namespace Sitecore.DependencyInjection
{
    public interface IServicesConfigurator
    {
        void Configure(IServiceCollection serviceCollection);
    }

    public static class ServiceLocator
    {
        public static IServiceProvider ServiceProvider { get; internal set; }
    }
}
