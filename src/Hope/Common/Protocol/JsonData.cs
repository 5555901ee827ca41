using System.Collections.Generic;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// A web API body holding one resource: {"data": {"type", "id", "attributes": {...}}}.
    /// </summary>
    public class SingleJsonData<T>
    {
        public JsonDataItem<T> data;
    }

    /// <summary>
    /// A web API body holding a list of resources: {"data": [{"type", "id", "attributes"}, ...]}.
    /// </summary>
    public class ListJsonData<T>
    {
        public List<JsonDataItem<T>> data;
    }

    public class JsonDataItem<T>
    {
        public string type;
        public string id;
        public T attributes;
    }
}
