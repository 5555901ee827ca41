// Stand-in for the address resolution of Unity's UnityWebRequest (engine stand-in): the catalog's host map.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine.CoreInternal;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The "hosts" object of src/Content/catalog.json: a request to a listed host goes to the mapped
    /// base (scheme, host and port replaced; path and query kept).
    /// </summary>
    internal static class HostMap
    {
        public static Uri Resolve(Uri uri)
        {
            var mappedBase = (string)ContentCatalog.Hosts.GetValue(uri.Host, StringComparison.OrdinalIgnoreCase);
            if (mappedBase == null)
            {
                return uri;
            }
            return new Uri(mappedBase.TrimEnd('/') + uri.PathAndQuery);
        }
    }
}
