// Host stand-in: accounts from App_Data/users.xml (&lt;users&gt;&lt;user name="domain\name"
// administrator="true" roles="domain\role|..." language="en"/&gt;&lt;/users&gt;), profiles kept in memory.
// Sign-in is not rebuilt: in a web request the current user is the account named by the request's
// basic-auth user name (the password is not checked), else the anonymous account; in-process it is
// set with UserSwitcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Sitecore.Security.Accounts;

namespace Sitecore.Security.Accounts
{
    public class User
    {
        private static readonly Dictionary<string, UserProfile> Profiles = new Dictionary<string, UserProfile>(StringComparer.OrdinalIgnoreCase);

        [ThreadStatic]
        private static Stack<User> _switched;

        private readonly string[] _roles;

        private User(string name, bool isAdministrator, bool isAuthenticated, string[] roles, string language)
        {
            Name = name;
            IsAdministrator = isAdministrator;
            IsAuthenticated = isAuthenticated;
            _roles = roles;
            lock (Profiles)
            {
                if (!Profiles.TryGetValue(name, out var profile))
                {
                    profile = new UserProfile { ClientLanguage = language };
                    Profiles[name] = profile;
                }

                Profile = profile;
            }
        }

        public string Name { get; }

        /// <summary>
        /// Here Domain is the text before the first backslash, or empty when the name has none,
        /// while in Sitecore the property gives a Domain object.
        /// </summary>
        public string Domain => Name.Contains("\\") ? Name.Substring(0, Name.IndexOf('\\')) : string.Empty;

        public string LocalName => Name.Substring(Name.IndexOf('\\') + 1);

        public bool IsAdministrator { get; }

        public bool IsAuthenticated { get; }

        public UserProfile Profile { get; }

        public static User Current
        {
            get
            {
                if (_switched != null && _switched.Count > 0)
                {
                    return _switched.Peek();
                }

                return FromName(BasicAuthUserName(), true) ?? Anonymous;
            }
        }

        public static User Anonymous => new User("extranet\\Anonymous", false, false, new string[0], string.Empty);

        /// <summary>
        /// Only the roles listed for the account in users.xml count here, while Sitecore's role
        /// check also follows roles that are members of other roles.
        /// </summary>
        public bool IsInRole(string roleName) => _roles.Contains(roleName, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The account of that name in App_Data/users.xml, else null.
        /// </summary>
        public static User FromName(string userName, bool isAuthenticated)
        {
            var file = Path.Combine(Host.AppRoot ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data", "users.xml");
            if (string.IsNullOrEmpty(userName) || !File.Exists(file))
            {
                return null;
            }

            var document = new XmlDocument();
            document.Load(file);
            var user = document.SelectNodes("/users/user").OfType<XmlElement>()
                .FirstOrDefault(u => string.Equals(u.GetAttribute("name"), userName, StringComparison.OrdinalIgnoreCase));
            return user == null
                ? null
                : new User(user.GetAttribute("name"), user.GetAttribute("administrator") == "true", isAuthenticated,
                    user.GetAttribute("roles").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), user.GetAttribute("language"));
        }

        internal static void Push(User user)
        {
            (_switched ?? (_switched = new Stack<User>())).Push(user);
        }

        internal static void Pop() => _switched.Pop();

        private static string BasicAuthUserName()
        {
            var header = HttpContext.Current?.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return credentials.Split(':')[0];
        }

        public override string ToString() => Name;
    }

    public class UserProfile
    {
        private readonly Dictionary<string, string> _custom = new Dictionary<string, string>();

        public string ClientLanguage { get; set; }

        public string GetCustomProperty(string name)
        {
            lock (_custom)
            {
                return _custom.TryGetValue(name, out var value) ? value : string.Empty;
            }
        }

        public void SetCustomProperty(string name, string value)
        {
            lock (_custom)
            {
                _custom[name] = value;
            }
        }

        /// <summary>
        /// Save stores nothing in this stub, so profile values last only as long as the process.
        /// Sitecore writes the profile to its profile store.
        /// </summary>
        public void Save()
        {
        }
    }

    /// <summary>
    /// Sets the current user for its scope.
    /// </summary>
    public class UserSwitcher : IDisposable
    {
        private readonly bool _switched;

        public UserSwitcher(User user)
        {
            _switched = user != null;
            if (_switched)
            {
                User.Push(user);
            }
        }

        public void Dispose()
        {
            if (_switched)
            {
                User.Pop();
            }
        }
    }
}

namespace Sitecore.SecurityModel
{
    /// <summary>
    /// The stand-in checks no rights, so disabling security changes nothing.
    /// </summary>
    public class SecurityDisabler : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Sitecore
{
    public static partial class Context
    {
        public static User User => User.Current;
    }
}
