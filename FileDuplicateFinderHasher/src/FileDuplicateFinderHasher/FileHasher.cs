/*
 * Buffers file hash records and file location records in two lists and sends them to the load
 * balancer service in fixed-size batches. Each list is cleared once its last batch is sent.
 * Subclasses fill Resources and ResourcesURI while draining a queue, and call the two Submit
 * methods whenever a list reaches their batch size. They call both once more at the end to flush
 * what is left. The Submit methods use the shared serviceClient, while DeconfigureQueuing uses a
 * client of its own, and hostName is the machine's DNS name taken at construction.
 */
using System;
using System.Collections.Generic;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using ResourceLoadBalancer.WebServices.Clients.Helpers;

namespace FileDuplicateFinderHasher
{
    public class FileHasher
    {   
        /// <summary>
        /// Hash records waiting to be sent; SubmitResources empties it only after its final batch
        /// is accepted.
        /// </summary>
        private IList<ResourceDataContract> resources = null;
        private IList<ResourceURIDataContract> resourcesURI = null;
        /// <summary>
        /// Protected so subclasses can fetch queued items with it directly; replacing it through
        /// ServiceClient changes the client both Submit methods send to.
        /// </summary>
        protected ResourceLoadBalancerServiceClientHelper serviceClient = null;

        protected string hostName = null;
        protected string queueName = null;

        public FileHasher()
        {
            resources = new List<ResourceDataContract>();
            resourcesURI = new List<ResourceURIDataContract>();
            serviceClient = new ResourceLoadBalancerServiceClientHelper();
            hostName = System.Net.Dns.GetHostName();
        }

        public IList<ResourceDataContract> Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        public IList<ResourceURIDataContract> ResourcesURI
        {
            get { return resourcesURI; }
            set { resourcesURI = value; }
        }

        public ResourceLoadBalancerServiceClientHelper ServiceClient
        {
            get { return serviceClient; }
            set { serviceClient = value; }
        }

        private void GetFiles(string directory)
        {

        }

        /// <summary>
        /// Creates and disposes its own client here instead of using the shared field, so a client
        /// set through ServiceClient is not used. The queueName parameter shadows the field, which
        /// this method leaves unchanged.
        /// </summary>
        public void DeconfigureQueuing(string queueType, string queueName)
        {
            ResourceLoadBalancerServiceClientHelper serviceClient = new ResourceLoadBalancerServiceClientHelper();

            serviceClient.DeconfigureQueuing(hostName, queueType, queueName);
            serviceClient.Dispose();
        }

        /// <summary>
        /// Sends resourcesURI in order, batchSize at a time, then clears it. An item that finds the
        /// batch full sends that batch first and then starts the next one with itself. With 250
        /// items and batchSize 100, batches of 100 go out at i = 100 and at i = 200, and the last
        /// 50 go out after the loop as batch #3.
        /// </summary>
        public void SubmitResourceURIs(int batchSize)
        {
            int resourceCount = 0;
            int batchCount = 0;
            IList<ResourceURIDataContract> batchedResourceURIs = new List<ResourceURIDataContract>();

            Console.WriteLine("Processing resources URI");
            for (int i = 0; i < resourcesURI.Count; i++)
            {
                if (resourceCount < batchSize)
                {
                    batchedResourceURIs.Add(resourcesURI[i]);
                    resourceCount++;
                }
                else if (resourceCount == batchSize)
                {
                    batchCount++;
                    Console.Write("Sending batch #" + batchCount + "...");
                    serviceClient.AddResourceURIs(batchedResourceURIs);
                    Console.Write("Done!\n");
                    resourceCount = 0;
                    batchedResourceURIs.Clear();

                    batchedResourceURIs.Add(resourcesURI[i]);
                    resourceCount++;
                }
            }

            //submit remainder
            batchCount++;
            // This final send always runs, so an empty list still makes one call with an empty
            // batch. A list of exactly batchSize items never reaches the full branch, so it goes
            // out here as batch #1.
            Console.Write("Sending batch #" + batchCount + "...");
            serviceClient.AddResourceURIs(batchedResourceURIs);
            Console.Write("Done!\n");
            batchedResourceURIs.Clear();

            resourcesURI.Clear();
        }

        /// <summary>
        /// Same batching as SubmitResourceURIs, but records whose hash is the failure text are
        /// dropped, and a service error is printed, then thrown, which leaves the list uncleared.
        /// </summary>
        public void SubmitResources(int batchSize)
        {
            int resourceCount = 0;
            int batchCount = 0;
            IList<ResourceDataContract> batchedResources = new List<ResourceDataContract>();

            Console.WriteLine("Processing resources");
            for (int i = 0; i < resources.Count; i++)
            {
                if (resourceCount < batchSize)
                {
                    // Skipped records do not raise resourceCount, so a batch still fills up to
                    // batchSize with readable records only.
                    if (!resources[i].Hash.Equals("Unable to access file"))
                    {
                        batchedResources.Add(resources[i]);
                        resourceCount++;
                    }
                }
                else if (resourceCount == batchSize)
                {
                    batchCount++;
                    Console.Write("Sending batch #" + batchCount + "...");

                    try
                    {
                        serviceClient.AddResources(batchedResources);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        // Rethrown after printing, so the loop stops and records already sent stay
                        // in resources.
                        throw;
                    }
                    Console.Write("Done!\n");

                    resourceCount = 0;
                    batchedResources.Clear();

                    if (!resources[i].Hash.Equals("Unable to access file"))
                    {
                        batchedResources.Add(resources[i]);
                        resourceCount++;
                    }
                }
            }

            //submit remainder
            batchCount++;
            Console.Write("Sending batch #" + batchCount + "...");
            try
            {
                serviceClient.AddResources(batchedResources);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            Console.Write("Done!\n");
            batchedResources.Clear();

            resources.Clear();
        }        
    }
}
