// Replacement for the response side of the Melloware DACP library: the query model of a DACP
// request and the binary DMAP encoding (4-char tag, big-endian int32 length, payload, nested).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Melloware.DACP
{
    public class DACPSecurityException : Exception
    {
        public DACPSecurityException(string message) : base(message) { }
    }

    public class DACPBonjourException : Exception
    {
        public DACPBonjourException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A reply sent as 500.</summary>
    public interface IErrorResponse { }

    /// <summary>Writes DMAP: every item is a 4-char tag, a big-endian int32 length and the payload.</summary>
    public class DmapWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray() { return stream.ToArray(); }

        public DmapWriter Raw(string tag, byte[] payload)
        {
            stream.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            stream.Write(BigEndian((ulong)payload.Length, 4), 0, 4);
            stream.Write(payload, 0, payload.Length);
            return this;
        }

        /// <summary>Appends the items already written to another writer.</summary>
        public DmapWriter Items(DmapWriter items)
        {
            byte[] bytes = items.ToArray();
            stream.Write(bytes, 0, bytes.Length);
            return this;
        }

        public DmapWriter Byte(string tag, byte value) { return Raw(tag, new byte[] { value }); }
        public DmapWriter Short(string tag, int value) { return Raw(tag, BigEndian((ulong)value, 2)); }
        public DmapWriter Int(string tag, int value) { return Raw(tag, BigEndian((ulong)(uint)value, 4)); }
        public DmapWriter Long(string tag, ulong value) { return Raw(tag, BigEndian(value, 8)); }
        public DmapWriter String(string tag, string value) { return Raw(tag, Encoding.UTF8.GetBytes(value ?? "")); }

        public DmapWriter Container(string tag, Action<DmapWriter> content)
        {
            DmapWriter inner = new DmapWriter();
            content(inner);
            return Raw(tag, inner.ToArray());
        }

        /// <summary>The listing head of every list reply: status 200, update type, total and returned count.</summary>
        public DmapWriter Listing(int count)
        {
            return Int("mstt", 200).Byte("muty", 0).Int("mtco", count).Int("mrco", count);
        }

        private static byte[] BigEndian(ulong value, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }
    }

    public abstract class DACPResponse
    {
        /// <summary>Clauses of the query, filter and edit-params parameters: 'key:value' → [key] = value.</summary>
        public NameValueCollection QueryParams = new NameValueCollection();
        protected readonly HttpListenerRequest Request;

        protected DACPResponse(HttpListenerRequest request)
        {
            Request = request;
            if (request == null) return;
            foreach (string param in new[] { "query", "filter", "edit-params" })
                ParseClauses(request.QueryString[param]);
        }

        public virtual string ContentType { get { return "application/x-dmap-tagged"; } }

        public abstract byte[] GetBytes();

        public string GetQuery() { return Request?.QueryString["query"]; }

        public string GetQuerySort() { return Request?.QueryString["sort"]; }

        /// <summary>The index parameter ("3" or the range "3-3"); 0 when missing or bad.</summary>
        public int GetQueryIndex()
        {
            int index;
            string value = Request?.QueryString["index"];
            return value != null && int.TryParse(value.Split('-')[0], out index) ? index : 0;
        }

        /// <summary>A parameter like 'dmap.containeritemid:0x1f' read as the hex number after the ':'; 0 on error.</summary>
        public static int ConvertHexParameterToInt(HttpListenerRequest request, string param)
        {
            try
            {
                string value = request.QueryString[param].Replace("'", "");
                value = value.Substring(value.IndexOf(':') + 1);
                if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) value = value.Substring(2);
                return Convert.ToInt32(value, 16);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>URL path segment i (0 is the empty one before the first '/'); 0 when missing or not a number.</summary>
        protected int PathSegment(int i)
        {
            int value;
            string[] segments = Request.Url.AbsolutePath.Split('/');
            return segments.Length > i && int.TryParse(segments[i], out value) ? value : 0;
        }

        // The clauses are quoted, joined by '+' (and), ',' (or) and brackets; a '\' escapes the
        // next character. Values get '*' as '%' (the search wildcard) and 0x hex as decimal.
        private void ParseClauses(string query)
        {
            if (query == null) return;
            StringBuilder clause = null;
            for (int i = 0; i < query.Length; i++)
            {
                char c = query[i];
                if (clause == null)
                {
                    if (c == '\'') clause = new StringBuilder();
                }
                else if (c == '\\' && i + 1 < query.Length)
                {
                    clause.Append(query[++i]);
                }
                else if (c == '\'')
                {
                    AddClause(clause.ToString());
                    clause = null;
                }
                else
                {
                    clause.Append(c);
                }
            }
        }

        private void AddClause(string clause)
        {
            int colon = clause.IndexOf(':');
            if (colon < 0) return;
            string value = clause.Substring(colon + 1).Replace('*', '%');
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                ulong number;
                if (ulong.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out number))
                    value = number.ToString();
            }
            QueryParams.Add(clause.Substring(0, colon), value);
        }
    }
}
