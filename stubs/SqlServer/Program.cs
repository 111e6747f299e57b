// Stand-in for SQL Server, for machines that have none: it speaks as much of TDS (MS-TDS) as the program's
// cmDB_app needs through System.Data.SqlClient, and hands the SQL to SQLite. Logins are not checked.
// Start: dotnet run --project stubs/SqlServer -- <port> <database file> [sql files to run first]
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
    public static class TdsServer
    {
        const int PacketSize = 4096;
        // SQL_Latin1_General_CP1_CI_AS: LCID 1033 with its flags, sort id 52.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args[1], args.Skip(2).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs the SQL files on the database, then listens on the port (0: a free one) and returns it.</summary>
        public static int Start(int port, string databaseFile, params string[] sqlFiles)
        {
            string connStr = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
            using (var db = new SqliteConnection(connStr))
            {
                db.Open();
                foreach (string file in sqlFiles)
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = File.ReadAllText(file);
                    cmd.ExecuteNonQuery();
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, connStr)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client, string connStr)
        {
            using (client)
            using (var db = new SqliteConnection(connStr))
            {
                db.Open();
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] message = Read(stream, out byte type);
                        // Any other message type, such as an attention or a transaction manager
                        // request, gets no reply here, whereas SQL Server answers both.
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: version 15.0, encryption not supported
                                Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                                break;
                            case 0x10: // LOGIN7
                                Send(stream, LoginAck());
                                break;
                            case 0x01: // SQL batch
                                int headers = BitConverter.ToInt32(message, 0);
                                Send(stream, Execute(db, Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<SqliteParameter>()));
                                break;
                            case 0x03: // RPC
                                Send(stream, ExecuteSql(db, message));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] Read(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            } while ((header[1] & 1) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>Sends a reply in packets of at most PacketSize bytes.</summary>
        static void Send(Stream stream, byte[] reply)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, reply.Length - offset);
                byte status = (byte)(offset + n == reply.Length ? 1 : 0);
                // Every packet carries SPID 0x33 whatever the connection, where SQL Server gives
                // each session its own SPID.
                stream.Write(new byte[] { 0x04, status, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, packetId++, 0 });
                stream.Write(reply, offset, n);
                offset += n;
            } while (offset < reply.Length);
        }

        /// <summary>The bytes that write puts down.</summary>
        static byte[] Build(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }

        static byte[] LoginAck() => Build(w =>
        {
            Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)Collation.Length); b.Write(Collation); b.Write((byte)0); });
            Token(w, 0xE3, b => { b.Write((byte)4); BVarChar(b, PacketSize.ToString()); BVarChar(b, PacketSize.ToString()); });
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0, 0, 4 }); // TDS 7.4
                BVarChar(b, "SQL Server stand-in");
                b.Write(new byte[] { 15, 0, 0, 0 });
            });
            Done(w, 0, 0);
        });

        /// <summary>An RPC call of sp_executesql: the statement, its declarations, then the named parameters.</summary>
        static byte[] ExecuteSql(SqliteConnection db, byte[] m)
        {
            // Every RPC is taken as sp_executesql: the procedure id is skipped unread, while SQL
            // Server runs whatever procedure the id or name picks.
            int p = BitConverter.ToInt32(m, 0) + 4 + 2; // headers, proc id switch and id, option flags
            var values = new List<SqliteParameter>();
            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                byte type = m[p++];
                object value = DBNull.Value;
                if (type == 0xE7) // NVARCHAR: max length, collation, length, text
                {
                    int length = BitConverter.ToUInt16(m, p + 7);
                    p += 9;
                    if (length != 0xFFFF)
                    {
                        value = Encoding.Unicode.GetString(m, p, length);
                        p += length;
                    }
                }
                else if (type == 0x26) // INTN: max length, length, value
                {
                    int length = m[p + 1];
                    p += 2;
                    if (length > 0)
                        value = BitConverter.ToInt32(m, p);
                    p += length;
                }
                else
                    return Error("Parameter type 0x" + type.ToString("X2") + " is not supported");
                values.Add(new SqliteParameter(name, value));
            }
            // The declaration string in values[1] is dropped, so parameters are not checked
            // against it as SQL Server would check them.
            return Execute(db, (string)values[0].Value, values.Skip(2).ToList());
        }

        static byte[] Execute(SqliteConnection db, string sql, List<SqliteParameter> parameters)
        {
            try
            {
                return Build(w =>
                {
                    using var cmd = db.CreateCommand();
                    // SQL Server evaluates ODBC escapes; SQLite takes the function itself.
                    cmd.CommandText = Regex.Replace(sql, @"\{\s*fn\s+(CONCAT\s*\(.*?\))\s*\}", "$1", RegexOptions.IgnoreCase);
                    cmd.Parameters.AddRange(parameters);
                    using var reader = cmd.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount > 0)
                            Rows(w, reader);
                    } while (reader.NextResult());
                    int count = reader.RecordsAffected;
                    Done(w, count >= 0 ? 0x10 : 0, Math.Max(count, 0));
                });
            }
            catch (Exception e)
            {
                return Error(e.Message);
            }
        }

        /// <summary>COLMETADATA, ROW and DONE tokens; a column is text if any value is, else real, else whole.</summary>
        static void Rows(BinaryWriter w, SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var kinds = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int c = 0; c < kinds.Length; c++)
            {
                // Types come from the values, not from the declared columns. An int column goes
                // out as an 8-byte integer (bigint) and any text as nvarchar(max), unlike SQL
                // Server.
                kinds[c] = rows.Any(r => r[c] is string || r[c] is byte[]) || rows.All(r => r[c] is DBNull) ? 'S'
                    : rows.Any(r => r[c] is double) ? 'F' : 'I';
                w.Write(0u);          // user type
                w.Write((ushort)1);   // nullable
                if (kinds[c] == 'S')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF); // nvarchar(max): values in chunks
                    w.Write(Collation);
                }
                else
                    w.Write(new byte[] { (byte)(kinds[c] == 'F' ? 0x6D : 0x26), 8 });
                BVarChar(w, reader.GetName(c));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < kinds.Length; c++)
                {
                    if (kinds[c] == 'S')
                    {
                        if (row[c] is DBNull)
                            w.Write(ulong.MaxValue);
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture));
                            w.Write((ulong)text.Length);
                            if (text.Length > 0)
                            {
                                w.Write(text.Length);
                                w.Write(text);
                            }
                            w.Write(0);
                        }
                    }
                    else if (row[c] is DBNull)
                        w.Write((byte)0);
                    else
                    {
                        w.Write((byte)8);
                        if (kinds[c] == 'F')
                            w.Write(Convert.ToDouble(row[c]));
                        else
                            w.Write(Convert.ToInt64(row[c]));
                    }
                }
            }
            Done(w, 0x01, 0); // more results follow
        }

        static byte[] Error(string message) => Build(w =>
        {
            // Every failure is reported as error 50000, class 16, with SQLite's text, whereas SQL
            // Server sends the number and message of the particular error.
            Token(w, 0xAA, b =>
            {
                b.Write(50000);          // number
                b.Write((byte)1);        // state
                b.Write((byte)16);       // class: an error
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(b, "SQL Server stand-in");
                BVarChar(b, "");
                b.Write(1);              // line
            });
            Done(w, 0x02, 0);
        });

        static void Done(BinaryWriter w, int status, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
        }

        /// <summary>A token with its length before its body.</summary>
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            byte[] bytes = Build(body);
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
