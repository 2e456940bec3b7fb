/*
 * Walks a local directory tree and sends each file's full path to the service queue in batches of
 * up to 100. ScanResources checks that the service is reachable, has it clean the URIs already
 * held for the path, recurses through the tree, and then flushes whatever is still pending.
 * ConfigureQueuing has to come first because it sets the queue name that every batch is sent to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace ResourceLoadBalancer.Client
{
    public class FileSystemScanner : FileScanner
    {
        private static int BATCH_SIZE                      = 100;
        private static string FILE_SYSTEM_QUEUE_TYPE       = "FileSystem";

        private IList<ResourceURIDataContract> resourceURIs = null;

        public FileSystemScanner()
            : base()
        {
            resourceURIs = new List<ResourceURIDataContract>();
        }

        public IList<ResourceURIDataContract> ResourceURIs
        {
            get { return resourceURIs; }
            set { resourceURIs = value; }
        }

        public void ConfigureQueuing(string queueName)
        {
            // Stored so SubmitResources can address this queue; if this is never called, batches
            // go out with a null queue name.
            this.queueName = queueName;

            ConfigureQueuing(FILE_SYSTEM_QUEUE_TYPE, queueName);
        }

        /// <summary>
        /// Works depth-first, queuing a directory's files before visiting its subdirectories. An
        /// exception such as access denied ends work on that directory and everything below it, but
        /// the caller's loop goes on to the next sibling.
        /// </summary>
        public void GetFiles(string directory)
        {
            ResourceURIDataContract resourceURI = new ResourceURIDataContract();

            try
            {
                string[] filePaths = Directory.GetFiles(directory, "*.*");
                foreach (string filePath in filePaths)
                {
                    FileInfo file = new FileInfo(filePath);

                    resourceURI = new ResourceURIDataContract();
                    resourceURI.URI = file.FullName;

                    QueueResourceURI(resourceURI);

                    Console.WriteLine("Queued: " + resourceURI.URI);
                }

                string[] subDirectories = Directory.GetDirectories(directory);
                foreach (string subDirectory in subDirectories)
                {
                    GetFiles(subDirectory);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void QueueResourceURI(ResourceURIDataContract resourceURI)
        {
            resourceURIs.Add(resourceURI);

            // Equality is enough because SubmitResources clears the list, so it never grows past
            // 100. For example, after 250 files two batches of 100 have been sent and 50 wait for
            // the final flush.
            if (resourceURIs.Count == BATCH_SIZE)
            {
                SubmitResources();
            }
        }

        public void SubmitResources()
        {
            const int MAX_BATCH_SIZE        = 100;
            int batchCount                  = 0;
            int batchNumber                 = 0;

            // This local list shadows the field: this.resourceURIs is the pending source and the
            // local list is the outgoing batch.
            IList<ResourceURIDataContract> resourceURIs = new List<ResourceURIDataContract>();

            Console.WriteLine("Processing resources URI");

            for (int i = 0; i < this.resourceURIs.Count; i++)
            {
                if (batchCount < MAX_BATCH_SIZE)
                {
                    resourceURIs.Add(this.resourceURIs[i]);

                    batchCount++;
                }
                else
                {
                    // With 230 pending, items 0–99 fill the batch. At i=100 batch #1 is sent,
                    // cleared and restarted with item 100, at i=200 batch #2 goes, and the last 30
                    // are sent after the loop as #3.
                    if (batchCount == MAX_BATCH_SIZE)
                    {
                        batchNumber++;

                        Console.Write("Sending batch #" + batchNumber + "...");
                        serviceClient.QueueFileSystemResourceURIs(hostName, queueName, resourceURIs);
                        Console.Write("Done!\n");

                        batchCount = 0;
                        resourceURIs.Clear();

                        resourceURIs.Add(this.resourceURIs[i]);
                        batchCount++;
                    }
                }
            }

            if (resourceURIs.Count > 0)
            {
                batchNumber++;

                Console.Write("Sending batch #" + batchNumber + "...");
                serviceClient.QueueFileSystemResourceURIs(hostName, queueName, resourceURIs);
                Console.Write("Done!\n");

                resourceURIs.Clear();
            }

            // Emptying the pending list lets QueueResourceURI count toward the next 100 from zero.
            this.resourceURIs.Clear();
        }

        public void ScanResources(string path)
        {
            if (serviceClient.IsServiceAvailable() == true)
            {
                this.CleanResourceURIs(path);
                this.GetFiles(path);
                this.SubmitResources();
            }
            else
            {
                Console.WriteLine("Service unavailable");
            }
        }
    }
}
