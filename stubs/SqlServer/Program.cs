// Stand-in for SQL Server: listens on 127.0.0.1 and speaks the part of TDS 7.4 that the site's
// System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches, RPC), and hands the SQL to Engine.
// Usage: SqlServer <asset.sql> <data file> [port]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Program
{
    static void Main(string[] args)
    {
        var engine = new Engine(args[0], args[1]);
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 2 ? int.Parse(args[2]) : 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => { try { new Session(client.GetStream(), engine).Run(); } catch (IOException) { } client.Close(); }).Start();
        }
    }
}

class Session
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly Stream net;
    readonly Engine engine;
    MemoryStream o = new();
    byte[] p;
    int at;

    public Session(Stream net, Engine engine) { this.net = net; this.engine = engine; }

    public void Run()
    {
        while (true)
        {
            int type = Receive();
            if (type == 0x12)
            {
                // Encryption is always answered as not supported, whatever the client asked, so
                // the session never switches to TLS as SQL Server can.
                U8(0); U16BE(11); U16BE(6); U8(1); U16BE(17); U16BE(1); U8(0xFF);
                o.Write(new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }); U8(2);
                Send(0x04);
            }
            else if (type == 0x10)
            {
                // The LOGIN7 packet is not read: any user name and password are accepted and the
                // session is put in the database asset, whereas SQL Server checks the login and
                // uses the login's default database.
                EnvChange(1, "asset", "master");
                Sized(0xE3, () => { U8(7); U8(5); o.Write(Collation); U8(0); });
                EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
                Sized(0xAD, () => { U8(1); o.Write(new byte[] { 0x74, 0, 0, 4 }); BVar("Microsoft SQL Server"); o.Write(new byte[] { 12, 0, 0, 0 }); });
                Done(0xFD, 0, 0, 0);
                Send(0x04);
            }
            else if (type == 0x01)
            {
                at = BitConverter.ToInt32(p, 0);
                Reply(false, () => engine.Run(Encoding.Unicode.GetString(p, at, p.Length - at), new()));
            }
            else if (type == 0x03)
            {
                at = BitConverter.ToInt32(p, 0);
                int len = Read16();
                // Of the procedure IDs only 10, sp_executesql, is known; any other ID becomes "?"
                // and fails, unlike SQL Server, which also serves sp_prepare and the other ID
                // procedures.
                string proc = len == 0xFFFF ? (Read16() == 10 ? "sp_executesql" : "?") : Chars(len);
                at += 2;
                var args = new List<(string Name, object Value)>();
                while (at < p.Length)
                {
                    string name = Chars(p[at++]).TrimStart('@');
                    bool isDefault = (p[at++] & 2) != 0;
                    object value = Value();
                    args.Add((name, isDefault ? Engine.Default : value));
                }
                Reply(true, () => proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
                    ? engine.Run((string)args[0].Value, args.Skip(2).ToDictionary(a => a.Name, a => a.Value))
                    : engine.Call(proc, args.ToDictionary(a => a.Name, a => a.Value)));
            }
            else if (type == 0x06)
            {
                Done(0xFD, 0x20, 0, 0);
                Send(0x04);
            }
        }
    }

    void Reply(bool rpc, Func<Result> work)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        int status = 0;
        try
        {
            var result = work();
            foreach (var table in result.Sets) Write(table, done);
            if (result.Affected >= 0) Done(done, 0x11, 0xC3, result.Affected);
        }
        catch (Exception e)
        {
            o.SetLength(0);
            // Every failure is sent as error 50000, severity 16, carrying the exception's message,
            // instead of SQL Server's own error numbers.
            Sized(0xAA, () => { U32(50000); U8(1); U8(16); UsVar(e.Message); BVar("HRSOFTWARE"); BVar(""); U32(1); });
            status = 2;
        }
        Done(rpc ? (byte)0xFE : (byte)0xFD, status, 0, 0);
        Send(0x04);
    }

    void Write(Table table, byte done)
    {
        // Column types come from the returned values rather than a schema: all-integer columns go
        // out as 8-byte integers, all-numeric ones as floats, and the rest, including dates and
        // all-null columns, as nvarchar, whereas SQL Server sends each column's declared type.
        var kinds = Enumerable.Range(0, table.Columns.Length).Select(c =>
        {
            var values = table.Rows.Select(r => r[c]).Where(v => v is not DBNull).ToList();
            return values.Count == 0 ? 'S' : values.All(v => v is long) ? 'I' : values.All(v => v is long || v is double) ? 'F' : 'S';
        }).ToArray();
        U8(0x81); U16(table.Columns.Length);
        for (int c = 0; c < kinds.Length; c++)
        {
            U32(0); U16(1);
            if (kinds[c] == 'S') { U8(0xE7); U16(8000); o.Write(Collation); }
            else { U8(kinds[c] == 'I' ? 0x26 : 0x6D); U8(8); }
            BVar(table.Columns[c]);
        }
        foreach (var row in table.Rows)
        {
            U8(0xD1);
            for (int c = 0; c < kinds.Length; c++)
            {
                var v = row[c];
                if (kinds[c] == 'S')
                {
                    if (v is DBNull) { U16(0xFFFF); continue; }
                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    U16(bytes.Length); o.Write(bytes);
                }
                else if (v is DBNull) U8(0);
                else { U8(8); o.Write(kinds[c] == 'I' ? BitConverter.GetBytes((long)v) : BitConverter.GetBytes(Convert.ToDouble(v))); }
            }
        }
        Done(done, 0x11, 0xC1, table.Rows.Count);
    }

    object Value()
    {
        byte type = p[at++];
        if (type is 0xE7 or 0xEF or 0xA7 or 0xAF)
        {
            int max = Read16();
            at += 5;
            var encoding = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
            if (max != 0xFFFF)
            {
                int len = Read16();
                if (len == 0xFFFF) return DBNull.Value;
                at += len;
                return encoding.GetString(p, at - len, len);
            }
            if (BitConverter.ToInt64(p, at) == -1) { at += 8; return DBNull.Value; }
            var text = new MemoryStream();
            for (at += 8; ; )
            {
                int chunk = BitConverter.ToInt32(p, at);
                at += 4;
                if (chunk == 0) return encoding.GetString(text.ToArray());
                text.Write(p, at, chunk);
                at += chunk;
            }
        }
        at++;
        int size = p[at++];
        at += size;
        if (size == 0) return DBNull.Value;
        int s = at - size;
        return type switch
        {
            0x26 => size switch { 1 => p[s], 2 => BitConverter.ToInt16(p, s), 4 => BitConverter.ToInt32(p, s), _ => BitConverter.ToInt64(p, s) },
            0x68 => (long)p[s],
            0x6D => size == 4 ? BitConverter.ToSingle(p, s) : BitConverter.ToDouble(p, s),
            0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(p, s)).AddMilliseconds(BitConverter.ToUInt32(p, s + 4) * 10 / 3.0)
                .ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            _ => throw new Exception($"Parameter type 0x{type:X2} is not supported.")
        };
    }

    int Receive()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        int type;
        do
        {
            net.ReadExactly(header);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        p = message.ToArray();
        at = 0;
        return type;
    }

    void Send(byte type)
    {
        var data = o.ToArray();
        o = new MemoryStream();
        byte id = 1;
        for (int i = 0; i == 0 || i < data.Length; i += PacketSize - 8)
        {
            int n = Math.Min(PacketSize - 8, data.Length - i);
            net.Write(new byte[] { type, (byte)(i + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            net.Write(data, i, n);
        }
        net.Flush();
    }

    int Read16() { at += 2; return BitConverter.ToUInt16(p, at - 2); }
    string Chars(int n) { at += 2 * n; return Encoding.Unicode.GetString(p, at - 2 * n, 2 * n); }
    void U8(int v) => o.WriteByte((byte)v);
    void U16(int v) => o.Write(BitConverter.GetBytes((ushort)v));
    void U16BE(int v) { U8(v >> 8); U8(v); }
    void U32(int v) => o.Write(BitConverter.GetBytes(v));
    void BVar(string s) { U8(s.Length); o.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVar(string s) { U16(s.Length); o.Write(Encoding.Unicode.GetBytes(s)); }
    void EnvChange(int kind, string now, string before) => Sized(0xE3, () => { U8(kind); BVar(now); BVar(before); });
    void Done(byte token, int status, int command, long count) { U8(token); U16(status); U16(command); o.Write(BitConverter.GetBytes(count)); }

    void Sized(byte token, Action body)
    {
        U8(token);
        long start = o.Length;
        U16(0);
        body();
        long end = o.Length;
        o.Position = start;
        U16((int)(end - start - 2));
        o.Position = end;
    }
}
