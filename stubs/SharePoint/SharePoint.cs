// Stand-in for SharePoint's server object model (Microsoft.SharePoint), which can't be had here.
// A site collection is a local folder named by its file: URL: the folder is the collection's one
// web, each subfolder a document library (hidden when its name starts with "_"), each file below a
// library an item. Only the members that this project's scanner and hasher call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// SPSite wraps one SPWeb rooted at the URL's local path. The web yields each subfolder as a
    /// list in name order, and each list yields every file beneath it. SPFile reads times and bytes
    /// from the file itself.
    /// </summary>
    public enum SPBaseType
    {
        GenericList,
        DocumentLibrary
    }

    public class SPSite : IDisposable
    {
        private readonly SPWeb web;

        public SPSite(string url)
        {
            web = new SPWeb(url, new Uri(url).LocalPath);
        }

        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(new List<SPWeb> { web }); }
        }

        /// <summary>
        /// Ignores the URL it is given and returns the one web, where SharePoint opens the web at
        /// that server-relative URL.
        /// </summary>
        public SPWeb OpenWeb(string serverRelativeUrl)
        {
            return web;
        }

        public void Dispose()
        {
        }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly IList<SPWeb> webs;

        internal SPWebCollection(IList<SPWeb> webs)
        {
            this.webs = webs;
        }

        public IEnumerator<SPWeb> GetEnumerator()
        {
            return webs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly string root;

        internal SPWeb(string url, string root)
        {
            Url = url;
            this.root = root;
        }

        public string Url { get; private set; }

        public string ServerRelativeUrl
        {
            get { return "/"; }
        }

        public IEnumerable<SPList> Lists
        {
            get { return Directory.GetDirectories(root).OrderBy(d => d).Select(d => new SPList(root, d)); }
        }

        /// <summary>
        /// Takes an item's absolute file: URL (its EncodedAbsUrl) back to the file.
        /// </summary>
        public SPFile GetFile(string url)
        {
            return new SPFile(root, new Uri(url).LocalPath);
        }

        public void Dispose()
        {
        }
    }

    public class SPList
    {
        private readonly string root;
        private readonly string folder;

        internal SPList(string root, string folder)
        {
            this.root = root;
            this.folder = folder;
        }

        public string Title
        {
            get { return Path.GetFileName(folder); }
        }

        public SPBaseType BaseType
        {
            get { return SPBaseType.DocumentLibrary; }
        }

        public bool Hidden
        {
            get { return Title.StartsWith("_"); }
        }

        public IEnumerable<SPListItem> Items
        {
            get { return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => new SPListItem(root, f)); }
        }
    }

    public class SPListItem
    {
        private readonly string path;

        internal SPListItem(string root, string path)
        {
            this.path = path;
            Url = RelativeUrl(root, path);
        }

        public string Url { get; private set; }

        public object this[string fieldName]
        {
            get
            {
                if (fieldName == "EncodedAbsUrl")
                {
                    return new Uri(path).AbsoluteUri;
                }
                throw new ArgumentException("No field " + fieldName);
            }
        }

        internal static string RelativeUrl(string root, string path)
        {
            return path.Substring(root.TrimEnd('/').Length + 1).Replace('\\', '/');
        }
    }

    public class SPFile
    {
        private readonly string path;

        internal SPFile(string root, string path)
        {
            this.path = path;
            Url = SPListItem.RelativeUrl(root, path);
        }

        public string Url { get; private set; }

        public SPUser ModifiedBy
        {
            // Gives the process's user, not the user who last changed the file as SharePoint does.
            get { return new SPUser(Environment.UserName); }
        }

        public DateTime TimeLastModified
        {
            get { return File.GetLastWriteTime(path); }
        }

        public DateTime TimeCreated
        {
            get { return File.GetCreationTime(path); }
        }

        public byte[] OpenBinary()
        {
            return File.ReadAllBytes(path);
        }
    }

    public class SPUser
    {
        internal SPUser(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
    }
}
