// Stand-in for Unity's UnityEngine.Networking upload and download handlers (engine stand-in).
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The body a request sends.
    /// </summary>
    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// Receives the body of the response.
    /// </summary>
    public abstract class DownloadHandler
    {
        private byte[] _data;

        public byte[] data
        {
            get { return _data; }
        }

        /// <summary>
        /// The body read as UTF-8; null before anything was received.
        /// </summary>
        public string text
        {
            get { return _data == null ? null : Encoding.UTF8.GetString(_data); }
        }

        internal virtual void ReceiveData(byte[] body)
        {
            _data = body;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>
    /// Receives an image; a body that is no PNG or JPEG gives a blank texture.
    /// </summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var texture = new Texture2D(0, 0);
            texture.LoadImage(www.downloadHandler.data);
            return texture;
        }
    }
}
