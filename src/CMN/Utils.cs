/*
 * Turns arrays of values into a self-describing byte form and back, and records into flat
 * name/value lists on top of it. PackTypeObjectList writes a 32-bit count, then Write emits each
 * value as a Tag byte followed by its data; UnpackTypeObjectList reads the count and calls Read
 * once per value, which switches on that tag. PackRecord flattens a dictionary into alternating
 * names and values, and UnpackRecord checks the pairing and sets the values back. Write and Read
 * must keep the same tag for each type, and the same data layout after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CMN
{
    /// <summary>
    /// Packs lists of values into bytes and back. The format is a count followed by each value as
    /// a one-byte type tag and its data, so every value comes back with its own type.
    /// </summary>
    public static class Utils
    {
        private enum Tag : byte
        {
            /// <summary>
            /// These numbers are stored in packed data, so renumbering a tag makes bytes packed
            /// earlier read back as a different type.
            /// </summary>
            Null = 0, String = 1, SByte = 2, Byte = 3, Int16 = 4, UInt16 = 5, Int32 = 6, UInt32 = 7,
            Int64 = 8, UInt64 = 9, Bool = 10, Single = 11, Double = 12, Decimal = 13, DateTime = 14,
            DTime = 15, Bytes = 16
        }

        /// <summary>
        /// Packs null, strings, integers, bool, float, double, decimal, DateTime, DTime and byte[]
        /// (a nested packed list is a byte[]); any other type throws ArgumentException.
        /// </summary>
        public static byte[] PackTypeObjectList(object[] values)
        {
            if (values == null) return null;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
            {
                // Example: packing { "a", 5 } gives 12 bytes: the count 2 (4 bytes), tag 1 with
                // the length-prefixed "a" (2 bytes), then tag 6 with the 4 bytes of 5.
                w.Write(values.Length);
                foreach (var v in values) Write(w, v);
                // Flushing before ToArray makes every byte the writer holds part of the copied
                // stream.
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The values packed by PackTypeObjectList; null gives null, bad data throws.
        /// </summary>
        public static object[] UnpackTypeObjectList(byte[] data)
        {
            if (data == null) return null;
            using (var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                // A negative count throws when the array is made; a count larger than the data
                // holds makes Read run past the end and throw.
                var values = new object[r.ReadInt32()];
                for (int i = 0; i < values.Length; i++) values[i] = Read(r);
                return values;
            }
        }

        /// <summary>
        /// Packs a record as the list name, value, name, value...
        /// </summary>
        public static byte[] PackRecord(Dictionary<string, object> rec)
        {
            var list = new List<object>();
            // Pairs follow the dictionary's enumeration order; a value of a type Write cannot pack
            // makes the whole call throw.
            foreach (var k in rec.Keys)
            {
                list.Add(k);
                list.Add(rec[k]);
            }
            return PackTypeObjectList(list.ToArray());
        }

        /// <summary>
        /// Sets the values packed by PackRecord into rec; false when the data is missing or bad.
        /// </summary>
        public static bool UnpackRecord(Dictionary<string, object> rec, byte[] data)
        {
            try
            {
                var values = UnpackTypeObjectList(data);
                // An odd count would leave a name without a value.
                if (values == null || values.Length % 2 != 0) return false;
                for (int i = 0; i < values.Length; i += 2)
                {
                    var name = values[i] as string;
                    // A non-string name stops the load, but pairs set before it stay in rec; a
                    // repeated name keeps its last value.
                    if (name == null) return false;
                    rec[name] = values[i + 1];
                }
                return true;
            }
            catch (Exception e)
            {
                // Bad data ends up here, and the caller sees only false.
                Logger.Log("UnpackRecord: " + e.Message);
                return false;
            }
        }

        private static void Write(BinaryWriter w, object v)
        {
            // Types are matched exactly, so a char or an enum value falls through to the
            // ArgumentException.
            if (v == null) { w.Write((byte)Tag.Null); }
            else if (v is string) { w.Write((byte)Tag.String); w.Write((string)v); }
            else if (v is sbyte) { w.Write((byte)Tag.SByte); w.Write((sbyte)v); }
            else if (v is byte) { w.Write((byte)Tag.Byte); w.Write((byte)v); }
            else if (v is short) { w.Write((byte)Tag.Int16); w.Write((short)v); }
            else if (v is ushort) { w.Write((byte)Tag.UInt16); w.Write((ushort)v); }
            else if (v is int) { w.Write((byte)Tag.Int32); w.Write((int)v); }
            else if (v is uint) { w.Write((byte)Tag.UInt32); w.Write((uint)v); }
            else if (v is long) { w.Write((byte)Tag.Int64); w.Write((long)v); }
            else if (v is ulong) { w.Write((byte)Tag.UInt64); w.Write((ulong)v); }
            else if (v is bool) { w.Write((byte)Tag.Bool); w.Write((bool)v); }
            else if (v is float) { w.Write((byte)Tag.Single); w.Write((float)v); }
            else if (v is double) { w.Write((byte)Tag.Double); w.Write((double)v); }
            else if (v is decimal) { w.Write((byte)Tag.Decimal); w.Write((decimal)v); }
            else if (v is DateTime) { w.Write((byte)Tag.DateTime); w.Write(((DateTime)v).ToBinary()); }
            else if (v is DTime) { w.Write((byte)Tag.DTime); w.Write(((DTime)v).Value.ToBinary()); }
            else if (v is byte[])
            {
                var b = (byte[])v;
                w.Write((byte)Tag.Bytes);
                // The length comes first so Read knows how many raw bytes follow; a nested packed
                // list travels this way as opaque bytes.
                w.Write(b.Length);
                w.Write(b);
            }
            else throw new ArgumentException("Can't pack a value of type " + v.GetType().FullName + ".");
        }

        private static object Read(BinaryReader r)
        {
            // Any byte is cast here; a value outside the enum reaches the default case.
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.String: return r.ReadString();
                case Tag.SByte: return r.ReadSByte();
                case Tag.Byte: return r.ReadByte();
                case Tag.Int16: return r.ReadInt16();
                case Tag.UInt16: return r.ReadUInt16();
                case Tag.Int32: return r.ReadInt32();
                case Tag.UInt32: return r.ReadUInt32();
                case Tag.Int64: return r.ReadInt64();
                case Tag.UInt64: return r.ReadUInt64();
                case Tag.Bool: return r.ReadBoolean();
                case Tag.Single: return r.ReadSingle();
                case Tag.Double: return r.ReadDouble();
                case Tag.Decimal: return r.ReadDecimal();
                // FromBinary reverses ToBinary, keeping the DateTime's Kind.
                case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case Tag.DTime: return new DTime(DateTime.FromBinary(r.ReadInt64()));
                // ReadBytes returns a shorter array instead of throwing when the data ends early.
                case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
                default:
                    // UnpackRecord catches this and returns false; a direct caller of
                    // UnpackTypeObjectList gets the exception.
                    throw new InvalidDataException("Unknown type tag " + (byte)tag + ".");
            }
        }
    }
}
