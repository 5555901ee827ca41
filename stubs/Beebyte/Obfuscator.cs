// Stand-in for the Beebyte obfuscator's attributes: markers that only steer the obfuscator, empty here.
using System;

namespace Beebyte.Obfuscator
{
    public class ObfuscateLiteralsAttribute : Attribute
    {
    }

    public class DoNotRenameAttribute : Attribute
    {
    }
}
