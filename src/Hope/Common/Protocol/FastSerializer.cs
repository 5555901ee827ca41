using System.IO;
using System.Text;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Binary serializer of a class registered as a Photon custom type. It writes the network
    /// members of T (see NetworkDataMemberAttribute) one after another; see BinaryCodec for the
    /// value formats. The method shapes are Photon's SerializeMethod and DeserializeMethod.
    /// </summary>
    public static class FastSerializer<T>
    {
        public static byte[] Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    BinaryCodec.WriteValue(writer, typeof(T), obj);
                }

                return stream.ToArray();
            }
        }

        public static object Deserialize(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                return BinaryCodec.ReadValue(reader, typeof(T));
            }
        }
    }
}
