/*
 * Turns a value into bytes and back by its declared type, recursing into items, pairs and members,
 * so both sides must use the same types. WriteValue and ReadValue test the cases in one order:
 * null flag, enum, primitive, ObjectId, registered custom type, array or List, Dictionary, then
 * members. Each step of the reader mirrors the writer, so any mismatch shifts every later read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Hope.Common.Model;
using MongoDB.Bson;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Value formats of FastSerializer, little-endian. A reference value starts with a byte, 0 for
    /// null and 1 otherwise. Enums go as their underlying number, strings as BinaryWriter strings,
    /// ObjectId as its 12 bytes, DateTime as ToBinary, arrays and lists as a count and the items,
    /// dictionaries as a count and the pairs, the CustomProtocol types as their records, and any
    /// other class or struct as the count of its network members and their values.
    /// </summary>
    internal static class BinaryCodec
    {
        /// <summary>
        /// The CustomProtocol serializer pair for one type.
        /// </summary>
        private sealed class Custom
        {
            public Func<object, byte[]> Serialize;
            public Func<byte[], object> Deserialize;
        }

        /// <summary>
        /// Checked after primitives and ObjectId but before collections and members, so these types
        /// go as an Int32 length and their record rather than field by field.
        /// </summary>
        private static readonly Dictionary<Type, Custom> customs = new Dictionary<Type, Custom>
        {
            { typeof(Vector), new Custom { Serialize = CustomProtocol.SerializeVector, Deserialize = CustomProtocol.DeserializeVector } },
            { typeof(BattleUnitId), new Custom { Serialize = CustomProtocol.SerializeBattleUnitId, Deserialize = CustomProtocol.DeserializeBattleUnitId } },
            { typeof(IntItem), new Custom { Serialize = CustomProtocol.SerializeGain, Deserialize = CustomProtocol.DeserializeGain } },
            { typeof(ByteItem), new Custom { Serialize = CustomProtocol.SerializeSpell, Deserialize = CustomProtocol.DeserializeSpell } },
            { typeof(IntIntItem), new Custom { Serialize = CustomProtocol.SerializeIntInt, Deserialize = CustomProtocol.DeserializeIntInt } },
            { typeof(PropRequirementItem), new Custom { Serialize = CustomProtocol.SerializePropRequirementItem, Deserialize = CustomProtocol.DeserializePropRequirementItem } },
            { typeof(LandVector), new Custom { Serialize = CustomProtocol.SerializeLandVector, Deserialize = CustomProtocol.DeserializeLandVector } },
            { typeof(LandRegion), new Custom { Serialize = CustomProtocol.SerializeLandRegion, Deserialize = CustomProtocol.DeserializeLandRegion } }
        };

        public static void WriteValue(BinaryWriter w, Type type, object value)
        {
            // Reference types and Nullable<T> carry a presence byte. Plain structs such as int,
            // Vector or ObjectId do not, so they cannot be null on the wire.
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null || !type.IsValueType)
            {
                w.Write(value != null);
                if (value == null)
                {
                    return;
                }

                // After the flag, int? is handled as int.
                type = nullable ?? type;
            }

            if (type.IsEnum)
            {
                // An enum goes as its underlying number, e.g. one byte for an enum : byte.
                type = Enum.GetUnderlyingType(type);
                value = Convert.ChangeType(value, type);
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: w.Write((bool)value); return;
                case TypeCode.Byte: w.Write((byte)value); return;
                case TypeCode.SByte: w.Write((sbyte)value); return;
                case TypeCode.Int16: w.Write((short)value); return;
                case TypeCode.UInt16: w.Write((ushort)value); return;
                case TypeCode.Int32: w.Write((int)value); return;
                case TypeCode.UInt32: w.Write((uint)value); return;
                case TypeCode.Int64: w.Write((long)value); return;
                case TypeCode.UInt64: w.Write((ulong)value); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.Double: w.Write((double)value); return;
                case TypeCode.Decimal: w.Write((decimal)value); return;
                case TypeCode.Char: w.Write((char)value); return;
                // BinaryWriter's own format follows the presence byte above: a 7-bit encoded byte
                // length, then UTF-8 bytes. A null string is just the single 0 byte.
                case TypeCode.String: w.Write((string)value); return;
                // ToBinary keeps the DateTimeKind, so a UTC time comes back as UTC.
                case TypeCode.DateTime: w.Write(((DateTime)value).ToBinary()); return;
            }

            if (type == typeof(ObjectId))
            {
                // There is no length prefix; the reader takes exactly 12 bytes.
                w.Write(((ObjectId)value).ToByteArray());
                return;
            }

            if (customs.TryGetValue(type, out var custom))
            {
                // The length lets the reader hand Deserialize exactly this record. An IntItem,
                // which is a class, costs 1 flag + 4 length + 5 record = 10 bytes.
                var bytes = custom.Serialize(value);
                w.Write(bytes.Length);
                w.Write(bytes);
                return;
            }

            var itemType = ItemType(type);
            if (itemType != null)
            {
                // Both T[] and List<T> implement ICollection, which gives the count.
                var items = (ICollection)value;
                w.Write(items.Count);
                foreach (var item in items)
                {
                    // Each item goes by the element type, so class items carry their own flag. A
                    // List<IntItem> of two writes 1 + 4 + 2 × 10 = 25 bytes.
                    WriteValue(w, itemType, item);
                }

                return;
            }

            if (IsDictionary(type))
            {
                var arguments = type.GetGenericArguments();
                var pairs = (IDictionary)value;
                w.Write(pairs.Count);
                foreach (DictionaryEntry pair in pairs)
                {
                    // The key goes before the value, the order ReadValue expects. Pairs follow the
                    // dictionary's enumeration order.
                    WriteValue(w, arguments[0], pair.Key);
                    WriteValue(w, arguments[1], pair.Value);
                }

                return;
            }

            if (type == typeof(object))
            {
                // Only a declared type picks a format; the runtime type of a value is never
                // written.
                throw new NotSupportedException("a member typed object cannot be serialized");
            }

            var members = NetworkMembers.Of(type).Members;
            // One byte of member count, which ReadValue compares with its own type's members.
            w.Write((byte)members.Count);
            foreach (var member in members)
            {
                // Members go in the order NetworkMembers.Of lists them, each by its declared type.
                WriteValue(w, member.Type, member.Get(value));
            }
        }

        public static object ReadValue(BinaryReader r, Type type)
        {
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null || !type.IsValueType)
            {
                // A 0 flag ends the value with null, whatever type was asked for.
                if (!r.ReadBoolean())
                {
                    return null;
                }

                type = nullable ?? type;
            }

            if (type.IsEnum)
            {
                // Reads the underlying number and boxes it as the enum, even if no named member
                // has that value.
                return Enum.ToObject(type, ReadValue(r, Enum.GetUnderlyingType(type)));
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Decimal: return r.ReadDecimal();
                case TypeCode.Char: return r.ReadChar();
                case TypeCode.String: return r.ReadString();
                case TypeCode.DateTime: return DateTime.FromBinary(r.ReadInt64());
            }

            if (type == typeof(ObjectId))
            {
                return new ObjectId(r.ReadBytes(12));
            }

            if (customs.TryGetValue(type, out var custom))
            {
                // Reads the Int32 length, then that many bytes. ReadBytes returns fewer at the end
                // of the stream, and the record reader then fails on them.
                return custom.Deserialize(r.ReadBytes(r.ReadInt32()));
            }

            var itemType = ItemType(type);
            if (itemType != null)
            {
                var count = r.ReadInt32();
                // Items are gathered in a List<T> first. For a declared array they are then copied
                // into a T[] of the same count.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                for (int i = 0; i < count; i++)
                {
                    list.Add(ReadValue(r, itemType));
                }

                if (type.IsArray)
                {
                    var array = Array.CreateInstance(itemType, count);
                    list.CopyTo(array, 0);
                    return array;
                }

                return list;
            }

            if (IsDictionary(type))
            {
                var arguments = type.GetGenericArguments();
                // Needs a parameterless constructor; Add throws on a repeated key.
                var pairs = (IDictionary)Activator.CreateInstance(type);
                var count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var key = ReadValue(r, arguments[0]);
                    pairs.Add(key, ReadValue(r, arguments[1]));
                }

                return pairs;
            }

            var members = NetworkMembers.Of(type).Members;
            var memberCount = r.ReadByte();
            // Only the count is compared, so both sides must also agree on member order and types.
            if (memberCount != members.Count)
            {
                throw new InvalidDataException(string.Format("{0} has {1} network members, the data {2}", type.Name, members.Count, memberCount));
            }

            // The true argument allows a private parameterless constructor; a class without one
            // throws here.
            var instance = Activator.CreateInstance(type, true);
            foreach (var member in members)
            {
                member.Set(instance, ReadValue(r, member.Type));
            }

            return instance;
        }

        /// <summary>
        /// The item type of T[] or List&lt;T&gt;, otherwise null.
        /// </summary>
        private static Type ItemType(Type type)
        {
            // Handles only arrays and exactly List<T>; other collections fall through to the
            // dictionary test and then the member path.
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }

            return null;
        }

        private static bool IsDictionary(Type type)
        {
            // Matches exactly Dictionary<K, V>; other IDictionary types are written member by
            // member.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }
    }
}
