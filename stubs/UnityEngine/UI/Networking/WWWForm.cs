// Stand-in for Unity's UnityEngine.WWWForm (engine stand-in).
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Form fields sent url-encoded by UnityWebRequest.Post.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var builder = new StringBuilder();
                foreach (var pair in _fields)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append('&');
                    }
                    builder.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(builder.ToString());
            }
        }
    }
}
