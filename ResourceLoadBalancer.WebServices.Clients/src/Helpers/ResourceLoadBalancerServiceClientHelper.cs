/*
 * Wraps one service client that is created and opened when the helper is built, then passes each
 * operation straight to it. Callers construct the helper, make any number of calls, then call
 * Dispose to close the channel; if Dispose is skipped, the finalizer closes it instead. Errors
 * from the service calls reach the caller, except in IsServiceAvailable, which turns any failure
 * into false. All methods share the one client, so after Close or Abort every later call fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;

using ResourceLoadBalancer.WebServices.Clients;
using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace ResourceLoadBalancer.WebServices.Clients.Helpers
{
    public class ResourceLoadBalancerServiceClientHelper : IDisposable
    {
        /// <summary>
        /// Created and opened once in the constructor and used by every method until it is closed.
        /// </summary>
        ResourceLoadBalancerServiceClient resourceServiceClient;

        public ResourceLoadBalancerServiceClientHelper()
        {
            // The parameterless ClientBase constructor takes its endpoint from the application
            // configuration for this contract.
            resourceServiceClient = new ResourceLoadBalancerServiceClient();
            // Opening here means a bad endpoint or binding fails at construction rather than on
            // the first call.
            resourceServiceClient.Open();
        }

        /// <summary>
        /// Closing runs on Dispose, or else when the finalizer runs, at an unpredictable time.
        /// </summary>
        ~ResourceLoadBalancerServiceClientHelper()
        {
            Close();
        }

        public void Dispose()
        {
            Close();
            // Close has already run, so this stops the finalizer from closing the client a second
            // time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Close throws if the channel has faulted; the client is then aborted instead.
        /// </summary>
        private void Close()
        {
            try
            {
                resourceServiceClient.Close();
            }
            catch (Exception)
            {
                // Abort drops the channel without the closing handshake, so no exception leaves
                // Close and Dispose always reaches SuppressFinalize.
                resourceServiceClient.Abort();
            }
        }

        public void AddResource(ResourceDataContract resource)
        {
            try
            {
                resourceServiceClient.AddResource(resource);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void AddResources(IList<ResourceDataContract> resources)
        {
            try
            {
                resourceServiceClient.AddResources(resources);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ResourceURIDataContract AddResourceURI(ResourceURIDataContract resourceURI)
        {
            try
            {
                return resourceServiceClient.AddResourceURI(resourceURI);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool IsServiceAvailable()
        {
            // Starts false so that any failure in the call below is reported as unavailable.
            bool isAvailable = false;
            try
            {
                isAvailable = resourceServiceClient.IsServiceAvailable();
            }
            catch (Exception)
            {
                // The exception itself is dropped; only this console line and the false result
                // show that the call failed.
                System.Console.WriteLine("Service unavailable");
            }
            return isAvailable;
        }

        public void CleanResourceURIs(string hostName, string path)
        {
            try
            {
                // Both arguments go to the service unchanged; the helper does no checking for null
                // or empty strings.
                resourceServiceClient.CleanResourceURIs(hostName, path);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void ConfigureQueuing(string hostName, string queueType, string queueName)
        {
            try
            {
                // Configuring and deconfiguring take the same three arguments, so a matching pair
                // of calls names the same host, queue type and queue.
                resourceServiceClient.ConfigureQueuing(hostName, queueType, queueName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void DeconfigureQueuing(string hostName, string queueType, string queueName)
        {
            try
            {
                resourceServiceClient.DeconfigureQueuing(hostName, queueType, queueName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void QueueFileSystemResourceURIs(string hostName, string queueName, IList<ResourceURIDataContract> resourceURIs)
        {
            try
            {
                // The whole list is sent in one service call.
                resourceServiceClient.QueueFileSystemResourceURIs(hostName, queueName, resourceURIs);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string GetQueuedFileSystemResourceURI(string hostName, string queueName)
        {
            // A null from the service passes through unchanged.
            try
            {
                return resourceServiceClient.GetQueuedFileSystemResourceURI(hostName, queueName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void QueueSharePointResourceURI(SharePointURIDataContract resourceURI)
        {
            try
            {
                resourceServiceClient.QueueSharePointResourceURI(resourceURI);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public SharePointURIDataContract GetQueuedSharePointResourceURI()
        {
            try
            {
                // Takes no arguments, so the service alone decides which queued entry comes back.
                return resourceServiceClient.GetQueuedSharePointResourceURI();
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public void AddResourceURIs(IList<ResourceURIDataContract> resourceURIs)
        {
            try
            {
                // The whole list goes out in one call, unlike repeated AddResourceURI calls, which
                // return each stored entry.
                resourceServiceClient.AddResourceURIs(resourceURIs);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public ResourceURIDataContract GetResourceURI(ResourceURIDataContract resourceURI)
        {
            try
            {
                return resourceServiceClient.GetResourceURI(resourceURI);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public IList<ResourceURIDataContract> GetResourceURIs(string uri)
        {
            try
            {
                // The returned list comes back from the service as is, with no copy or filtering
                // here.
                return resourceServiceClient.GetResourceURIs(uri);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
