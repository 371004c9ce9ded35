/*
 * Parses a DBF table held in a byte array into field descriptors, trimmed string rows and a
 * one-line summary, and builds a small sample table in the same layout. Read walks the 32-byte
 * file header, then the 32-byte field descriptors up to the 0x0D terminator, then fixed-length
 * records starting at the header length. BuildDemo writes those parts in the same order, so its
 * output can be passed straight to Read with the same encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObleRio.KodlasmaDbf
{
    // dBASE (DBF) fayl formatını baytlarla oxuyur və sahə/yazı siyahısını qaytarır.
    internal static class Dbf
    {
        /// <summary>
        /// One column descriptor, read from descriptor offsets 0 (name), 11 (type code), 16 (width
        /// in bytes) and 17 (decimal count).
        /// </summary>
        public class Field
        {
            public string Name; public char Type; public int Len; public int Dec;
        }

        /// <summary>
        /// Returns each non-deleted record as strings in descriptor order; numeric and date columns
        /// are left as text.
        /// </summary>
        public static (List<Field> fields, List<string[]> rows, string info) Read(byte[] data, Encoding enc)
        {
            var fields = new List<Field>(); var rows = new List<string[]>();
            if (data.Length < 32) throw new Exception("Fayl çox kiçikdir — DBF deyil.");
            // Header fields are little-endian: bytes 8..9 of 0xC1,0x00 give headerLen 193.
            int headerLen = data[8] | (data[9] << 8);
            int recLen = data[10] | (data[11] << 8);
            int count = data[4] | (data[5] << 8) | (data[6] << 16) | (data[7] << 24);
            byte sign = data[0];
            int offset = 32;
            while (offset < data.Length && data[offset] != 0x0D)
            {
                var f = new Field();
                int e = 0;
                while (e < 11 && data[offset + e] != 0) e++;
                f.Name = enc.GetString(data, offset, e);
                f.Type = (char)data[offset + 11];
                f.Len = data[offset + 16];
                f.Dec = data[offset + 17];
                fields.Add(f);
                offset += 32;
            }
            // Records start at headerLen from the file header, not where the descriptor loop
            // stopped, so any bytes after the terminator are skipped.
            int pos = headerLen;
            for (int r = 0; r < count; r++)
            {
                int rp = pos + r * recLen;
                // A truncated file ends the loop early, so rows.Count can be below count; the
                // summary shows both.
                if (rp + recLen > data.Length) break;
                // A leading 0x2A ('*') marks a deleted record, which is dropped.
                if (data[rp] == 0x2A) continue;
                // Skip the one-byte deletion flag; fields follow back to back, each Len bytes
                // wide.
                int p = rp + 1;
                var row = new string[fields.Count];
                for (int i = 0; i < fields.Count; i++)
                {
                    // Trim strips the space padding from both ends, so right-aligned numbers and
                    // left-aligned text both come back bare.
                    row[i] = enc.GetString(data, p, fields[i].Len).Trim();
                    p += fields[i].Len;
                }
                rows.Add(row);
            }
            // Known version bytes get a name; any other is shown as hex.
            string ver = sign == 0x30 ? "Visual FoxPro" : sign == 0x04 ? "dBASE IV" : sign == 0x03 ? "dBASE III" : $"0x{sign:X2}";
            return (fields, rows, ver + " · " + fields.Count + " sahə · " + rows.Count + "/" + count + " yazı · yazı uz. " + recLen + " bayt");
        }

        // test üçün sadə .dbf (Kod, Ad, VOEN, Qiymet, Tarix)
        public static byte[] BuildDemo(Encoding enc)
        {
            // Tuples are name, type, width, decimals; widths sum to 58, so recLen becomes 59 with
            // the flag byte.
            var fields = new[] { ("KOD", 'C', 6, 0), ("AD", 'C', 24, 0), ("VOEN", 'C', 10, 0), ("QIYMET", 'N', 10, 2), ("TARIX", 'D', 8, 0) };
            var rows = new[] {
                new[]{"1001","Çörək \"Bakı\"","1300512345","0.85","20261101"},
                new[]{"1002","Süd 2.5% 1L","2001234567","2.40","20261103"},
                new[]{"1003","Kərə yağı 200q","1500998877","6.90","20261105"},
                new[]{"1004","Şəkər 1kq","1700445566","1.75","20261108"}
            };
            int recLen = 1; foreach (var f in fields) recLen += f.Item3;
            // File header, one descriptor per field and the terminator: 32 + 5*32 + 1 = 193.
            int headerLen = 32 + fields.Length * 32 + 1;
            var ms = new MemoryStream();
            var h = new byte[32]; h[0] = 0x03;
            var now = DateTime.Now;
            // Bytes 1..3 hold the update date as years since 1900, month and day.
            h[1] = (byte)(now.Year - 1900); h[2] = (byte)now.Month; h[3] = (byte)now.Day;
            // The low byte holds the four-row count; bytes 5..7 stay zero.
            h[4] = (byte)rows.Length;
            h[8] = (byte)(headerLen & 0xFF); h[9] = (byte)(headerLen >> 8);
            h[10] = (byte)(recLen & 0xFF); h[11] = (byte)(recLen >> 8);
            ms.Write(h, 0, 32);
            foreach (var f in fields)
            {
                var d = new byte[32];
                var nb = enc.GetBytes(f.Item1);
                // At most 10 name bytes are copied, leaving a zero before the type byte at offset
                // 11.
                Array.Copy(nb, d, Math.Min(nb.Length, 10));
                d[11] = (byte)f.Item2; d[16] = (byte)f.Item3; d[17] = (byte)f.Item4;
                ms.Write(d, 0, 32);
            }
            ms.WriteByte(0x0D);
            foreach (var row in rows)
            {
                // A space flag marks the record as live.
                ms.WriteByte(0x20);
                for (int i = 0; i < fields.Length; i++)
                {
                    var cell = new byte[fields[i].Item3];
                    for (int k = 0; k < cell.Length; k++) cell[k] = 0x20;
                    var b = enc.GetBytes(row[i]);
                    if (fields[i].Item2 == 'N')
                    {
                        // Numeric cells are right-aligned: "0.85" in a width-10 cell lands at
                        // offset 6; other types are left-aligned, and the space fill pads the
                        // rest.
                        int off = Math.Max(0, cell.Length - b.Length);
                        Array.Copy(b, 0, cell, off, Math.Min(b.Length, cell.Length));
                    }
                    else Array.Copy(b, 0, cell, 0, Math.Min(b.Length, cell.Length));
                    ms.Write(cell, 0, cell.Length);
                }
            }
            // Read stops after count records, so this trailing marker is not read as data.
            ms.WriteByte(0x1A);
            return ms.ToArray();
        }
    }
}
