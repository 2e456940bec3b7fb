// Stand-in for the Service Broker client classes of SQL Server's samples (Microsoft.Samples.SqlServer),
// which no registry serves. Written from this project's callers in ResourceLoadBalancer.WebServices
// alone: each call runs Service Broker T-SQL on the connection and in the transaction it is handed,
// every value as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace Microsoft.Samples.SqlServer
{
    /// <summary>
    /// Runs Service Broker statements through ADO.NET. Service looks up its queue when it is
    /// constructed. BeginDialog returns a Conversation holding the new handle, and Send and End act
    /// on that handle. GetConversation runs RECEIVE and puts every row it reads into the
    /// Conversation made from the first row's handle. Receive then hands those messages out one at
    /// a time. Names are bracket-quoted, and all other values go as parameters.
    /// </summary>
    public class Message
    {
        internal readonly string Type;

        public Message(string type, Stream body)
        {
            Type = type;
            Body = body;
        }

        public Stream Body { get; set; }
    }

    public class Conversation
    {
        private readonly Guid handle;
        internal readonly Queue<Message> Received = new Queue<Message>();

        internal Conversation(Guid handle)
        {
            this.handle = handle;
        }

        public void Send(Message message, SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand("SEND ON CONVERSATION @handle MESSAGE TYPE " + Service.Quote(message.Type) + " (@body)", connection, transaction);
            command.Parameters.AddWithValue("@handle", handle);
            MemoryStream body = new MemoryStream();
            if (message.Body != null)
            {
                message.Body.CopyTo(body);
            }
            command.Parameters.Add("@body", SqlDbType.VarBinary, -1).Value = message.Body == null ? (object)DBNull.Value : body.ToArray();
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The next message that GetConversation received, or null.
        /// </summary>
        public Message Receive()
        {
            return Received.Count > 0 ? Received.Dequeue() : null;
        }

        public void End(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand("END CONVERSATION @handle", connection, transaction);
            command.Parameters.AddWithValue("@handle", handle);
            command.ExecuteNonQuery();
        }
    }

    public class Service
    {
        private readonly string name;
        private readonly string queue;

        /// <summary>
        /// Throws when the database has no service of that name.
        /// </summary>
        public Service(string name, SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand("SELECT q.name FROM sys.services AS s INNER JOIN sys.service_queues AS q ON q.object_id = s.service_queue_id WHERE s.name = @name", connection, transaction);
            command.Parameters.AddWithValue("@name", name);
            queue = command.ExecuteScalar() as string;
            if (queue == null)
            {
                throw new ArgumentException("The service \"" + name + "\" is not found.");
            }
            this.name = name;
        }

        public int FetchSize { get; set; }

        public Conversation BeginDialog(string toService, string brokerInstance, string contract, TimeSpan lifetime, bool encryption,
            SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand("BEGIN DIALOG CONVERSATION @handle FROM SERVICE " + Quote(name) + " TO SERVICE @to" +
                (brokerInstance == null ? "" : ", @broker") + " ON CONTRACT " + Quote(contract) +
                " WITH LIFETIME = @lifetime, ENCRYPTION = " + (encryption ? "ON" : "OFF"), connection, transaction);
            SqlParameter handle = command.Parameters.Add("@handle", SqlDbType.UniqueIdentifier);
            handle.Direction = ParameterDirection.Output;
            command.Parameters.AddWithValue("@to", toService);
            if (brokerInstance != null)
            {
                command.Parameters.AddWithValue("@broker", brokerInstance);
            }
            command.Parameters.AddWithValue("@lifetime", (int)lifetime.TotalSeconds);
            command.ExecuteNonQuery();
            return new Conversation((Guid)handle.Value);
        }

        /// <summary>
        /// Receives up to FetchSize messages of one conversation from this service's queue, or
        /// returns null when the queue holds none.
        /// </summary>
        public Conversation GetConversation(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand("RECEIVE TOP (@count) conversation_handle, message_type_name, message_body FROM " + Quote(queue), connection, transaction);
            command.Parameters.AddWithValue("@count", FetchSize);
            Conversation conversation = null;
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (conversation == null)
                    {
                        conversation = new Conversation(reader.GetGuid(0));
                    }
                    Stream body = reader.IsDBNull(2) ? null : new MemoryStream(reader.GetSqlBinary(2).Value);
                    conversation.Received.Enqueue(new Message(reader.GetString(1), body));
                }
            }
            return conversation;
        }

        internal static string Quote(string identifier)
        {
            return "[" + identifier.Replace("]", "]]") + "]";
        }
    }
}
