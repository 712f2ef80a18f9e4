// Host stand-in: languages, the context language and the host's translation call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Sitecore.Data;
using Sitecore.Globalization;

namespace Sitecore.Globalization
{
    public class Language
    {
        private Language(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public CultureInfo CultureInfo => CultureInfo.GetCultureInfo(Name);

        public static Language Parse(string name) => new Language(string.IsNullOrEmpty(name) ? "en" : name);

        public override bool Equals(object obj) => obj is Language other && string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => Name.ToLowerInvariant().GetHashCode();

        public override string ToString() => Name;
    }

    /// <summary>
    /// Sets the context language and the thread's UI culture for its scope.
    /// </summary>
    public class LanguageSwitcher : IDisposable
    {
        private readonly Language _previousLanguage;
        private readonly CultureInfo _previousCulture;

        public LanguageSwitcher(Language language)
        {
            _previousLanguage = Context.Language;
            _previousCulture = Thread.CurrentThread.CurrentUICulture;
            Context.Language = language;
            Thread.CurrentThread.CurrentUICulture = language.CultureInfo;
        }

        public void Dispose()
        {
            Context.Language = _previousLanguage;
            Thread.CurrentThread.CurrentUICulture = _previousCulture;
        }
    }

    /// <summary>
    /// The host's dictionary is not rebuilt: a text translates to itself.
    /// </summary>
    public static class Translate
    {
        public static string Text(string key) => key;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizationTextsAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Sitecore.Data.Managers
{
    public static class LanguageManager
    {
        public static Language DefaultLanguage => Language.Parse("en");

        public static Language GetLanguage(string name) => Language.Parse(name);

        /// <summary>
        /// The languages that the database's item data declares.
        /// </summary>
        public static IEnumerable<Language> GetLanguages(Database database) => database.Languages.ToList();
    }
}
