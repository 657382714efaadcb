// Stand-in for SQL Server, for development and tests where no SQL Server can run.
// TdsServer listens on 127.0.0.1 and answers the part of TDS 7.4 that Microsoft.Data.SqlClient
// uses (Encrypt=False): PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, ATTENTION. Every answer
// comes from the SqlEngine's in-memory SQLite database. A message that cannot be parsed, or of
// another type, closes the connection.
//
// In-process use:  using var server = new TdsServer(0, "schema.sql", "data.sql");
//                  ... server.Port, server.ConnectionString ...

using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private readonly SqlEngine engine = new SqlEngine();
        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<TcpClient, bool> clients = new();
        private volatile bool stopped;

        /// <summary>
        /// Runs the script files in order (batches split on GO lines), then listens on
        /// 127.0.0.1:port (0 picks a free port, see Port).
        /// </summary>
        public TdsServer(int port, params string[] scriptFiles)
        {
            try
            {
                foreach (string file in scriptFiles)
                {
                    engine.RunScript(File.ReadAllText(file), file);
                }
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (Exception)
            {
                engine.Dispose();
                throw;
            }
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Dedicated threads with blocking I/O: an in-process client that blocks thread-pool
            // threads (synchronous SqlClient calls in parallel tasks) cannot starve the server.
            new Thread(AcceptLoop) { IsBackground = true, Name = "TdsServer accept" }.Start();
        }

        public int Port { get; }

        public string ConnectionString =>
            $"Server=127.0.0.1,{Port};Database=MP_STATS;User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True";

        public void Dispose()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            listener.Stop();
            foreach (TcpClient c in clients.Keys)
            {
                c.Dispose();
            }
            engine.Dispose();
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception) when (!stopped)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                clients[client] = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TdsServer session" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                while (!stopped)
                {
                    (byte type, byte[] data) = ReadMessage(stream);
                    byte[] reply = data == null ? null : Answer(type, data);
                    if (reply == null)
                    {
                        break;
                    }
                    stream.Write(Packets(reply));
                }
            }
            catch (Exception)
            {
                // A message that cannot be parsed, or a dropped socket: close the connection.
            }
            finally
            {
                clients.TryRemove(client, out _);
                client.Dispose();
            }
        }

        private byte[] Answer(byte type, byte[] data)
        {
            switch (type)
            {
                case 0x12:
                    return TdsWriter.PreLogin();
                case 0x10:
                    return TdsWriter.LoginAck();
                case 0x01:
                {
                    int start = HeadersLength(data);
                    string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
                    return Respond(() => engine.Execute(sql, Args()));
                }
                case 0x03:
                    return Rpc(data);
                case 0x06:
                {
                    var w = new TdsWriter();
                    w.Done(0x0020, 0);
                    return w.ToArray();
                }
                default:
                    return null;
            }
        }

        private byte[] Rpc(byte[] data)
        {
            var r = new TdsReader(data, HeadersLength(data));
            if (r.U16() != 0xFFFF || r.U16() != 10)
            {
                return Respond(() => throw new SqlError(2812, "Only sp_executesql is supported by the stand-in."));
            }
            r.U16();
            var ps = new List<(string Name, object Value)>();
            while (!r.End)
            {
                if (r.Peek() == 0x80 || r.Peek() == 0xFF)
                {
                    throw new NotSupportedException("RPC batches are not supported by the stand-in.");
                }
                string name = r.Unicode(r.Byte());
                byte status = r.Byte();
                object value = r.TypedValue();
                ps.Add((name, (status & 0x02) != 0 ? SqlEngine.Missing : value));
            }
            string sql = ps.Count > 0 ? ps[0].Value as string : null;
            string declaration = ps.Count > 1 ? ps[1].Value as string : "";
            Dictionary<string, object> args = Args();
            foreach (var p in ps.Skip(2))
            {
                args[p.Name] = p.Value;
            }
            return Respond(() => engine.ExecuteSql(sql, declaration, args));
        }

        private static Dictionary<string, object> Args() => new(StringComparer.OrdinalIgnoreCase);

        private static byte[] Respond(Func<List<SqlResult>> work)
        {
            var w = new TdsWriter();
            try
            {
                List<SqlResult> results = work();
                if (results.Count == 0)
                {
                    w.Done(0, 0);
                }
                for (int i = 0; i < results.Count; i++)
                {
                    w.Result(results[i], i < results.Count - 1);
                }
            }
            catch (Exception e)
            {
                w = new TdsWriter();
                w.Error(e is SqlError se ? se.Number : 50000, e.Message);
                w.Done(0x0002, 0);
            }
            return w.ToArray();
        }

        /// <summary>
        /// Length of ALL_HEADERS, which starts SQL batch and RPC requests.
        /// </summary>
        private static int HeadersLength(byte[] data)
        {
            int length = (int)BinaryPrimitives.ReadUInt32LittleEndian(data);
            if (length < 4 || length > data.Length)
            {
                throw new InvalidDataException("Bad ALL_HEADERS.");
            }
            return length;
        }

        /// <summary>
        /// Reads packets up to the one marked end-of-message; other status bits (0x08 reset
        /// connection, 0x10 reset keeping the transaction) are ignored. Null data: socket closed.
        /// </summary>
        private static (byte, byte[]) ReadMessage(NetworkStream stream)
        {
            var header = new byte[8];
            var body = new MemoryStream();
            while (true)
            {
                if (!ReadExact(stream, header))
                {
                    return (0, null);
                }
                int length = header[2] << 8 | header[3];
                if (length < 8)
                {
                    throw new InvalidDataException("Bad packet length.");
                }
                var chunk = new byte[length - 8];
                if (!ReadExact(stream, chunk))
                {
                    return (0, null);
                }
                body.Write(chunk);
                if ((header[1] & 0x01) != 0)
                {
                    return (header[0], body.ToArray());
                }
            }
        }

        private static bool ReadExact(NetworkStream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Splits a reply into tabular-result packets (type 0x04) of at most PacketSize bytes.
        /// </summary>
        private static byte[] Packets(byte[] payload)
        {
            var ms = new MemoryStream();
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, payload.Length - pos);
                bool last = pos + n == payload.Length;
                ms.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, id++, 0 });
                ms.Write(payload, pos, n);
                pos += n;
            }
            while (pos < payload.Length);
            return ms.ToArray();
        }
    }
}
