// Host stand-in: the host's per-thread context (database, language, site).
using System;
using System.Web;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.Sites;

namespace Sitecore
{
    public static partial class Context
    {
        [ThreadStatic]
        private static Database _database;

        [ThreadStatic]
        private static Language _language;

        public static Database Database
        {
            get => _database;
            set => _database = value;
        }

        public static Database ContentDatabase => Database.GetDatabase("master");

        public static Language Language
        {
            get => _language ?? Language.Parse("en");
            set => _language = value;
        }

        /// <summary>
        /// The site named by the request's sc_site query value, else the default site "website".
        /// </summary>
        public static SiteContext Site
        {
            get
            {
                string name = null;
                try
                {
                    name = HttpContext.Current?.Request.QueryString["sc_site"];
                }
                catch (HttpException)
                {
                }

                return new SiteContext(string.IsNullOrEmpty(name) ? "website" : name);
            }
        }
    }
}

namespace Sitecore.Sites
{
    public class SiteContext
    {
        public SiteContext(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
