using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace ResourceLoadBalancer.WebServices.Clients
{
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name = "Component", Namespace = "http://schemas.datacontract.org/2004/07/System.ComponentModel")]
	[DebuggerStepThrough]
	[KnownType(typeof(DbConnection))]
	[KnownType(typeof(SqlConnection))]
	[KnownType(typeof(MarshalByRefObject))]
	[KnownType(typeof(ResourceDataContract))]
	[KnownType(typeof(IList<ResourceDataContract>))]
	[KnownType(typeof(ResourceURIDataContract))]
	[KnownType(typeof(SharePointURIDataContract))]
	[KnownType(typeof(IList<ResourceURIDataContract>))]
	public class Component : MarshalByRefObject, IExtensibleDataObject
	{
		private ExtensionDataObject extensionDataField;
		private object SiteField;

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}

		[DataMember]
		public object Site
		{
			get
			{
				return this.SiteField;
			}
			set
			{
				this.SiteField = value;
			}
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name = "DbConnection", Namespace = "http://schemas.datacontract.org/2004/07/System.Data.Common")]
	[DebuggerStepThrough]
	[KnownType(typeof(SqlConnection))]
	public class DbConnection : Component
	{
		private string ConnectionStringField;

		[DataMember]
		public string ConnectionString
		{
			get
			{
				return this.ConnectionStringField;
			}
			set
			{
				this.ConnectionStringField = value;
			}
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name = "SqlConnection", Namespace = "http://schemas.datacontract.org/2004/07/System.Data.SqlClient")]
	[DebuggerStepThrough]
	public class SqlConnection : DbConnection
	{
		private bool FireInfoMessageEventOnUserErrorsField;
		private bool StatisticsEnabledField;

		[DataMember]
		public bool FireInfoMessageEventOnUserErrors
		{
			get
			{
				return this.FireInfoMessageEventOnUserErrorsField;
			}
			set
			{
				this.FireInfoMessageEventOnUserErrorsField = value;
			}
		}

		[DataMember]
		public bool StatisticsEnabled
		{
			get
			{
				return this.StatisticsEnabledField;
			}
			set
			{
				this.StatisticsEnabledField = value;
			}
		}
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[DebuggerStepThrough]
	public class ResourceLoadBalancerServiceClient : ClientBase<IResourceLoadBalancerService>,
	                                                 IResourceLoadBalancerService
	{
		public ResourceLoadBalancerServiceClient()
		{
		}

		public ResourceLoadBalancerServiceClient(string endpointConfigurationName) :
			base(endpointConfigurationName)
		{
		}

		public ResourceLoadBalancerServiceClient(string endpointConfigurationName, string remoteAddress) :
			base(endpointConfigurationName, remoteAddress)
		{
		}

		public ResourceLoadBalancerServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
			base(endpointConfigurationName, remoteAddress)
		{
		}

		public ResourceLoadBalancerServiceClient(Binding binding, EndpointAddress remoteAddress) :
			base(binding, remoteAddress)
		{
		}

		public void AddResource(ResourceDataContract resource)
		{
			Channel.AddResource(resource);
		}

		public void AddResources(IList<ResourceDataContract> resources)
		{
			Channel.AddResources(resources);
		}

		public ResourceURIDataContract AddResourceURI(ResourceURIDataContract resourceURI)
		{
			return Channel.AddResourceURI(resourceURI);
		}

		public void AddResourceURIs(IList<ResourceURIDataContract> resourceURIs)
		{
			Channel.AddResourceURIs(resourceURIs);
		}

		public ResourceURIDataContract GetResourceURI(ResourceURIDataContract resourceURI)
		{
			return Channel.GetResourceURI(resourceURI);
		}

		public IList<ResourceURIDataContract>  GetResourceURIs(string uri)
		{
			return Channel.GetResourceURIs(uri);
		}

		public void CleanResourceURIs(string hostName, string path)
		{
			Channel.CleanResourceURIs(hostName, path);
		}

		public void ConfigureQueuing(string hostName, string queueType, string queueName)
		{
			Channel.ConfigureQueuing(hostName, queueType, queueName);
		}

		public void DeconfigureQueuing(string hostName, string queueType, string queueName)
		{
			Channel.DeconfigureQueuing(hostName, queueType, queueName);
		}

		public void QueueFileSystemResourceURI(ResourceURIDataContract resourceURI,
		                                       ref SqlConnection connection,
		                                       ref string hostName,
		                                       ref string queueName)
		{
			Channel.QueueFileSystemResourceURI(resourceURI, ref connection, ref hostName, ref queueName);
		}

		public void QueueFileSystemResourceURIs(string hostName, string queueName, IList<ResourceURIDataContract> resourceURIs)
		{
			Channel.QueueFileSystemResourceURIs(hostName, queueName, resourceURIs);
		}

		public string GetQueuedFileSystemResourceURI(string hostName, string queueName)
		{
			return Channel.GetQueuedFileSystemResourceURI(hostName, queueName);
		}

		public void QueueSharePointResourceURI(SharePointURIDataContract resourceURI)
		{
			Channel.QueueSharePointResourceURI(resourceURI);
		}

		public SharePointURIDataContract GetQueuedSharePointResourceURI()
		{
			return Channel.GetQueuedSharePointResourceURI();
		}

		public bool IsServiceAvailable()
		{
			return Channel.IsServiceAvailable();
		}
	}
}
