// Host stand-in: the host's per-thread context (database, language, site).
using System;
using System.Globalization;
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

namespace Sitecore
{
    public static class DateUtil
    {
        /// <summary>
        /// The date as yyyyMMdd, with THHmmss when the time is included, and a Z when it is marked UTC.
        /// </summary>
        public static string ToIsoDate(DateTime date, bool includeTime, bool isUtc) =>
            date.ToString(includeTime ? "yyyyMMdd'T'HHmmss" : "yyyyMMdd", CultureInfo.InvariantCulture) + (isUtc ? "Z" : string.Empty);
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
