/*
 * Tests that run the scanner and hasher programs end to end and then query the service through the
 * client helper to see what they queued or recorded. Most tests build a temporary folder from
 * alternating file names and contents with Servers.Folder, run the scanner under a fresh queue
 * name, optionally run the hasher to drain that queue, and compare the results with expected
 * hashes from Md5. The last few tests call the helper or the scanner class directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ResourceLoadBalancer.Client;
using ResourceLoadBalancer.WebServices.Clients.Helpers;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using Xunit;

namespace ResourceLoadBalancer.Tests
{
    /// <summary>
    /// One test a job, each through the programs or their classes as the programs join them.
    /// </summary>
    [Collection("servers")]
    public class JobTests
    {
        /// <summary>
        /// Program paths handed to Servers.Run, which the tests use to start each program with its
        /// command-line arguments.
        /// </summary>
        public static readonly string Scanner = Servers.Program("ResourceLoadBalancer.Client", "net48", "ResourceLoadBalancer.Client.exe");
        public static readonly string Hasher = Servers.Program("FileDuplicateFinderHasher", "net48", "FileDuplicateFinderHasher.exe");
        /// <summary>
        /// Queue lookups and records are keyed by this machine name, so a record stored under any
        /// other host name is not found through it.
        /// </summary>
        public static readonly string Host = Dns.GetHostName();

        private readonly ResourceLoadBalancerServiceClientHelper helper = new ResourceLoadBalancerServiceClientHelper();

        /// <summary>
        /// Lowercase hex of the MD5 digest of the UTF-8 bytes, two digits a byte, giving 32
        /// characters; tests compare it with both content hashes and path hashes.
        /// </summary>
        public static string Md5(string content)
        {
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(content)).Select(b => b.ToString("x2")));
        }

        public static string Queue()
        {
            // "q" plus the first 8 hex digits of a new GUID, 9 characters in all, so each test
            // drains only the queue it filled.
            return "q" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static string SiteUrl(string folder)
        {
            // Turns a local folder path into its absolute file URI, in which characters such as
            // spaces and non-ASCII letters are percent-escaped.
            return new Uri(folder).AbsoluteUri;
        }

        public static string DocumentUrl(string folder, string file)
        {
            // Same escaped form for a file under the folder, matching the DocumentURL the scanner
            // queues.
            return new Uri(Path.Combine(folder, file)).AbsoluteUri;
        }

        public ResourceURIDataContract Record(string path)
        {
            return helper.GetResourceURI(new ResourceURIDataContract { URI = path, HostName = Host });
        }

        [Fact]
        public void ScanFolderQueuesEveryFile()
        {
            // One file sits in a subfolder, so the assertion also checks that the scan recurses.
            string folder = Servers.Folder("a.txt", "one", "sub/b.txt", "two");
            string queue = Queue();

            Servers.Run(Scanner, "FileSystem " + folder + " " + queue, "\n");

            List<string> queued = new List<string>();
            string uri;
            // The helper returns the empty string once the queue holds nothing more.
            while ((uri = helper.GetQueuedFileSystemResourceURI(Host, queue)) != "")
            {
                queued.Add(uri);
            }
            // Removes this test's queue once it has been drained.
            helper.DeconfigureQueuing(Host, "FileSystem", queue);
            // Each queued item is the full path wrapped in a ResourceURI element; both sides are
            // sorted because queue order is not part of the rule.
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }.Select(f => "<ResourceURI>" + Path.Combine(folder, f) + "</ResourceURI>"), queued.OrderBy(q => q));
        }

        [Fact]
        public void ScanSiteCollectionQueuesVisibleLibraries()
        {
            // The file under _catalogs must not be queued; only the Documents library is expected.
            string site = Servers.Folder("Documents/a.txt", "one", "Documents/sub/b.txt", "two", "_catalogs/c.txt", "three");

            Servers.Run(Scanner, "SharePoint " + SiteUrl(site) + " " + Queue(), "\n");

            List<SharePointURIDataContract> queued = new List<SharePointURIDataContract>();
            SharePointURIDataContract item;
            // This queue is read without a host or queue name, and a null DocumentURL marks it
            // empty.
            while ((item = helper.GetQueuedSharePointResourceURI()).DocumentURL != null)
            {
                queued.Add(item);
            }
            Assert.Equal(new[] { "Documents/a.txt", "Documents/sub/b.txt" }.Select(f => DocumentUrl(site, f)), queued.Select(q => q.DocumentURL).OrderBy(u => u));
            // Site URL and web URL are joined in one string so a failure shows both; WebURL is
            // expected to be "/".
            Assert.All(queued, q => Assert.Equal(SiteUrl(site) + " /", q.SiteCollectionURL + " " + q.WebURL));
        }

        [Fact]
        public void HashQueuedFilesRecordsEachFile()
        {
            string folder = Servers.Folder("a.txt", "alpha", "sub/b.txt", "beta");
            string queue = Queue();

            Servers.Run(Scanner, "FileSystem " + folder + " " + queue, "\n");
            // The scanner has finished by now, so the hasher finds the whole queue filled.
            Servers.Run(Hasher, "FileSystem " + queue);

            foreach (var file in new[] { new[] { "a.txt", "alpha" }, new[] { "sub/b.txt", "beta" } })
            {
                ResourceURIDataContract record = Record(Path.Combine(folder, file[0]));
                Assert.Equal(Md5(file[1]), record.ResourceHash);
                // For file-system records the path hash covers the full local path.
                Assert.Equal(Md5(Path.Combine(folder, file[0])), record.URIHash);
            }
            // The hasher dropped the queue, and a dropped queue is a failure, not an empty queue.
            Assert.ThrowsAny<Exception>(() => helper.GetQueuedFileSystemResourceURI(Host, queue));
        }

        [Fact]
        public void HashQueuedSiteDocumentsRecordsEachDocument()
        {
            // A site URL typed with a non-ASCII character must survive the queue.
            string site = Path.Combine(Servers.Folder("sité/Shared Documents/report.txt", "site content"), "sité");
            string queue = Queue();

            Servers.Run(Scanner, "SharePoint file://" + site + " " + queue, "\n");
            Servers.Run(Hasher, "SharePoint " + queue);

            // The record is looked up under the escaped URL form that DocumentUrl produces.
            ResourceURIDataContract record = Record(DocumentUrl(site, "Shared Documents/report.txt"));
            Assert.Equal(Md5("site content"), record.ResourceHash);
            // For site documents the path hash covers only the path relative to the site.
            Assert.Equal(Md5("Shared Documents/report.txt"), record.URIHash);
            Assert.Null(helper.GetQueuedSharePointResourceURI().DocumentURL);
        }

        [Fact]
        public void FindDuplicatesListsEveryLocationOfTheSameContent()
        {
            // Names that differ only in a non-ASCII character must survive the queue and the path hash.
            string folder = Servers.Folder("café.txt", "twin", "cafè.txt", "twin", "other.txt", "other");
            string queue = Queue();
            Servers.Run(Scanner, "FileSystem " + folder + " " + queue, "\n");
            Servers.Run(Hasher, "FileSystem " + queue);

            // Looking up one path returns every location whose content hash matches it.
            IList<ResourceURIDataContract> duplicates = helper.GetResourceURIs(Path.Combine(folder, "café.txt"));

            // Ordinal order puts "cafè" before "café", since è (U+00E8) sorts below é (U+00E9).
            Assert.Equal(new[] { "cafè.txt", "café.txt" }.Select(f => Path.Combine(folder, f)), duplicates.Select(d => d.URI).OrderBy(u => u, StringComparer.Ordinal));
            // A path with no record makes the lookup throw instead of returning an empty list; a
            // new helper makes this call.
            Assert.ThrowsAny<Exception>(() => new ResourceLoadBalancerServiceClientHelper().GetResourceURIs(Path.Combine(folder, "never.txt")));
        }

        [Fact]
        public void LookUpOnePathsRecord()
        {
            ResourceURIDataContract stored = helper.AddResourceURI(RuleTests.Location("/srv/look-up/" + Guid.NewGuid(), "content"));

            Assert.Equal(stored.Id, Record(stored.URI).Id);
            // The same path under another host name gives null.
            Assert.Null(helper.GetResourceURI(new ResourceURIDataContract { URI = stored.URI, HostName = "another-host" }));
        }

        [Fact]
        public void RecordOneContentAndLocation()
        {
            ResourceURIDataContract location = RuleTests.Location("/srv/record/" + Guid.NewGuid(), "recorded");

            // SizeInBytes 8 matches the 8 UTF-8 bytes of "recorded".
            helper.AddResource(new ResourceDataContract { Hash = location.ResourceHash, SizeInBytes = 8 });
            ResourceURIDataContract stored = helper.AddResourceURI(location);

            Assert.True(stored.Id > 0);
            // Single also checks that exactly one record exists at that path.
            Assert.Equal(stored.Id, helper.GetResourceURIs(location.URI).Single().Id);
        }

        [Fact]
        public async Task DownloadFileReturnsTheBytesOrNull()
        {
            HttpListener listener = new HttpListener();
            // Port between 20000 and 29999, since the upper bound of Next is exclusive.
            int port = new Random().Next(20000, 30000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers exactly one request and then finishes.
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("document body");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            SharePointScanner scanner = new SharePointScanner();
            byte[] content = scanner.DownloadFile("http://127.0.0.1:" + port + "/doc.txt");
            // The listener is stopped only after the single response has been sent.
            await serve;
            listener.Stop();

            Assert.Equal("document body", Encoding.UTF8.GetString(content));
            // With the listener stopped the second download gets no answer, and DownloadFile
            // returns null rather than throwing.
            Assert.Null(scanner.DownloadFile("http://127.0.0.1:" + port + "/doc.txt"));
        }

        [Fact]
        public void ServiceAnswersIsServiceAvailable()
        {
            Assert.True(helper.IsServiceAvailable());
        }
    }
}
