/*
 * Stores resources and their URIs in a SQL Server database through a LINQ to SQL data context, and
 * passes scanned URIs between senders and receivers through Service Broker queues. Most methods
 * read the same named connection string and create their own data context or connection, so calls
 * share no in-memory state, only the database. ConfigureQueuing creates the send and receive
 * queues and services that the file-system queue methods address by name; the names follow one
 * pattern, so a queueType of "FileSystem" gives the names those methods use. DeconfigureQueuing
 * drops the same objects, services first. The SharePoint methods use fixed service names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Data.SqlClient;
using ResourceLoadBalancer.WebServices.Contracts;
using System.Threading.Tasks;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using ResourceLoadBalancer.DataAccess;
using System.Configuration;
using Microsoft.Samples.SqlServer;
using System.IO;
using System.Xml;
using System.Text;

namespace ResourceLoadBalancer.WebServices
{
	/// <summary>
	/// Service implementation whose methods each run independently against the database; the Add
	/// methods can run in parallel because every call builds its own data context.
	/// </summary>
	public class ResourceLoadBalancerService : IResourceLoadBalancerService
	{
		/// <summary>
		/// Takes the ResourceHash of the first row whose URI equals the argument, then returns
		/// every URI row with that hash, joined to Resources so only URIs whose resource row exists
		/// come back. If URIs "/a" and "/b" share hash H, passing "/a" returns both rows. First()
		/// throws when no row matches the URI.
		/// </summary>
		public IList<ResourceURIDataContract> GetResourceURIs(string uri)
		{		
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			ResourceLoadBalancerDataContext db = new ResourceLoadBalancerDataContext(databaseConnection);

			string hash = (from resourceURI in db.ResourceURIs
								where resourceURI.URI == uri
								select resourceURI.ResourceHash).First();

			return (from resourceURI in db.ResourceURIs
					join resource in db.Resources on resourceURI.ResourceHash equals resource.Hash
					where resourceURI.ResourceHash == hash
					select new ResourceURIDataContract(resourceURI)).ToList();
		}

		// The ResourceDataContract must contain the Hash property.  There is no guarantee the
		// object will be fully populated, and the hash is the only field required to load the rest
		// of the object.
		public void AddResource(ResourceDataContract resource)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			ResourceLoadBalancerDataContext db = new ResourceLoadBalancerDataContext(databaseConnection);

			if (resource != null)
			{
				// The count and the later insert are separate round trips, so two concurrent calls
				// for the same hash can both see zero; the losing SubmitChanges fails and the
				// catch below swallows it. A null resource does nothing.
				int count = (from r in db.Resources where r.Hash == resource.Hash select r.Hash).Count();

				// If the resource does not exist in the database, create it.
				if (count == 0)
				{
					db.Resources.InsertOnSubmit(resource.ConvertDataContractToEntity());
					try
					{
						db.SubmitChanges();
					}
					// Ignore exceptions thrown by parallel resource references.
					catch (System.Exception)
					{
						// Do nothing.
					}
				}
			}
		}

		/// <summary>
		/// Each element is handed to AddResource on a thread-pool thread; each call opens its own
		/// data context, and duplicates between threads end in the swallowed insert exception.
		/// </summary>
		public void AddResources(IList<ResourceDataContract> resources)
		{
			// Add the resource, if it doesn't exist.
			Parallel.ForEach(resources, resource =>
			{
				AddResource(resource);
			});
		}

		/// <summary>
		/// A row counts as a duplicate when both ResourceHash and URIHash match. The entity is
		/// converted before the check so its values can be copied back into the contract
		/// afterwards; when the row already existed, the entity was never inserted and the copied
		/// values are only those converted from the input. A null argument is returned as null.
		/// </summary>
		public ResourceURIDataContract AddResourceURI(ResourceURIDataContract resourceURI)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			ResourceLoadBalancerDataContext db = new ResourceLoadBalancerDataContext(databaseConnection);

			if (resourceURI != null)
			{
				ResourceURI resourceURIEntity = resourceURI.ConvertDataContractToEntity();

				// Make sure the resource URI object does not already exist in the database.
				int count = (from ru in db.ResourceURIs where
							 ru.ResourceHash == resourceURI.ResourceHash && ru.URIHash == resourceURI.URIHash
							 select ru.Id).Count();

				// If the resource URI does not exist in the database, create it.
				if (count == 0)
				{
					db.ResourceURIs.InsertOnSubmit(resourceURIEntity);
					try
					{
						db.SubmitChanges();
					}
					// Ignore exceptions thrown by parallel resource references.
					catch (System.Exception)
					{
						// Do nothing.
					}
				}

				// Set the original resource data contract with all of the updated data.
				resourceURI.ConvertEntityToDataContract(resourceURIEntity);
			}
			return resourceURI;
		}

		/// <summary>
		/// Same parallel pattern as AddResources; the returned contracts are discarded.
		/// </summary>
		public void AddResourceURIs(IList<ResourceURIDataContract> resourceURIs)
		{
			// Add the resource, if it doesn't exist.
			Parallel.ForEach(resourceURIs, resourceURI =>
			{
				AddResourceURI(resourceURI);
			});
		}

		/// <summary>
		/// Matches on both URI and HostName. DefaultIfEmpty().First() yields null instead of
		/// throwing when nothing matches.
		/// </summary>
		public ResourceURIDataContract GetResourceURI(ResourceURIDataContract resourceURI)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			ResourceLoadBalancerDataContext db = new ResourceLoadBalancerDataContext(databaseConnection);

			try
			{

				return (from ru in db.ResourceURIs
						where ru.URI == resourceURI.URI &&
						ru.HostName == resourceURI.HostName
						select new ResourceURIDataContract(
							ru.Id,
							ru.URI,
							ru.ResourceHash,
							ru.HostName,
							ru.URIHash,
							ru.Owner,
							ru.LastModifiedDate,
							ru.CreatedDate,
							ru.InventoryDate)).DefaultIfEmpty().First();

			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Deletes every row for the host whose uri starts with path; because path is joined to '%'
		/// inside SQL, any % or _ within path also acts as a LIKE wildcard.
		/// </summary>
		public void CleanResourceURIs(string hostName, string path)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;

			SqlConnection conn = new SqlConnection(databaseConnection);

			SqlCommand command = new SqlCommand("DELETE FROM ResourcesURIs WHERE uri LIKE @path + '%' AND hostName = @hostName", conn);
			SqlParameter pathParameter = new SqlParameter("@path", SqlDbType.VarChar);
			// A null path is stored as DBNull, but the check below skips execution, so a null path
			// deletes nothing.
			pathParameter.Value = (object)path ?? DBNull.Value;
			command.Parameters.Add(pathParameter);
			SqlParameter hostNameParameter = new SqlParameter("@hostName", SqlDbType.VarChar);
			hostNameParameter.Value = hostName;
			command.Parameters.Add(hostNameParameter);

			// Zero means no timeout, so a large delete is not cut off by the client.
			command.CommandTimeout = 0;

			if (path != null)
			{
				try
				{
					conn.Open();
					command.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Builds bracketed names from the three arguments; queueType "FileSystem", host "web1",
		/// queue "q" gives [FileSystemSendQueue_web1_q] and [FileSystemSendURIService_web1_q]. If
		/// any argument is null nothing is created.
		/// </summary>
		public void ConfigureQueuing(string hostName, string queueType, string queueName)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			SqlConnection conn = new SqlConnection(databaseConnection);

			if (hostName != null && queueType != null && queueName != null)
			{
				// Doubling ] escapes it inside a bracketed identifier, so a name containing ]
				// cannot close the bracket early.
				hostName = hostName.Replace("]", "]]");
				queueType = queueType.Replace("]", "]]");
				queueName = queueName.Replace("]", "]]");

				// Queue is created and enabled by default
				SqlCommand createSendQueueCommand = new SqlCommand("CREATE QUEUE [" + queueType + "SendQueue_" + hostName + "_" + queueName + "]", conn);
				SqlCommand createReceiveQueueCommand = new SqlCommand("CREATE QUEUE [" + queueType + "ReceiveQueue_" + hostName + "_" + queueName + "]", conn);

				// Each service is bound to its queue and to ScannedResourceURIContract, which SQL
				// Server requires to exist already.
				SqlCommand createSendURIServiceCommand = new SqlCommand("CREATE SERVICE [" + queueType + "SendURIService_" + hostName + "_" + queueName + "] ON QUEUE [" + queueType + "SendQueue_" + hostName + "_" + queueName + "] (ScannedResourceURIContract)", conn);
				SqlCommand createReceiveURIServiceCommand = new SqlCommand("CREATE SERVICE [" + queueType + "ReceiveURIService_" + hostName + "_" + queueName + "] ON QUEUE [" + queueType + "ReceiveQueue_" + hostName + "_" + queueName + "] (ScannedResourceURIContract)", conn);

				try
				{
					conn.Open();

					// Each statement has its own try so one failure, such as an object that
					// already exists, is logged and the remaining statements still run. Queues are
					// created before services because a service needs its queue.
					try
					{
						createSendQueueCommand.ExecuteNonQuery();
					}
					catch (Exception ex1)
					{
						Console.WriteLine(ex1.Message);
					}

					try
					{
						createReceiveQueueCommand.ExecuteNonQuery();
					}
					catch (Exception ex2)
					{
						Console.WriteLine(ex2.Message);
					}

					try
					{
						createSendURIServiceCommand.ExecuteNonQuery();
					}
					catch (Exception ex3)
					{
						Console.WriteLine(ex3.Message);
					}

					try
					{
						createReceiveURIServiceCommand.ExecuteNonQuery();
					}
					catch (Exception ex4)
					{
						Console.WriteLine(ex4.Message);
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					conn.Close();
				}
			}

		}

		/// <summary>
		/// Drops the objects ConfigureQueuing creates; services go first because SQL Server refuses
		/// to drop a queue that a service still uses. Null arguments make the call do nothing.
		/// </summary>
		public void DeconfigureQueuing(string hostName, string queueType, string queueName)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			SqlConnection conn = new SqlConnection(databaseConnection);

			if (hostName != null && queueType != null && queueName != null)
			{
				hostName = hostName.Replace("]", "]]");
				queueType = queueType.Replace("]", "]]");
				queueName = queueName.Replace("]", "]]");

				SqlCommand dropSendURIServiceCommand = new SqlCommand("DROP SERVICE [" + queueType + "SendURIService_" + hostName + "_" + queueName + "]", conn);
				dropSendURIServiceCommand.CommandTimeout = 0;

				SqlCommand dropReceiveURIServiceCommand = new SqlCommand("DROP SERVICE [" + queueType + "ReceiveURIService_" + hostName + "_" + queueName + "]", conn);
				dropReceiveURIServiceCommand.CommandTimeout = 0;

				SqlCommand dropSendQueueCommand = new SqlCommand("DROP QUEUE [" + queueType + "SendQueue_" + hostName + "_" + queueName + "]", conn);
				dropSendQueueCommand.CommandTimeout = 0;

				SqlCommand dropReceiveQueueCommand = new SqlCommand("DROP QUEUE [" + queueType + "ReceiveQueue_" + hostName + "_" + queueName + "]", conn);
				dropReceiveQueueCommand.CommandTimeout = 0;

				try
				{
					conn.Open();
					// As in ConfigureQueuing, each drop is isolated so a missing object does not
					// stop the rest.
					try
					{
						dropSendURIServiceCommand.ExecuteNonQuery();
					}
					catch (Exception ex1)
					{
						Console.WriteLine(ex1.Message);
					}

					try
					{
						dropReceiveURIServiceCommand.ExecuteNonQuery();
					}
					catch (Exception ex2)
					{
						Console.WriteLine(ex2.Message);
					}

					try
					{
						dropSendQueueCommand.ExecuteNonQuery();
					}
					catch (Exception ex3)
					{
						Console.WriteLine(ex3.Message);
					}

					try
					{
						dropReceiveQueueCommand.ExecuteNonQuery();
					}
					catch (Exception ex4)
					{
						Console.WriteLine(ex4.Message);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// The connection is passed by ref so a caller can reuse one open connection; when null, a
		/// new one is opened and assigned back, and the caller then owns closing it. Each call runs
		/// in its own transaction: begin a dialog lasting up to five days, send one message, end
		/// the dialog, commit.
		/// </summary>
		public void QueueFileSystemResourceURI(ResourceURIDataContract resourceURI, ref SqlConnection connection, ref string hostName, ref string queueName)
		{
			if (connection == null)
			{
				// Open connection to the database.
				string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
				connection = new SqlConnection(databaseConnection);
				connection.Open();
			}

			SqlTransaction tran = connection.BeginTransaction();

			// The "FileSystem" prefix means this only works for queues configured with that
			// queueType.
			Service sendService = new Service("FileSystemSendURIService_" + hostName + "_" + queueName, connection, tran);

			// Begin the dialog and remember the handle for later
			Conversation dialog = sendService.BeginDialog("FileSystemReceiveURIService_" + hostName + "_" + queueName, null,
															"ScannedResourceURIContract",
															TimeSpan.FromDays(5), false, connection, tran);

			// The body is "<ResourceURI>" plus the escaped URI; a URI of "a&b" becomes
			// "<ResourceURI>a&amp;b</ResourceURI>".
			Message requestMessage = new Message("ScannedResourceURI", null);

			// The URI is XML-escaped, then encoded as UTF-8, which the reader decodes.
			string xmlString = "<ResourceURI>" + System.Security.SecurityElement.Escape(resourceURI.URI) + "</ResourceURI>";

			// Load memory stream with xml data.
			byte[] byteData = System.Text.Encoding.UTF8.GetBytes(xmlString);
			MemoryStream msData = new MemoryStream(byteData);
			requestMessage.Body = msData;

			// Send the message and do work.
			dialog.Send(requestMessage, connection, tran);
			dialog.End(connection, tran);
			tran.Commit();
		}

		/// <summary>
		/// Opens one connection for the whole batch; because it is non-null,
		/// QueueFileSystemResourceURI reuses it instead of opening its own. Each URI is committed
		/// separately, so a failure part way leaves earlier messages queued. An empty list only
		/// opens and closes the connection.
		/// </summary>
		public void QueueFileSystemResourceURIs(string hostName, string queueName, IList<ResourceURIDataContract> resourceURIs)
		{
			// Enqueue the resourceURI
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			SqlConnection connection = new SqlConnection(databaseConnection);
			connection.Open();

			try
			{
				// Add all of the resource objects to the queue.
				foreach (ResourceURIDataContract resourceURI in resourceURIs)
				{
					QueueFileSystemResourceURI(resourceURI, ref connection, ref hostName, ref queueName);
				}
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Receive from the queue any scanned resource URI objects.
		/// </summary>
		public string GetQueuedFileSystemResourceURI(string hostName, string queueName)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			// Stays empty when there is no conversation, no message or no body, so callers receive
			// "" rather than null.
			string xmlString = "";
			SqlConnection connection = new SqlConnection(databaseConnection);
			connection.Open();

			try
			{
				SqlTransaction tran = connection.BeginTransaction();

				Service receiveService = null;
				Conversation receiveDialog = null;
				Message receiveMessage = null;

				try
				{
					receiveService = new Service("FileSystemReceiveURIService_" + hostName + "_" + queueName, connection, tran);
					// Limits each receive to one message, so each call returns at most one URI.
					receiveService.FetchSize = 1;
					receiveDialog = receiveService.GetConversation(connection, tran);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}

				// When no conversation is waiting, nothing is committed and the connection is
				// closed.
				if (receiveDialog != null)
				{
					receiveMessage = receiveDialog.Receive();

					if (receiveMessage != null)
					{
						if (receiveMessage.Body != null)
						{
							// The text is returned as still-escaped XML, in the form written by
							// QueueFileSystemResourceURI.
							TextReader tr = new StreamReader(receiveMessage.Body);
							xmlString = tr.ReadToEnd();
						}
					}

					// Ending the dialog and committing inside the same transaction as the receive
					// makes the removal of the message permanent.
					receiveDialog.End(connection, tran);
					tran.Commit();
				}
			}
			finally
			{
				connection.Close();
			}

			return xmlString;
		}

		/// <summary>
		/// Uses fixed send and receive service names, a one-day dialog lifetime, and the contract's
		/// own XML form as the UTF-8 body.
		/// </summary>
		public void QueueSharePointResourceURI(SharePointURIDataContract resourceURI)
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			SqlConnection connection = new SqlConnection(databaseConnection);
			connection.Open();

			try
			{
				SqlTransaction tran = connection.BeginTransaction();

				Service sendService = new Service("SendScannedSharePointResourceURIService", connection, tran);

				// Begin the dialog and remember the handle for later
				Conversation dialog = sendService.BeginDialog("ReceiveScannedSharePointResourceURIService", null,
																"ScannedResourceURIContract",
																TimeSpan.FromDays(1), false, connection, tran);

				Message requestMessage = new Message("ScannedResourceURI", null);

				XmlDocument doc = resourceURI.ConvertToXmlDocument();

				string xmlString = doc.OuterXml;

				// Load memory stream with xml data.
				byte[] byteData = System.Text.Encoding.UTF8.GetBytes(xmlString);
				MemoryStream msData = new MemoryStream(byteData);
				requestMessage.Body = msData;

				// Send the message and do work.
				dialog.Send(requestMessage, connection, tran);
				dialog.End(connection, tran);
				tran.Commit();
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Always returns a new contract: when no message arrives it is left unpopulated rather
		/// than null.
		/// </summary>
		public SharePointURIDataContract GetQueuedSharePointResourceURI()
		{
			string databaseConnection = ConfigurationManager.ConnectionStrings["ResourceLoadBalancerDatabase"].ConnectionString;
			SqlConnection connection = new SqlConnection(databaseConnection);
			connection.Open();

			try
			{
				SqlTransaction tran = connection.BeginTransaction();

				Service receiveService = new Service("ReceiveScannedSharePointResourceURIService", connection, tran);
				receiveService.FetchSize = 1;
				Conversation receiveDialog = receiveService.GetConversation(connection, tran);

				Message receiveMessage = null;

				if (receiveDialog != null)
				{
					receiveMessage = receiveDialog.Receive();
				}

				SharePointURIDataContract resourceURI = new SharePointURIDataContract();

				if (receiveMessage != null)
				{
					if (receiveMessage.Body != null)
					{
						TextReader tr = new StreamReader(receiveMessage.Body);
						XmlDocument doc = new XmlDocument();
						doc.Load(tr);
						resourceURI.ConvertFromXmlDocument(doc);
					}
				}

				// The dialog is ended only if one was received, but the transaction is committed
				// either way.
				if (receiveDialog != null)
				{
					receiveDialog.End(connection, tran);
				}
				tran.Commit();

				return resourceURI;
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Returns true without touching the database, so a successful call shows only that the
		/// service endpoint answers.
		/// </summary>
		public bool IsServiceAvailable()
		{
			return true;
		}
	}
}
