/*
 * Drains a file system queue from the load balancer service for this host. Each queued entry is an
 * XML snippet naming a file path, which is hashed into a hash record and a location record that
 * the base class sends to the service in batches. ProcessResourceQueue does the fetching and
 * flushing, while HashResource fills the two base lists. When the service reports itself
 * unavailable, both public methods only print a message.
 */
using System;

using ResourceLoadBalancer.Client;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using System.Xml;
using System.Security.AccessControl;
using System.IO;

namespace FileDuplicateFinderHasher
{
    public class FileSystemHasher : FileHasher
    {
        private static int BATCH_SIZE = 100;

        private static string FILE_SYSTEM_QUEUE_TYPE = "FileSystem";

        public FileSystemHasher()
            : base()
        {
            hostName = System.Net.Dns.GetHostName();
        }

        public void DeconfigureQueuing(string queueName)
        {
            this.queueName = queueName;

            if (serviceClient.IsServiceAvailable())
            {
                DeconfigureQueuing(FILE_SYSTEM_QUEUE_TYPE, queueName);
            }
            else
            {
                Console.WriteLine("Service unavailable");
            }
        }

        public void ProcessResourceQueue(string queueName)
        {
            this.queueName = queueName;

            string uri = "";

            if (serviceClient.IsServiceAvailable())
            {
                try
                {
                    // A failure on the first fetch leaves uri empty, so the loop is skipped and
                    // only the final submits run, each sending an empty batch.
                    uri = serviceClient.GetQueuedFileSystemResourceURI(hostName, queueName);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                // A later fetch that throws ends the loop the same way.
                while (!uri.Equals(""))
                {
                    XmlDocument uriDoc = new XmlDocument();
                    // The path is the inner text of the document's first node.
                    uriDoc.Load(new StringReader(uri));
                    HashResource(uriDoc.FirstChild.InnerText);

                    Console.WriteLine(uriDoc.FirstChild.InnerText);

                    try
                    {
                        uri = serviceClient.GetQueuedFileSystemResourceURI(hostName, queueName);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        uri = "";
                    }

                    // Each list grows by at most one per pass and is checked after every item, so
                    // it is caught at exactly BATCH_SIZE. HashResource adds to both lists
                    // together, so they fill on the same pass.
                    if (Resources.Count == BATCH_SIZE)
                    {
                        SubmitResources(BATCH_SIZE);
                    }

                    if (ResourcesURI.Count == BATCH_SIZE)
                    {
                        SubmitResourceURIs(BATCH_SIZE);
                    }
                }

                // Flushes whatever is left; each call sends one batch even when its list is empty.
                SubmitResources(BATCH_SIZE);
                SubmitResourceURIs(BATCH_SIZE);
            }
            else
            {
                Console.WriteLine("Service unavailable");
            }
        }

        /// <summary>
        /// Adds one hash record and one location record for the file at path, or neither; every
        /// failure is printed and swallowed. URIHash is the MD5 of the full path text, while the
        /// content hash comes from the file's bytes. An unreadable file still gets both records,
        /// with the failure text as its hash.
        /// </summary>
        public void HashResource(string path)
        {
            MD5Utility md5Utility = new MD5Utility();
            ResourceURIDataContract resourceURI = new ResourceURIDataContract();

            string owner = "";

            try
            {
                FileInfo file = new FileInfo(path);
                
                resourceURI.URI = file.FullName;
                resourceURI.HostName = hostName;
                resourceURI.URIHash = md5Utility.CalculateMD5Hash(file.FullName);

                try
                {
                    FileSecurity fileSecurity = file.GetAccessControl(AccessControlSections.Owner);
                    owner = fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)).Value;
                }
                catch (Exception)
                {
                    // Any failure reading the owner is recorded as this text, so the file is not
                    // dropped.
                    owner = "unavailable";
                }

                resourceURI.Owner = owner;
                resourceURI.LastModifiedDate = file.LastWriteTime;
                resourceURI.CreatedDate = file.CreationTime;
                resourceURI.InventoryDate = DateTime.Now;

                try
                {
                    // This call also reads file.Length, which throws for a missing file. Landing
                    // in the catch below leaves both lists unchanged, so they stay the same
                    // length.
                    ResourceDataContract resource = md5Utility.CalculateMD5Hash(file);
                    
                    resourceURI.ResourceHash = resource.Hash;                    

                    Resources.Add(resource);
                    ResourcesURI.Add(resourceURI);
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
        }
    }
}
