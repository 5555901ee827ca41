// Stand-in for Unity's asset types: Texture, Texture2D, Sprite, TextAsset and the other plain asset holders (engine stand-in).
using System;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored in this stub; Unity uses it as the bit count of the depth
        /// buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        // The texture that ReadPixels reads from; null is the screen.
        public static RenderTexture active { get; set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    // A blank placeholder: it keeps its size and draws nothing.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored here; Unity creates the texture in that
        /// format and, when asked, with mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        // Reads the size from PNG or JPEG headers; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            if (ImageSize.TryRead(data, out int w, out int h))
            {
                width = w;
                height = h;
                return true;
            }
            return false;
        }

        // Nothing is rendered, so the pixels read stay blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Apply uploads changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        // A blank JPEG of this size: the start-of-image, one baseline frame header and the end.
        public byte[] EncodeToJPG()
        {
            return new byte[]
            {
                0xFF, 0xD8, 0xFF, 0xC0, 0x00, 0x0B, 0x08, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width,
                0x01, 0x01, 0x11, 0x00, 0xFF, 0xD9
            };
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }

        public Rect rect { get; internal set; }

        public Vector2 pivot { get; internal set; }

        public float pixelsPerUnit { get; internal set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = pivot;
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public byte[] bytes => m_Bytes;

        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }

        public long dataSize => m_Bytes.Length;

        public override string ToString() => text;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    internal static class ImageSize
    {
        internal static bool TryRead(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null)
            {
                return false;
            }
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            // JPEG: walk the segments to a start-of-frame marker.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        return false;
                    }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}
