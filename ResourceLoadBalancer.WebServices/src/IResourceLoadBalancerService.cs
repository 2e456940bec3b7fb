/*
 * Declares the WCF contract through which clients add resources and resource URIs, look them up or
 * clean them, configure per-host queues, and enqueue or dequeue file-system and SharePoint URIs,
 * plus an availability check. Only signatures are fixed here, so any change must be matched by the
 * implementing service and regenerated client proxies.
 */
namespace ResourceLoadBalancer.WebServices
{
    using System.Collections.Generic;

    using ResourceLoadBalancer.DataAccess;
    using ResourceLoadBalancer.WebServices.Contracts.Data;
    using System.ServiceModel;
    using System.Data.SqlClient;

    /// <summary>
    /// Service Contract for the ResourceLoadBalancer.WebServices.ResourceLoadBalancerService
    /// </summary>
    [ServiceContract()]
    public interface IResourceLoadBalancerService
    {

        #region Operations
        [OperationContract()]
        void AddResource(ResourceDataContract resource);

        [OperationContract()]
        void AddResources(IList<ResourceDataContract> resources);

        /// <summary>
        /// Unlike AddResource, this returns a contract of the same type it receives.
        /// </summary>
        [OperationContract()]
        ResourceURIDataContract AddResourceURI(ResourceURIDataContract resourceURI);

        [OperationContract()]
        void AddResourceURIs(IList<ResourceURIDataContract> resourceURIs);

        [OperationContract()]
        ResourceURIDataContract GetResourceURI(ResourceURIDataContract resourceURI);

        [OperationContract()]
        IList<ResourceURIDataContract> GetResourceURIs(string uri);

        [OperationContract()]
        void CleanResourceURIs(string hostName, string path);

        /// <summary>
        /// Takes the same host, queue type and queue name triple as DeconfigureQueuing, so the two
        /// calls pair up.
        /// </summary>
        [OperationContract()]
        void ConfigureQueuing(string hostName, string queueType, string queueName);

        [OperationContract()]
        void DeconfigureQueuing(string hostName, string queueType, string queueName);

        /// <summary>
        /// Being ref, these parameters are also carried back to the caller in the reply.
        /// </summary>
        [OperationContract()]
        void QueueFileSystemResourceURI(ResourceURIDataContract resourceURI, ref SqlConnection connection, ref string hostName, ref string queueName);

        [OperationContract()]
        void QueueFileSystemResourceURIs(string hostName, string queueName, IList<ResourceURIDataContract> resourceURIs);

        /// <summary>
        /// Dequeuing is keyed by host and queue name and yields a plain string.
        /// </summary>
        [OperationContract()]
        string GetQueuedFileSystemResourceURI(string hostName, string queueName);

        [OperationContract()]
        void QueueSharePointResourceURI(SharePointURIDataContract resourceURI);

        /// <summary>
        /// Takes no host or queue, unlike the file-system dequeue.
        /// </summary>
        [OperationContract()]
        SharePointURIDataContract GetQueuedSharePointResourceURI();

        [OperationContract()]
        bool IsServiceAvailable();
        #endregion Operations
    }
}
