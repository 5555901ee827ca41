/*
 * Packs the small types that BinaryCodec registers as custom into fixed-size little-endian records
 * and back. Each Deserialize reads fields in the order its Serialize wrote them. Multi-byte types
 * go through Write and Read over a MemoryStream, while byte-only types build or index the array
 * directly.
 */
using System;
using System.IO;
using Hope.Common.Model;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Serializers of the small custom types registered with Photon: fixed-size little-endian
    /// records of the types' fields.
    /// </summary>
    public static class CustomProtocol
    {
        public static byte[] SerializeVector(object obj)
        {
            var v = (Vector)obj;
            return Write(w =>
            {
                // Two floats: 8 bytes.
                w.Write(v.X);
                w.Write(v.Y);
            });
        }

        public static object DeserializeVector(byte[] data)
        {
            // Arguments are evaluated left to right, so X is read first.
            return Read(data, r => new Vector(r.ReadSingle(), r.ReadSingle()));
        }

        public static byte[] SerializeBattleUnitId(object obj)
        {
            var id = (BattleUnitId)obj;
            // Three bytes, one per enum, in the order camp, row, order.
            return new[] { (byte)id.Camp, (byte)id.Row, (byte)id.Order };
        }

        public static object DeserializeBattleUnitId(byte[] data)
        {
            // Casts each byte back without checking that the enum defines it.
            return new BattleUnitId((BattleCamp)data[0], (BattleRow)data[1], (BattleUnitOrder)data[2]);
        }

        public static byte[] SerializeGain(object obj)
        {
            var item = (IntItem)obj;
            return Write(w =>
            {
                // A byte then an Int32: 5 bytes.
                w.Write(item.Id);
                w.Write(item.V);
            });
        }

        public static object DeserializeGain(byte[] data)
        {
            // The object initializer runs in source order, so Id reads the first byte.
            return Read(data, r => new IntItem { Id = r.ReadByte(), V = r.ReadInt32() });
        }

        public static byte[] SerializeSpell(object obj)
        {
            var item = (ByteItem)obj;
            // Two bytes: id, then value.
            return new[] { item.Id, item.V };
        }

        public static object DeserializeSpell(byte[] data)
        {
            // A record shorter than two bytes throws IndexOutOfRangeException.
            return new ByteItem { Id = data[0], V = data[1] };
        }

        /// <summary>
        /// DateTime.ToBinary, which keeps the kind.
        /// </summary>
        public static byte[] SerializeDateTime(object obj)
        {
            var time = (DateTime)obj;
            // 8 bytes. BinaryCodec writes DateTime itself with the same ToBinary number, without a
            // length prefix.
            return Write(w => w.Write(time.ToBinary()));
        }

        public static object DeserializeDateTime(byte[] data)
        {
            return Read(data, r => DateTime.FromBinary(r.ReadInt64()));
        }

        public static byte[] SerializeIntInt(object obj)
        {
            var item = (IntIntItem)obj;
            return Write(w =>
            {
                // Two Int32s: 8 bytes.
                w.Write(item.Id);
                w.Write(item.V);
            });
        }

        public static object DeserializeIntInt(byte[] data)
        {
            return Read(data, r => new IntIntItem { Id = r.ReadInt32(), V = r.ReadInt32() });
        }

        public static byte[] SerializePropRequirementItem(object obj)
        {
            var item = (PropRequirementItem)obj;
            return Write(w =>
            {
                // A short, then two Int32s: 10 bytes. For example, id 7, need 3, have 1 gives 07
                // 00 03 00 00 00 01 00 00 00.
                w.Write(item.PropTypeId);
                w.Write(item.RequirementAmount);
                w.Write(item.RealAmount);
            });
        }

        public static object DeserializePropRequirementItem(byte[] data)
        {
            return Read(data, r => new PropRequirementItem
            {
                PropTypeId = r.ReadInt16(),
                RequirementAmount = r.ReadInt32(),
                RealAmount = r.ReadInt32()
            });
        }

        public static byte[] SerializeLandVector(object obj)
        {
            var v = (LandVector)obj;
            return Write(w =>
            {
                // Two shorts: 4 bytes. The Region property is derived from them and is not sent.
                w.Write(v.X);
                w.Write(v.Y);
            });
        }

        public static object DeserializeLandVector(byte[] data)
        {
            return Read(data, r => new LandVector(r.ReadInt16(), r.ReadInt16()));
        }

        public static byte[] SerializeLandRegion(object obj)
        {
            var region = (LandRegion)obj;
            // Two bytes: X, then Y.
            return new[] { region.RegionX, region.RegionY };
        }

        public static object DeserializeLandRegion(byte[] data)
        {
            return new LandRegion(data[0], data[1]);
        }

        private static byte[] Write(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                // Disposing the writer flushes it before ToArray, and ToArray still works on the
                // disposed MemoryStream.
                using (var writer = new BinaryWriter(stream))
                {
                    write(writer);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Bytes after the last field are ignored; a short array makes the reader throw
        /// EndOfStreamException.
        /// </summary>
        private static object Read(byte[] data, Func<BinaryReader, object> read)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                return read(reader);
            }
        }
    }
}
