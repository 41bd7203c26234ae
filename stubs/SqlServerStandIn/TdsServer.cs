// Stand-in for Microsoft SQL Server, which no machine here runs. It listens on 127.0.0.1, accepts one
// SQL login, speaks as much TDS 7.4 as System.Data.SqlClient 4.9.1 and EF6 use, and hands storage and
// queries to SQLite through Microsoft.Data.Sqlite: one file per database in its folder ("master" holds
// no tables and answers the catalog queries). Left out: TLS (PRELOGIN answers that encryption is not
// supported), Windows authentication, MARS, every stored procedure but sp_executesql, and T-SQL beyond
// the forms that TSql.cs translates: those fail with an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TdsServer(int port, string dataFolder, string userName, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            DataFolder = Directory.CreateDirectory(dataFolder).FullName;
            UserName = userName;
            Password = password;
        }

        public string DataFolder { get; }

        public string UserName { get; }

        public string Password { get; }

        public TextWriter Log { get; set; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (clients)
                            clients.Add(client);
                        new Thread(() =>
                        {
                            new TdsSession(this, client).Run();
                            lock (clients)
                                clients.Remove(client);
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                clients.ForEach(client => client.Close());
        }
    }

    internal class TdsSession
    {
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const ushort More = 0x1, Failed = 0x2, Count = 0x10;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const string Catalog = @"
CREATE TEMP TABLE sys_databases (name TEXT COLLATE NOCASE, database_id INTEGER);
CREATE TEMP VIEW sysdatabases AS SELECT name, database_id AS dbid FROM sys_databases;
CREATE TEMP VIEW sys_objects AS SELECT rowid AS object_id, name COLLATE NOCASE AS name, 'U' AS type, 1 AS schema_id
    FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%';
CREATE TEMP VIEW sys_tables AS SELECT * FROM sys_objects;
CREATE TEMP VIEW sysobjects AS SELECT object_id AS id, name, type AS xtype, 1 AS uid FROM sys_objects;
CREATE TEMP VIEW sys_indexes AS SELECT name COLLATE NOCASE AS name, (SELECT object_id FROM sys_objects WHERE name = tbl_name) AS object_id
    FROM main.sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite%';
CREATE TEMP VIEW INFORMATION_SCHEMA_TABLES AS SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sys_objects;
CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, c.name COLLATE NOCASE AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION,
    lower(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END) AS DATA_TYPE FROM sys_objects o, pragma_table_info(o.name) c;";

        private readonly TdsServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter output;
        private int packetSize = 4096;
        private long transactionId;
        private byte doneToken;
        private string database;
        private SqliteConnection db;

        public TdsSession(TdsServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
            output = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                for (byte[] message; (message = Read(out byte type)) != null; Send())
                {
                    try
                    {
                        if (type == 0x12)
                            PreLogin();
                        else if (type == 0x10 && !Login(message))
                        {
                            WriteDone(Done, Failed, 0, 0);
                            Send();
                            return;
                        }
                        else if (type == 0x01)
                            Batch(message);
                        else if (type == 0x03)
                            Rpc(message);
                        else if (type == 0x0E)
                            TransactionManager(message);
                        else if (type == 0x06)
                            WriteDone(Done, 0x20, 0, 0);
                    }
                    catch (Exception ex) when (!(ex is IOException))
                    {
                        buffer.SetLength(0);
                        Error(ex);
                        WriteDone(Done, Failed, 0, 0);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                db?.Dispose();
                client.Close();
            }
        }

        private byte[] Read(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    type = 0;
                    return null;
                }
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
                type = header[0];
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        // The response, split into packets of the negotiated size.
        private void Send()
        {
            byte[] data = buffer.ToArray();
            buffer.SetLength(0);
            int offset = 0;
            byte id = 1;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + length == data.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[5] = 51;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            }
            while (offset < data.Length);
        }

        private void PreLogin()
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS
            byte[][] options = { new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                output.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            output.Write((byte)0xFF);
            foreach (byte[] option in options)
                output.Write(option);
        }

        private bool Login(byte[] m)
        {
            string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = Field(40);
            // the password is sent with the nibbles of each byte swapped and XORed with 0xA5
            byte[] password = m.Skip(BitConverter.ToUInt16(m, 44)).Take(BitConverter.ToUInt16(m, 46) * 2)
                .Select(b => (byte)(((b ^ 0xA5) << 4) | ((b ^ 0xA5) >> 4))).ToArray();
            // An empty database name opens master here, where SQL Server opens the login's default
            // database.
            string name = Field(68) == "" ? "master" : Field(68);
            // The user name is compared case-sensitively here; under SQL Server's usual
            // case-insensitive server collation, login names match in any case.
            if (user != server.UserName || Encoding.Unicode.GetString(password) != server.Password)
            {
                Error(18456, 14, "Login failed for user '" + user + "'.");
                return false;
            }
            if (!Open(name))
            {
                Error(4060, 11, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
                return false;
            }
            // Any requested packet size of at least 512 is taken, where SQL Server limits the
            // network packet size to 32767 bytes.
            packetSize = Math.Max(BitConverter.ToInt32(m, 8), 512);
            Token(0xE3, new byte[] { 1 }, BVarChar(database), BVarChar("master"));
            Token(0xE3, new byte[] { 7, 5 }, Collation, new byte[] { 0 });
            Token(0xE3, new byte[] { 4 }, BVarChar(packetSize.ToString()), BVarChar("4096"));
            Token(0xAD, new byte[] { 1, 0x74, 0, 0, 4 }, BVarChar("Microsoft SQL Server"), new byte[] { 13, 0, 0x0F, 0xA1 });
            WriteDone(Done, 0, 0, 0);
            return true;
        }

        private bool Open(string name)
        {
            bool master = name.Equals("master", StringComparison.OrdinalIgnoreCase);
            if (!master && !File.Exists(DatabasePath(name)))
                return false;
            database = name;
            // master lives in memory, so anything created in it is gone when the session ends,
            // unlike SQL Server's persistent master database.
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = master ? ":memory:" : DatabasePath(name), Pooling = false }.ToString());
            db.Open();
            db.CreateFunction("quotename", (string s) => "[" + s.Replace("]", "]]") + "]");
            // object_id here looks up tables only and ignores any schema or database part of the
            // name; SQL Server resolves qualified names and finds every kind of object.
            db.CreateFunction("object_id", (string s) => Scalar("SELECT object_id FROM sys_objects WHERE name = @name",
                new Dictionary<string, object> { ["@name"] = s.Split('.').Last().Trim('[', ']') }));
            // Only EngineEdition and ProductVersion get an answer, each a fixed value, and any
            // other property gives null, where SQL Server answers many more.
            db.CreateFunction("serverproperty", (string s) => s == "EngineEdition" ? 3L : s == "ProductVersion" ? "13.0.4001.0" : (object)null);
            // schema_name ignores its argument and gives dbo, where SQL Server gives the name of
            // the schema with that id.
            db.CreateFunction("schema_name", (object id) => "dbo");
            db.CreateFunction("db_name", () => database);
            db.CreateFunction("db_id", (string s) => Scalar("SELECT database_id FROM sys_databases WHERE name = @name", new Dictionary<string, object> { ["@name"] = s }));
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = Catalog;
                command.ExecuteNonQuery();
            }
            return true;
        }

        private string DatabasePath(string name) => Path.Combine(server.DataFolder, name + ".db");

        private void Batch(byte[] m)
        {
            int headers = BitConverter.ToInt32(m, 0);
            string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
            server.Log?.WriteLine("batch: " + sql);
            doneToken = Done;
            WriteDone(Done, Run(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)) ? (ushort)0 : Failed, 0, 0);
        }

        private void Rpc(byte[] m)
        {
            int p = BitConverter.ToInt32(m, 0);
            int nameLength = BitConverter.ToUInt16(m, p);
            string procedure = nameLength != 0xFFFF ? Encoding.Unicode.GetString(m, p + 2, nameLength * 2)
                : BitConverter.ToUInt16(m, p + 2) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, p + 2);
            p += nameLength == 0xFFFF ? 6 : 4 + nameLength * 2;
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<object> values = new List<object>();
            while (p < m.Length && m[p] < 0x80)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 2 + m[p] * 2;
                values.Add(ReadValue(m, ref p));
                // The second value, the parameter definitions, is never read, and no output
                // parameter is returned, where SQL Server sends back the values of OUTPUT
                // parameters.
                if (values.Count > 2)
                    parameters[name] = values[values.Count - 1];
            }
            server.Log?.WriteLine("rpc " + procedure + ": " + string.Join(" | ", values));
            doneToken = DoneInProc;
            bool ok = procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            if (!ok)
                Error(2812, 16, "Could not find stored procedure '" + procedure + "'.");
            else
                ok = Run((string)values[0], parameters);
            output.Write((byte)0x79);
            output.Write(0);
            WriteDone(DoneProc, ok ? (ushort)0 : Failed, 0, 0);
        }

        // A parameter value: INTN, BITN, FLTN, DATETIMN, NVARCHAR and BIGVARBINARY (PLP for max)
        private static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            if (type == 0x26 || type == 0x68 || type == 0x6D || type == 0x6F || type == 0x2A)
            {
                int scale = m[p], length = m[p + 1];
                p += 2 + length;
                int at = p - length;
                if (length == 0)
                    return DBNull.Value;
                if (type == 0x6F)
                    return Format(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) / 0.3)));
                if (type == 0x2A)
                {
                    // DATETIME2: the time in units of 10^-scale seconds, then the days since 0001-01-01, in 3 bytes
                    byte[] time = new byte[8], days = new byte[4];
                    Array.Copy(m, at, time, 0, length - 3);
                    Array.Copy(m, p - 3, days, 0, 3);
                    return Format(new DateTime(BitConverter.ToInt32(days) * TimeSpan.TicksPerDay + BitConverter.ToInt64(time) * (long)Math.Pow(10, 7 - scale)));
                }
                if (type == 0x6D)
                    return length == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                return length == 1 ? m[at] : length == 2 ? BitConverter.ToInt16(m, at) : length == 4 ? BitConverter.ToInt32(m, at) : BitConverter.ToInt64(m, at);
            }
            if (type != 0xE7 && type != 0xA5)
                throw new NotSupportedException("Parameters of TDS type 0x" + type.ToString("X2") + " are not supported.");
            bool plp = BitConverter.ToUInt16(m, p) == 0xFFFF;
            p += type == 0xE7 ? 7 : 2;
            MemoryStream data = new MemoryStream();
            if (!plp)
            {
                int length = BitConverter.ToUInt16(m, p);
                p += 2;
                if (length == 0xFFFF)
                    return DBNull.Value;
                data.Write(m, p, length);
                p += length;
            }
            else
            {
                p += 8;
                if (BitConverter.ToUInt64(m, p - 8) == ulong.MaxValue)
                    return DBNull.Value;
                for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += chunk)
                    data.Write(m, p += 4, chunk);
                p += 4;
            }
            return type == 0xE7 ? Encoding.Unicode.GetString(data.ToArray()) : data.ToArray();
        }

        /// <summary>
        /// Times keep whole milliseconds, so a datetime2 parameter loses the 100-nanosecond
        /// precision SQL Server keeps.
        /// </summary>
        private static string Format(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        private void TransactionManager(byte[] m)
        {
            // The isolation level and transaction name sent with a begin request are ignored, and
            // any request other than begin, commit and rollback gets a bare DONE and does nothing;
            // SQL Server honours both and also handles savepoints.
            int request = BitConverter.ToUInt16(m, BitConverter.ToInt32(m, 0));
            byte[] descriptor = BitConverter.GetBytes(transactionId);
            if (request == 5)
            {
                Scalar("BEGIN", new Dictionary<string, object>());
                Token(0xE3, new byte[] { 8, 8 }, BitConverter.GetBytes(++transactionId), new byte[] { 0 });
            }
            else if (request == 7 || request == 8)
            {
                try
                {
                    Scalar(request == 7 ? "COMMIT" : "ROLLBACK", new Dictionary<string, object>());
                }
                catch (SqliteException) when (request == 8)
                {
                }
                Token(0xE3, new byte[] { (byte)(request + 2), 0, 8 }, descriptor);
            }
            WriteDone(Done, 0, 0, 0);
        }

        // Runs a T-SQL batch; an error ends it and is answered with an ERROR token.
        private bool Run(string sql, Dictionary<string, object> variables)
        {
            try
            {
                Execute(sql, variables);
                return true;
            }
            catch (Exception ex)
            {
                Error(ex);
                return false;
            }
        }

        private void Execute(string sql, Dictionary<string, object> variables)
        {
            List<Tok> toks = TSql.Tokenize(sql);
            for (int i = 0; i < toks.Count;)
                i = Statement(toks, i, true, variables);
        }

        // IF, BEGIN ... END and ELSE here; each other statement in Simple, where execute says so.
        private int Statement(List<Tok> toks, int i, bool execute, Dictionary<string, object> variables)
        {
            if (toks[i].Is("IF"))
            {
                int body = TSql.FindEnd(toks, i);
                bool condition = execute && Equals(Scalar("SELECT CASE WHEN" + TSql.Translate(toks.GetRange(i + 1, body - i - 1)) + " THEN 1 ELSE 0 END", variables), 1L);
                int next = Statement(toks, body, condition, variables);
                if (next < toks.Count && toks[next].Is("ELSE"))
                    next = Statement(toks, next + 1, execute && !condition, variables);
                return next;
            }
            if (toks[i].Is("BEGIN"))
            {
                int k = i + 1;
                while (!toks[k].Is("END"))
                    k = Statement(toks, k, execute, variables);
                return k + 1;
            }
            int end = TSql.FindEnd(toks, i);
            if (execute && toks[i].Text != ";")
                Simple(toks.GetRange(i, end - i), variables);
            return end;
        }

        private void Simple(List<Tok> s, Dictionary<string, object> variables)
        {
            // DECLARE keeps one variable per statement here; SQL Server allows several separated
            // by commas.
            if (s[0].Is("DECLARE"))
            {
                int equals = s.FindIndex(t => t.Text == "=");
                variables[s[1].Text] = equals < 0 ? DBNull.Value : Scalar("SELECT" + TSql.Translate(s.GetRange(equals + 1, s.Count - equals - 1)), variables);
            }
            else if (s[0].Is("EXEC") || s[0].Is("EXECUTE"))
                Execute((string)Scalar("SELECT" + TSql.Translate(s.GetRange(1, s.Count - 1)), variables), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            else if (s[0].Is("CREATE") && s[1].Is("DATABASE"))
            {
                if (File.Exists(DatabasePath(s[2].Text)))
                    throw new StandInError(1801, "Database '" + s[2].Text + "' already exists. Choose a different database name.");
                // CREATE DATABASE makes an empty file and ignores every option that follows the
                // name, such as file locations and collation, which SQL Server applies.
                File.WriteAllBytes(DatabasePath(s[2].Text), new byte[0]);
                WriteDone(doneToken, More, 0, 0);
            }
            else if (s[0].Is("ALTER") && s.Any(t => t.Is("COLUMN")))
                WriteDone(doneToken, More, 0, 0);
            else
            {
                HashSet<string> bits = new HashSet<string>();
                Query(s[0].Is("CREATE") && s[1].Is("TABLE") ? TSql.TranslateCreateTable(s) : s[0].Is("CREATE") ? TSql.TranslateCreateIndex(s) : TSql.Translate(s, bits),
                    variables, s[0].Is("INSERT") || s[0].Is("UPDATE") || s[0].Is("DELETE"), bits);
            }
        }

        private void Query(string sql, Dictionary<string, object> variables, bool counted, HashSet<string> bits)
        {
            using (SqliteCommand command = Command(sql, variables))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    WriteDone(doneToken, counted ? (ushort)(More | Count) : More, 0, counted ? reader.RecordsAffected : 0);
                    return;
                }
                string[] declared = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                (byte Type, int Size)[] types = new (byte, int)[declared.Length];
                output.Write((byte)0x81);
                output.Write((ushort)declared.Length);
                for (int i = 0; i < declared.Length; i++)
                {
                    types[i] = ColumnType(bits.Contains(reader.GetName(i)) ? "bit" : declared[i], rows.Select(row => row[i]).ToList());
                    output.Write(0);
                    output.Write((ushort)1);
                    output.Write(types[i].Type);
                    if (types[i].Type == 0xE7 || types[i].Type == 0xA5)
                        output.Write((ushort)types[i].Size);
                    else
                        output.Write((byte)types[i].Size);
                    if (types[i].Type == 0xE7)
                        output.Write(Collation);
                    output.Write(BVarChar(reader.GetName(i)));
                }
                foreach (object[] row in rows)
                {
                    output.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                        WriteValue(types[i], row[i]);
                }
                WriteDone(doneToken, More | Count, 0xC1, rows.Count);
            }
        }

        // The SQL Server type of a column: from SQLite's declared type, or for an expression from its values.
        private static (byte Type, int Size) ColumnType(string declared, List<object> values)
        {
            object first = values.FirstOrDefault(v => !(v is DBNull));
            // Columns declared char or varchar come back as nvarchar, and columns such as decimal,
            // date or datetime2 as int, float or nvarchar depending on their stored values, where
            // SQL Server reports each column's declared type.
            switch (declared)
            {
                case "tinyint": return (0x26, 1);
                case "smallint": return (0x26, 2);
                case "int": return (0x26, 4);
                case "bigint": return (0x26, 8);
                case "bit": return (0x68, 1);
                case "datetime": return (0x6F, 8);
            }
            if (declared.Contains("binary") || first is byte[])
                return (0xA5, 0xFFFF);
            if (declared == "integer" || first is long)
                return (0x26, values.All(v => !(v is long l) || (l >= int.MinValue && l <= int.MaxValue)) ? 4 : 8);
            if (first is double)
                return (0x6D, 8);
            return (0xE7, values.Any(v => v is string s && s.Length > 4000) || declared == "xml" ? 0xFFFF : 8000);
        }

        private void WriteValue((byte Type, int Size) type, object value)
        {
            if (type.Type == 0xE7 || type.Type == 0xA5)
            {
                byte[] data = value is DBNull ? null : value as byte[] ?? (type.Type == 0xE7 ? Encoding.Unicode : Encoding.UTF8).GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                if (type.Size != 0xFFFF)
                {
                    output.Write((ushort)(data == null ? 0xFFFF : data.Length));
                    output.Write(data ?? new byte[0]);
                }
                else if (data == null)
                    output.Write(ulong.MaxValue);
                else
                {
                    // PLP: the total length, one chunk and the terminator
                    output.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        output.Write(data.Length);
                        output.Write(data);
                    }
                    output.Write(0);
                }
            }
            else if (value is DBNull)
                output.Write((byte)0);
            else
            {
                output.Write((byte)type.Size);
                if (type.Type == 0x6F)
                {
                    DateTime time = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    output.Write((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays);
                    output.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (type.Type == 0x6D)
                    output.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                else
                    output.Write(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture)), 0, type.Size);
            }
        }

        private SqliteCommand Command(string sql, Dictionary<string, object> variables)
        {
            SqliteCommand command = db.CreateCommand();
            if (sql.Contains("databases", StringComparison.OrdinalIgnoreCase))
            {
                // the databases are the files in the folder
                command.CommandText = "DELETE FROM sys_databases; INSERT INTO sys_databases VALUES ('master', 1)";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO sys_databases VALUES (@name, (SELECT count(*) + 1 FROM sys_databases))";
                // Database ids follow the order Directory.GetFiles returns, which is not
                // guaranteed, so an id can change between queries, whereas SQL Server keeps a
                // database's id fixed.
                foreach (string file in Directory.GetFiles(server.DataFolder, "*.db"))
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@name", Path.GetFileNameWithoutExtension(file));
                    command.ExecuteNonQuery();
                }
                command.Parameters.Clear();
            }
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> variable in variables)
                command.Parameters.AddWithValue(variable.Key, variable.Value);
            return command;
        }

        private object Scalar(string sql, Dictionary<string, object> variables)
        {
            using (SqliteCommand command = Command(sql, variables))
                return command.ExecuteScalar();
        }

        private void WriteDone(byte token, ushort status, ushort command, long count)
        {
            output.Write(token);
            output.Write(status);
            output.Write(command);
            output.Write(count);
        }

        private void Token(byte token, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(part => part).ToArray();
            output.Write(token);
            output.Write((ushort)body.Length);
            output.Write(body);
        }

        private static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

        private static byte[] UsVarChar(string s) => BitConverter.GetBytes((ushort)s.Length).Concat(Encoding.Unicode.GetBytes(s)).ToArray();

        private void Error(int number, byte severity, string message)
        {
            server.Log?.WriteLine("error " + number + ": " + message);
            Token(0xAA, BitConverter.GetBytes(number), new byte[] { 1, severity }, UsVarChar(message), BVarChar("STANDIN"), BVarChar(""), BitConverter.GetBytes(1));
        }

        // SQLite's errors under SQL Server's numbers where the callers look at them
        private void Error(Exception ex)
        {
            Match missing = Regex.Match(ex.Message, "no such (table|column): ([^']+)");
            if (ex is StandInError standIn)
                Error(standIn.Number, 16, ex.Message);
            else if (missing.Success)
                Error(missing.Groups[1].Value == "table" ? 208 : 207, 16, "Invalid " + (missing.Groups[1].Value == "table" ? "object" : "column") + " name '" + missing.Groups[2].Value + "'.");
            else if (ex.Message.Contains("UNIQUE constraint failed"))
                Error(2627, 14, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key. " + ex.Message);
            else if (ex.Message.Contains("already exists"))
                Error(2714, 16, "There is already an object of that name in the database. " + ex.Message);
            else
                Error(50000, 16, ex.Message);
        }

        private class StandInError : Exception
        {
            public StandInError(int number, string message) : base(message)
            {
                Number = number;
            }

            public int Number { get; }
        }
    }
}
