/*
 * Parses DMAP replies, in which each item is a four-letter ASCII tag, a four-byte big-endian
 * length and then that many payload bytes. Items walks the buffer and recurses into tags listed as
 * containers. Strings and Numbers filter the flattened list by tag and read the payloads as UTF-8
 * text or as big-endian integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tests.Remote {
    /// <summary>Reads DMAP replies into a flat list of (tag, payload), containers included, in document order.</summary>
    static class Dmap {
        static readonly HashSet<string> Containers = new HashSet<string> {
            "mlog", "avdb", "mupd", "aply", "abro", "abar", "abgn", "abcp", "agar", "agal", "apso",
            "cmst", "cmgt", "casp", "mdcl", "medc", "mlcl", "mlit" };

        /// <summary>
        /// parent is the tag of the enclosing container; it is used only to tell mlit names in a
        /// browse list apart from mlit containers.
        /// </summary>
        public static List<KeyValuePair<string, byte[]>> Items(byte[] dmap, string parent = null) {
            var items = new List<KeyValuePair<string, byte[]>>();
            // A trailing fragment shorter than the eight-byte header is ignored, and Take cuts
            // short a length that runs past the end.
            for (int i = 0; i + 8 <= dmap.Length;) {
                string tag = Encoding.ASCII.GetString(dmap, i, 4);
                int length = (int)Number(dmap.Skip(i + 4).Take(4).ToArray());
                byte[] payload = dmap.Skip(i + 8).Take(length).ToArray();
                items.Add(new KeyValuePair<string, byte[]>(tag, payload));
                // In a browse list (abar, abgn, abcp) every mlit is a name, not a container.
                if (Containers.Contains(tag) && !(tag == "mlit" && parent != null && parent.StartsWith("ab")))
                    items.AddRange(Items(payload, tag));
                i += 8 + length;
            }
            return items;
        }

        public static long Number(byte[] bytes) {
            // Bytes are folded most significant first, so {0x01, 0x02} gives 0x0102 = 258 and an
            // empty payload gives 0.
            return bytes.Aggregate(0L, (n, b) => n << 8 | b);
        }

        public static List<string> Strings(byte[] dmap, string tag) {
            return Items(dmap).Where(i => i.Key == tag).Select(i => Encoding.UTF8.GetString(i.Value)).ToList();
        }

        public static List<long> Numbers(byte[] dmap, string tag) {
            return Items(dmap).Where(i => i.Key == tag).Select(i => Number(i.Value)).ToList();
        }
    }
}
