/*
 * Tests of the rules the jobs rest on: the MD5 utility, the hasher's batching and its handling of
 * unreadable files, the XML form of site URIs, how the service adds, cleans and looks up records,
 * and how the programs behave on a missing folder or an unknown or dropped queue. Some tests call
 * the service through the helper, some count rows straight from the database with Count, and some
 * swap Console.Out to read progress messages. The injected Servers fixture supplies the service's
 * output. Location builds the records that both test classes store.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FileDuplicateFinderHasher;
using ResourceLoadBalancer.Client;
using ResourceLoadBalancer.WebServices.Clients.Helpers;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using Xunit;

namespace ResourceLoadBalancer.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    [Collection("servers")]
    public class RuleTests
    {
        /// <summary>
        /// Shared fixture of the "servers" collection; its ServiceOutput holds what the service has
        /// written.
        /// </summary>
        private readonly Servers servers;
        private readonly ResourceLoadBalancerServiceClientHelper helper = new ResourceLoadBalancerServiceClientHelper();

        public RuleTests(Servers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Record with id 0, content hash, path hash, host defaulting to this machine, and three
        /// equal fixed timestamps, so stored records don't vary with the clock.
        /// </summary>
        public static ResourceURIDataContract Location(string path, string content, string host = null)
        {
            DateTime now = new DateTime(2020, 1, 2, 3, 4, 0);
            return new ResourceURIDataContract(0, path, JobTests.Md5(content), host ?? JobTests.Host, JobTests.Md5(path), "owner", now, now, now);
        }

        private static long Count(string sql, string value)
        {
            // Connection string comes from the test configuration; the value goes in as the @value
            // parameter rather than into the SQL text.
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@value", value);
                // COUNT(*) arrives as the first column of the first row and is widened to long.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        [Fact]
        public void Md5UtilityHashesContentAndPathsAndReportsUnreadableFiles()
        {
            MD5Utility md5 = new MD5Utility();
            string file = Path.Combine(Servers.Folder("f.txt", "content"), "f.txt");

            Assert.Equal(JobTests.Md5("content"), md5.CalculateMD5Hash(new FileInfo(file)).Hash);
            // "content" is 7 bytes in UTF-8.
            Assert.Equal(7, md5.CalculateMD5Hash(File.ReadAllBytes(file)).SizeInBytes);
            // A path is hashed over its UTF-8 bytes, so é counts as two bytes.
            Assert.Equal(JobTests.Md5("/srv/café"), md5.CalculateMD5Hash("/srv/café"));
            Assert.NotEqual(md5.CalculateMD5Hash("/srv/café"), md5.CalculateMD5Hash("/srv/cafè"));
            // FileShare.None keeps the file locked, so the utility reports the "Unable to access
            // file" text as the hash instead of throwing.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal("Unable to access file", md5.CalculateMD5Hash(new FileInfo(file)).Hash);
            }
        }

        [Fact]
        public void HasherSendsBatchesOfAtMostOneHundredAndDropsUnreadableFiles()
        {
            // A unique host name makes the row count below see only this test's records.
            string host = "batch-" + Guid.NewGuid().ToString("N");
            FileHasher hasher = new FileHasher();
            // A resource carrying the unreadable-file marker, which must never reach the Resources
            // table.
            hasher.Resources.Add(new ResourceDataContract { Hash = "Unable to access file" });
            for (int i = 0; i < 250; i++)
            {
                hasher.ResourcesURI.Add(Location("/srv/batch/" + i, "batch", host));
            }
            // Console output is captured to read batch messages and restored in finally even if a
            // submit throws.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                hasher.SubmitResources(100);
                hasher.SubmitResourceURIs(100);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(0, Count("SELECT COUNT(*) FROM Resources WHERE hash = @value", "Unable to access file"));
            Assert.Equal(250, Count("SELECT COUNT(*) FROM ResourcesURIs WHERE hostName = @value", host));
            // 250 records in batches of 100 go as 100, 100 and 50, so batch #3 is sent and no
            // batch #4.
            Assert.Contains("Sending batch #3...", output.ToString());
            Assert.DoesNotContain("Sending batch #4", output.ToString());
            // Submitting empties the list of records.
            Assert.Empty(hasher.ResourcesURI);
        }

        [Fact]
        public void SharePointUriRoundTripsThroughXml()
        {
            SharePointURIDataContract uri = new SharePointURIDataContract { SiteCollectionURL = "file:///srv/site", WebURL = "/", DocumentURL = "file:///srv/site/D/a%20b.txt" };
            SharePointURIDataContract read = new SharePointURIDataContract();

            read.ConvertFromXmlDocument(uri.ConvertToXmlDocument());

            Assert.Equal(new[] { uri.SiteCollectionURL, uri.WebURL, uri.DocumentURL }, new[] { read.SiteCollectionURL, read.WebURL, read.DocumentURL });
            System.Xml.XmlDocument partial = new System.Xml.XmlDocument();
            partial.LoadXml("<SharePointResourceURI><SiteCollectionURL>x</SiteCollectionURL></SharePointResourceURI>");
            // XML lacking the WebURL and DocumentURL elements makes reading throw
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => read.ConvertFromXmlDocument(partial));
        }

        [Fact]
        public void AddResourceUriAddsARowOnlyForANewContentAndPathPair()
        {
            string path = "/srv/duplicate/" + Guid.NewGuid();
            helper.AddResource(new ResourceDataContract { Hash = JobTests.Md5("first") });
            helper.AddResource(new ResourceDataContract { Hash = JobTests.Md5("second") });

            helper.AddResourceURI(Location(path, "first"));
            // Adding the same path with the same content twice leaves one row.
            helper.AddResourceURI(Location(path, "first"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM ResourcesURIs WHERE Uri = @value", path));

            // The same path with new content adds a second row, so a row is unique per content and
            // path pair.
            helper.AddResourceURI(Location(path, "second"));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM ResourcesURIs WHERE Uri = @value", path));
        }

        [Fact]
        public void CleanResourceUrisDeletesOnlyThatHostsRecordsUnderThatPath()
        {
            string root = "/srv/clean-" + Guid.NewGuid().ToString("N");
            foreach (string path in new[] { root + "/a/1", root + "/a/2", root + "/b/1" })
            {
                helper.AddResourceURI(Location(path, "clean"));
            }
            // Same path as the first record but under another host, which the clean must leave
            // alone.
            helper.AddResourceURI(Location(root + "/a/1", "another host's copy", "another-host"));

            // The prefix root + "/a/" covers a/1 and a/2 but not b/1.
            helper.CleanResourceURIs(JobTests.Host, root + "/a/");

            Func<string, string, bool> recorded = (path, host) => helper.GetResourceURI(new ResourceURIDataContract { URI = path, HostName = host }) != null;
            Assert.False(recorded(root + "/a/1", JobTests.Host));
            Assert.False(recorded(root + "/a/2", JobTests.Host));
            Assert.True(recorded(root + "/b/1", JobTests.Host));
            Assert.True(recorded(root + "/a/1", "another-host"));
        }

        [Fact]
        public void HasherOnAQueueNeverConfiguredRecordsNothing()
        {
            string queue = JobTests.Queue();

            // The scanner never created this queue.
            string output = Servers.Run(JobTests.Hasher, "FileSystem " + queue);

            // The hasher still reports one batch sent, with nothing in it.
            Assert.Contains("Sending batch #1...Done!", output);
            // The service's messages name the receive service and send queue as prefix, host and
            // queue joined with underscores.
            Assert.Contains("\"FileSystemReceiveURIService_" + JobTests.Host + "_" + queue + "\" is not found", servers.ServiceOutput);
            Assert.Contains("Cannot drop the queue 'FileSystemSendQueue_" + JobTests.Host + "_" + queue + "'", servers.ServiceOutput);
        }

        [Fact]
        public void HasherStopsAndRecordsWhatItHashedWhenItsQueueIsDroppedWhileItRuns()
        {
            string folder = Servers.Folder("a.txt", "dropped");
            string path = Path.Combine(folder, "a.txt");
            string queue = JobTests.Queue();
            Servers.Run(JobTests.Scanner, "FileSystem " + folder + " " + queue, "\n");
            // Run in-process so its console lines can trigger the drop mid-run.
            FileSystemHasher hasher = new FileSystemHasher();
            TextWriter console = Console.Out;
            // Another hasher on the same queue drops it once this one has printed the file it took.
            Console.SetOut(new LineWriter(path, () => helper.DeconfigureQueuing(JobTests.Host, "FileSystem", queue)));
            try
            {
                // Runs on another task with a 60-second limit, so a hasher that keeps waiting
                // fails the test instead of hanging it.
                Assert.True(Task.Run(() => hasher.ProcessResourceQueue(queue)).Wait(60000));
            }
            finally
            {
                Console.SetOut(console);
            }

            // The file taken before the drop is still recorded with its content hash.
            Assert.Equal(JobTests.Md5("dropped"), helper.GetResourceURI(new ResourceURIDataContract { URI = path, HostName = JobTests.Host }).ResourceHash);
        }

        /// <summary>
        /// StringWriter that calls an action when exactly the given line is written, letting a test
        /// act at a chosen point in another method's console output.
        /// </summary>
        private class LineWriter : StringWriter
        {
            private readonly string line;
            private readonly Action written;

            public LineWriter(string line, Action written)
            {
                this.line = line;
                this.written = written;
            }

            public override void WriteLine(string value)
            {
                // The text is stored before the action runs.
                base.WriteLine(value);
                // Only this WriteLine(string) overload is hooked, and the match is exact.
                if (value == line) written();
            }
        }

        [Fact]
        public void ScannerOnAMissingFolderQueuesNothing()
        {
            string queue = JobTests.Queue();
            // Never created; named from the queue so no other run can have made it.
            string folder = Path.Combine(Path.GetTempPath(), "missing-" + queue);

            string output = Servers.Run(JobTests.Scanner, "FileSystem " + folder + " " + queue, "\n");

            Assert.Contains(folder, output);
            Assert.DoesNotContain("Queued:", output);
            // The lookup returns the empty-queue answer rather than failing.
            Assert.Equal("", helper.GetQueuedFileSystemResourceURI(JobTests.Host, queue));
        }
    }
}
