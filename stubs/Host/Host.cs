// Host stand-in: the start of the CMS host. Loads configuration and item data from an app root,
// builds the service container, runs the initialize pipeline and starts the scheduling agents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Abstractions;
using Sitecore.Caching;
using Sitecore.Configuration;
using Sitecore.ContentTagging.Core.Factories;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Pipelines;

namespace Sitecore
{
    public static class Host
    {
        private static readonly List<Timer> AgentTimers = new List<Timer>();

        public static string AppRoot { get; private set; }

        /// <summary>
        /// Stand-in API: starts the host on the web root or folder given.
        /// </summary>
        public static void Start(string appRoot)
        {
            AppRoot = Path.GetFullPath(appRoot);
            AgentTimers.ForEach(timer => timer.Dispose());
            AgentTimers.Clear();
            ConfigReader.Reset();
            Factory.Reset();
            CorePipeline.Reset();

            ConfigReader.Include(LoadResource("Host.config"));
            var connectionStrings = Path.Combine(AppRoot, "App_Config", "ConnectionStrings.config");
            if (File.Exists(connectionStrings))
            {
                ConfigReader.LoadConnectionStrings(LoadFile(connectionStrings));
            }

            foreach (var include in Files(Path.Combine(AppRoot, "App_Config", "Include"), "*.config"))
            {
                ConfigReader.Include(LoadFile(include));
            }

            lock (Database.All)
            {
                Database.All.Clear();
                Template.All.Clear();
                foreach (var name in new[] { "master", "core", "web" })
                {
                    Database.All[name] = new Database(name);
                }
            }

            // Templates and languages of every file first, so an item may use a template of any file.
            var itemFiles = LoadResource("Host.items.xml").SelectNodes("/databases/items").OfType<XmlElement>()
                .Concat(Files(Path.Combine(AppRoot, "App_Data", "items"), "*.xml").Select(file => LoadFile(file).DocumentElement)
                    .SelectMany(root => root.Name == "databases" ? root.SelectNodes("items").OfType<XmlElement>() : new[] { root })).ToList();
            itemFiles.ForEach(element => LoadItems(element, false));
            itemFiles.ForEach(element => LoadItems(element, true));

            var services = new ServiceCollection();
            services.AddSingleton<BaseFactory, DefaultFactory>();
            services.AddSingleton<BaseSettings, DefaultSettings>();
            services.AddSingleton<BaseLog, DefaultLog>();
            services.AddSingleton<BaseCacheManager, DefaultCacheManager>();
            services.AddSingleton<IContentTaggingProviderFactory, ContentTaggingProviderFactory>();
            foreach (var configurator in ConfigReader.Root.SelectNodes("services/configurator").OfType<XmlElement>())
            {
                ((IServicesConfigurator)Factory.CreateObject(configurator, true)).Configure(services);
            }

            ServiceLocator.ServiceProvider = services.BuildServiceProvider();

            CorePipeline.Run("initialize", new PipelineArgs());

            foreach (var agent in ConfigReader.Root.SelectNodes("scheduling/agent").OfType<XmlElement>())
            {
                var interval = TimeSpan.Parse(agent.GetAttribute("interval"));
                // A zero interval here gives a timer that fires once at start and does not repeat,
                // unlike Sitecore, where an interval of 00:00:00 turns the agent off.
                AgentTimers.Add(new Timer(_ => RunAgent(agent), null, interval, interval));
            }
        }

        /// <summary>
        /// Runs a scheduling agent once: its object is created from its node and its method called.
        /// </summary>
        public static void RunAgent(XmlElement agent)
        {
            try
            {
                var obj = Factory.CreateObject(agent, true);
                var method = string.IsNullOrEmpty(agent.GetAttribute("method")) ? "Run" : agent.GetAttribute("method");
                obj.GetType().GetMethod(method, Type.EmptyTypes).Invoke(obj, null);
            }
            catch (Exception ex)
            {
                Log.Error("Scheduling agent failed: " + agent.GetAttribute("type"), ex, typeof(Host));
            }
        }

        private static IEnumerable<string> Files(string folder, string pattern) =>
            Directory.Exists(folder)
                ? Directory.GetFiles(folder, pattern, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();

        private static XmlDocument LoadFile(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            return document;
        }

        private static XmlDocument LoadResource(string name)
        {
            var document = new XmlDocument();
            using (var stream = typeof(Host).Assembly.GetManifestResourceStream(name))
            {
                document.Load(stream);
            }

            return document;
        }

        /// <summary>
        /// Reads an item data file:
        /// &lt;items database="master"&gt; with &lt;language name=""/&gt;,
        /// &lt;template id="" name="" base="id|id"&gt;&lt;field id="" name="" type=""/&gt;&lt;/template&gt; and
        /// &lt;item id="" name="" parent="id or path" template=""&gt;&lt;field name="" or id="" lang="en" version="1"&gt;value&lt;/field&gt;&lt;/item&gt;.
        /// </summary>
        private static void LoadItems(XmlElement file, bool items)
        {
            var database = Database.GetDatabase(file.GetAttribute("database")) ?? Database.GetDatabase("master");
            foreach (var element in file.ChildNodes.OfType<XmlElement>())
            {
                if (items)
                {
                    if (element.Name == "item")
                    {
                        LoadItem(database, element);
                    }

                    continue;
                }

                switch (element.Name)
                {
                    case "language":
                        var language = Language.Parse(element.GetAttribute("name"));
                        if (!database.Languages.Contains(language))
                        {
                            database.Languages.Add(language);
                        }

                        break;
                    case "template":
                        var template = new Template { ID = ID.Parse(element.GetAttribute("id")), Name = element.GetAttribute("name") };
                        template.BaseIds.AddRange(element.GetAttribute("base").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(ID.Parse));
                        template.Fields.AddRange(element.SelectNodes("field").OfType<XmlElement>().Select(f =>
                            new TemplateField { ID = ID.Parse(f.GetAttribute("id")), Name = f.GetAttribute("name"), Type = f.GetAttribute("type") }));
                        Template.All[template.ID] = template;
                        break;
                }
            }
        }

        private static void LoadItem(Database database, XmlElement element)
        {
            var data = new ItemData
            {
                ID = ID.Parse(element.GetAttribute("id")),
                Name = element.GetAttribute("name"),
                ParentID = !element.HasAttribute("parent") ? null
                    : ID.TryParse(element.GetAttribute("parent"), out var parentId) ? parentId : database.FindByPath(element.GetAttribute("parent"))?.ID,
                TemplateID = ID.Parse(element.GetAttribute("template"))
            };
            database.Add(data);
            foreach (var field in element.SelectNodes("field").OfType<XmlElement>())
            {
                var language = Language.Parse(field.HasAttribute("lang") ? field.GetAttribute("lang") : "en");
                var number = field.HasAttribute("version") ? int.Parse(field.GetAttribute("version")) : 1;
                var versions = data.VersionsOf(language);
                while (versions.Count < number)
                {
                    versions.Add(new Dictionary<ID, string>());
                }

                var item = new Item(data, language, new Data.Version(number));
                var fieldId = field.HasAttribute("id") ? ID.Parse(field.GetAttribute("id")) : item.Fields[field.GetAttribute("name")]?.ID;
                Assert.IsNotNull(fieldId, "Unknown field '" + field.GetAttribute("name") + "' on item " + data.Name + ".");
                item[fieldId] = field.InnerText;
            }

            // An item with no field values still has its first version in English.
            if (data.Versions.Values.All(v => v.Count == 0))
            {
                data.VersionsOf(Language.Parse("en")).Add(new Dictionary<ID, string>());
            }
        }
    }
}
