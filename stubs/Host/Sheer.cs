// Host stand-in: the editor's client page. No page is drawn: every response command is recorded
// in a list (ClientPage.Commands), client pipelines run by reflection and resume on PostBack.
// Also the editor commands, created by name from the commands/command configuration.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;

namespace Sitecore
{
    public static partial class Context
    {
        [ThreadStatic]
        private static ClientPage _clientPage;

        /// <summary>
        /// The thread's client page; set a new one to start from an empty command list.
        /// </summary>
        public static ClientPage ClientPage
        {
            get => _clientPage ?? (_clientPage = new ClientPage());
            set => _clientPage = value;
        }
    }

    public static class Client
    {
        /// <summary>
        /// The item of the content database; throws when it does not exist.
        /// </summary>
        public static Item GetItemNotNull(string id, Language language)
        {
            var item = Data.ID.TryParse(id, out var itemId) ? Context.ContentDatabase.GetItem(itemId, language) : null;
            if (item == null)
            {
                throw new InvalidOperationException("Item not found: " + id);
            }

            return item;
        }
    }
}

namespace Sitecore.Web.UI.Pages
{
    /// <summary>
    /// A recorded response command: its name and its named arguments.
    /// ShowModalDialog: url, width, height, message, header, response; SetAttribute: id, name, value;
    /// Eval: script; Alert: text; SetInnerHtml: id, html.
    /// </summary>
    public class ClientCommand
    {
        internal ClientCommand(string name, params string[] namesAndValues)
        {
            Name = name;
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                Arguments[namesAndValues[i]] = namesAndValues[i + 1];
            }
        }

        public string Name { get; }

        public NameValueCollection Arguments { get; } = new NameValueCollection();

        public string this[string argument] => Arguments[argument];

        public override string ToString() => Name + "(" + string.Join(", ", Arguments.AllKeys.Select(k => k + "=" + Arguments[k])) + ")";
    }

    public class ClientResponse
    {
        internal List<ClientCommand> Commands { get; } = new List<ClientCommand>();

        internal void Add(string name, params string[] namesAndValues) => Commands.Add(new ClientCommand(name, namesAndValues));

        public void ShowModalDialog(ModalDialogOptions options) =>
            Add("ShowModalDialog", "url", options.Url, "width", options.Width, "height", options.Height, "message", options.Message,
                "header", options.Header, "response", options.Response ? "true" : "false");
    }

    public class ClientPage
    {
        private Pending _pending;

        public ClientResponse ClientResponse { get; } = new ClientResponse();

        /// <summary>
        /// Stand-in API: the response commands recorded so far, oldest first.
        /// </summary>
        public IReadOnlyList<ClientCommand> Commands => ClientResponse.Commands;

        /// <summary>
        /// Stand-in API: whether a client pipeline waits for a postback.
        /// </summary>
        public bool IsWaiting => _pending != null;

        public string GetClientEvent(string message) => "postEvent('" + message.Replace("'", "\\'") + "')";

        public void Start(object target, string method) => Start(target, method, null);

        /// <summary>
        /// Runs the client pipeline method (one ClientPipelineArgs parameter, instance or static,
        /// any visibility, the most derived of that name) of the target's type.
        /// </summary>
        public void Start(object target, string method, NameValueCollection parameters)
        {
            MethodInfo info = null;
            for (var type = target.GetType(); type != null && info == null; type = type.BaseType)
            {
                info = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(ClientPipelineArgs));
            }

            if (info == null)
            {
                throw new InvalidOperationException(target.GetType().FullName + " has no client pipeline method " + method + ".");
            }

            Run(new Pending { Target = target, Method = info, Args = new ClientPipelineArgs(parameters) });
        }

        /// <summary>
        /// Stand-in API: the dialog returned; runs the waiting pipeline method again with
        /// IsPostBack and Result set.
        /// </summary>
        public void PostBack(string result)
        {
            var pending = _pending ?? throw new InvalidOperationException("No client pipeline waits for a postback.");
            pending.Args.IsPostBack = true;
            pending.Args.Result = result;
            Run(pending);
        }

        private void Run(Pending pending)
        {
            _pending = null;
            pending.Args.Waiting = false;
            try
            {
                pending.Method.Invoke(pending.Method.IsStatic ? null : pending.Target, new object[] { pending.Args });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            if (pending.Args.Waiting)
            {
                _pending = pending;
            }
        }

        private class Pending
        {
            public object Target;
            public MethodInfo Method;
            public ClientPipelineArgs Args;
        }
    }
}

namespace Sitecore.Web.UI.Sheer
{
    public class ClientPipelineArgs : PipelineArgs
    {
        public ClientPipelineArgs(NameValueCollection parameters = null)
        {
            Parameters = parameters == null ? new NameValueCollection() : new NameValueCollection(parameters);
        }

        public NameValueCollection Parameters { get; }

        public bool IsPostBack { get; internal set; }

        public string Result { get; set; }

        public bool HasResult => !string.IsNullOrEmpty(Result);

        internal bool Waiting { get; set; }

        public void WaitForPostBack() => Waiting = true;
    }

    public class ModalDialogOptions
    {
        public ModalDialogOptions(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public string Width { get; set; } = string.Empty;

        public string Height { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public string Header { get; set; } = string.Empty;

        public bool Response { get; set; }
    }

    /// <summary>
    /// Writes response commands to the context client page.
    /// </summary>
    public static class SheerResponse
    {
        private static ClientResponse Response => Context.ClientPage.ClientResponse;

        public static void ShowModalDialog(string url, bool response) => ShowModalDialog(url, string.Empty, string.Empty, string.Empty, response);

        public static void ShowModalDialog(string url, string width, string height, string message, bool response) =>
            Response.ShowModalDialog(new ModalDialogOptions(url) { Width = width, Height = height, Message = message, Response = response });

        public static void SetAttribute(string id, string name, string value) => Response.Add("SetAttribute", "id", id, "name", name, "value", value);

        public static void Eval(string script) => Response.Add("Eval", "script", script);

        public static void Alert(string text) => Response.Add("Alert", "text", text);

        public static void SetInnerHtml(string id, string html) => Response.Add("SetInnerHtml", "id", id, "html", html);
    }

    /// <summary>
    /// A message sent to a control, e.g. new Message("contentimage:clear") { Arguments = { ["id"] = "IMG1" } }.
    /// </summary>
    public class Message
    {
        public Message(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public NameValueCollection Arguments { get; } = new NameValueCollection();

        public string this[string name] => Arguments[name];
    }
}

namespace Sitecore.Shell.Framework.Commands
{
    public abstract class Command
    {
        public abstract void Execute(CommandContext context);
    }

    public class CommandContext
    {
        public CommandContext(params Item[] items)
        {
            Items = items;
        }

        public Item[] Items { get; }

        public NameValueCollection Parameters { get; } = new NameValueCollection();
    }

    public static class CommandManager
    {
        /// <summary>
        /// A new instance of the command named in commands/command, else null.
        /// </summary>
        public static Command GetCommand(string name)
        {
            var node = ConfigReader.Root.SelectNodes("commands/command").OfType<XmlElement>().LastOrDefault(c => c.GetAttribute("name") == name);
            return node == null ? null : (Command)Factory.CreateObject(node, true);
        }
    }
}

namespace Sitecore.Shell.Applications.WebEdit.Commands
{
    /// <summary>
    /// Edits a link field of the page editor: starts the client pipeline Run with the context's
    /// parameters (itemid, language, version, fieldid, controlid...).
    /// </summary>
    public class EditLink : Command
    {
        public override void Execute(CommandContext context) => Context.ClientPage.Start(this, "Run", context.Parameters);

        protected static string GetDefaultText() => "[empty link]";
    }
}
