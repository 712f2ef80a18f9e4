// Host stand-in: the content editor's field controls (the image control, XML field values, the link
// field), the validator and gutter base classes, and the small URL and path helpers they use.
// No page is drawn: Render() gives a control's HTML, browser updates are recorded as response commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI;
using System.Xml;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Text;
using Sitecore.Web;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.XamlSharp;

namespace Sitecore.Web.UI.HtmlControls
{
    /// <summary>
    /// An input of the editor: its id, value, state, attributes and child controls.
    /// </summary>
    public class Input
    {
        private string _value = string.Empty;

        public string ID { get; set; }

        public List<Input> Controls { get; } = new List<Input>();

        public string Value
        {
            get => _value;
            set => _value = value ?? string.Empty;
        }

        public bool Disabled { get; set; }

        internal Dictionary<string, string> Style { get; } = new Dictionary<string, string>();

        protected virtual string ControlAttributes =>
            " id=\"" + HttpUtility.HtmlAttributeEncode(ID) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\"" +
            (Style.Count == 0 ? string.Empty : " style=\"" + HttpUtility.HtmlAttributeEncode(string.Join(";", Style.Select(s => s.Key + ":" + s.Value))) + "\"") +
            (Disabled ? " disabled=\"disabled\"" : string.Empty);

        /// <summary>
        /// Stand-in API: the HTML the control writes.
        /// </summary>
        public string Render()
        {
            using (var writer = new StringWriter())
            {
                using (var output = new HtmlTextWriter(writer))
                {
                    DoRender(output);
                }

                return writer.ToString();
            }
        }

        protected void RenderChildren(HtmlTextWriter output) => Controls.ForEach(control => control.DoRender(output));

        protected virtual void DoRender(HtmlTextWriter output) => output.Write("<input" + ControlAttributes + " />");
    }
}

namespace Sitecore.Shell.Applications.ContentEditor
{
    /// <summary>
    /// The content editor's image field. Its field value is XmlValue (an &lt;image mediaid="..."/&gt;
    /// element); Value is the text of its input. HandleMessage takes contentimage:clear,
    /// contentimage:refresh and contentimage:properties (starts the ShowProperties client pipeline).
    /// </summary>
    public class Image : Input
    {
        private XmlValue _xmlValue = new XmlValue(string.Empty, "image");

        public virtual string Source { get; set; } = string.Empty;

        public XmlValue XmlValue
        {
            get => _xmlValue;
            set => _xmlValue = value ?? new XmlValue(string.Empty, "image");
        }

        /// <summary>
        /// Stand-in API: whether the control marked its field modified.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// A message addressed to another control (its "id" argument) is ignored.
        /// </summary>
        public virtual void HandleMessage(Message message)
        {
            if (message["id"] != null && message["id"] != ID)
            {
                return;
            }

            switch (message.Name)
            {
                case "contentimage:clear":
                    if (Disabled)
                    {
                        return;
                    }

                    if (Value.Length > 0)
                    {
                        SetModified();
                    }

                    XmlValue = new XmlValue(string.Empty, "image");
                    Value = string.Empty;
                    Update();
                    break;
                case "contentimage:refresh":
                    Update();
                    break;
                case "contentimage:properties":
                    Context.ClientPage.Start(this, "ShowProperties");
                    break;
            }
        }

        /// <summary>
        /// Stand-in API: hands the posted input value to LoadPostData.
        /// </summary>
        public bool PostData(string value) => LoadPostData(value);

        /// <summary>
        /// The posted value is the path of a media item: a changed value selects that item.
        /// </summary>
        protected virtual bool LoadPostData(string value)
        {
            value = value ?? string.Empty;
            if (value == Value)
            {
                return false;
            }

            var xml = new XmlValue(string.Empty, "image");
            if (value.Length > 0)
            {
                var media = Context.ContentDatabase.GetItem(value);
                if (media == null)
                {
                    SheerResponse.Alert("The media item was not found: " + value);
                    return false;
                }

                xml.SetAttribute("mediaid", media.ID.ToString());
            }

            XmlValue = xml;
            Value = value;
            SetModified();
            return true;
        }

        protected void SetModified() => IsModified = true;

        /// <summary>
        /// Sends the input's value to the browser.
        /// </summary>
        protected void Update() => SheerResponse.SetAttribute(ID, "value", Value);

        /// <summary>
        /// Opens the image properties dialog of the media image; the dialog's result is the new XML.
        /// </summary>
        protected void ShowProperties(ClientPipelineArgs args)
        {
            var mediaId = XmlValue.GetAttribute("mediaid");
            if (string.IsNullOrEmpty(mediaId))
            {
                SheerResponse.Alert("Select an image first.");
            }
            else if (!args.IsPostBack)
            {
                var url = new UrlString(FileUtil.MakePath("/sitecore/shell", ControlManager.GetControlUrl(new ControlName("Sitecore.Shell.Applications.Media.ImageProperties"))));
                url.Add("id", mediaId);
                var handle = new UrlHandle();
                handle["xmlvalue"] = XmlValue.ToString();
                handle.Add(url);
                SheerResponse.ShowModalDialog(url.ToString(), true);
                args.WaitForPostBack();
            }
            else if (args.HasResult && args.Result != "undefined")
            {
                XmlValue = new XmlValue(args.Result, "image");
                SetModified();
                Update();
            }
        }

        /// <summary>
        /// Sizes the input from the image's width and height.
        /// </summary>
        protected void SetWidthAndHeightStyle()
        {
            foreach (var name in new[] { "width", "height" })
            {
                var size = XmlValue.GetAttribute(name).Trim();
                if (size.Length > 0)
                {
                    Style[name] = int.TryParse(size, out _) ? size + "px" : size;
                }
            }
        }

        /// <summary>
        /// The input, and for a media image its preview.
        /// </summary>
        protected override void DoRender(HtmlTextWriter output)
        {
            output.Write("<input" + ControlAttributes + " />");
            var mediaId = XmlValue.GetAttribute("mediaid");
            if (mediaId.Length > 0)
            {
                output.Write("<div id=\"" + ID + "_pane\"><img id=\"" + ID + "_image\" src=\"" + HttpUtility.HtmlAttributeEncode(MediaUrl(mediaId)) +
                    "\" alt=\"" + HttpUtility.HtmlAttributeEncode(XmlValue.GetAttribute("alt")) + "\" /></div>");
            }
        }

        /// <summary>
        /// The stand-in's URL of a media item.
        /// </summary>
        internal static string MediaUrl(string mediaId) =>
            "/media/" + (Data.ID.TryParse(mediaId, out var id) ? id.Guid.ToString("N") : HttpUtility.UrlEncode(mediaId));
    }

    /// <summary>
    /// An XML field value: one element named Root; unreadable XML or another element gives an empty one.
    /// </summary>
    public class XmlValue
    {
        private readonly XmlElement _element;

        public XmlValue(string xml, string root)
        {
            Root = root;
            var document = new XmlDocument();
            try
            {
                document.LoadXml(xml ?? string.Empty);
            }
            catch (XmlException)
            {
            }

            if (document.DocumentElement?.Name != root)
            {
                document = new XmlDocument();
                document.AppendChild(document.CreateElement(root));
            }

            _element = document.DocumentElement;
        }

        public string Root { get; }

        public string GetAttribute(string name) => _element.GetAttribute(name);

        public void SetAttribute(string name, string value) => _element.SetAttribute(name, value ?? string.Empty);

        public override string ToString() => _element.OuterXml;
    }
}

namespace Sitecore.Data.Fields
{
    /// <summary>
    /// A general link field's value, the &lt;link .../&gt; element; changes are not written to the field.
    /// </summary>
    public class LinkField
    {
        private readonly XmlValue _xml;

        public LinkField(Field innerField, string runtimeValue)
        {
            _xml = new XmlValue(runtimeValue, "link");
        }

        public string Root => _xml.Root;

        public string Value => _xml.ToString();

        public void SetAttribute(string name, string value) => _xml.SetAttribute(name, value);
    }
}

namespace Sitecore.Data.Validators
{
    public enum ValidatorResult
    {
        Unknown,
        Valid,
        Suggestion,
        Warning,
        Error,
        CriticalError,
        FatalError
    }

    /// <summary>
    /// A field validator. Stand-in API: set Item, FieldID and (optionally) ControlValidationValue,
    /// then Validate(); Text holds the message of a failure.
    /// </summary>
    [Serializable]
    public abstract class StandardValidator : ISerializable
    {
        private static readonly string[] Names = { "database", "item", "language", "version", "field", "value", "text" };
        private readonly string[] _state = new string[Names.Length];

        protected StandardValidator()
        {
        }

        protected StandardValidator(SerializationInfo info, StreamingContext context)
        {
            for (var i = 0; i < Names.Length; i++)
            {
                _state[i] = info.GetString(Names[i]);
            }
        }

        public abstract string Name { get; }

        public Item Item
        {
            get => _state[1] == null ? null : Database.GetDatabase(_state[0])?.GetItem(ID.Parse(_state[1]), Language.Parse(_state[2]), Data.Version.Parse(_state[3]));
            set
            {
                _state[0] = value?.Database.Name;
                _state[1] = value?.ID.ToString();
                _state[2] = value?.Language.Name;
                _state[3] = value?.Version.ToString();
            }
        }

        public ID FieldID
        {
            get => _state[4] == null ? null : ID.Parse(_state[4]);
            set => _state[4] = value?.ToString();
        }

        /// <summary>
        /// The value in the editor's control, else the field's value.
        /// </summary>
        public string ControlValidationValue
        {
            get => _state[5] ?? GetField()?.Value ?? string.Empty;
            set => _state[5] = value;
        }

        public string Text
        {
            get => _state[6] ?? string.Empty;
            set => _state[6] = value;
        }

        public ValidatorResult Validate()
        {
            Text = string.Empty;
            return Evaluate();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            for (var i = 0; i < Names.Length; i++)
            {
                info.AddValue(Names[i], _state[i]);
            }
        }

        protected abstract ValidatorResult Evaluate();

        protected abstract ValidatorResult GetMaxValidatorResult();

        protected Field GetField() => FieldID == null ? null : Item?.Fields[FieldID];

        protected string GetText(string text, params string[] arguments) => string.Format(Translate.Text(text), arguments);

        protected ValidatorResult GetFailedResult(ValidatorResult result) => result;
    }
}

namespace Sitecore.Shell.Applications.ContentEditor.Gutters
{
    public class GutterIconDescriptor
    {
        public string Icon { get; set; }

        public string Tooltip { get; set; }
    }

    public abstract class GutterRenderer
    {
        /// <summary>
        /// Stand-in API: the icon the gutter shows beside the item, null for none.
        /// </summary>
        public GutterIconDescriptor GetIcon(Item item) => GetIconDescriptor(item);

        protected abstract GutterIconDescriptor GetIconDescriptor(Item item);
    }
}

namespace Sitecore.IO
{
    public static class FileUtil
    {
        public static string MakePath(string part1, string part2) =>
            string.IsNullOrEmpty(part1) ? part2 ?? string.Empty
            : string.IsNullOrEmpty(part2) ? part1
            : part1.TrimEnd('/') + "/" + part2.TrimStart('/');
    }
}

namespace Sitecore.Text
{
    public class UrlString
    {
        private readonly string _path;
        private readonly NameValueCollection _parameters;

        public UrlString(string url)
        {
            var query = (url ?? string.Empty).IndexOf('?');
            _path = query < 0 ? url ?? string.Empty : url.Substring(0, query);
            _parameters = HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1));
        }

        public void Add(string name, string value) => _parameters[name] = value;

        public override string ToString() => _parameters.Count == 0
            ? _path
            : _path + "?" + string.Join("&", _parameters.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(_parameters[k])));
    }
}

namespace Sitecore.Web
{
    /// <summary>
    /// Values handed to a dialog under a handle that the dialog's URL names ("handle" parameter).
    /// </summary>
    public class UrlHandle
    {
        private static readonly ConcurrentDictionary<string, UrlHandle> Handles = new ConcurrentDictionary<string, UrlHandle>();
        private readonly NameValueCollection _values = new NameValueCollection();

        public string this[string key]
        {
            get => _values[key];
            set => _values[key] = value;
        }

        public void Add(UrlString url)
        {
            var handle = Guid.NewGuid().ToString("N");
            Handles[handle] = this;
            url.Add("handle", handle);
        }

        /// <summary>
        /// Stand-in API: the values stored under a handle, else null.
        /// </summary>
        public static UrlHandle Get(string handle) => handle != null && Handles.TryGetValue(handle, out var values) ? values : null;
    }
}

namespace Sitecore.Web.UI.XamlSharp
{
    public class ControlName
    {
        public ControlName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public static class ControlManager
    {
        public static string GetControlUrl(ControlName controlName) => "xaml/" + controlName.Name;
    }
}

namespace Sitecore
{
    public static class StringUtil
    {
        /// <summary>
        /// name=value pairs (URL-encoded) joined by the separator.
        /// </summary>
        public static string NameValuesToString(NameValueCollection values, string separator) =>
            string.Join(separator, values.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(values[k])));
    }
}
