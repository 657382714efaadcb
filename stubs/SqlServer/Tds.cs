// Stand-in for SQL Server, for development and tests where no SQL Server can run.
// TdsReader reads RPC parameters (TYPE_INFO + value) and TdsWriter writes the answer tokens
// (ENVCHANGE, LOGINACK, COLMETADATA, ROW, ERROR, DONE) of TDS 7.4, all little-endian.

using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsReader
    {
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        private readonly byte[] data;
        private int pos;

        public TdsReader(byte[] data, int start)
        {
            this.data = data;
            pos = start;
        }

        public bool End => pos >= data.Length;

        public byte Peek() => data[pos];

        public byte Byte() => data[pos++];

        public ushort U16() => (ushort)(data[pos++] | data[pos++] << 8);

        public uint U32() => (uint)UInt(4);

        public ulong U64() => UInt(8);

        public ulong UInt(int n)
        {
            ulong v = 0;
            for (int i = 0; i < n; i++)
            {
                v |= (ulong)data[pos++] << (8 * i);
            }
            return v;
        }

        public byte[] Take(int n)
        {
            byte[] r = data.AsSpan(pos, n).ToArray();
            pos += n;
            return r;
        }

        public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

        /// <summary>
        /// Reads a TYPE_INFO and the value after it; NULL is DBNull.Value. The types are those
        /// that SqlClient sends for the values bound here.
        /// </summary>
        public object TypedValue()
        {
            byte type = Byte();
            int n;
            switch (type)
            {
                case 0x26: // INTN
                    Byte();
                    n = Byte();
                    return n == 0 ? DBNull.Value : n == 4 ? (int)U32() : (long)U64();
                case 0x68: // BITN
                    Byte();
                    return Byte() == 0 ? DBNull.Value : Byte() != 0;
                case 0x6D: // FLTN
                    Byte();
                    n = Byte();
                    return n == 0 ? DBNull.Value : BitConverter.Int64BitsToDouble((long)U64());
                case 0x6C: // NUMERICN
                {
                    Byte();
                    Byte();
                    int scale = Byte();
                    n = Byte();
                    if (n == 0)
                    {
                        return DBNull.Value;
                    }
                    bool positive = Byte() == 1;
                    string digits = new BigInteger(Take(n - 1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                    decimal d = decimal.Parse(digits.Insert(digits.Length - scale, "."), CultureInfo.InvariantCulture);
                    return positive ? d : -d;
                }
                case 0x6F: // DATETIMN
                    Byte();
                    n = Byte();
                    return n == 0 ? DBNull.Value : Base1900.AddDays((int)U32()).AddMilliseconds(Math.Round(U32() * 10 / 3.0));
                case 0xE7: // NVARCHAR
                {
                    uint max = U16();
                    Take(5);
                    byte[] raw;
                    if (max == 0xFFFF)
                    {
                        if (U64() == ulong.MaxValue)
                        {
                            return DBNull.Value;
                        }
                        var ms = new MemoryStream();
                        for (uint chunk = U32(); chunk != 0; chunk = U32())
                        {
                            ms.Write(Take((int)chunk));
                        }
                        raw = ms.ToArray();
                    }
                    else
                    {
                        int len = U16();
                        if (len == 0xFFFF)
                        {
                            return DBNull.Value;
                        }
                        raw = Take(len);
                    }
                    return Encoding.Unicode.GetString(raw);
                }
                // Only INTN, BITN, FLTN, NUMERICN, DATETIMN and NVARCHAR parameters are read, and
                // any other TYPE_INFO throws here, whereas SQL Server accepts every type it
                // defines, such as varbinary or uniqueidentifier.
                default:
                    throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the stand-in.");
            }
        }
    }

    internal sealed class TdsWriter
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        private readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() => ms.ToArray();

        public void Byte(int b) => ms.WriteByte((byte)b);

        public void Bytes(byte[] b) => ms.Write(b);

        public void U16(int v)
        {
            Byte(v);
            Byte(v >> 8);
        }

        public void U32(uint v)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(b, v);
            ms.Write(b);
        }

        public void U64(ulong v)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(b, v);
            ms.Write(b);
        }

        public void BVarChar(string s)
        {
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public static byte[] PreLogin()
        {
            // Options VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS (off); offsets are
            // big-endian and count from the start of the message.
            var w = new TdsWriter();
            byte[][] values = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte(tokens[i]);
                w.Byte(offset >> 8);
                w.Byte(offset);
                w.Byte(0);
                w.Byte(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values)
            {
                w.Bytes(v);
            }
            return w.ToArray();
        }

        /// <summary>
        /// The reply takes no input, so every LOGIN7 is accepted with the same collation, server
        /// name and version, whereas SQL Server checks the credentials and database and can refuse
        /// the login.
        /// </summary>
        public static byte[] LoginAck()
        {
            var w = new TdsWriter();
            w.Byte(0xE3); // ENVCHANGE 7: SQL collation
            w.U16(8);
            w.Byte(7);
            w.Byte(5);
            w.Bytes(Collation);
            w.Byte(0);
            const string name = "Microsoft SQL Server";
            w.Byte(0xAD); // LOGINACK: interface, TDS 7.4, server name, version 16.0.1000
            w.U16(1 + 4 + 1 + name.Length * 2 + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar(name);
            w.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
            w.Done(0, 0);
            return w.ToArray();
        }

        public void Done(int status, long count)
        {
            Byte(0xFD);
            U16(status);
            U16(0);
            U64((ulong)count);
        }

        public void Error(int number, string message)
        {
            if (message.Length > 4000)
            {
                message = message[..4000];
            }
            const string server = "SqlServerStandIn";
            Byte(0xAA);
            U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            U32((uint)number);
            // Severity is always 16, state and line always 1, and messages are cut at 4000
            // characters, whereas SQL Server sends each error's own severity, state and line.
            Byte(1);
            Byte(16);
            U16(message.Length);
            Bytes(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            Byte(0);
            U32(1);
        }

        /// <summary>
        /// A result set (COLMETADATA, ROW per row, DONE with the row count) or a bare DONE.
        /// </summary>
        public void Result(SqlResult r, bool more)
        {
            int status = more ? 0x01 : 0;
            if (r.Columns == null)
            {
                Done(status | (r.HasCount ? 0x10 : 0), r.Count);
                return;
            }
            Byte(0x81);
            U16(r.Columns.Count);
            foreach (SqlColumn c in r.Columns)
            {
                // Every column goes out with user type 0 and the nullable flag, and NVARCHAR
                // always claims 8000 bytes, whereas SQL Server describes each column as declared.
                U32(0);
                U16(0x0001);
                switch (c.Kind)
                {
                    case ColKind.Int4: Byte(0x26); Byte(4); break;
                    case ColKind.Int8: Byte(0x26); Byte(8); break;
                    case ColKind.Bit: Byte(0x68); Byte(1); break;
                    case ColKind.DateTime: Byte(0x6F); Byte(8); break;
                    // Decimals are always DECIMALN precision 18 scale 8, and Value drops digits
                    // past 8 places, whereas SQL Server uses the column's declared precision and
                    // scale.
                    case ColKind.Decimal: Byte(0x6A); Byte(9); Byte(18); Byte(8); break;
                    case ColKind.Float: Byte(0x6D); Byte(8); break;
                    default: Byte(0xE7); U16(8000); Bytes(Collation); break;
                }
                BVarChar(c.Name);
            }
            foreach (object[] row in r.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    Value(r.Columns[i], row[i]);
                }
            }
            Done(status | 0x10, r.Rows.Count);
        }

        private void Value(SqlColumn c, object v)
        {
            if (c.Kind == ColKind.NVarChar)
            {
                byte[] b = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                U16(b == null ? 0xFFFF : b.Length);
                if (b != null)
                {
                    Bytes(b);
                }
                return;
            }
            if (v == null)
            {
                Byte(0);
                return;
            }
            switch (c.Kind)
            {
                case ColKind.Int4: Byte(4); U32((uint)(int)v); break;
                case ColKind.Int8: Byte(8); U64((ulong)(long)v); break;
                case ColKind.Bit: Byte(1); Byte((bool)v ? 1 : 0); break;
                case ColKind.Float: Byte(8); U64((ulong)BitConverter.DoubleToInt64Bits((double)v)); break;
                case ColKind.DateTime:
                {
                    DateTime d = (DateTime)v;
                    int days = (int)(d.Date - Base1900).TotalDays;
                    uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 300u * 86400)
                    {
                        days++;
                        ticks = 0;
                    }
                    Byte(8);
                    U32((uint)days);
                    U32(ticks);
                    break;
                }
                default:
                {
                    decimal d = (decimal)v;
                    Byte(9);
                    Byte(d < 0 ? 0 : 1);
                    U64((ulong)(Math.Abs(d) * 100_000_000m));
                    break;
                }
            }
        }
    }
}
