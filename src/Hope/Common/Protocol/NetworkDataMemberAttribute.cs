using System;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Marks a property or field that goes over the network. Code is its parameter key in a
    /// dictionary payload and fixes its place in a FastSerializer payload.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class NetworkDataMemberAttribute : Attribute
    {
        public byte Code { get; set; }
    }
}
