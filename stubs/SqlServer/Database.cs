// Part of the SQL Server stand-in: carries out T-SQL on SQLite. Statements go to SQLite with the few
// rewrites that this project's statements need; Service Broker statements are carried out here on
// catalog tables (sys_*) of the same database, so they take part in the caller's transaction.
using System.Globalization;
using System.Text.RegularExpressions;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>
    /// Execute rewrites a batch, splits it into statements and answers each one. A statement that
    /// matches a Broker pattern goes to a handler that keeps queues, services, conversation
    /// endpoints and messages in the sys_ tables through further parameterized Run calls. Any other
    /// statement is prepared on SQLite, with its @ parameters bound from the caller's dictionary.
    /// Each Result carries column types from TypeOf for the TDS writer, and failures surface as
    /// SqlError with an error number. A Database is one SQLite connection whose Begin, Commit and
    /// Rollback frame the caller's transaction.
    /// </summary>
    public enum SqlType { Int, BigInt, Float, NVarChar, VarBinary, DateTime, Guid }

    public class Result
    {
        public string[] Columns;
        public SqlType[] Types;
        public List<object[]> Rows = new List<object[]>();
        public long RowCount;
    }

    public class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    public class Database : IDisposable
    {
        private const string Catalog = @"
            CREATE TABLE sys_service_queues (object_id INTEGER PRIMARY KEY, name NVARCHAR(128) NOT NULL UNIQUE);
            CREATE TABLE sys_services (name NVARCHAR(256) PRIMARY KEY, service_queue_id INT);
            CREATE TABLE sys_service_message_types (name NVARCHAR(128) PRIMARY KEY);
            CREATE TABLE sys_service_contracts (name NVARCHAR(128) PRIMARY KEY);
            CREATE TABLE sys_conversation_endpoints (conversation_handle UNIQUEIDENTIFIER PRIMARY KEY,
                conversation_id UNIQUEIDENTIFIER NOT NULL, service NVARCHAR(256) NOT NULL);
            CREATE TABLE sys_messages (queuing_order INTEGER PRIMARY KEY, queue_id INT NOT NULL,
                conversation_handle UNIQUEIDENTIFIER NOT NULL, message_type_name NVARCHAR(128) NOT NULL, message_body VARBINARY)";

        private const string Name = @"(\[(?:[^\]]|\]\])+\]|\w+)";

        // T-SQL that SQLite reads otherwise: catalog views, SCOPE_IDENTITY, TOP, + on strings, IDENTITY.
        private static readonly (Regex Pattern, string Replacement)[] Rewrites =
        {
            (new Regex(@"\bsys\.(\w+)"), "sys_$1"),
            (new Regex(@"(?s)INSERT INTO (\[\w+\])(.*?)\s*SELECT CONVERT\(BigInt,SCOPE_IDENTITY\(\)\)( AS \[\w+\])"), "INSERT INTO $1$2; SELECT rowid$3 FROM $1 WHERE rowid = last_insert_rowid()"),
            (new Regex(@"(?s)^\s*SELECT TOP \((\d+)\) (.*)$"), "SELECT $2 LIMIT $1"),
            (new Regex(@"(@\w+) \+ '"), "$1 || '"),
            (new Regex(@"\w+ IDENTITY\(\d+, ?\d+\)"), "INTEGER"),
        };

        private static readonly (Regex Pattern, Func<Database, Match, IDictionary<string, TdsSession.Parameter>, Result> Run)[] Broker =
        {
            (Statement(@"CREATE QUEUE " + Name + ".*"), (d, m, p) => d.CreateObject("sys_service_queues", Unquote(m, 1))),
            (Statement(@"DROP QUEUE " + Name), (d, m, p) => d.DropQueue(Unquote(m, 1))),
            (Statement(@"CREATE SERVICE " + Name + @" ON QUEUE " + Name + @"\s*(?:\((.*)\))?"), (d, m, p) => d.CreateService(Unquote(m, 1), Unquote(m, 2), m.Groups[3].Value)),
            (Statement(@"DROP SERVICE " + Name), (d, m, p) => d.DropService(Unquote(m, 1))),
            (Statement(@"CREATE MESSAGE TYPE " + Name + ".*"), (d, m, p) => d.CreateObject("sys_service_message_types", Unquote(m, 1))),
            (Statement(@"CREATE CONTRACT " + Name + ".*"), (d, m, p) => d.CreateObject("sys_service_contracts", Unquote(m, 1))),
            (Statement(@"BEGIN DIALOG (?:CONVERSATION )?(@\w+) FROM SERVICE " + Name + @" TO SERVICE (@\w+)(?:,\s*@\w+)? ON CONTRACT " + Name + ".*"), (d, m, p) => d.BeginDialog(m, p)),
            (Statement(@"SEND ON CONVERSATION (@\w+) MESSAGE TYPE " + Name + @"\s*(?:\((@\w+)\))?"), (d, m, p) => d.Send(m, p)),
            (Statement(@"RECEIVE TOP \((@\w+|\d+)\) (.+?) FROM " + Name), (d, m, p) => d.Receive(m, p)),
            (Statement(@"END CONVERSATION (@\w+).*"), (d, m, p) => d.EndConversation((Guid)p[m.Groups[1].Value].Value)),
        };

        private readonly sqlite3 db;

        static Database()
        {
            Batteries_V2.Init();
        }

        public Database(string file)
        {
            raw.sqlite3_open(file, out db);
            raw.sqlite3_busy_timeout(db, 60000);
        }

        /// <summary>
        /// Makes a new database file with the catalog tables and the schema script; keeps an existing one.
        /// </summary>
        public static void Create(string file, string script)
        {
            if (File.Exists(file))
            {
                return;
            }
            using (Database database = new Database(file))
            {
                database.Run("PRAGMA journal_mode=WAL", Values());
                database.Execute(Catalog, Values());
                database.Execute(Regex.Replace(File.ReadAllText(script), "--.*", ""), Values());
            }
        }

        public void Begin()
        {
            Run("BEGIN IMMEDIATE", Values());
        }

        public void Commit()
        {
            Run("COMMIT", Values());
        }

        public void Rollback()
        {
            if (raw.sqlite3_get_autocommit(db) == 0)
            {
                Run("ROLLBACK", Values());
            }
        }

        public void Dispose()
        {
            Rollback();
            raw.sqlite3_close_v2(db);
        }

        /// <summary>
        /// Runs a batch, statement by statement, and returns one result for each.
        /// </summary>
        public List<Result> Execute(string batch, IDictionary<string, TdsSession.Parameter> parameters)
        {
            foreach (var rewrite in Rewrites.Take(2))
            {
                batch = rewrite.Pattern.Replace(batch, rewrite.Replacement);
            }
            List<Result> results = new List<Result>();
            foreach (string part in Split(batch))
            {
                string statement = part;
                foreach (var rewrite in Rewrites.Skip(2))
                {
                    statement = rewrite.Pattern.Replace(statement, rewrite.Replacement);
                }
                var broker = Broker.Select(b => (b.Run, Match: b.Pattern.Match(statement))).FirstOrDefault(b => b.Match.Success);
                results.Add(broker.Run != null ? broker.Run(this, broker.Match, parameters) : Run(statement, parameters));
            }
            return results;
        }

        /// <summary>
        /// Splits a batch at the semicolons that stand outside quotes and brackets.
        /// </summary>
        private static IEnumerable<string> Split(string batch)
        {
            int start = 0;
            char quote = '\0';
            for (int i = 0; i <= batch.Length; i++)
            {
                char c = i < batch.Length ? batch[i] : ';';
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '[')
                {
                    quote = c == '[' ? ']' : c;
                }
                else if (c == ';')
                {
                    string statement = batch.Substring(start, i - start).Trim();
                    if (statement.Length > 0)
                    {
                        yield return statement;
                    }
                    start = i + 1;
                }
            }
        }

        /// <summary>
        /// Runs one statement on SQLite, with the parameters that it names.
        /// </summary>
        public Result Run(string sql, IDictionary<string, TdsSession.Parameter> parameters)
        {
            if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt statement) != raw.SQLITE_OK)
            {
                throw new SqlError(102, raw.sqlite3_errmsg(db).utf8_to_string());
            }
            using (statement)
            {
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(statement); i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(statement, i).utf8_to_string();
                    if (!parameters.TryGetValue(name, out TdsSession.Parameter parameter))
                    {
                        throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                    }
                    Bind(statement, i, parameter.Value);
                }
                Result result = new Result();
                int columns = raw.sqlite3_column_count(statement);
                int rc;
                while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                {
                    object[] row = new object[columns];
                    for (int i = 0; i < columns; i++)
                    {
                        row[i] = ColumnValue(statement, i);
                    }
                    result.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE)
                {
                    throw new SqlError(raw.sqlite3_extended_errcode(db) == raw.SQLITE_CONSTRAINT_PRIMARYKEY ? 2627 : 50000, raw.sqlite3_errmsg(db).utf8_to_string());
                }
                if (columns == 0)
                {
                    result.RowCount = raw.sqlite3_changes(db);
                    return result;
                }
                result.RowCount = result.Rows.Count;
                result.Columns = new string[columns];
                result.Types = new SqlType[columns];
                for (int i = 0; i < columns; i++)
                {
                    result.Columns[i] = raw.sqlite3_column_name(statement, i).utf8_to_string();
                    result.Types[i] = TypeOf(raw.sqlite3_column_decltype(statement, i).utf8_to_string(), result.Rows.Select(r => r[i]).FirstOrDefault(v => v != null));
                }
                return result;
            }
        }

        private static void Bind(sqlite3_stmt statement, int index, object value)
        {
            switch (value)
            {
                case null: raw.sqlite3_bind_null(statement, index); break;
                case string text: raw.sqlite3_bind_text(statement, index, text); break;
                case byte[] bytes: raw.sqlite3_bind_blob(statement, index, bytes); break;
                case double number: raw.sqlite3_bind_double(statement, index, number); break;
                case float number: raw.sqlite3_bind_double(statement, index, number); break;
                case DateTime time: raw.sqlite3_bind_text(statement, index, time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)); break;
                case Guid guid: raw.sqlite3_bind_text(statement, index, guid.ToString().ToUpperInvariant()); break;
                default: raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value)); break;
            }
        }

        private static object ColumnValue(sqlite3_stmt statement, int index)
        {
            switch (raw.sqlite3_column_type(statement, index))
            {
                case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(statement, index);
                case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(statement, index);
                case raw.SQLITE_TEXT: return raw.sqlite3_column_text(statement, index).utf8_to_string();
                case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(statement, index).ToArray();
                default: return null;
            }
        }

        /// <summary>
        /// The SQL Server type of a column: from its declared type, else from its values.
        /// </summary>
        public static SqlType TypeOf(string declared, object value)
        {
            string type = (declared ?? "").ToUpperInvariant();
            if (type == "INTEGER" || type.Contains("BIGINT")) return SqlType.BigInt;
            if (type.Contains("INT")) return SqlType.Int;
            if (type.Contains("CHAR") || type.Contains("TEXT")) return SqlType.NVarChar;
            if (type.Contains("DATE")) return SqlType.DateTime;
            if (type.Contains("BINARY") || type.Contains("BLOB")) return SqlType.VarBinary;
            if (type == "UNIQUEIDENTIFIER") return SqlType.Guid;
            if (type.Length > 0) return SqlType.Float;
            switch (value)
            {
                case long _: case int _: return SqlType.Int;
                case double _: return SqlType.Float;
                case byte[] _: return SqlType.VarBinary;
                case Guid _: return SqlType.Guid;
                default: return SqlType.NVarChar;
            }
        }

        private static Regex Statement(string pattern)
        {
            return new Regex("^" + pattern.Replace(" ", @"\s+") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static string Unquote(Match match, int group)
        {
            string name = match.Groups[group].Value;
            return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }

        private static IDictionary<string, TdsSession.Parameter> Values(params object[] values)
        {
            Dictionary<string, TdsSession.Parameter> parameters = new Dictionary<string, TdsSession.Parameter>();
            for (int i = 0; i < values.Length; i++)
            {
                parameters["@" + i] = new TdsSession.Parameter { Name = "@" + i, Value = values[i] };
            }
            return parameters;
        }

        private object Scalar(string sql, params object[] values)
        {
            return Run(sql, Values(values)).Rows.Select(r => r[0]).FirstOrDefault();
        }

        private object Find(string kind, string table, string column, string name)
        {
            object found = Scalar("SELECT " + column + " FROM " + table + " WHERE name = @0", name);
            if (found == null)
            {
                throw new SqlError(15151, "Cannot find the " + kind + " '" + name + "', because it does not exist or you do not have permission.");
            }
            return found;
        }

        private Result CreateObject(string table, string name)
        {
            if (Scalar("SELECT 1 FROM " + table + " WHERE name = @0", name) != null)
            {
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            }
            return Run("INSERT INTO " + table + " (name) VALUES (@0)", Values(name));
        }

        private Result DropQueue(string name)
        {
            object queue = Scalar("SELECT object_id FROM sys_service_queues WHERE name = @0", name);
            if (queue == null)
            {
                throw new SqlError(3701, "Cannot drop the queue '" + name + "', because it does not exist or you do not have permission.");
            }
            Run("DELETE FROM sys_messages WHERE queue_id = @0", Values(queue));
            return Run("DELETE FROM sys_service_queues WHERE object_id = @0", Values(queue));
        }

        private Result CreateService(string name, string queueName, string contracts)
        {
            object queue = Find("queue", "sys_service_queues", "object_id", queueName);
            foreach (string contract in contracts.Split(',').Select(c => c.Trim().Trim('[', ']')).Where(c => c.Length > 0))
            {
                Find("contract", "sys_service_contracts", "name", contract);
            }
            CreateObject("sys_services", name);
            return Run("UPDATE sys_services SET service_queue_id = @1 WHERE name = @0", Values(name, queue));
        }

        private Result DropService(string name)
        {
            if (Scalar("SELECT 1 FROM sys_services WHERE name = @0", name) == null)
            {
                throw new SqlError(3701, "Cannot drop the service '" + name + "', because it does not exist or you do not have permission.");
            }
            Run("DELETE FROM sys_conversation_endpoints WHERE service = @0", Values(name));
            return Run("DELETE FROM sys_services WHERE name = @0", Values(name));
        }

        /// <summary>
        /// Opens both sides of a dialog, each with its own handle; the initiator's is handed back.
        /// </summary>
        private Result BeginDialog(Match match, IDictionary<string, TdsSession.Parameter> parameters)
        {
            string from = Unquote(match, 2);
            string to = (string)parameters[match.Groups[3].Value].Value;
            Find("service", "sys_services", "name", from);
            // Rejects a target service that does not exist, where SQL Server begins the dialog
            // anyway and leaves its messages waiting for delivery.
            Find("service", "sys_services", "name", to);
            Find("contract", "sys_service_contracts", "name", Unquote(match, 4));
            Guid conversation = Guid.NewGuid(), initiator = Guid.NewGuid();
            Run("INSERT INTO sys_conversation_endpoints VALUES (@0, @1, @2)", Values(initiator, conversation, from));
            Run("INSERT INTO sys_conversation_endpoints VALUES (@0, @1, @2)", Values(Guid.NewGuid(), conversation, to));
            parameters[match.Groups[1].Value].Value = initiator;
            return new Result();
        }

        /// <summary>
        /// Puts the message on the queue of the dialog's far side, under that side's handle.
        /// </summary>
        private Result Send(Match match, IDictionary<string, TdsSession.Parameter> parameters)
        {
            Guid handle = (Guid)parameters[match.Groups[1].Value].Value;
            // Checks only that the message type exists, not that the dialog's contract allows it
            // as SQL Server does.
            Find("message type", "sys_service_message_types", "name", Unquote(match, 2));
            Result far = Run("SELECT f.conversation_handle, q.service_queue_id FROM sys_conversation_endpoints AS e " +
                "INNER JOIN sys_conversation_endpoints AS f ON f.conversation_id = e.conversation_id AND f.conversation_handle <> e.conversation_handle " +
                "INNER JOIN sys_services AS q ON q.name = f.service WHERE e.conversation_handle = @0", Values(handle));
            if (far.Rows.Count == 0)
            {
                throw new SqlError(8426, "The conversation handle \"" + handle.ToString().ToUpperInvariant() + "\" is not found.");
            }
            object body = match.Groups[3].Success ? parameters[match.Groups[3].Value].Value : null;
            return Run("INSERT INTO sys_messages (queue_id, conversation_handle, message_type_name, message_body) VALUES (@0, @1, @2, @3)",
                Values(far.Rows[0][1], far.Rows[0][0], Unquote(match, 2), body));
        }

        /// <summary>
        /// Takes the oldest message's conversation and the first of its messages off the queue.
        /// </summary>
        private Result Receive(Match match, IDictionary<string, TdsSession.Parameter> parameters)
        {
            string count = match.Groups[1].Value;
            object queue = Find("queue", "sys_service_queues", "object_id", Unquote(match, 3));
            IDictionary<string, TdsSession.Parameter> values = Values(queue, count.StartsWith("@") ? parameters[count].Value : long.Parse(count));
            string from = " FROM sys_messages WHERE queue_id = @0 AND conversation_handle = (SELECT conversation_handle FROM sys_messages " +
                "WHERE queue_id = @0 ORDER BY queuing_order LIMIT 1) ORDER BY queuing_order LIMIT @1";
            Result result = Run("SELECT " + match.Groups[2].Value + from, values);
            Run("DELETE FROM sys_messages WHERE queuing_order IN (SELECT queuing_order" + from + ")", values);
            return result;
        }

        /// <summary>
        /// Ends this side: what still waits on its queue goes, what was sent to the other side stays.
        /// </summary>
        private Result EndConversation(Guid handle)
        {
            // Sends nothing to the other side, where SQL Server puts an EndDialog message on that
            // side's queue.
            if (Scalar("SELECT 1 FROM sys_conversation_endpoints WHERE conversation_handle = @0", handle) == null)
            {
                throw new SqlError(8426, "The conversation handle \"" + handle.ToString().ToUpperInvariant() + "\" is not found.");
            }
            Run("DELETE FROM sys_messages WHERE conversation_handle = @0", Values(handle));
            return Run("DELETE FROM sys_conversation_endpoints WHERE conversation_handle = @0", Values(handle));
        }
    }
}
