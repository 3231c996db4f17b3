// Backend replacement (stand-in for the app's server): request parsing (query, url-encoded and
// multipart forms) and a tiny PNG writer for the pictures the server hands out.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

/// <summary>Fields of one request (query, then form): each value as UTF-8 text and as its raw bytes.</summary>
public class RequestFields
{
    public readonly Dictionary<string, string> Text = new Dictionary<string, string>();
    public readonly Dictionary<string, byte[]> Bytes = new Dictionary<string, byte[]>();

    public string Get(string name) => Text.TryGetValue(name, out var v) ? v : null;
    public bool Has(string name) => Text.ContainsKey(name);
    public byte[] GetBytes(string name) => Bytes.TryGetValue(name, out var b) ? b : null;

    void Set(string name, byte[] value)
    {
        Text[name] = Encoding.UTF8.GetString(value);
        Bytes[name] = value;
    }

    public static RequestFields Read(HttpListenerRequest request)
    {
        var f = new RequestFields();
        string url = request.RawUrl ?? string.Empty;
        int q = url.IndexOf('?');
        if (q >= 0) f.ParseUrlEncoded(Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(url.Substring(q + 1))));
        if (!request.HasEntityBody) return f;
        byte[] body;
        using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
        string type = request.ContentType ?? string.Empty;
        string boundary = null;
        int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && b >= 0)
            boundary = type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
        if (boundary != null) ParseMultipart(body, boundary, f);
        else f.ParseUrlEncoded(Encoding.Latin1.GetString(body));
        return f;
    }

    /// <summary>s holds one char per byte (ASCII / Latin-1); values are %XX- and '+'-decoded to bytes.</summary>
    void ParseUrlEncoded(string s)
    {
        foreach (string pair in s.Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            Set(Encoding.UTF8.GetString(Decode(eq < 0 ? pair : pair.Substring(0, eq))), Decode(eq < 0 ? string.Empty : pair.Substring(eq + 1)));
        }
    }

    static byte[] Decode(string s)
    {
        byte[] b = Encoding.Latin1.GetBytes(s);
        return WebUtility.UrlDecodeToBytes(b, 0, b.Length);
    }

    static void ParseMultipart(byte[] body, string boundary, RequestFields f)
    {
        byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int pos = IndexOf(body, delim, 0);
        while (pos >= 0)
        {
            int start = pos + delim.Length;
            if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-') break; // closing delimiter
            int next = IndexOf(body, delim, start);
            if (next < 0) break;
            int hEnd = IndexOf(body, headerEnd, start);
            if (hEnd > 0 && hEnd < next)
            {
                string headers = Encoding.UTF8.GetString(body, start, hEnd - start);
                int dataStart = hEnd + 4, dataEnd = next - 2; // part data ends with CRLF before the delimiter
                if (dataEnd < dataStart) dataEnd = dataStart;
                string name = HeaderParam(headers, "name");
                if (name != null) f.Set(name, body.AsSpan(dataStart, dataEnd - dataStart).ToArray());
            }
            pos = next;
        }
    }

    static string HeaderParam(string headers, string param)
    {
        foreach (string piece in headers.Replace("\r\n", ";").Split(';'))
        {
            string p = piece.Trim();
            if (p.StartsWith(param + "=", StringComparison.OrdinalIgnoreCase))
                return p.Substring(param.Length + 1).Trim('"');
        }
        return null;
    }

    static int IndexOf(byte[] hay, byte[] needle, int from)
    {
        int i = hay.AsSpan(from).IndexOf(needle);
        return i < 0 ? -1 : i + from;
    }
}

/// <summary>Writes small RGB PNG files.</summary>
public static class Png
{
    static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    public static bool IsPng(byte[] data) => data != null && data.AsSpan().StartsWith(Signature);

    /// <summary>pixel(x, y) returns 0xRRGGBB.</summary>
    public static byte[] Make(int width, int height, Func<int, int, int> pixel)
    {
        var raw = new MemoryStream();
        for (int y = 0; y < height; y++)
        {
            raw.WriteByte(0); // filter: none
            for (int x = 0; x < width; x++)
            {
                int c = pixel(x, y);
                raw.WriteByte((byte)(c >> 16)); raw.WriteByte((byte)(c >> 8)); raw.WriteByte((byte)c);
            }
        }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);
        var png = new MemoryStream();
        png.Write(Signature, 0, 8);
        var ihdr = new byte[13];
        WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
        ihdr[8] = 8; ihdr[9] = 2; // 8 bits, RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        WriteBE(head, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head, 0, 8);
        s.Write(data, 0, data.Length);
        uint crc = Crc(Crc(0xFFFFFFFF, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFF;
        var tail = new byte[4];
        WriteBE(tail, 0, crc);
        s.Write(tail, 0, 4);
    }

    static uint Crc(uint crc, byte[] data, int offset, int count)
    {
        for (int i = offset; i < offset + count; i++)
        {
            crc ^= data[i];
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return crc;
    }

    static void WriteBE(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }
}
