// Stands in for SharePoint's server object model, the host program that loads the web part.
// Sites, lists, items, folders and files live in memory; it holds only the members that the web
// part and its helper call, plus the few that a host uses to register a site and put content in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, PictureLibrary = 109 }

    public enum SPFieldType { Text, Note, Choice, URL }

    public enum SPChoiceFormatType { Dropdown }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    /// <summary>
    /// The site and web of the current request; the host sets them.
    /// </summary>
    public class SPContext
    {
        public static SPContext Current { get; set; }
        public SPSite Site { get; set; }
        public SPWeb Web { get; set; }
    }

    public class SPSite : IDisposable
    {
        static readonly List<SPSite> registered = new List<SPSite>();
        SPWeb rootWeb;

        SPSite() { }

        SPSite(SPSite site)
        {
            if (site == null)
                throw new FileNotFoundException("No site is registered at that URL or ID.");
            Url = site.Url;
            ID = site.ID;
            rootWeb = site.rootWeb;
        }

        public SPSite(string url)
            : this(registered.FirstOrDefault(s => (url.TrimEnd('/') + "/").StartsWith(s.Url + "/", StringComparison.OrdinalIgnoreCase))) { }

        public SPSite(Guid id) : this(registered.FirstOrDefault(s => s.ID == id)) { }

        /// <summary>
        /// Registers a new, empty site at the URL, in place of one already there.
        /// </summary>
        public static SPSite Register(string url)
        {
            SPSite site = new SPSite { Url = url.TrimEnd('/'), ID = Guid.NewGuid() };
            site.rootWeb = new SPWeb(site.Url, Guid.NewGuid(), new List<SPList>());
            registered.RemoveAll(s => s.Url.Equals(site.Url, StringComparison.OrdinalIgnoreCase));
            registered.Add(site);
            return new SPSite(site);
        }

        public string Url { get; private set; }
        public Guid ID { get; private set; }

        public SPWeb OpenWeb()
        {
            return new SPWeb(rootWeb.Url, rootWeb.ID, rootWeb.Lists.lists);
        }

        public SPWeb OpenWeb(Guid id)
        {
            if (id != rootWeb.ID)
                throw new FileNotFoundException("The site has no web with that ID.");
            return OpenWeb();
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        readonly SPListCollection lists;
        bool disposed;

        internal SPWeb(string url, Guid id, List<SPList> lists)
        {
            Url = url;
            ID = id;
            this.lists = new SPListCollection(this, lists);
        }

        public string Url { get; private set; }
        public Guid ID { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }

        public SPListCollection Lists
        {
            get { return disposed ? throw new ObjectDisposedException("SPWeb") : lists; }
        }

        /// <summary>
        /// As in SharePoint, a change made during a GET request is refused unless AllowUnsafeUpdates
        /// is set on the web that makes it.
        /// </summary>
        internal void CheckUpdate()
        {
            if (!AllowUnsafeUpdates && HttpContext.Current != null && HttpContext.Current.Request.HttpMethod == "GET")
                throw new SPException("Changes during a GET request need AllowUnsafeUpdates on the web.");
        }

        public void Dispose() { disposed = true; }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        readonly SPWeb web;
        internal readonly List<SPList> lists;

        internal SPListCollection(SPWeb web, List<SPList> lists)
        {
            this.web = web;
            this.lists = lists;
        }

        /// <summary>
        /// A list found through a web makes its changes through that web.
        /// </summary>
        SPList Bind(SPList list)
        {
            if (list != null)
                list.Web = web;
            return list;
        }

        public SPList TryGetList(string title)
        {
            return Bind(lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)));
        }

        public SPList this[string title]
        {
            get { return TryGetList(title) ?? throw new ArgumentException("The list '" + title + "' does not exist."); }
        }

        public SPList this[Guid id]
        {
            get { return Bind(lists.FirstOrDefault(l => l.ID == id)) ?? throw new ArgumentException("No list has the ID " + id + "."); }
        }

        /// <summary>
        /// The title becomes the list's URL name too, which it keeps when the title changes later.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            web.CheckUpdate();
            if (lists.Any(l => string.Equals(l.RootFolder.Url, title, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A list with the URL name '" + title + "' already exists.");
            SPList list = new SPList(title, templateType);
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator<SPList> GetEnumerator() { return lists.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPList
    {
        internal readonly List<SPListItem> all = new List<SPListItem>();
        internal SPWeb Web;

        internal SPList(string title, SPListTemplateType template)
        {
            ID = Guid.NewGuid();
            Title = title;
            BaseTemplate = template;
            RootFolder = new SPFolder(this, title);
            Fields = new SPFieldCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, all.Where(i => Equals(i["FSObjType"], 0))); }
        }

        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, all.Where(i => Equals(i["FSObjType"], 1))); }
        }

        /// <summary>
        /// Evaluates the CAML of the query, a Where with one Eq on a field's value and an OrderBy on
        /// one field, then its RowLimit.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> items = all;
            XElement eq = caml.Elements("Where").Elements("Eq").FirstOrDefault();
            if (eq != null)
            {
                string field = (string)eq.Element("FieldRef").Attribute("Name");
                string value = (string)eq.Element("Value");
                items = items.Where(i => Convert.ToString(i[field], CultureInfo.InvariantCulture) == value);
            }
            XElement orderBy = caml.Elements("OrderBy").Elements("FieldRef").FirstOrDefault();
            if (orderBy != null)
            {
                string field = (string)orderBy.Attribute("Name");
                items = string.Equals((string)orderBy.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase)
                    ? items.OrderByDescending(i => i[field]) : items.OrderBy(i => i[field]);
            }
            if (query.RowLimit > 0)
                items = items.Take((int)query.RowLimit);
            return new SPListItemCollection(this, items);
        }

        public void Update() { }

        public override string ToString() { return Title; }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public uint RowLimit { get; set; }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        readonly SPList list;
        readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        public int Count { get { return items.Count; } }

        public SPListItem this[int index] { get { return items[index]; } }

        /// <summary>
        /// The new item joins the list when its Update is called.
        /// </summary>
        public SPListItem Add() { return new SPListItem(list, null); }

        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItem
    {
        readonly SPList list;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list, SPFolder folder)
        {
            this.list = list;
            Folder = folder;
            values["FSObjType"] = folder == null ? 0 : 1;
        }

        public SPFolder Folder { get; private set; }

        public object this[string field]
        {
            get { object value; values.TryGetValue(field, out value); return value; }
            set { values[field] = value; }
        }

        /// <summary>
        /// Adds a new item to its list, stamping Created unless it was set.
        /// </summary>
        public void Update()
        {
            list.Web.CheckUpdate();
            if (list.all.Contains(this))
                return;
            if (this["Created"] == null)
                this["Created"] = DateTime.Now;
            list.all.Add(this);
        }
    }

    public class SPFolder
    {
        internal SPFolder(SPList list, string url)
        {
            Url = url;
            Files = new SPFileCollection(list, this);
            SubFolders = new SPFolderCollection(list, this);
        }

        /// <summary>
        /// Relative to the web: the list's URL name, then the folder names.
        /// </summary>
        public string Url { get; private set; }
        public SPListItem Item { get; internal set; }
        public SPFileCollection Files { get; private set; }
        public SPFolderCollection SubFolders { get; private set; }
    }

    public class SPFolderCollection
    {
        readonly SPList list;
        readonly SPFolder parent;

        internal SPFolderCollection(SPList list, SPFolder parent)
        {
            this.list = list;
            this.parent = parent;
        }

        /// <summary>
        /// Each folder is an item of its list too, stamped Created now.
        /// </summary>
        public SPFolder Add(string name)
        {
            SPFolder folder = new SPFolder(list, parent.Url + "/" + name);
            folder.Item = new SPListItem(list, folder);
            folder.Item.Update();
            return folder;
        }
    }

    public class SPFileCollection : IEnumerable<SPFile>
    {
        readonly SPList list;
        readonly SPFolder folder;
        readonly List<SPFile> files = new List<SPFile>();

        internal SPFileCollection(SPList list, SPFolder folder)
        {
            this.list = list;
            this.folder = folder;
        }

        /// <summary>
        /// Each file is an item of its list too.
        /// </summary>
        public SPFile Add(string name, byte[] content)
        {
            new SPListItem(list, null).Update();
            SPFile file = new SPFile(folder.Url + "/" + name);
            files.Add(file);
            return file;
        }

        public IEnumerator<SPFile> GetEnumerator() { return files.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFile
    {
        internal SPFile(string url) { Url = url; }

        /// <summary>
        /// Relative to the web: the folder's URL, then the file name.
        /// </summary>
        public string Url { get; private set; }
    }

    public class SPFieldCollection
    {
        readonly Dictionary<string, SPField> fields = new Dictionary<string, SPField>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Makes a field of the named type without adding it to the list.
        /// </summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            return SPField.Create((SPFieldType)Enum.Parse(typeof(SPFieldType), typeName));
        }

        public string Add(string name, SPFieldType type, bool required)
        {
            fields.Add(name, SPField.Create(type));
            return name;
        }

        public SPField this[string name]
        {
            get { return fields.ContainsKey(name) ? fields[name] : throw new ArgumentException("The field '" + name + "' does not exist."); }
        }
    }

    public class SPField
    {
        internal static SPField Create(SPFieldType type)
        {
            return type == SPFieldType.Choice ? new SPFieldChoice() : new SPField();
        }

        public void Update() { }
    }

    public class SPFieldChoice : SPField
    {
        public SPChoiceFormatType EditFormat { get; set; }
        public StringCollection Choices { get; } = new StringCollection();
    }

    public class SPFieldUrlValue
    {
        public string Url { get; set; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Only makes the namespace exist for the web part's using directive.
    /// </summary>
    internal class NamespaceMarker { }
}
