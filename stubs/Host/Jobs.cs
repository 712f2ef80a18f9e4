// Host stand-in: background jobs, the install framework's post step contract and the language
// importer that reads a translation file.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.Security.Accounts;

namespace Sitecore.Jobs
{
    public class DefaultJobOptions
    {
        /// <summary>
        /// The job name, category and site name are ignored in this stub, while Sitecore keeps them
        /// on the options as JobName, Category and SiteName.
        /// </summary>
        public DefaultJobOptions(string jobName, string category, string siteName, object obj, string methodName)
        {
            Object = obj;
            MethodName = methodName;
        }

        public object Object { get; }

        public string MethodName { get; }

        public User ContextUser { get; set; }
    }

    public class Job
    {
        private readonly Thread _thread;

        internal Job(DefaultJobOptions options)
        {
            // Each job gets a thread of its own and keeps no status or messages in this stub,
            // unlike Sitecore, whose jobs run through its job queue and report a status.
            _thread = new Thread(() =>
            {
                using (new UserSwitcher(options.ContextUser))
                {
                    options.Object.GetType().GetMethod(options.MethodName).Invoke(options.Object, null);
                }
            });
        }

        internal void Start() => _thread.Start();

        public void Wait() => _thread.Join();
    }

    public static class JobManager
    {
        /// <summary>
        /// Runs the job's method on a thread.
        /// </summary>
        public static Job Start(DefaultJobOptions options)
        {
            var job = new Job(options);
            job.Start();
            return job;
        }
    }
}

namespace Sitecore.Install.Framework
{
    public interface ITaskOutput
    {
    }

    public interface IPostStep
    {
        void Run(ITaskOutput output, NameValueCollection metaData);
    }
}

namespace Sitecore.Shell.Applications.Globalization.ImportLanguage.ImportLanguageForm
{
    /// <summary>
    /// Reads a translation file:
    /// &lt;phrases&gt;&lt;phrase item="item id or path" field="field name"&gt;&lt;value lang="da"&gt;text&lt;/value&gt;&lt;/phrase&gt;&lt;/phrases&gt;
    /// and writes the values of the languages it was given to the items of its database.
    /// </summary>
    public class Importer
    {
        private readonly string _databaseName;
        private readonly string _file;
        private readonly List<string> _languages;

        public Importer(string databaseName, string file, List<string> languages)
        {
            _databaseName = databaseName;
            _file = file;
            _languages = languages;
        }

        public void Import()
        {
            var database = Database.GetDatabase(_databaseName);
            var document = new XmlDocument();
            document.Load(_file);
            foreach (var phrase in document.SelectNodes("/phrases/phrase").OfType<XmlElement>())
            {
                foreach (var value in phrase.SelectNodes("value").OfType<XmlElement>().Where(v => _languages.Contains(v.GetAttribute("lang"))))
                {
                    var item = database.GetItem(phrase.GetAttribute("item"), Language.Parse(value.GetAttribute("lang")));
                    if (item != null)
                    {
                        item[phrase.GetAttribute("field")] = value.InnerText;
                    }
                }
            }
        }
    }
}
