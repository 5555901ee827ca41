// Stand-in for Unity's UnityEngine.Rect (engine stand-in).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        [Newtonsoft.Json.JsonProperty]
        private float m_XMin;
        [Newtonsoft.Json.JsonProperty]
        private float m_YMin;
        [Newtonsoft.Json.JsonProperty]
        private float m_Width;
        [Newtonsoft.Json.JsonProperty]
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        [Newtonsoft.Json.JsonIgnore]
        public float x { get => m_XMin; set => m_XMin = value; }

        [Newtonsoft.Json.JsonIgnore]
        public float y { get => m_YMin; set => m_YMin = value; }

        [Newtonsoft.Json.JsonIgnore]
        public float width { get => m_Width; set => m_Width = value; }

        [Newtonsoft.Json.JsonIgnore]
        public float height { get => m_Height; set => m_Height = value; }

        [Newtonsoft.Json.JsonIgnore]
        public float xMin { get => m_XMin; set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }

        [Newtonsoft.Json.JsonIgnore]
        public float yMin { get => m_YMin; set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }

        [Newtonsoft.Json.JsonIgnore]
        public float xMax { get => m_XMin + m_Width; set => m_Width = value - m_XMin; }

        [Newtonsoft.Json.JsonIgnore]
        public float yMax { get => m_YMin + m_Height; set => m_Height = value - m_YMin; }

        [Newtonsoft.Json.JsonIgnore]
        public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }

        [Newtonsoft.Json.JsonIgnore]
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }

        [Newtonsoft.Json.JsonIgnore]
        public Vector2 center
        {
            get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
            set
            {
                m_XMin = value.x - m_Width / 2f;
                m_YMin = value.y - m_Height / 2f;
            }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
        public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);

        public bool Equals(Rect other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;

        public override bool Equals(object other) => other is Rect r && Equals(r);

        public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
