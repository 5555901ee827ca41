// Stand-in for Peppermint DataBinding's BinderAttribute (editor marker, empty).
using System;

namespace Peppermint.DataBinding
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class BinderAttribute : Attribute
    {
    }
}
