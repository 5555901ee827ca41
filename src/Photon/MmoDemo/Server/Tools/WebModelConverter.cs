/*
 * Unwraps JSON envelopes whose payload sits under data.attributes, giving new T() for a single
 * item, or an empty list, when the envelope or its data is null.
 */
using System.Collections.Generic;
using Hope.Common.Protocol;
using Newtonsoft.Json;

namespace Photon.MmoDemo.Server.Tools
{
    public static class WebModelConverter
    {
        public static T ConvertToSingle<T>(string str) where T : new()
        {
            var item = JsonConvert.DeserializeObject<SingleJsonData<T>>(str);
            if (item == null)
            {
                return new T();
            }

            if (item.data == null)
            {
                return new T();
            }

            // Returned as deserialized, without the new T() fallback.
            return item.data.attributes;
        }

        public static List<T> ConvertToList<T>(string str)
        {
            var data = JsonConvert.DeserializeObject<ListJsonData<T>>(str);
            var tmp = new List<T>();
            if (data == null || data.data == null)
            {
                return tmp;
            }

            foreach (var item in data.data)
            {
                tmp.Add(item.attributes);
            }

            return tmp;
        }
    }
}
