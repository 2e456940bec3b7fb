using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Channels;

using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace ResourceLoadBalancer.WebServices.Clients
{
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(
        ConfigurationName="ResourceLoadBalancer.WebServices.Clients.IResourceLoadBalancerService")]
    public interface IResourceLoadBalancerService
    {
        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/AddResource", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/AddResourceResponse")]
        void AddResource(ResourceDataContract resource);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/AddResources", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/AddResourcesResponse")]
        void AddResources(IList<ResourceDataContract> resources);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/AddResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/AddResourceURIResponse")]
        ResourceURIDataContract AddResourceURI(ResourceURIDataContract resourceURI);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/AddResourceURIs", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/AddResourceURIsResponse")]
        void AddResourceURIs(IList<ResourceURIDataContract> resourceURIs);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/GetResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/GetResourceURIResponse")]
        ResourceURIDataContract GetResourceURI(ResourceURIDataContract resourceURI);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/GetResourceURIs", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/GetResourceURIsResponse")]
        IList<ResourceURIDataContract> GetResourceURIs(string uri);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/CleanResourceURIs", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/CleanResourceURIsResponse")]
        void CleanResourceURIs(string hostName, string path);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/ConfigureQueuing", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/ConfigureQueuingResponse")]
        void ConfigureQueuing(string hostName, string queueType, string queueName);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/DeconfigureQueuing", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/DeconfigureQueuingResponse")]
        void DeconfigureQueuing(string hostName, string queueType, string queueName);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/QueueFileSystemResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/QueueFileSystemResourceURIResponse")]
        void QueueFileSystemResourceURI(ResourceURIDataContract resourceURI, ref SqlConnection connection, ref string hostName, ref string queueName);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/QueueFileSystemResourceURIs", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/QueueFileSystemResourceURIsResponse")]
        void QueueFileSystemResourceURIs(string hostName, string queueName, IList<ResourceURIDataContract> resourceURIs);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/GetQueuedFileSystemResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/GetQueuedFileSystemResourceURIResponse")]
        string GetQueuedFileSystemResourceURI(string hostName, string queueName);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/QueueSharePointResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/QueueSharePointResourceURIResponse")]
        void QueueSharePointResourceURI(SharePointURIDataContract resourceURI);

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/GetQueuedSharePointResourceURI", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/GetQueuedSharePointResourceURIResponse")]
        SharePointURIDataContract GetQueuedSharePointResourceURI();

        [OperationContract(Action="http://tempuri.org/IResourceLoadBalancerService/IsServiceAvailable", ReplyAction="http://tempuri.org/IResourceLoadBalancerService/IsServiceAvailableResponse")]
        bool IsServiceAvailable();
    }
}
