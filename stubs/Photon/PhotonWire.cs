// Stand-in for the Photon client library's wire protocol and value serializer (own simple format, shared by the game-server stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ExitGames.Client.Photon
{
    /// <summary>Kinds of frames exchanged between PhotonPeer and the game-server stand-in.</summary>
    public enum WireFrame : byte
    {
        /// <summary>Client → server: string application name.</summary>
        Connect = 1,
        /// <summary>Server → client: the connection is accepted.</summary>
        ConnectAck = 2,
        /// <summary>Client → server: int request id, byte code, bool reliable, byte channel, parameters.</summary>
        Operation = 3,
        /// <summary>Server → client: byte code, short return code, string debug message, parameters.</summary>
        OperationResponse = 4,
        /// <summary>Server → client: int push id (0 = follows an operation, no ack wanted), byte code, parameters.</summary>
        Event = 5,
        /// <summary>Server → client: int request id; everything the server sends for that operation came before.</summary>
        OperationDone = 6,
        /// <summary>Client → server: int push id of an Event frame now queued on the client.</summary>
        EventAck = 7,
        /// <summary>Either side is closing the connection on purpose.</summary>
        Disconnect = 8
    }

    /// <summary>
    /// The stand-in's wire format: frames are [int32 length][byte WireFrame][body], little endian.
    /// Values are written with a type tag: null, byte, bool, short, int, long, float, double, string,
    /// byte[], int[], string[], object[], other arrays (element type + tagged elements),
    /// Dictionary&lt;byte, object&gt;, other dictionaries (key and value types + pairs), and registered custom types (code + their serializer's bytes).
    /// Enums are written as their underlying integral value. The custom type registry is static and
    /// shared by everything in the process.
    /// </summary>
    public static class PhotonWire
    {
        public const int MaxFrameLength = 64 * 1024 * 1024;

        private const byte TagNull = 0;
        private const byte TagByte = 1;
        private const byte TagBool = 2;
        private const byte TagShort = 3;
        private const byte TagInt = 4;
        private const byte TagLong = 5;
        private const byte TagFloat = 6;
        private const byte TagDouble = 7;
        private const byte TagString = 8;
        private const byte TagByteArray = 9;
        private const byte TagIntArray = 10;
        private const byte TagStringArray = 11;
        private const byte TagObjectArray = 12;
        private const byte TagDictionary = 13;
        private const byte TagTypedArray = 14;
        private const byte TagCustom = 15;
        private const byte TagObject = 16;
        private const byte TagTypedDictionary = 17;

        private sealed class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        private static readonly object registryLock = new object();
        private static readonly Dictionary<Type, CustomType> typesByType = new Dictionary<Type, CustomType>();
        private static readonly Dictionary<byte, CustomType> typesByCode = new Dictionary<byte, CustomType>();

        /// <summary>
        /// Registers a custom type under a code. Returns false (keeping the first registration) when
        /// the type or the code is already taken.
        /// </summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod deserializeMethod)
        {
            if (customType == null || serializeMethod == null || deserializeMethod == null)
            {
                throw new ArgumentNullException(customType == null ? nameof(customType) : serializeMethod == null ? nameof(serializeMethod) : nameof(deserializeMethod));
            }

            lock (registryLock)
            {
                if (typesByType.ContainsKey(customType) || typesByCode.ContainsKey(code))
                {
                    return false;
                }

                var entry = new CustomType { Type = customType, Code = code, Serialize = serializeMethod, Deserialize = deserializeMethod };
                typesByType.Add(customType, entry);
                typesByCode.Add(code, entry);
                return true;
            }
        }

        /// <summary>The registered custom types, in no particular order.</summary>
        public static Type[] RegisteredTypes
        {
            get
            {
                lock (registryLock)
                {
                    return typesByType.Keys.ToArray();
                }
            }
        }

        /// <summary>Finds a registered custom type by its Name (or FullName).</summary>
        public static bool TryGetRegisteredType(string name, out Type type)
        {
            lock (registryLock)
            {
                type = typesByType.Keys.FirstOrDefault(t => t.Name == name) ?? typesByType.Keys.FirstOrDefault(t => t.FullName == name);
                return type != null;
            }
        }

        public static bool TryGetRegisteredCode(Type type, out byte code)
        {
            lock (registryLock)
            {
                if (typesByType.TryGetValue(type, out var entry))
                {
                    code = entry.Code;
                    return true;
                }
            }

            code = 0;
            return false;
        }

        private static CustomType FindByType(Type type)
        {
            lock (registryLock)
            {
                typesByType.TryGetValue(type, out var entry);
                return entry;
            }
        }

        private static CustomType FindByCode(byte code)
        {
            lock (registryLock)
            {
                typesByCode.TryGetValue(code, out var entry);
                return entry;
            }
        }

        // ---- values ----

        public static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                WriteValue(writer, value);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static object Deserialize(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                return ReadValue(reader);
            }
        }

        /// <summary>Writes a tagged value; throws ArgumentException for a type the format cannot carry.</summary>
        public static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(TagNull);
                return;
            }

            var type = value.GetType();
            var custom = FindByType(type);
            if (custom != null)
            {
                WriteCustom(writer, custom, value);
                return;
            }

            if (type.IsEnum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(type));
                type = value.GetType();
            }

            switch (value)
            {
                case byte b:
                    writer.Write(TagByte);
                    writer.Write(b);
                    return;
                case bool flag:
                    writer.Write(TagBool);
                    writer.Write(flag);
                    return;
                case short s:
                    writer.Write(TagShort);
                    writer.Write(s);
                    return;
                case int i:
                    writer.Write(TagInt);
                    writer.Write(i);
                    return;
                case long l:
                    writer.Write(TagLong);
                    writer.Write(l);
                    return;
                case float f:
                    writer.Write(TagFloat);
                    writer.Write(f);
                    return;
                case double d:
                    writer.Write(TagDouble);
                    writer.Write(d);
                    return;
                case string str:
                    writer.Write(TagString);
                    writer.Write(str);
                    return;
                case byte[] bytes:
                    writer.Write(TagByteArray);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    return;
                case int[] ints:
                    writer.Write(TagIntArray);
                    writer.Write(ints.Length);
                    foreach (var item in ints)
                    {
                        writer.Write(item);
                    }
                    return;
                case string[] strings:
                    writer.Write(TagStringArray);
                    writer.Write(strings.Length);
                    foreach (var item in strings)
                    {
                        WriteValue(writer, item);
                    }
                    return;
                case Dictionary<byte, object> dictionary:
                    writer.Write(TagDictionary);
                    WriteParameters(writer, dictionary);
                    return;
                case RawCustomData raw:
                    writer.Write(TagCustom);
                    writer.Write(raw.Code);
                    writer.Write(raw.Data.Length);
                    writer.Write(raw.Data);
                    return;
            }

            if (type == typeof(object[]))
            {
                var items = (object[])value;
                writer.Write(TagObjectArray);
                writer.Write(items.Length);
                foreach (var item in items)
                {
                    WriteValue(writer, item);
                }
                return;
            }

            if (type.IsArray && type.GetArrayRank() == 1)
            {
                var array = (Array)value;
                writer.Write(TagTypedArray);
                WriteTypeDescriptor(writer, type.GetElementType());
                writer.Write(array.Length);
                foreach (var item in array)
                {
                    WriteValue(writer, item);
                }
                return;
            }

            if (value is IDictionary map && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                writer.Write(TagTypedDictionary);
                WriteTypeDescriptor(writer, type.GetGenericArguments()[0]);
                WriteTypeDescriptor(writer, type.GetGenericArguments()[1]);
                writer.Write(map.Count);
                foreach (DictionaryEntry entry in map)
                {
                    WriteValue(writer, entry.Key);
                    WriteValue(writer, entry.Value);
                }
                return;
            }

            // Photon's own serializer also carries its Hashtable type, but this stub has no case
            // of its own for it, so any value that matched none of the cases above and is not
            // registered as a custom type ends up here and throws.
            throw new ArgumentException("PhotonWire cannot serialize a value of type " + type.FullName + " (register it as a custom type)");
        }

        private static void WriteCustom(BinaryWriter writer, CustomType custom, object value)
        {
            var bytes = custom.Serialize(value) ?? Array.Empty<byte>();
            writer.Write(TagCustom);
            writer.Write(custom.Code);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteTypeDescriptor(BinaryWriter writer, Type type)
        {
            var custom = FindByType(type);
            if (custom != null)
            {
                writer.Write(TagCustom);
                writer.Write(custom.Code);
                return;
            }

            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
            }

            if (type == typeof(byte)) { writer.Write(TagByte); return; }
            if (type == typeof(bool)) { writer.Write(TagBool); return; }
            if (type == typeof(short)) { writer.Write(TagShort); return; }
            if (type == typeof(int)) { writer.Write(TagInt); return; }
            if (type == typeof(long)) { writer.Write(TagLong); return; }
            if (type == typeof(float)) { writer.Write(TagFloat); return; }
            if (type == typeof(double)) { writer.Write(TagDouble); return; }
            if (type == typeof(string)) { writer.Write(TagString); return; }
            if (type == typeof(object)) { writer.Write(TagObject); return; }
            if (type == typeof(Dictionary<byte, object>)) { writer.Write(TagDictionary); return; }
            if (type == typeof(RawCustomData)) { writer.Write(TagObject); return; }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                writer.Write(TagTypedArray);
                WriteTypeDescriptor(writer, type.GetElementType());
                return;
            }

            throw new ArgumentException("PhotonWire cannot serialize an array of " + type.FullName + " (register the element type as a custom type)");
        }

        private static Type ReadTypeDescriptor(BinaryReader reader)
        {
            var tag = reader.ReadByte();
            switch (tag)
            {
                case TagByte: return typeof(byte);
                case TagBool: return typeof(bool);
                case TagShort: return typeof(short);
                case TagInt: return typeof(int);
                case TagLong: return typeof(long);
                case TagFloat: return typeof(float);
                case TagDouble: return typeof(double);
                case TagString: return typeof(string);
                case TagObject: return typeof(object);
                case TagDictionary: return typeof(Dictionary<byte, object>);
                case TagTypedArray: return ReadTypeDescriptor(reader).MakeArrayType();
                case TagCustom:
                    var custom = FindByCode(reader.ReadByte());
                    return custom != null ? custom.Type : typeof(RawCustomData);
                default:
                    throw new InvalidDataException("PhotonWire: unknown array element tag " + tag);
            }
        }

        public static object ReadValue(BinaryReader reader)
        {
            var tag = reader.ReadByte();
            switch (tag)
            {
                case TagNull:
                    return null;
                case TagByte:
                    return reader.ReadByte();
                case TagBool:
                    return reader.ReadBoolean();
                case TagShort:
                    return reader.ReadInt16();
                case TagInt:
                    return reader.ReadInt32();
                case TagLong:
                    return reader.ReadInt64();
                case TagFloat:
                    return reader.ReadSingle();
                case TagDouble:
                    return reader.ReadDouble();
                case TagString:
                    return reader.ReadString();
                case TagByteArray:
                    return reader.ReadBytes(ReadLength(reader));
                case TagIntArray:
                {
                    var items = new int[ReadLength(reader)];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = reader.ReadInt32();
                    }
                    return items;
                }
                case TagStringArray:
                {
                    var items = new string[ReadLength(reader)];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = (string)ReadValue(reader);
                    }
                    return items;
                }
                case TagObjectArray:
                {
                    var items = new object[ReadLength(reader)];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = ReadValue(reader);
                    }
                    return items;
                }
                case TagDictionary:
                    return ReadParameters(reader);
                case TagTypedArray:
                {
                    var elementType = ReadTypeDescriptor(reader);
                    var items = Array.CreateInstance(elementType, ReadLength(reader));
                    for (int i = 0; i < items.Length; i++)
                    {
                        items.SetValue(ReadValue(reader), i);
                    }
                    return items;
                }
                case TagTypedDictionary:
                {
                    var keyType = ReadTypeDescriptor(reader);
                    var map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, ReadTypeDescriptor(reader)));
                    var count = ReadLength(reader);
                    for (int i = 0; i < count; i++)
                    {
                        map.Add(ReadValue(reader), ReadValue(reader));
                    }
                    return map;
                }
                case TagCustom:
                {
                    var code = reader.ReadByte();
                    var bytes = reader.ReadBytes(ReadLength(reader));
                    var custom = FindByCode(code);
                    return custom != null ? custom.Deserialize(bytes) : new RawCustomData(code, bytes);
                }
                default:
                    throw new InvalidDataException("PhotonWire: unknown value tag " + tag);
            }
        }

        private static int ReadLength(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            if (length < 0 || length > MaxFrameLength)
            {
                throw new InvalidDataException("PhotonWire: bad length " + length);
            }
            return length;
        }

        /// <summary>Writes a parameter table (count, then key and tagged value pairs). Null writes an empty table.</summary>
        public static void WriteParameters(BinaryWriter writer, Dictionary<byte, object> parameters)
        {
            if (parameters == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(parameters.Count);
            foreach (var pair in parameters)
            {
                writer.Write(pair.Key);
                WriteValue(writer, pair.Value);
            }
        }

        public static Dictionary<byte, object> ReadParameters(BinaryReader reader)
        {
            var count = ReadLength(reader);
            var parameters = new Dictionary<byte, object>(count);
            for (int i = 0; i < count; i++)
            {
                var key = reader.ReadByte();
                parameters[key] = ReadValue(reader);
            }
            return parameters;
        }

        // ---- frames ----

        /// <summary>Builds a frame body with a writer callback.</summary>
        public static byte[] Body(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Writes one frame; callers sharing a stream between threads must lock around it.</summary>
        public static void WriteFrame(Stream stream, WireFrame kind, byte[] body)
        {
            body = body ?? Array.Empty<byte>();
            var frame = new byte[5 + body.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), body.Length + 1);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(frame, 0, 4);
            }
            frame[4] = (byte)kind;
            Buffer.BlockCopy(body, 0, frame, 5, body.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one frame; false when the stream ended cleanly before a frame began.</summary>
        public static bool ReadFrame(Stream stream, out WireFrame kind, out byte[] body)
        {
            kind = 0;
            body = null;
            var header = new byte[4];
            if (!ReadExactly(stream, header, true))
            {
                return false;
            }

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(header);
            }
            var length = BitConverter.ToInt32(header, 0);
            if (length < 1 || length > MaxFrameLength)
            {
                throw new InvalidDataException("PhotonWire: bad frame length " + length);
            }

            var frame = new byte[length];
            ReadExactly(stream, frame, false);
            kind = (WireFrame)frame[0];
            body = new byte[length - 1];
            Buffer.BlockCopy(frame, 1, body, 0, body.Length);
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, bool allowEndAtStart)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                var read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    if (offset == 0 && allowEndAtStart)
                    {
                        return false;
                    }
                    throw new EndOfStreamException("PhotonWire: connection closed inside a frame");
                }
                offset += read;
            }
            return true;
        }

        // ---- text ----

        /// <summary>A readable one-line rendering of a value (for logs and the `sent` listing).</summary>
        public static string Describe(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string s:
                    return JsonConvert.ToString(s);
                case bool b:
                    return b ? "true" : "false";
                case int i:
                    return i.ToString();
                case byte b8:
                    return "(byte)" + b8;
                case short s16:
                    return "(short)" + s16;
                case long l:
                    return "(long)" + l;
                case float f:
                    return "(float)" + f.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case double d:
                    return "(double)" + d.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case Dictionary<byte, object> dictionary:
                    return "{" + string.Join(", ", dictionary.Select(p => p.Key + ": " + Describe(p.Value))) + "}";
                case Array array:
                    var elementType = value.GetType().GetElementType();
                    var name = elementType == typeof(Dictionary<byte, object>) ? "dict" : elementType.Name;
                    return name + "[" + string.Join(", ", array.Cast<object>().Select(Describe)) + "]";
                case RawCustomData raw:
                    return raw.ToString();
            }

            var type = value.GetType();
            var declaring = type.GetMethod("ToString", Type.EmptyTypes).DeclaringType;
            if (type.IsEnum || (declaring != typeof(object) && declaring != typeof(ValueType)))
            {
                return value.ToString();
            }

            try
            {
                var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
                return type.Name + JsonConvert.SerializeObject(value, settings);
            }
            catch (Exception)
            {
                return type.Name;
            }
        }
    }
}
