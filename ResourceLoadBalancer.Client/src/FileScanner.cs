/*
 * Shared base for the scanners: it builds the service client helper and resolves the local host
 * name once, at construction. It then forwards queue setup and URI cleanup to the service, tagging
 * each call with that host name. Service errors from both calls are caught and only their message
 * is written to the console, so callers carry on either way. Subclasses reach the client, host
 * name, queue name and last cleaned path through the protected fields.
 */
using System;
using System.Collections.Generic;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using ResourceLoadBalancer.WebServices.Clients.Helpers;

using System.Net;

namespace ResourceLoadBalancer.Client
{
    public class FileScanner
    {
        private IList<ResourceDataContract> resources             = null;
        private IList<ResourceURIDataContract> resourcesURI       = null;

        protected ResourceLoadBalancerServiceClientHelper serviceClient  = null;

        protected string hostName                                 = null;
        protected string queueName                                = null;
        protected string scannedPath                              = null;

        public FileScanner()
            : base()
        {
            resources = new List<ResourceDataContract>();
            resourcesURI = new List<ResourceURIDataContract>();

            serviceClient = new ResourceLoadBalancerServiceClientHelper();

            // Resolved once here, then passed with every service call from this class and its
            // subclasses to identify the scanning machine.
            hostName                 = Dns.GetHostName();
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

        public void ConfigureQueuing(string queueType, string queueName)
        {
            try
            {
                serviceClient.ConfigureQueuing(hostName, queueType, queueName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void CleanResourceURIs(string path)
        {
            // Recorded before the call, so the path is kept even if the service call throws.
            scannedPath = path;
            try
            {
                serviceClient.CleanResourceURIs(hostName, scannedPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
