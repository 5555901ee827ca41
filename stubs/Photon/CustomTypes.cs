// Stand-in for the Photon client library's custom type hooks (SerializeMethod, DeserializeMethod) and its holder for unknown custom types.
namespace ExitGames.Client.Photon
{
    /// <summary>Turns a registered custom object into bytes.</summary>
    public delegate byte[] SerializeMethod(object customObject);

    /// <summary>Turns bytes back into a registered custom object.</summary>
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    /// <summary>
    /// A custom-typed value whose code has no registered type on the reading side. Written back
    /// unchanged (same code, same bytes) when sent again.
    /// </summary>
    public sealed class RawCustomData
    {
        public byte Code;
        public byte[] Data;

        public RawCustomData(byte code, byte[] data)
        {
            Code = code;
            Data = data;
        }

        public override string ToString()
        {
            return string.Format("custom#{0}[{1} bytes]", Code, Data == null ? 0 : Data.Length);
        }
    }
}
